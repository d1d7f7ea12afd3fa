/*
 * Main menu panel exposing its buttons. On Start it runs the base Panel setup first, then writes
 * GlobalSettings.Version into the version label if one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Roost;

/// <summary>
/// Main menu controller class.
/// </summary>
public class MainMenuPanel : Panel
{
	public Button PlayOnlineButton;
	public Button PlayOfflineButton;
	public Button PrestigeButton;
	public Button OptionsButton;
	public Button CreditsButton;
	public Button ExitButton;
	public Text VersionText;

	protected override void Start()
	{
		base.Start();

		if (VersionText != null)
		{
			VersionText.text = GlobalSettings.Version;
		}
	}
}
