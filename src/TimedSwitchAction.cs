/*
 * Works through a list of networked switches one by one, each after its own delay. Each step
 * toggles that switch and can also turn off the other switches this action controls. The action
 * completes once the last step has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedSwitchAction : TriggeredAction
{
    [System.Serializable]
    public class TimedSwitch
    {
        public NetworkedSwitch Switch;

        public float Delay;

        public bool DisableOtherActiveSwitches;
    }

    [SerializeField]
    private TimedSwitch[] m_timedSwitches = new TimedSwitch[0];

    /// <summary>
    /// Built in Awake from the non-null switches in m_timedSwitches; duplicate references collapse
    /// into one entry.
    /// </summary>
    private HashSet<NetworkedSwitch> m_switchesControlled = new HashSet<NetworkedSwitch>();

    private void Awake()
    {
        foreach(TimedSwitch timedSwitch in m_timedSwitches)
        {
            if(timedSwitch.Switch != null)
            {
                m_switchesControlled.Add(timedSwitch.Switch);
            }
        }
    }

	protected override void OnActivated()
	{
        StartCoroutine(RunTimedSwitches_Coroutine());
	}

    private IEnumerator RunTimedSwitches_Coroutine()
    {
        for(int i=0; i<m_timedSwitches.Length; ++i)
        {
            // Each delay counts from the previous step, so delays of 2 and 3 toggle at 2 and 5
            // seconds. An entry with no switch still waits its delay.
            yield return new WaitForSeconds(m_timedSwitches[i].Delay);

            if (m_timedSwitches[i].Switch != null)
            {
                m_timedSwitches[i].Switch.ToggleSwitch();
            }

            // This runs after the entry's own switch has toggled.
            if (m_timedSwitches[i].DisableOtherActiveSwitches)
            {
                // For an entry with no switch, no controlled switch matches it, so every active
                // controlled switch is turned off.
                foreach (NetworkedSwitch networkedSwitch in m_switchesControlled)
                {
                    if(networkedSwitch == m_timedSwitches[i].Switch)
                    {
                        // don't disable our intended switch
                        continue;
                    }

                    if (networkedSwitch != null && networkedSwitch.IsActive)
                    {
                        // turn it off (but don't turn any other switches on)
                        networkedSwitch.ToggleSwitch();
                    }
                }
            }
        }

        Complete();
    }
}
