/*
 * Keeps an on/off state in sync over Photon and applies it to the scene. By default it activates
 * or deactivates the direct children. Local calls to ToggleSwitch flip the state, and the
 * serialize callback sends the state or applies a received one.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class NetworkedSwitch : Photon.MonoBehaviour
{
    [SerializeField]
    private bool m_initialSwitchState = false;

    /// <summary>
    /// The true default is overwritten in Start with m_initialSwitchState.
    /// </summary>
    protected bool m_switchState = true;

    public bool IsActive { get { return m_switchState; } }

    public void ToggleSwitch()
    {
        m_switchState = !m_switchState;

        UpdateSwitch();
    }

    private void Start()
    {
        Roost.Debug.Assert(photonView != null);
        // Registers this component on the PhotonView so that OnPhotonSerializeView is called.
        Roost.Util.SetupPhotonView(this, photonView, ViewSynchronization.Unreliable);

        m_switchState = m_initialSwitchState;

        UpdateSwitch();
    }

    protected virtual void UpdateSwitch()
    {
        // Iterating a Transform visits only direct children, not deeper descendants.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(m_switchState);
        }
    }

    protected virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_switchState);
        }
        else
        {
            bool cachedSwitchState = m_switchState;
            m_switchState = (bool)stream.ReceiveNext();
            // UpdateSwitch runs only on a real change, so repeated packets with the same state
            // don't re-apply it.
            if (m_switchState != cachedSwitchState)
            {
                UpdateSwitch();
            }
        }
    }
}
