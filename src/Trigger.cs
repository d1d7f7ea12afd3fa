using UnityEngine;

/// <summary>
/// This is the most basic trigger, as it can be activated by any mechanism, it
/// also activates only ONCE, not allowing to be triggered again.
/// </summary>
public class Trigger : MonoBehaviour
{
    public bool Activated
    {
        get { return m_activated; }
    }

    /// <summary>
    /// Fires at most once and only on the server; on clients it returns before marking itself
    /// activated.
    /// </summary>
    public void ActivateTrigger(PlayerCharacter activator)
    {
        Roost.Debug.Assert(!m_activated);

        // Only server handles triggers
        if (!ConnectionManager.Instance.IsServer)
        {
            return;
        }

		// A trigger with no action still becomes activated.
		if (m_action != null && !m_activated)
		{
			m_action.Activate(activator);
		}

        m_activated = true;
    }

	void OnDrawGizmosSelected()
	{
		if (m_action != null)
		{
            Gizmos.DrawWireSphere(m_action.transform.position, 1.0f);
		}
	}

    [SerializeField]
    private TriggeredAction m_action;    
    private bool m_activated = false;
}
