/*
 * An offline shell-UI state that keeps entity control enabled and drives a
 * LevelIntroPanelController on a newly created generic selection panel.
 */
using Roost;

public class GameState_LevelIntro : GameState_OfflineShellUI
{
    public GameState_LevelIntro()
    {
    }

    public override bool AllowEntityControl()
    {
        return true;
    }

    protected override PanelController CreatePanelController()
    {
        return new LevelIntroPanelController( UIManager.Instance.CreatePanel<GenericSelectionPanel>( UIManager.Instance.PanelPrefabs.GenericSelectionPanel ) );
    }
}
