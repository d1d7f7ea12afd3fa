/*
 * Shows a timed confirm-or-revert prompt after settings change, hiding the previous panel while
 * the prompt is up. Activate builds the prompt and starts the two timers that Update reads, so
 * Activate must run before Update. CleanUp destroys the prompt and shows the previous panel again;
 * confirming and cancelling are left to the caller's Actions callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using UnityEngine.UI;
using InControl;
using Roost;

public class ConfirmSettingsChangesPanelController : IShellUIWidgetController
{
	public class Actions
	{
		public UnityAction OnChangesConfirmed;
		public UnityAction OnChangesCancelled;
	}

	public ConfirmSettingsChangesPanelController (Panel previousPanel, Actions actions)
	{
		m_previousPanel = previousPanel;
		m_actions = actions;
	}

	bool IShellUIWidgetController.IsActive ()
	{
		return true;
	}

	void IShellUIWidgetController.Activate ()
	{
		m_previousPanel.Hide ();

		m_yesNoPrompt = UIManager.Instance.CreatePanel<YesNoPrompt> (UIManager.Instance.PanelPrefabs.YesNoPrompt);
		m_yesNoPrompt.YesButtonText.text = "确认更改";
		m_yesNoPrompt.YesButton.onClick.AddListener (m_actions.OnChangesConfirmed);
		// Confirm starts disabled; Update enables it only once the one-second timer has elapsed.
		m_yesNoPrompt.YesButton.interactable = false;

		m_yesNoPrompt.NoButtonText.text = "取消更改";
		m_yesNoPrompt.NoButton.onClick.AddListener (m_actions.OnChangesCancelled);
		// Focus starts on the cancel button, so pressing submit without navigating reverts.
		EventSystem.current.SetSelectedGameObject (m_yesNoPrompt.NoButton.gameObject);
		m_confirmAvailableTimer = new Timer (1.0f);
		m_autoRevertTimer = new Timer (10.0f);
	}

	void IShellUIWidgetController.Update ()
	{
		// IsPressed is a held state, so the cancel callback fires on every frame MenuClose is held
		// or after the ten seconds run out, not just once.
		if (m_autoRevertTimer.HasElapsed || ApplicationManager.Instance.PlayerInput.MenuClose.IsPressed) {
			m_actions.OnChangesCancelled ();
		}

		if (m_yesNoPrompt != null) {
			m_yesNoPrompt.YesButton.interactable = m_confirmAvailableTimer.HasElapsed;
			// Remaining time is rounded up, e.g. 9.2 seconds shows as 10.
			m_yesNoPrompt.Description.text = string.Format ("在{0}秒后自动复原更改。", Mathf.CeilToInt (m_autoRevertTimer.SecondsRemaining));
		}
	}

	void IShellUIWidgetController.CleanUp ()
	{
		if (m_yesNoPrompt != null) {
			UnityEngine.Object.Destroy (m_yesNoPrompt.gameObject);
		}

		if (m_previousPanel != null) {
			m_previousPanel.Show ();
		}
	}

	private readonly Panel m_previousPanel;

	private Actions m_actions = null;

	private YesNoPrompt m_yesNoPrompt;

	private Roost.Timer m_confirmAvailableTimer;
	private Roost.Timer m_autoRevertTimer;
}
