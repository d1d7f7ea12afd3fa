// Stand-in for PUN classic 1.x's Photon.MonoBehaviour and Photon.PunBehaviour (library not present).
using ExitGames.Client.Photon;

namespace Photon
{
    /// <summary>
    /// A MonoBehaviour with a cached photonView (the PhotonView on the same GameObject).
    /// </summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView m_photonViewCache;

        public PhotonView photonView
        {
            get
            {
                if (m_photonViewCache == null)
                {
                    m_photonViewCache = GetComponent<PhotonView>();
                }
                return m_photonViewCache;
            }
        }
    }

    /// <summary>
    /// The PUN callbacks as virtual methods; the stand-in sends them by name to every MonoBehaviour.
    /// </summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
    }
}
