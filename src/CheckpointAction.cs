/*
 * Reports checkpoint m_index to the current game mode, if there is one, then completes.
 */
using UnityEngine;

public class CheckpointAction : TriggeredAction
{
    [SerializeField]
    int m_index = 0;

    protected override void OnActivated()
    {
        if (GameManager.Instance.Mode != null)
        {
            GameManager.Instance.Mode.Checkpoint(m_index);
        }

        Complete();
    }
}
