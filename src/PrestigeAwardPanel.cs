/*
 * Panel with a description text, prestige icon and OK button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrestigeAwardPanel : Panel
{
	// Texts
	public Text                 Description;
	public Image                PrestigeIcon;

	// Buttons
	public ShellUIButton		OKButton;
}
