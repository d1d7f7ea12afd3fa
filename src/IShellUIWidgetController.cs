/// <summary>
/// A sub-part of a shell panel (prompt, sub-panel, chat, roster) that its PanelController updates and
/// cleans up; an active widget means the player is in a menu.
/// </summary>
public interface IShellUIWidgetController
{
	bool IsActive();
	void Activate();
	void Update();
	void CleanUp();
}
