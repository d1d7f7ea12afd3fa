/*
 * Inspector references for a teammate's health bar and character portrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeammateStatusWidget : MonoBehaviour
{
	public UIBar HealthBar;
	public Image CharacterPortrait;
}
