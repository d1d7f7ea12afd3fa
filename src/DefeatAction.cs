/*
 * Server-side action that ends the game through the current mode's GameOver, then completes.
 */
using UnityEngine;

public class DefeatAction : TriggeredAction
{
    public DefeatAction()
    {
    }

    protected override void OnActivated()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
        Roost.Debug.Assert(GameManager.Instance.Mode != null);
        GameManager.Instance.Mode.GameOver();
        Complete();
    }
}
