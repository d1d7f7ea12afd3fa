/*
 * Shows a modal prompt over a hidden panel, opened by a button click or by Activate. While the
 * prompt exists the widget reports active, and the menu close input triggers the mode's secondary
 * action. Closing destroys the prompt and shows the previous panel again. Data supplies the
 * labels, the primary callback and a mode that picks two buttons, one accept button, or one accept
 * button with a spinner.
 */
using Roost;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Debug = Roost.Debug;

public class YesNoWidgetController : IShellUIWidgetController
{
	/// <summary>
	/// Labels and Mode are read each time a prompt opens, while OnPrimaryChoice is read only when
	/// accept runs.
	/// </summary>
	public class Data
	{
		public enum WidgetMode
		{
			Binary,
			Confirmation,
			Loading
		}

		public string TitleLabel = string.Empty;
		public string DescriptionLabel = string.Empty;
		public string PrimaryChoiceLabel = string.Empty;
		public string SecondaryChoiceLabel = string.Empty;
		public WidgetMode Mode = WidgetMode.Binary;
		public UnityAction OnPrimaryChoice = null;
	}

	private readonly Panel m_previousPanel;
	private readonly Data m_data;
	private YesNoPrompt m_yesNoPrompt;
	/// <summary>
	/// Set per mode when the prompt opens: dismiss in Binary, accept in Confirmation and Loading.
	/// </summary>
	private UnityAction m_onSecondaryChoice;

	public YesNoWidgetController(Button button, Panel previousPanel, Data data)
	{
		m_previousPanel = previousPanel;
		m_data = data;
		Debug.Assert(m_previousPanel != null);
		Debug.Assert(m_data != null);

		// The button can be null if this particular confirmation prompt is parented to some other event through code
		if(button != null)
		{
			button.onClick.AddListener(CreateYesNoPrompt);
		}
	}

	bool IShellUIWidgetController.IsActive()
	{
		return m_yesNoPrompt != null;
	}

	void IShellUIWidgetController.Activate()
	{
		CreateYesNoPrompt();
	}

	void IShellUIWidgetController.Update()
	{
		// MenuClose is ignored while no prompt is open or no action is set.
		if(m_yesNoPrompt != null && m_onSecondaryChoice != null && ApplicationManager.Instance.PlayerInput.MenuClose.IsPressed)
		{
			m_onSecondaryChoice();
		}
	}

	void IShellUIWidgetController.CleanUp()
	{
		CleanUp_Internal();
	}

	void CreateYesNoPrompt()
	{
		// A second open while a prompt exists does nothing beyond the assert.
		Debug.Assert(m_yesNoPrompt == null);
		if(m_yesNoPrompt != null)
		{
			return;
		}

		// The primary callback runs before closing, so it runs while the previous panel is still
		// hidden.
		UnityAction onAccept = () =>
		{
			if(m_data.OnPrimaryChoice != null)
			{
				m_data.OnPrimaryChoice();
			}

			CleanUp_Internal();
		};

		// Create the Game Object
		m_yesNoPrompt = UIManager.Instance.CreateWidget<YesNoPrompt>(UIManager.Instance.PanelPrefabs.YesNoPrompt, UIManager.Instance.ModalOverlayTransform);
		Debug.Assert(m_yesNoPrompt != null);

		// Hide the previous panel while the prompt is shown.
		m_previousPanel.Hide();

		switch(m_data.Mode)
		{
			case Data.WidgetMode.Binary:
			{
				m_yesNoPrompt.Title.text = m_data.TitleLabel;
				m_yesNoPrompt.Description.text = m_data.DescriptionLabel;
				m_yesNoPrompt.YesButtonText.text = m_data.PrimaryChoiceLabel;
				m_yesNoPrompt.NoButtonText.text = m_data.SecondaryChoiceLabel;
				m_yesNoPrompt.YesButton.onClick.AddListener(onAccept);
				m_yesNoPrompt.NoButton.onClick.AddListener(CleanUp_Internal);
				m_onSecondaryChoice = CleanUp_Internal;
				break;
			}
			case Data.WidgetMode.Confirmation:
			{
				m_yesNoPrompt.Title.text = m_data.TitleLabel;
				m_yesNoPrompt.Description.text = m_data.DescriptionLabel;
				// Only NoButton remains, relabelled with the primary label and wired to accept;
				// YesButton is hidden and the spacer shown.
				m_yesNoPrompt.NoButtonText.text = m_data.PrimaryChoiceLabel;
				m_yesNoPrompt.NoButton.onClick.AddListener(onAccept);
				// Focus goes to the single remaining button.
				m_yesNoPrompt.NoButton.Select();
				m_yesNoPrompt.Spacer.SetActive(true);
				m_yesNoPrompt.YesButton.gameObject.SetActive(false);
				m_onSecondaryChoice = onAccept;
				break;
			}
			// Same single accept button as Confirmation plus a spinner, but focus is not moved
			// here.
			case Data.WidgetMode.Loading:
			{
				m_yesNoPrompt.Title.text = m_data.TitleLabel;
				m_yesNoPrompt.Description.text = m_data.DescriptionLabel;
				m_yesNoPrompt.Spinner.SetActive(true);
				m_yesNoPrompt.NoButtonText.text = m_data.PrimaryChoiceLabel;
				m_yesNoPrompt.NoButton.onClick.AddListener(onAccept);
				m_yesNoPrompt.Spacer.SetActive(true);
				m_yesNoPrompt.YesButton.gameObject.SetActive(false);
				m_onSecondaryChoice = onAccept;
				break;
			}
		}
	}

	void CleanUp_Internal()
	{
		// Safe to call repeatedly; the previous panel is shown again only when a prompt was open.
		if(m_yesNoPrompt != null)
		{
			// Properly destroy the Game Object for the confirmation prompt
			Debug.Assert(m_yesNoPrompt != null);
			// Clearing the field makes IsActive false and lets CreateYesNoPrompt open a fresh
			// prompt.
			Object.Destroy(m_yesNoPrompt.gameObject);
			m_yesNoPrompt = null;

			if(m_previousPanel != null)
			{
				m_previousPanel.Show();
			}
		}
	}
}
