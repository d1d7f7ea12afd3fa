/*
 * Grants the configured award to all players, passing the activator; completes even with no award
 * set.
 */
using UnityEngine;

public class AwardAction : TriggeredAction
{
    [SerializeField]
    private AwardDefinition m_award;

    protected override void OnActivated()
    {
        if (m_award != null)
        {
            GameManager.Instance.ApplyAwardAll(m_award, this.Activator);
        }

        Complete();
    }
}
