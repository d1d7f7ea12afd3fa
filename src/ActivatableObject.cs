/*
 * Lets the local player activate a world object, such as a door, while standing inside its trigger
 * collider, with the master client deciding whether the activation happens. Every client runs
 * Update, which shows a point-of-interest marker or one of two proximity widgets depending on lock
 * state and key ownership. An Interact press sends Activate_RPC to the master client. There the
 * player index and, for a locked object, the key list are checked, the key is consumed, the
 * triggered action and callback fire, and the activated flag is set. OnPhotonSerializeView streams
 * that flag between clients.
 */
using Roost;
using System;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(PhotonView))]
public class ActivatableObject : Photon.MonoBehaviour
{
    [Tooltip("If locked, the activating player must have a key to activate.")]
    [SerializeField]
    private bool m_locked;

    [SerializeField]
    private TriggeredAction m_triggerdAction;

    [SerializeField]
    private WorldWidget m_worldWidgetPrefab = null;

    [SerializeField]
    private WorldWidget m_lockedWorldWidgetPrefab = null;

    [SerializeField]
    private POITarget m_poiTarget = null;

    [SerializeField]
    private Collider m_collider;

    /// <summary>
    /// Set on the server by RegisterOnActivatedCallback. A later registration replaces the earlier
    /// one, and it receives the activating player index.
    /// </summary>
    private Action<int> m_onActivated;

    private WorldWidget m_worldWidgetInstance;
    private WorldWidget m_lockedWorldWidgetInstance;

    private bool m_activated = false;

    /// <summary>
    /// Tracks only the local player's character, so each client holds its own value, and it is
    /// never serialized.
    /// </summary>
    private bool m_isPlayerInside;

    public bool Activated
    {
        get { return m_activated; }
    }

    public void RegisterOnActivatedCallback(Action<int> onActivated)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        m_onActivated = onActivated;
    }

    /// <summary>
    /// Clears only the flag. A key consumed by an earlier activation is not given back.
    /// </summary>
    public void Reset()
    {
        if (m_activated)
        {
            m_activated = false;
        }
    }

    private void Awake()
    {
        Debug.Assert(m_worldWidgetPrefab != null);
        Debug.Assert(m_poiTarget != null);
        Debug.Assert(m_collider != null);
    }

    private void Start()
    {
        Util.SetupPhotonView(this, photonView, ViewSynchronization.Unreliable);

        // The widgets are parented under the world UI rather than under this object, so OnDestroy
        // has to destroy them itself.
        m_worldWidgetInstance = Util.InstantiatePrefabAsChild<WorldWidget>(m_worldWidgetPrefab, WorldUI.Instance.EnemyBarTransform);
        Debug.Assert(m_worldWidgetInstance);
        m_worldWidgetInstance.Initialize(this.transform);

        if (m_lockedWorldWidgetPrefab != null)
        {
            m_lockedWorldWidgetInstance = Util.InstantiatePrefabAsChild<WorldWidget>(m_lockedWorldWidgetPrefab, WorldUI.Instance.EnemyBarTransform);
            Debug.Assert(m_lockedWorldWidgetInstance);
            m_lockedWorldWidgetInstance.Initialize(this.transform);
        }

        // Forced to be a trigger so that OnTriggerEnter and OnTriggerExit report the local
        // player's presence.
        m_collider.isTrigger = true;
    }

    private void Update()
    {
        // Unlocked objects keep both flags true, so only activation and presence decide what is
        // shown.
        bool canDisplay = true;
        bool someoneHasKeyToMe = true;

        if (m_locked)
        {
            canDisplay = GameManager.Instance.LocalPlayer != null &&
                GameManager.Instance.LocalPlayer.Data != null &&
                GameManager.Instance.LocalPlayer.Data.ActivatableObjectViewIDs.Contains(this.photonView.viewID);

            // Checks every valid player, not just the local one. The marker stays shown while
            // anyone holds the key, even when this client cannot open the object.
            someoneHasKeyToMe = GameManager.Instance.GameData.ValidPlayers.Any(playerData => playerData.ActivatableObjectViewIDs.Contains(this.photonView.viewID));
        }
        
        // For example, a locked door whose key no player holds hides its marker, then shows it
        // once someone picks the key up, until it is activated or the local player is inside.
        this.m_poiTarget.Show = someoneHasKeyToMe && !m_activated && !m_isPlayerInside;
        m_worldWidgetInstance.gameObject.SetActive(canDisplay && !m_activated && m_isPlayerInside);

        if (m_lockedWorldWidgetInstance != null)
        {
            // Shown only when the local player stands at an unactivated locked object that no
            // player has a key to.
            m_lockedWorldWidgetInstance.gameObject.SetActive(!someoneHasKeyToMe && !m_activated && m_isPlayerInside);
        }

        // The request is sent even without a key or after activation. Activate_RPC on the master
        // client makes the decision.
        if (m_isPlayerInside &&
            ApplicationManager.Instance.PlayerInput.Interact.WasPressed)
        {
            photonView.RPC("Activate_RPC", PhotonTargets.MasterClient, GameManager.Instance.LocalPlayer.PlayerIndex);
        }
    }

    private void OnDestroy()
    {
        if (m_worldWidgetInstance != null)
        {
            Destroy(m_worldWidgetInstance.gameObject);
        }

        if (m_lockedWorldWidgetInstance != null)
        {
            Destroy(m_lockedWorldWidgetInstance.gameObject);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerCharacter player = other.gameObject.GetComponent<PlayerCharacter>();

        if (player != null &&
            GameManager.Instance.LocalPlayer == player)
        {
            m_isPlayerInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerCharacter player = other.gameObject.GetComponent<PlayerCharacter>();

        if (player != null &&
            GameManager.Instance.LocalPlayer == player)
        {
            m_isPlayerInside = false;
        }
    }

    private void OnDisable()
    {
        // Presence is cleared here because OnTriggerExit may not run while the object is disabled,
        // which would leave the widget and input live after re-enabling.
        m_isPlayerInside = false;

        if (m_worldWidgetInstance != null)
        {
            m_worldWidgetInstance.gameObject.SetActive(false);
        }
    }

    [PunRPC]
    private void Activate_RPC(int playerIndex)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        // Repeated requests do nothing once activated, so the key, action and callback each run
        // once until Reset.
        if (!m_activated)
        {
            // Only indices from 0 to Players.Count()-1 are accepted. With four players, index 4
            // returns with no effect.
            if (playerIndex < 0 ||
                playerIndex >= GameManager.Instance.GameData.Players.Count())
            {
                return;
            }

            if (m_locked)
            {
                PlayerData playerData = GameManager.Instance.GameData.Players[playerIndex];

                if (playerData == null)
                {
                    return;
                }

                // The server checks the key list itself rather than relying on the requesting
                // client's check.
                if (!playerData.ActivatableObjectViewIDs.Contains(this.photonView.viewID))
                {
                    return;
                }

                // Consume Key
                playerData.ClearKeyData();
            }

            if (m_triggerdAction != null)
            {
                // The action gets null here, whereas Pickup passes the consuming player.
                m_triggerdAction.Activate(null);
            }

            if (m_onActivated != null)
            {
                m_onActivated(playerIndex);
            }

            m_activated = true;
        }
    }

    /// <summary>
    /// The writing side's flag wins, and readers overwrite their own value, including any local
    /// Reset, each time data arrives.
    /// </summary>
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_activated);
        }
        else
        {
            m_activated = (bool)stream.ReceiveNext();
        }
    }
}
