/*
 * A trigger volume that is shown or hidden per player and reports the players standing inside it.
 * Each player's visibility flag lives in an array synchronised through Photon, and every client
 * shows or hides this object's children according to the local player's flag. On the server,
 * trigger enter and exit maintain a set of player characters inside the volume. Each Update then
 * reports every one of those players through the callback given to Initialize, together with this
 * point's index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(PhotonView))]
public class NavigationPoint : Photon.MonoBehaviour
{
    /// <summary>
    /// Indexed by PlayerData.PlayerIndex, so indices must lie between 0 and GameData.maxPlayers -
    /// 1. A Photon read replaces the whole array.
    /// </summary>
    bool[] m_perPlayerVisibility = new bool[GameData.maxPlayers];
    /// <summary>
    /// Starts false to match the children being hidden in Start; the first Update then shows them
    /// if the point is already visible for the local player.
    /// </summary>
    bool m_previousVisibility = false;
    Collider m_collider;

    HashSet<PlayerCharacter> m_playersContainedInsideNavPoint = new HashSet<PlayerCharacter>();
    
    /// <summary>
    /// Passed back with each callback so the receiver can tell which point is reporting.
    /// </summary>
    int m_index;
    Action<PlayerData, int> m_onPlayerEnter;


    void Awake()
    {
        m_collider = GetComponent<Collider>();
        Roost.Debug.Assert(m_collider != null);
    }

    void Start()
    {
        // Forced to be a trigger so that players pass through and OnTriggerEnter and OnTriggerExit
        // fire.
        m_collider.isTrigger = true;
        Roost.Util.SetupPhotonView(this, photonView, ViewSynchronization.Unreliable);

        // disable the meshes
        foreach (Transform childTransform in transform)
        {
            childTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Must be called before any player can be reported; until then m_onPlayerEnter is null and
    /// Update forwards nothing.
    /// </summary>
    public void Initialize(int index, Action<PlayerData, int> onPlayerEnter)
    {
        m_index = index;
        m_onPlayerEnter = onPlayerEnter;
    }

    public void SetPlayerVisibility(PlayerData playerData, bool visibility)
    {
        Roost.Debug.Assert(playerData != null);
        Roost.Debug.Assert(playerData.PlayerIndex != -1);
        // On a peer that reads the Photon stream, this value lasts only until the next received
        // array replaces it.
        m_perPlayerVisibility[playerData.PlayerIndex] = visibility;
    }

    public void SetAllPlayerVisibility(bool visibility)
    {
        for (int i = 0; i < m_perPlayerVisibility.Length; ++i)
        {
            m_perPlayerVisibility[i] = visibility;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        Roost.Debug.Assert(other != null);
        Roost.Debug.Assert(other.gameObject != null);

        if (ConnectionManager.Instance.IsServer)
        {
            var playerCharacter = other.GetComponent<PlayerCharacter>();
            if (playerCharacter != null)
            {
                // Adding a player who is already in the set has no effect.
                m_playersContainedInsideNavPoint.Add(playerCharacter);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        Roost.Debug.Assert(other != null);
        Roost.Debug.Assert(other.gameObject != null);

        if (ConnectionManager.Instance.IsServer)
        {
            var playerCharacter = other.GetComponent<PlayerCharacter>();
            if (playerCharacter != null)
            {
                if (m_playersContainedInsideNavPoint.Contains(playerCharacter))
                {
                    m_playersContainedInsideNavPoint.Remove(playerCharacter);
                }   
            }
        }
    }

    void Update()
    {
        // Visibility is not applied until a local player with an assigned index exists.
        if (GameManager.Instance.LocalPlayer != null && GameManager.Instance.LocalPlayer.PlayerIndex != -1)
        {
            // Children are toggled only when the local flag changes, not every frame.
            if (m_perPlayerVisibility[GameManager.Instance.LocalPlayer.PlayerIndex] != m_previousVisibility)
            {
                // enable the meshes
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(m_perPlayerVisibility[GameManager.Instance.LocalPlayer.PlayerIndex]);
                }
            }
            m_previousVisibility = m_perPlayerVisibility[GameManager.Instance.LocalPlayer.PlayerIndex];
        }

        // forward events to NavigationPointSystem
        if (ConnectionManager.Instance.IsServer)
        {
            if (m_onPlayerEnter != null && m_playersContainedInsideNavPoint.Count > 0)
            {
                // Drops destroyed characters (null in Unity) and characters without data before
                // calling out.
                m_playersContainedInsideNavPoint.RemoveWhere(playerCharacter => playerCharacter == null || playerCharacter.Data == null);
                // Reports every contained player on every server frame, not only on entry.
                foreach (var playerCharacter in m_playersContainedInsideNavPoint)
                {
                    m_onPlayerEnter(playerCharacter.Data, m_index);
                }
            }
        }
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_perPlayerVisibility);
        }
        else
        {
            // Replaces the array reference with the received array.
            m_perPlayerVisibility = (bool[])stream.ReceiveNext();
        }
    }
}
