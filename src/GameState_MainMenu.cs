using System.Collections;

/// <summary>
/// The main menu of the shell, with the title music playing.
/// </summary>
public class GameState_MainMenu : GameState_OfflineShellUI
{
	protected override PanelController CreatePanelController()
	{
		return new MainMenuPanelController(UIManager.Instance.CreatePanel<MainMenuPanel>(UIManager.Instance.PanelPrefabs.MainMenuScreen));
	}

	protected override IEnumerator RunState()
	{
		GameManager.Instance.PlayMusic(ApplicationManager.Instance.GameplayDatabase.MusicDatabase.TitleMusic);
		yield break;
	}
}
