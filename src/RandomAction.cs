/*
 * Activates one randomly chosen action from the list and completes at once without waiting for it.
 */
using UnityEngine;

public class RandomAction : TriggeredAction
{
    [SerializeField]
    private TriggeredAction[] m_actionList;

    protected override void OnActivated()
	{
        // The int overload of Random.Range excludes its maximum, so with 3 entries the index is 0,
        // 1 or 2. The list needs at least one entry.
        int actionIndex = Random.Range(0, m_actionList.Length);

        if(m_actionList[actionIndex] !=null)
        m_actionList[actionIndex].Activate(null);

        Complete();
	}

}
