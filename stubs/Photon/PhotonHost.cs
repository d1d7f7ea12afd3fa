// The host's side of the Photon stand-in (not part of PUN): lets a test or a run register network
// prefabs, play the cloud's remote hosts and players, and see the RPCs that went to them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PhotonHost
{
    // An RPC addressed to remote players: to a PhotonTargets group (Target) or one player (TargetPlayer).
    public class RemoteRpc
    {
        public readonly int ViewID;
        public readonly string MethodName;
        public readonly PhotonTargets? Target;
        public readonly PhotonPlayer TargetPlayer;
        public readonly object[] Parameters;

        internal RemoteRpc(int viewID, string methodName, PhotonTargets? target, PhotonPlayer targetPlayer, object[] parameters)
        {
            ViewID = viewID;
            MethodName = methodName;
            Target = target;
            TargetPlayer = targetPlayer;
            Parameters = parameters ?? new object[0];
        }

        public override string ToString()
        {
            return string.Format("{0}({1}) on view {2} to {3}", MethodName, string.Join(", ", Parameters), ViewID,
                Target.HasValue ? Target.Value.ToString() : TargetPlayer.ToString());
        }
    }

    // Every RPC sent to remote players since the last Reset, in order. Nothing else is done with them.
    public static readonly List<RemoteRpc> RemoteRpcs = new List<RemoteRpc>();

    // When set, the next ConnectUsingSettings fails (OnFailedToConnectToPhoton) and clears it.
    public static bool FailNextConnect;

    internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

    // Makes the prefab available to PhotonNetwork.Instantiate under its GameObject name. Kept across Reset.
    public static void RegisterPrefab(GameObject prefab)
    {
        Prefabs[prefab.name] = prefab;
    }

    // Lists a room in the cloud hosted by a remote player (ID 1, master) named hostName; the local
    // client can join it and gets the next ID. Without customRoomPropertiesForLobby every property
    // is visible to JoinRandomRoom's filter.
    public static Room CreateRemoteRoom(string name, RoomOptions options, string hostName)
    {
        if (PhotonNetwork.s_cloudRooms.Any(r => r.name == name))
        {
            throw new InvalidOperationException("A room named '" + name + "' is already in the cloud.");
        }

        Room room = new Room(name, options);
        PhotonPlayer host = new PhotonPlayer(false, room.nextActorId++, hostName);
        room.players.Add(host);
        room.masterClientId = host.ID;
        PhotonNetwork.s_cloudRooms.Add(room);
        return room;
    }

    // A remote player joins the local client's online room (next ID): OnPhotonPlayerConnected.
    public static PhotonPlayer AddRemotePlayer(string name)
    {
        Room room = OnlineRoom();
        PhotonPlayer player = new PhotonPlayer(false, room.nextActorId++, name);
        room.players.Add(player);
        EngineHost.SendToAll("OnPhotonPlayerConnected", player);
        return player;
    }

    // A remote player leaves. If it was master, the lowest remaining ID becomes master and
    // OnMasterClientSwitched comes first (as in PUN); then OnPhotonPlayerDisconnected.
    public static void RemoveRemotePlayer(PhotonPlayer player)
    {
        Room room = OnlineRoom();
        if (player.isLocal || !room.players.Remove(player))
        {
            throw new InvalidOperationException(player + " is not a remote player in the room.");
        }

        if (room.masterClientId == player.ID)
        {
            room.masterClientId = room.players.Min(p => p.ID);
            EngineHost.SendToAll("OnMasterClientSwitched", PhotonNetwork.masterClient);
        }
        EngineHost.SendToAll("OnPhotonPlayerDisconnected", player);
    }

    // Disconnected, not offline, no rooms, views, pending answers, recorded RPCs or failure;
    // registered prefabs stay. EngineHost.Reset calls it (and signs the platform user out).
    public static void Reset()
    {
        PhotonNetwork.ResetState();
        RemoteRpcs.Clear();
        FailNextConnect = false;
    }

    private static Room OnlineRoom()
    {
        if (PhotonNetwork.offlineMode || PhotonNetwork.room == null)
        {
            throw new InvalidOperationException("Remote players need the local client in an online room.");
        }
        return PhotonNetwork.room;
    }
}

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static partial void ResetNetwork()
        {
            PhotonHost.Reset();
            global::Platform.PlatformServices.SignOut();
        }
    }
}
