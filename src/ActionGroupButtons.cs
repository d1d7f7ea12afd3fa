using UnityEngine;

/// <summary>
/// This action simply completes the current action group.
/// </summary>
public class ActionGroupButtons : TriggeredAction
{
    /// <summary>
    /// Finishes immediately with no effect of its own.
    /// </summary>
    protected override void OnActivated()
    {
        Complete();
    }
}
