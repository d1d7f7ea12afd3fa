/*
 * Asset pairing the text of an alert message with a sound effect.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu()]
public class AlertMessage : DatabaseScriptableObject
{
	public string Message;

	public SoundEffect SoundEffect;
}
