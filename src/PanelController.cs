using System.Collections.Generic;

using Roost;

/// <summary>
/// Owns one panel plus a list of shell UI widgets; CleanUp destroys the panel through UIManager and
/// cleans every widget it still holds.
/// </summary>
public class PanelController
{
	private Panel m_panel;

	private List<IShellUIWidgetController> m_shellUIWidgets = new List<IShellUIWidgetController>();

	public PanelController(Panel panel)
	{
		Debug.Assert(panel != null);
		Debug.Assert(m_panel == null);
		m_panel = panel;
		Debug.Assert(m_panel != null);
	}

	/// <summary>
	/// False while any widget reports active or the panel is visible; true when there is no panel
	/// and no widget is active.
	/// </summary>
	public virtual bool AllowPlayerControl
	{
		get
		{
			// Shell UI widgets are an abstract concept of a dynamic sub-panel and having one active means the player is in a menu.
			for(int index = 0; index < m_shellUIWidgets.Count; ++index)
			{
				IShellUIWidgetController widget = m_shellUIWidgets[index];
				if(widget != null && widget.IsActive())
				{
					return false;
				}
			}

			if(m_panel != null)
			{
				// If the player can see the panel then they're in a menu.
				return !m_panel.IsVisible;
			}

			// No shell UI widget was active and the panel does not exist
			return true;
		}
	}

	public virtual void Initialize()
	{
		Debug.Assert(m_panel != null);
	}

	/// <summary>
	/// Order per frame: controller logic, then panel logic only while visible, then every widget
	/// whether or not the panel is visible.
	/// </summary>
	public void Update()
	{
		UpdateController();

		if(m_panel != null && m_panel.IsVisible)
		{
			UpdatePanel();
		}

		for(int index = 0; index < m_shellUIWidgets.Count; ++index)
		{
			IShellUIWidgetController shellUIWidget = m_shellUIWidgets[index];
			if(shellUIWidget != null)
			{
				shellUIWidget.Update();
			}
		}
	}

	/// <summary>
	/// Widgets are cleaned before the panel is destroyed; null entries are skipped.
	/// </summary>
	public virtual void CleanUp()
	{
		for(int index = 0; index < m_shellUIWidgets.Count; ++index)
		{
			IShellUIWidgetController shellUIWidget = m_shellUIWidgets[index];
			if(shellUIWidget != null)
			{
				shellUIWidget.CleanUp();
			}
		}

		if(m_panel != null)
		{
			UIManager.Instance.DestroyPanel(m_panel);
			m_panel = null;
		}

		Debug.Assert(m_panel == null);
	}

	public bool IsShellUIWidgetActive()
	{
		for(int index = 0; index < m_shellUIWidgets.Count; ++index)
		{
			if(m_shellUIWidgets[index] != null && m_shellUIWidgets[index].IsActive())
			{
				return true;
			}
		}

		return false;
	}

	public void AddShellUIWidget(IShellUIWidgetController shellUIWidget)
	{
		// Null and duplicate entries are accepted; every loop here skips nulls.
		m_shellUIWidgets.Add(shellUIWidget);
	}

	public void RemoveShellUIWidget(IShellUIWidgetController shellUIWidget)
	{
		if(shellUIWidget != null)
		{
			// Clean up the owned references here to avoid the need to do it manually for common events
			// such as unsubscribing from event notifications on buttons that no longer exist.
			shellUIWidget.CleanUp();
		}
		// Remove drops only the first matching entry, so a widget added twice stays listed once.
		m_shellUIWidgets.Remove(shellUIWidget);
	}

	protected virtual void UpdateController()
	{
	}

	protected virtual void UpdatePanel()
	{
	}
}
