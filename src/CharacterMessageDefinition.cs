/*
 * Sound-effect asset extended with speaker details for a character message: title and name, scroll
 * or talk-bubble display, a thumbnail, the speaking playable character and an optional
 * display-time override.
 */
using UnityEngine;

[CreateAssetMenu()]
public class CharacterMessageDefinition : SoundEffect
{
	public string CharacterTitle = string.Empty;

	public string CharacterName = string.Empty;

	public bool DisplayAsScroll;

	public Sprite Thumbnail;

	[Tooltip("If DisplayAsScroll is FALSE and the message should be conveyed by one of the main characters, hook this up to determine which one should show a talk bubble.")]
	public PlayableCharacterDefinition PlayableCharacter;

	[Tooltip("Leave this as 0 to default to the audio clip time.")]
	public float OverrideDisplayTimeSeconds;
}
