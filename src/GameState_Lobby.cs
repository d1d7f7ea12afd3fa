/// <summary>
/// The pre-game lobby of a room. The host's start runs the GameMode; leaving goes back to the main
/// menu.
/// </summary>
public class GameState_Lobby : GameState_OfflineShellUI
{
	protected override PanelController CreatePanelController()
	{
		PreGameLobbyController.Actions actions = new PreGameLobbyController.Actions();
		actions.OnEnterGame = () =>
		{
			if(ConnectionManager.Instance.IsServer)
			{
				ApplicationManager.Instance.StartGameMode(false);
			}
		};
		actions.OnBack = () =>
		{
			ApplicationManager.Instance.AbortStateAndRecover(false, false);
		};

		GenericSelectionPanel lobbyPanel = UIManager.Instance.CreatePanel<GenericSelectionPanel>(UIManager.Instance.PanelPrefabs.GenericSelectionPanel);
		return new PreGameLobbyController(lobbyPanel, actions);
	}
}
