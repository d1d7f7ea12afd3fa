/*
 * Base for scene actions that run on the server when triggered, optionally after a delay, and then
 * chain to a next action. Activate reaches every TriggeredAction on the same GameObject. Untouched
 * ones run a coroutine that calls OnActivated, waits until Complete is called, and then activates
 * the next action with the same activator. Actions already activated or complete get OnReactivated
 * instead. A subclass must call Complete or the chain never advances.
 */
using Roost;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

public abstract class TriggeredAction : MonoBehaviour
{
	[SerializeField]
	private float m_delaySeconds;

	[SerializeField]
	[Tooltip("Next Action is only fired the FIRST TIME an action is completed.  It is NEVER fired when an action is re-triggered.")]
	private TriggeredAction m_nextAction;

    private bool m_activated = false;

    private bool m_complete = false;

	private PlayerCharacter m_activator;

	protected PlayerCharacter Activator
	{
		get
		{
			return m_activator;
		}
	}

	public TriggeredAction CloneAndActivate()
	{
		// Clones the whole GameObject at this pose and activates the copy instead of this
		// instance.
		GameObject newGameObject = Instantiate(this.gameObject, this.gameObject.transform.position, this.gameObject.transform.rotation);
		Debug.Assert(newGameObject != null);
		TriggeredAction newAction = newGameObject.GetComponent<TriggeredAction>();
		newAction.Activate();

		return newAction;
	}

	public void Activate(PlayerCharacter activator = null)
	{
        // Clients that are not the server ignore activation.
        if (!ConnectionManager.Instance.IsServer)
        {
            return;
        }

        var triggeredActions = this.GetComponents<TriggeredAction>();

        foreach (var triggeredAction in triggeredActions)
        {
            if (!triggeredAction.IsComplete() && !triggeredAction.m_activated)
            {
                triggeredAction.StartCoroutine(triggeredAction.Activate_Coroutine(activator));
            }
            else
            {
                triggeredAction.OnReactivated(activator);
            }
        }
    }

    private IEnumerator Activate_Coroutine(PlayerCharacter activator)
    {
        Debug.Assert(!m_activated);
        Debug.Assert(!m_complete);

        m_activated = true;
        m_activator = activator;

        if (!ConnectionManager.Instance.IsServer)
        {
            yield break;
        }

        if (m_delaySeconds > 0.0f)
        {
            yield return new WaitForSeconds(m_delaySeconds);
        }

        OnActivated();

        while (!m_complete)
        {
            yield return new WaitForEndOfFrame();
        }

		if (m_nextAction != null)
		{
			m_nextAction.Activate(activator);
		}
    }

	protected virtual void OnReactivated(PlayerCharacter activator)
	{
	}

    protected abstract void OnActivated();

    public void Complete()
    {
        // Complete may be called only once per action; a second call trips this assertion.
        Debug.Assert(!m_complete);

        m_complete = true;
    }

    public bool IsComplete()
    {
        return m_complete;
    }

	public void SetNextAction(TriggeredAction nextAction)
	{
		m_nextAction = nextAction;
	}
}
