// Stand-in for PUN classic 1.x's PhotonNetwork (library not present): offline mode, and online a
// plain cloud inside this process whose remote players exist only through PhotonHost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Offline, every call acts at once. Online, connecting and the room operations are answered one
/// frame later by a hidden "PhotonMono" object (as PUN's own), only while isMessageQueueRunning.
/// </summary>
public static class PhotonNetwork
{
    internal const int kMaxViewIds = 1000;

    static PhotonNetwork()
    {
        ResetState();
    }

    #region Connection
    public static bool autoJoinLobby { get; set; }
    public static bool isMessageQueueRunning { get; set; }
    public static TypedLobby lobby { get; set; }

    // Setting true "connects" at once (OnConnectedToMaster); setting false drops the offline room.
    public static bool offlineMode
    {
        get { return s_offlineMode; }
        set
        {
            if (value == s_offlineMode) return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }

            s_offlineMode = value;
            s_room = null;
            s_player.ID = -1;
            if (value) EngineHost.SendToAll("OnConnectedToMaster");
        }
    }

    public static bool connected
    {
        get { return s_offlineMode || s_connected; }
    }

    // False while an online request waits for its answer.
    public static bool connectedAndReady
    {
        get { return s_offlineMode || (s_connected && !s_busy); }
    }

    public static bool insideLobby
    {
        get { return !s_offlineMode && s_insideLobby && s_room == null; }
    }

    // Next frame: OnConnectedToPhoton, OnConnectedToMaster, then OnJoinedLobby when autoJoinLobby
    // (or only OnFailedToConnectToPhoton after PhotonHost.FailNextConnect).
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected || s_busy)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected and not offline.");
            return false;
        }

        bool fail = PhotonHost.FailNextConnect;
        PhotonHost.FailNextConnect = false;
        Later(() =>
        {
            if (fail)
            {
                EngineHost.SendToAll("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                return;
            }
            s_connected = true;
            EngineHost.SendToAll("OnConnectedToPhoton");
            ReachMaster();
        });
        return true;
    }

    // At once: leaves the room (OnLeftRoom), ends offline mode, OnDisconnectedFromPhoton.
    public static void Disconnect()
    {
        if (!connected && !s_busy) return;

        bool wasInRoom = s_room != null;
        if (wasInRoom) ExitRoom();
        s_offlineMode = false;
        s_player.ID = -1;
        s_pending.Clear();
        s_busy = false;
        s_connected = false;
        s_insideLobby = false;
        if (wasInRoom) EngineHost.SendToAll("OnLeftRoom");
        EngineHost.SendToAll("OnDisconnectedFromPhoton");
    }
    #endregion

    #region Rooms
    public static Room room
    {
        get { return s_room; }
    }

    public static bool inRoom
    {
        get { return s_room != null; }
    }

    public static PhotonPlayer player
    {
        get { return s_player; }
    }

    public static string playerName
    {
        get { return s_player.name; }
        set { s_player.name = value; }
    }

    // The room's players by ID; outside a room just the local player.
    public static PhotonPlayer[] playerList
    {
        get { return s_room != null ? s_room.players.OrderBy(p => p.ID).ToArray() : new[] { s_player }; }
    }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (s_offlineMode) return s_player;
            return s_room != null ? FindPlayer(s_room.masterClientId) : null;
        }
    }

    public static bool isMasterClient
    {
        get { return s_offlineMode || (s_room != null && s_room.masterClientId == s_player.ID); }
    }

    public static bool isNonMasterClientInRoom
    {
        get { return !isMasterClient && s_room != null; }
    }

    public static double time
    {
        get { return Time.time; }
    }

    // Offline: a local room now (OnCreatedRoom, OnJoinedRoom). Online, next frame: the room is
    // listed in the cloud and joined, or OnPhotonCreateRoomFailed when the name is taken.
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (s_offlineMode) return EnterRoom(new Room(roomName, roomOptions), true);
        if (!CanOperate("CreateRoom")) return false;

        Later(() =>
        {
            if (roomName != null && FindCloudRoom(roomName) != null)
            {
                Fail("OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist.");
                return;
            }
            Room created = new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions);
            s_cloudRooms.Add(created);
            EnterRoom(created, true);
        });
        return true;
    }

    // Offline: a local room now. Online, next frame: the first listed room that is not full, has
    // expectedMaxPlayers (0: any) and the expected lobby-visible properties; else OnPhotonRandomJoinFailed.
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (s_offlineMode) return EnterRoom(new Room("offline room", null), true);
        if (!CanOperate("JoinRandomRoom")) return false;

        Later(() =>
        {
            Room match = s_cloudRooms.FirstOrDefault(r => !r.IsFull
                && (expectedMaxPlayers == 0 || r.maxPlayers == expectedMaxPlayers)
                && r.Matches(expectedCustomRoomProperties));
            if (match != null) EnterRoom(match, false);
            else Fail("OnPhotonRandomJoinFailed", 32760, "No match found");
        });
        return true;
    }

    // Offline: a local room now. Online, next frame: joins the listed room, or OnPhotonJoinRoomFailed.
    public static bool JoinRoom(string roomName)
    {
        if (s_offlineMode) return EnterRoom(new Room(roomName, null), true);
        if (!CanOperate("JoinRoom")) return false;

        Later(() =>
        {
            Room target = FindCloudRoom(roomName);
            if (target == null) Fail("OnPhotonJoinRoomFailed", 32758, "Game does not exist");
            else if (target.IsFull) Fail("OnPhotonJoinRoomFailed", 32765, "Game full");
            else EnterRoom(target, false);
        });
        return true;
    }

    // Out of the room at once. Offline OnLeftRoom comes now; online it comes next frame, followed
    // by OnConnectedToMaster (and OnJoinedLobby when autoJoinLobby).
    public static bool LeaveRoom()
    {
        if (s_room == null)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one.");
            return false;
        }

        ExitRoom();
        if (s_offlineMode) EngineHost.SendToAll("OnLeftRoom");
        else Later(() => { EngineHost.SendToAll("OnLeftRoom"); ReachMaster(); });
        return true;
    }

    // The rooms in the cloud (none offline or disconnected).
    public static RoomInfo[] GetRoomList()
    {
        return s_offlineMode || !s_connected ? new RoomInfo[0] : s_cloudRooms.ToArray();
    }
    #endregion

    #region Views and network objects
    public static int AllocateViewID()
    {
        int id = NextViewID();
        s_allocated.Add(id);
        return id;
    }

    public static void UnAllocateViewID(int viewID)
    {
        s_allocated.Remove(viewID);
    }

    // Clones the prefab registered under that name (PhotonHost.RegisterPrefab), gives each of its
    // views a fresh ID owned by the local player, then sends OnPhotonInstantiate(info) to its root.
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        GameObject prefab;
        if (s_room == null || !PhotonHost.Prefabs.TryGetValue(prefabName, out prefab) || prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room, and the prefab registered with PhotonHost.RegisterPrefab.");
            return null;
        }
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        if (prefabViews.Length == 0)
        {
            Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
            return null;
        }

        int[] ids = prefabViews.Select(v => NextViewID()).ToArray();
        GameObject go;
        try
        {
            // As in PUN, the prefab carries the new IDs while it is cloned, so the clone's Awake sees them.
            for (int i = 0; i < ids.Length; i++)
            {
                prefabViews[i].SetIdentity(ids[i], s_player.ID, ids[0]);
            }
            go = Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            foreach (PhotonView view in prefabViews)
            {
                view.SetIdentity(0, 0, 0);
            }
        }

        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < views.Length; i++)
        {
            views[i].viewID = ids[i];
            views[i].instantiationId = ids[0];
        }
        s_instantiated.Add(go);
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(s_player, time, views[0]), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    // Unregisters the object's views now; the object goes at the end of the frame (Object.Destroy).
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null || targetGo.GetComponentsInChildren<PhotonView>(true).Length == 0)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because it is null or has no PhotonView: " + targetGo);
            return;
        }

        foreach (PhotonView view in targetGo.GetComponentsInChildren<PhotonView>(true))
        {
            UnregisterView(view);
        }
        s_instantiated.Remove(targetGo);
        Object.Destroy(targetGo);
    }

    // Destroys every object made by PhotonNetwork.Instantiate. Master client only.
    public static void DestroyAll()
    {
        if (!isMasterClient)
        {
            Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
            return;
        }

        foreach (GameObject go in s_instantiated.ToArray())
        {
            if (go != null) Destroy(go);
        }
        s_instantiated.Clear();
    }
    #endregion

    #region Internals
    private static bool s_offlineMode;
    private static bool s_connected;
    private static bool s_busy;
    private static bool s_insideLobby;
    private static Room s_room;
    private static PhotonPlayer s_player;
    private static int s_lastSubId;
    private static PhotonHandler s_handler;
    private static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();
    private static readonly HashSet<int> s_allocated = new HashSet<int>();
    private static readonly List<GameObject> s_instantiated = new List<GameObject>();
    private static readonly List<KeyValuePair<int, Action>> s_pending = new List<KeyValuePair<int, Action>>();
    private static readonly Dictionary<Type, List<MethodInfo>> s_rpcMethods = new Dictionary<Type, List<MethodInfo>>();

    internal static readonly List<Room> s_cloudRooms = new List<Room>();

    internal static void ResetState()
    {
        autoJoinLobby = true;
        isMessageQueueRunning = true;
        lobby = new TypedLobby();
        s_offlineMode = false;
        s_connected = false;
        s_busy = false;
        s_insideLobby = false;
        s_room = null;
        s_player = new PhotonPlayer(true, -1, string.Empty);
        s_lastSubId = 0;
        s_views.Clear();
        s_allocated.Clear();
        s_instantiated.Clear();
        s_pending.Clear();
        s_cloudRooms.Clear();
    }

    // A null value removes the key.
    internal static void MergeProperties(Hashtable target, Hashtable properties)
    {
        foreach (KeyValuePair<object, object> entry in properties)
        {
            if (entry.Value == null) target.Remove(entry.Key);
            else target[entry.Key] = entry.Value;
        }
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        if (s_room == null) return id == s_player.ID ? s_player : null;
        return s_room.players.FirstOrDefault(p => p.ID == id);
    }

    internal static void RegisterView(PhotonView view)
    {
        s_views[view.viewID] = view;
    }

    internal static void UnregisterView(PhotonView view)
    {
        PhotonView registered;
        if (s_views.TryGetValue(view.viewID, out registered) && ReferenceEquals(registered, view))
        {
            s_views.Remove(view.viewID);
        }
    }

    internal static PhotonView FindView(int viewID)
    {
        PhotonView view;
        if (!s_views.TryGetValue(viewID, out view)) return null;
        if (view != null) return view;
        s_views.Remove(viewID);
        return null;
    }

    // All* run here now and reach remote players; Others* only reach remote players; MasterClient
    // runs here when this client is master. What reaches remote players goes to PhotonHost.RemoteRpcs.
    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
    {
        if (!CanSendRpc(view, methodName)) return;

        bool othersPresent = s_room.players.Count > 1;
        bool local = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered;
        bool remote = othersPresent;
        if (target == PhotonTargets.MasterClient)
        {
            local = isMasterClient;
            remote = !local;
        }

        if (remote) PhotonHost.RemoteRpcs.Add(new PhotonHost.RemoteRpc(view.viewID, methodName, target, null, parameters));
        if (local) ExecuteRpc(view, methodName, parameters);
    }

    internal static void RPC(PhotonView view, string methodName, PhotonPlayer targetPlayer, object[] parameters)
    {
        if (!CanSendRpc(view, methodName)) return;
        if (targetPlayer == null)
        {
            Debug.LogError("RPC can't be sent to target PhotonPlayer being null! Did not send \"" + methodName + "\" call.");
            return;
        }

        if (targetPlayer == s_player) ExecuteRpc(view, methodName, parameters);
        else PhotonHost.RemoteRpcs.Add(new PhotonHost.RemoteRpc(view.viewID, methodName, null, targetPlayer, parameters));
    }

    internal static void RunPending()
    {
        while (isMessageQueueRunning && s_pending.Count > 0 && s_pending[0].Key < Time.frameCount)
        {
            Action answer = s_pending[0].Value;
            s_pending.RemoveAt(0);
            s_busy = s_pending.Count > 0;
            answer();
        }
    }

    private static void Later(Action answer)
    {
        if (s_handler == null)
        {
            GameObject go = new GameObject("PhotonMono");
            Object.DontDestroyOnLoad(go);
            s_handler = go.AddComponent<PhotonHandler>();
        }
        s_busy = true;
        s_pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
    }

    private static void ReachMaster()
    {
        EngineHost.SendToAll("OnConnectedToMaster");
        if (!autoJoinLobby) return;
        s_insideLobby = true;
        EngineHost.SendToAll("OnJoinedLobby");
    }

    private static bool CanOperate(string operation)
    {
        if (s_connected && !s_busy && s_room == null) return true;
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    private static void Fail(string callback, short code, string message)
    {
        EngineHost.SendToAll(callback, (object)new object[] { code, message });
    }

    private static Room FindCloudRoom(string roomName)
    {
        return s_cloudRooms.FirstOrDefault(r => r.name == roomName);
    }

    private static bool EnterRoom(Room target, bool created)
    {
        s_insideLobby = false;
        s_player.ID = target.nextActorId++;
        target.players.Add(s_player);
        if (target.masterClientId == 0) target.masterClientId = s_player.ID;
        s_room = target;

        if (created) EngineHost.SendToAll("OnCreatedRoom");
        EngineHost.SendToAll("OnJoinedRoom");
        return true;
    }

    // Online, an emptied room leaves the cloud, and a room left by its master gets the lowest ID.
    private static void ExitRoom()
    {
        Room left = s_room;
        s_room = null;
        left.players.Remove(s_player);
        if (s_offlineMode) return;

        s_player.ID = -1;
        if (left.players.Count == 0) s_cloudRooms.Remove(left);
        else if (!left.players.Any(p => p.ID == left.masterClientId)) left.masterClientId = left.players.Min(p => p.ID);
    }

    // PUN's scheme: player ID * 1000 + a sub-ID cycling through 1..999, skipping IDs in use.
    private static int NextViewID()
    {
        for (int i = 1; i < kMaxViewIds; i++)
        {
            s_lastSubId = s_lastSubId % (kMaxViewIds - 1) + 1;
            int id = s_player.ID * kMaxViewIds + s_lastSubId;
            if (!s_allocated.Contains(id) && FindView(id) == null) return id;
        }
        throw new InvalidOperationException("AllocateViewID() failed. Player " + s_player.ID + " is out of view IDs.");
    }

    private static bool CanSendRpc(PhotonView view, string methodName)
    {
        if (!connected)
        {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return false;
        }
        if (s_room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return false;
        }
        if (view.viewID < 1) Debug.LogError("Illegal view ID:" + view.viewID + " method: " + methodName + " GO:" + view.gameObject.name);
        return true;
    }

    // Calls, on every script of the view's GameObject, the first [PunRPC] method of that name whose
    // parameters take the arguments (optionally followed by a PhotonMessageInfo).
    private static void ExecuteRpc(PhotonView view, string methodName, object[] parameters)
    {
        object[] args = parameters ?? new object[0];
        int receivers = 0;
        foreach (UnityEngine.MonoBehaviour behaviour in view.gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo method in GetRpcMethods(behaviour.GetType()))
            {
                object[] callArgs = method.Name == methodName ? MatchArguments(method.GetParameters(), args, view) : null;
                if (callArgs == null) continue;

                receivers++;
                try
                {
                    method.Invoke(behaviour, callArgs);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                break;
            }
        }

        if (receivers == 0)
        {
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property that takes " + args.Length + " argument(s).");
        }
    }

    private static object[] MatchArguments(ParameterInfo[] parameters, object[] args, PhotonView view)
    {
        bool withInfo = parameters.Length == args.Length + 1 && parameters[args.Length].ParameterType == typeof(PhotonMessageInfo);
        if (parameters.Length != args.Length && !withInfo) return null;
        for (int i = 0; i < args.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            bool fits = args[i] == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(args[i]);
            if (!fits) return null;
        }
        if (!withInfo) return args;

        object[] callArgs = new object[parameters.Length];
        args.CopyTo(callArgs, 0);
        callArgs[args.Length] = new PhotonMessageInfo(s_player, time, view);
        return callArgs;
    }

    // The [PunRPC] methods of a type and its bases, private ones included, most-derived first; an
    // override hides the method it overrides (and inherits its [PunRPC]).
    private static List<MethodInfo> GetRpcMethods(Type type)
    {
        List<MethodInfo> methods;
        if (s_rpcMethods.TryGetValue(type, out methods)) return methods;

        methods = new List<MethodInfo>();
        HashSet<KeyValuePair<Module, int>> seen = new HashSet<KeyValuePair<Module, int>>();
        for (Type t = type; t != null; t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                MethodInfo root = method.GetBaseDefinition();
                if (seen.Add(new KeyValuePair<Module, int>(root.Module, root.MetadataToken)) && Attribute.IsDefined(method, typeof(PunRPC), true))
                {
                    methods.Add(method);
                }
            }
        }
        s_rpcMethods[type] = methods;
        return methods;
    }
    #endregion
}

// The hidden object that delivers the cloud's answers, one frame after each request.
internal class PhotonHandler : MonoBehaviour
{
    private void Update()
    {
        PhotonNetwork.RunPending();
    }
}
