/*
 * On Initialize, fills the prestige award panel with the icon and description for the profile's
 * current prestige level, wires OK to the back callback and plays the level-up sound.
 */
using UnityEngine;
using Roost;
using UnityEngine.Events;
using Debug = Roost.Debug;

public class PrestigeAwardPanelController : PanelController
{
	private readonly PrestigeAwardPanel m_prestigeAwardPanel;
	private readonly UnityAction m_onBack;

	public PrestigeAwardPanelController (PrestigeAwardPanel prestigeAwardPanel, UnityAction onBack) : base (prestigeAwardPanel)
	{
		m_prestigeAwardPanel = prestigeAwardPanel;
		m_onBack = onBack;
	}

	public override void Initialize ()
	{
		// Base initialization runs before the panel is filled.
		base.Initialize ();

		Debug.Assert (m_prestigeAwardPanel != null);
		Debug.Assert (m_prestigeAwardPanel.OKButton != null);

		PrestigeLevel prestigeLevel = ApplicationManager.Instance.GameplayDatabase.DefaultProgressionCurve.GetPrestigeLevel (ApplicationManager.Instance.Profile.GetPrestigeLevel ());

		Debug.Assert (prestigeLevel != null);

		// If no level is found the visuals are skipped, but the OK button and sound are still set
		// up.
		if (prestigeLevel != null) {
			m_prestigeAwardPanel.PrestigeIcon.sprite = prestigeLevel.Icon;
			m_prestigeAwardPanel.Description.text = prestigeLevel.AwardDescription;
		}

		m_prestigeAwardPanel.OKButton.onClick.AddListener (m_onBack);
		UIManager.Instance.PlaySoundEffect (UIManager.Instance.UISounds.LevelUp);
	}
}
