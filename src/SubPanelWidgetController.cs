using UnityEngine.UI;

/// <summary>
/// Button-opened sub-panel that hides the parent panel while open; back or a choice cleans it up
/// and shows the parent again.
/// </summary>
public class SubPanelWidgetController<T> : IShellUIWidgetController
{
	private readonly Panel m_previousPanel;
	private readonly UnityEngine.Events.UnityAction<T> m_onChoice;
	private readonly System.Func<UnityEngine.Events.UnityAction, UnityEngine.Events.UnityAction<T>, PanelController> m_getSubPanelController;
	private PanelController m_panelController;

	public SubPanelWidgetController(Button shellUIButton, Panel previousPanel, UnityEngine.Events.UnityAction<T> onChoice, System.Func<UnityEngine.Events.UnityAction, UnityEngine.Events.UnityAction<T>, PanelController> getSubPanelController)
	{
		m_previousPanel = previousPanel;
		m_onChoice = onChoice;
		m_getSubPanelController = getSubPanelController;

		if(shellUIButton != null)
		{
			shellUIButton.onClick.AddListener(((IShellUIWidgetController)this).Activate);
		}
	}

	bool IShellUIWidgetController.IsActive()
	{
		return m_panelController != null;
	}

	void IShellUIWidgetController.Activate()
	{
		Roost.Debug.Assert(m_previousPanel != null);
		Roost.Debug.Assert(m_getSubPanelController != null);

		// Clear out any prior panel.
		m_previousPanel.Hide();

		// Define back as a function so it can be returned from within the newly created sub-panel
		UnityEngine.Events.UnityAction onBack = () =>
		{
			// The sub-panel is cleaned before the parent is shown, so only one panel is visible at
			// a time.
			m_panelController.CleanUp();
			m_panelController = null;
			m_previousPanel.Show();
		};

		// Create the Game Object
		m_panelController = m_getSubPanelController(() =>
		{
			onBack();

		}, (T choice) =>
		{
			if(m_onChoice != null)
			{
				m_onChoice(choice);
			}

			// Clear out the prior menu and return back to the "main" menu.
			onBack();

		});

		// Initialised after assignment, so IsActive is already true during initialisation.
		m_panelController.Initialize();
	}

	void IShellUIWidgetController.Update()
	{
		if(m_panelController != null)
		{
			m_panelController.Update();
		}
	}

	void IShellUIWidgetController.CleanUp()
	{
		if(m_panelController != null)
		{
			m_panelController.CleanUp();
			m_panelController = null;
		}
	}
}
