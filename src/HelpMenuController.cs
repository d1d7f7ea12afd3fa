/*
 * Panel controller for the help panel that calls the supplied close callback when MenuClose is
 * pressed; the base update runs before that check each frame.
 */
using Roost;
using UnityEngine.Events;

public class HelpMenuController : PanelController
{
	public HelpMenuController (Panel helpPanel, UnityAction onClose) : base(helpPanel)
	{
		m_onClose = onClose;
	}

	protected override void UpdateController ()
	{
		base.UpdateController ();

		if (Singleton_MonoBehaviour <ApplicationManager>.Instance.PlayerInput.MenuClose.WasPressed) {
			m_onClose.Invoke ();
		}
	}

	private UnityAction m_onClose;
}
