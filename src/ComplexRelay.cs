/*
 * Runs timed sets of actions on the server only. Each enable starts one pass. In a pass, every
 * sub-relay waits its own delay and then launches all of its sub-actions, and each sub-action
 * waits its own delay before activating its action. Sub-relays and sub-actions run as separate
 * coroutines, so their delays overlap rather than queue. A sub-relay delay of 2 with a sub-action
 * delay of 1.5 activates that action 3.5 seconds into the pass. With looping on, a new pass starts
 * every m_delayBeforeLoopRestartSeconds without waiting for earlier passes to finish.
 */
using System.Collections;
using UnityEngine;




public class ComplexRelay : MonoBehaviour
{  
	///
	/// nested classes:
	///
	
	[System.Serializable]
	public class SubAction
	{
		public float DelayBeforeActionSeconds = 0.0f;
		public TriggeredAction Action = null;
	}
   
	[System.Serializable]
	public class SubRelay
	{
		public float DelayBeforeSubRelaySeconds = 0.0f;
		public SubAction[] Actions = new SubAction[0];
	}
   
   
	// data members:
    [SerializeField]
    bool m_loop = false;

    [SerializeField]
    float m_delayBeforeLoopRestartSeconds = 0.0f;

    [SerializeField]
    SubRelay[] m_subRelays = new SubRelay[0];

    void OnEnable()
    {
        if (ConnectionManager.Instance.IsServer)
        {
            StartCoroutine(Execute_Coroutine());
        }
    }

    /// <summary>
    /// Stops the run, so the next enable's run is the only one.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Execute_Coroutine()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        // With m_loop set this never ends by itself; only disabling the component stops it.
        while (true)
        {
            foreach (var subRelay in m_subRelays)
            {
                StartCoroutine(ExecuteSubRelay_Coroutine(subRelay));
            }

            if (m_loop)
            {
                yield return new WaitForSeconds(m_delayBeforeLoopRestartSeconds);
            }
            else
            {
                break;
            }
        }

    }

    IEnumerator ExecuteSubRelay_Coroutine(SubRelay subRelay)
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        if (subRelay == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(subRelay.DelayBeforeSubRelaySeconds);

        foreach (var subAction in subRelay.Actions)
        {
            StartCoroutine(ExecuteSubAction_Coroutine(subAction));
        }
    }

    IEnumerator ExecuteSubAction_Coroutine(SubAction subAction)
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        if (subAction == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(subAction.DelayBeforeActionSeconds);

        if (subAction.Action != null)
        {
            // The action is activated with null, and its completion is not awaited.
            subAction.Action.Activate(null);
        }
    }
}
