/*
 * Flips every linked networked switch, skipping empty slots, then completes. Each switch is
 * toggled rather than set, so the result depends on its current state.
 */
using UnityEngine;

public class SwitchAction : TriggeredAction
{
    [SerializeField]
    private NetworkedSwitch[] m_switches = new NetworkedSwitch[0];

    protected override void OnActivated()
    {
        foreach (NetworkedSwitch networkedSwitch in m_switches)
        {
            if (networkedSwitch != null)
            {
                networkedSwitch.ToggleSwitch();
            }
        }

        Complete();
    }
}
