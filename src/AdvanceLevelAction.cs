using UnityEngine;

/// <summary>
/// This action causes the game to advance levels to the next level in the game mode's game data
/// </summary>
public class AdvanceLevelAction : TriggeredAction
{
    /// <summary>
    /// Must run on the server with a game mode set; the level advance comes before completing the
    /// action.
    /// </summary>
    protected override void OnActivated()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
        Roost.Debug.Assert(GameManager.Instance.Mode != null);
        GameManager.Instance.Mode.AdvanceLevel();

        Complete();
    }
}
