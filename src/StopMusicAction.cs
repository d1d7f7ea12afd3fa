/*
 * Stops the current music and completes immediately.
 */
using UnityEngine;

public class StopMusicAction : TriggeredAction
{
    protected override void OnActivated()
    {
        GameManager.Instance.StopMusic();

        Complete();
    }
}
