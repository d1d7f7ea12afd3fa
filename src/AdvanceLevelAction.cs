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
        Roost.Debug.Assert(Roost.Singleton_MonoBehaviour<ConnectionManager>.Instance.IsServer);
        Roost.Debug.Assert(Roost.Singleton_MonoBehaviour<GameManager>.Instance.Mode != null);
        Roost.Singleton_MonoBehaviour<GameManager>.Instance.Mode.AdvanceLevel();

        Complete();
    }
}
