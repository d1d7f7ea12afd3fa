using UnityEngine;

/// <summary>
/// Stops the current music, then completes.
/// </summary>
public class StopMusicAction : TriggeredAction
{
    protected override void OnActivated()
    {
        Roost.Singleton_MonoBehaviour<GameManager>.Instance.StopMusic();

        Complete();
    }
}
