/*
 * Implements a collectible that any client can detect locally but only the master client grants.
 * On trigger entry a client hides the pickup, plays the acquire effect and asks the master client
 * to consume it for that player's view ID. The master client gives the pickup data and
 * activatable-object keys to the player and fires the optional action. It then tells all clients
 * to hide the pickup and play the effect, and network-destroys it.
 */
using System.Linq;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

[RequireComponent(typeof(PhotonView))]
[RequireComponent(typeof(Collider))]
public class Pickup : Photon.MonoBehaviour 
{
    [SerializeField]
    private GameObject m_visual = null;

    [SerializeField]
    private Transform m_acquiredEffect = null;

    [SerializeField]
    private PickupData m_pickupData = null;

    [SerializeField]
    private TriggeredAction m_triggeredAction = null;

    private Collider m_collider = null;

    /// <summary>
    /// Filled only on the server by Initialize, which is also where InitiateConsume_RPC reads it.
    /// </summary>
    private ActivatableObject[] m_activatableObjects;

    private bool m_wasCollectedOnServer = false;

    private void Awake()
    {
        Debug.Assert(m_visual != null);

        m_collider = GetComponent<Collider>();
        Debug.Assert(m_collider != null);
    }

    private void Start()
    {
        // Pickups are triggers
        m_collider.isTrigger = true;

        // Pickups don't need to see syncs
        Util.SetupPhotonView(this, photonView, ViewSynchronization.Off);
    }

    public void Initialize(ActivatableObject[] activatableObjects)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        m_activatableObjects = activatableObjects;
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Assert(other != null);
        PlayerCharacter player = other.gameObject.GetComponent<PlayerCharacter>();

        if (player != null &&
            player.CanAcquirePickup(m_pickupData))
        {
            // Disabled before the server answers, so this client cannot send a second request for
            // the same pickup.
            m_collider.enabled = false;
            m_visual.SetActive(false);

            // Visual
            Util.InstantiatePrefabOnSpawnPoint(m_acquiredEffect, player.transform);

            photonView.RPC("InitiateConsume_RPC", PhotonTargets.MasterClient, player.photonView.viewID);
        }
    }

    [PunRPC]
    private void InitiateConsume_RPC(int consumerViewID)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        PlayerCharacter consumer = Util.GetComponentFromPhotonViewID<PlayerCharacter>(consumerViewID);

        // Once one request has succeeded, any later request that was already in flight stops here.
        if (m_wasCollectedOnServer)
        {
            return;
        }

        if (consumer != null &&
            consumer.AcquirePickup(m_pickupData, m_activatableObjects))
        {
            m_wasCollectedOnServer = true;

            if (m_triggeredAction != null)
            {
                m_triggeredAction.Activate(consumer);
            }

            this.photonView.RPC("ConfirmConsume_RPC", PhotonTargets.All, consumerViewID);
            Util.NetworkDestroy(this.gameObject);
        }
    }

    [PunRPC]
    private void ConfirmConsume_RPC(int consumerViewID)
    {
        PlayerCharacter consumer = Util.GetComponentFromPhotonViewID<PlayerCharacter>(consumerViewID);
        // Skips the effect for the local player's own character.
        if (consumer != null &&
            GameManager.Instance.LocalPlayer != null &&
            GameManager.Instance.LocalPlayer.photonView.viewID != consumerViewID)
        {
            // Visual
            Util.InstantiatePrefabOnSpawnPoint(m_acquiredEffect, consumer.transform);
        }

        m_collider.enabled = false;
        m_visual.SetActive(false);
    }
}
