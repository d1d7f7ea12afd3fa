using System.Collections;
using UnityEngine;

/// <summary>
/// The title: the loading screen showing only the logo, with the title music, for a few seconds;
/// then the main menu.
/// </summary>
public class GameState_Title : GameState_OfflineShellUI
{
	private const float kTitleScreenSeconds = 3.0f;

	protected override PanelController CreatePanelController()
	{
		return new TitleController(UIManager.Instance.CreatePanel<LoadingScreen>(UIManager.Instance.PanelPrefabs.LoadingScreen));
	}

	protected override IEnumerator RunState()
	{
		GameManager.Instance.PlayMusic(ApplicationManager.Instance.GameplayDatabase.MusicDatabase.TitleMusic);

		yield return new WaitForSeconds(kTitleScreenSeconds);

		ApplicationManager.Instance.ChangeLocalClientState(new GameState_MainMenu());
	}
}
