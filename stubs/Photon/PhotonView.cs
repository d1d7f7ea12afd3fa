// Stand-in for PUN classic 1.x's PhotonView (library not present): view ID registry, ownership and
// RPC dispatch to the [PunRPC] methods of the GameObject's scripts.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    public int ownerId;
    public int instantiationId;
    public ViewSynchronization synchronization;
    public List<Component> ObservedComponents = new List<Component>();

    [SerializeField]
    private int m_viewID;

    // Setting it registers the view for Find (0 unregisters) and makes viewID / 1000 the owner.
    public int viewID
    {
        get { return m_viewID; }
        set
        {
            PhotonNetwork.UnregisterView(this);
            m_viewID = value;
            ownerId = value / PhotonNetwork.kMaxViewIds;
            if (value != 0) PhotonNetwork.RegisterView(this);
        }
    }

    // Owned by the local player, or by nobody in the room while the local player is master.
    public bool isMine
    {
        get
        {
            return ownerId == PhotonNetwork.player.ID
                || (PhotonNetwork.FindPlayer(ownerId) == null && PhotonNetwork.isMasterClient);
        }
    }

    public PhotonPlayer owner
    {
        get { return PhotonNetwork.FindPlayer(ownerId); }
    }

    public static PhotonView Find(int viewID)
    {
        return PhotonNetwork.FindView(viewID);
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        ownerId = newOwner.ID;
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, targetPlayer, parameters);
    }

    // Sets the identity without registering (PhotonNetwork.Instantiate stamps the prefab with it).
    internal void SetIdentity(int id, int owner, int instantiation)
    {
        m_viewID = id;
        ownerId = owner;
        instantiationId = instantiation;
    }

    private void Awake()
    {
        if (m_viewID != 0) PhotonNetwork.RegisterView(this);
    }

    private void OnDestroy()
    {
        PhotonNetwork.UnregisterView(this);
    }
}
