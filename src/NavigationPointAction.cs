/*
 * Turns a NavigationPointSystem on or off. Turning it on waits, checking each frame, until the
 * system reports itself inactive and then completes. Turning it off completes at once. Without a
 * system, it logs an error and still completes.
 */
using UnityEngine;
using System.Collections;

public class NavigationPointAction : TriggeredAction
{
    // data members:
    [SerializeField]
    NavigationPointSystem m_navigationPointSystem = null;

    [SerializeField]
    bool m_state = true;


    ///
    /// protected/private member functions
    /// 

    protected override void OnActivated()
    {
        if (m_navigationPointSystem != null)
        {
            if (m_state)
            {
                StartCoroutine(WaitForNavigationSystem());
            }
            else
            {
                m_navigationPointSystem.Deactivate();
                Complete();
            }
        }
        else
        {
            Debug.LogError("No navigation point system hooked up to NavigationPointAction " + gameObject.name);
            Complete();
        }
    }

    IEnumerator WaitForNavigationSystem()
    {
        Roost.Debug.Assert(m_navigationPointSystem != null);
        // Expects an inactive system here. If the system is still inactive right after Activate,
        // the loop below ends at once.
        Roost.Debug.Assert(!m_navigationPointSystem.Active);

        m_navigationPointSystem.Activate();

        while (m_navigationPointSystem.Active)
        {
            yield return new WaitForEndOfFrame();
        }

        Complete();
    }
}
