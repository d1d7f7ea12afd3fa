/*
 * Server-side action that tells the game manager to kill all enemies, then completes.
 */
using UnityEngine;

public class KillAllEnemiesAction : TriggeredAction
{
    public KillAllEnemiesAction()
    {
    }

    protected override void OnActivated()
    {
		Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
        GameManager.Instance.KillAllEnemies();
        Complete();
    }
}
