// Stand-in for PUN classic 1.x's data types (library not present): players, rooms, options, enums,
// the RPC attribute, PhotonStream and PhotonMessageInfo.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public enum PhotonTargets
{
    All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer
}

public enum ViewSynchronization
{
    Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange
}

public enum LobbyType
{
    Default, SqlLobby, AsyncRandomLobby
}

public enum MatchmakingMode
{
    FillRoom, SerialMatching, RandomMatching
}

public enum DisconnectCause
{
    ExceptionOnConnect, Exception, DisconnectByServerTimeout, DisconnectByClientTimeout
}

// Marks a method that PhotonView.RPC may call.
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class PhotonPlayer
{
    public readonly bool isLocal;

    internal PhotonPlayer(bool isLocal, int id, string name)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name;
        customProperties = new Hashtable();
    }

    public int ID { get; internal set; }
    public string name { get; set; }
    public Hashtable customProperties { get; private set; }

    public bool isMasterClient
    {
        get { return PhotonNetwork.masterClient == this; }
    }

    // Merges (a null value removes the key); inside a room every script then gets
    // OnPhotonPlayerPropertiesChanged(object[] { player, propertiesToSet }).
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;

        PhotonNetwork.MergeProperties(customProperties, propertiesToSet);
        if (PhotonNetwork.inRoom)
        {
            EngineHost.SendToAll("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet });
        }
    }

    public override string ToString()
    {
        return string.Format("#{0:00} '{1}'", ID, name);
    }
}

// A room as listed in the cloud; every room of the stand-in is a Room.
public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly string[] propertiesForLobby;
    internal int masterClientId;
    internal int nextActorId = 1;

    internal RoomInfo(string roomName, RoomOptions options)
    {
        name = roomName;
        customProperties = new Hashtable();
        if (options == null) return;

        maxPlayers = options.maxPlayers;
        customProperties.Merge(options.customRoomProperties);
        propertiesForLobby = options.customRoomPropertiesForLobby;
    }

    public string name { get; private set; }
    public int maxPlayers { get; set; }
    public Hashtable customProperties { get; private set; }

    public int playerCount
    {
        get { return players.Count; }
    }

    internal bool IsFull
    {
        get { return maxPlayers > 0 && players.Count >= maxPlayers; }
    }

    // Every expected key must be lobby-visible (all are when the room named none) and equal.
    internal bool Matches(Hashtable expected)
    {
        if (expected == null) return true;
        foreach (KeyValuePair<object, object> entry in expected)
        {
            if (propertiesForLobby != null && Array.IndexOf(propertiesForLobby, entry.Key as string) < 0) return false;
            if (!Equals(customProperties[entry.Key], entry.Value)) return false;
        }
        return true;
    }
}

public class Room : RoomInfo
{
    internal Room(string roomName, RoomOptions options)
        : base(roomName, options)
    {
    }

    // Merges (a null value removes the key), then every script gets OnPhotonCustomRoomPropertiesChanged(propertiesToSet).
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null) return;

        PhotonNetwork.MergeProperties(customProperties, propertiesToSet);
        EngineHost.SendToAll("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }
}

public class RoomOptions
{
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public TypedLobby()
        : this(string.Empty, LobbyType.Default)
    {
    }

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }
}

// What OnPhotonSerializeView writes to or reads from: a FIFO of objects. To round-trip a serializer,
// write into new PhotonStream(true, null), then read from new PhotonStream(false, written.ToArray()).
public class PhotonStream
{
    private readonly List<object> m_data;
    private int m_readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        m_data = incomingData != null ? new List<object>(incomingData) : new List<object>();
    }

    public bool isWriting { get; private set; }

    public int Count
    {
        get { return m_data.Count; }
    }

    public void SendNext(object obj)
    {
        m_data.Add(obj);
    }

    public object ReceiveNext()
    {
        return m_data[m_readIndex++];
    }

    public object[] ToArray()
    {
        return m_data.ToArray();
    }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}
