/*
 * Wraps Photon networking for the game: connecting to the master server, creating, joining or
 * randomly joining rooms, leaving, disconnecting, and publishing player and room custom
 * properties. Each long operation is a coroutine that hooks lambdas onto NetworkListener events,
 * clears a local flag when a success or failure event fires, polls once per frame until then,
 * unhooks, and reports success from Photon's actual state through a callback. Room creation and
 * joins first wait, with a timeout, for the connection to be ready. Room metadata travels as
 * string values in a Photon Hashtable, built and read by the nested CustomRoomProperties class.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Roost;
using Debug = Roost.Debug;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;


[PersistantSingleton]
public class ConnectionManager : Singleton_MonoBehaviour<ConnectionManager>
{
    #region CustomRoomProperties
    /// <summary>
    /// These keys are shared by the property hashtable, the lobby-visible list in
    /// CreateRoom_Coroutine and the random-join filter, so changing a value stops matching with
    /// rooms that carry the old key.
    /// </summary>
    public const string kRoomPropertyKey_ApplicationVersion = "version";
    public const string kRoomPropertyKey_ApplicationPlatform = "platform";
    public const string kRoomPropertyKey_Privacy = "privacy";
    public const string kRoomPropertyKey_GameStatus = "game_status";
    public const string kRoomPropertyKey_CampaignDefinitionID = "campaign_definition";
    public const string kRoomPropertyKey_CampaignStyle = "campaign_style";
    public const string kRoomPropertyKey_LevelDefinitionID = "level_definition";

    /// <summary>
    /// Stored in rooms by name; random joins only match rooms whose privacy is Public.
    /// </summary>
    public enum RoomPrivacy
    {
        Public,
        FriendsOnly,
        Private
    }

    /// <summary>
    /// Stored by member name through ToString, so renaming a member changes the value rooms carry;
    /// InPreGameLobby compares against the name of Lobby.
    /// </summary>
    public enum GameStatus
    {
        Lobby,
        InProgress_Joinable_BestCase,
        InProgress_Joinable_WorstCase,
        InProgress_NotJoinable,
    }

    /// <summary>
    /// Holds the room's campaign, level, privacy and status, and converts them to and from the
    /// Photon property hashtable; a new instance defaults to Private and InProgress_NotJoinable.
    /// </summary>
    public class CustomRoomProperties
    {
        public CampaignDefinition CampaignDefinition;
        public LevelDefinition LevelDefinition;
        public RoomPrivacy Privacy = RoomPrivacy.Private;
        public GameStatus Status = GameStatus.InProgress_NotJoinable;

        /// <summary>
        /// Writes all seven keys, always as strings: with no campaign or level set, both IDs become
        /// empty strings and the style becomes the name of CampaignStyle.None.
        /// </summary>
        public Hashtable GetCustomRoomPropertyHashtable()
        {
            Hashtable customRoomProperty = new Hashtable();
            customRoomProperty[kRoomPropertyKey_ApplicationVersion] = GlobalSettings.Version;
            customRoomProperty[kRoomPropertyKey_ApplicationPlatform] = GetPlatformString();
            customRoomProperty[kRoomPropertyKey_Privacy] = Privacy.ToString();
            customRoomProperty[kRoomPropertyKey_GameStatus] = Status.ToString();
            customRoomProperty[kRoomPropertyKey_CampaignDefinitionID] = CampaignDefinition != null ? CampaignDefinition.ID : string.Empty;
            customRoomProperty[kRoomPropertyKey_CampaignStyle] = CampaignDefinition != null ? CampaignDefinition.Style.ToString() : CampaignDefinition.CampaignStyle.None.ToString();
            customRoomProperty[kRoomPropertyKey_LevelDefinitionID] = LevelDefinition != null ? LevelDefinition.ID : string.Empty;
            return customRoomProperty;
        }

        /// <summary>
        /// Reads back only privacy, status, campaign and level; version, platform and style are not
        /// restored. A missing or non-string value falls back to Private or InProgress_NotJoinable,
        /// and the definitions come from FindOrGetDefault.
        /// </summary>
        public void SetCustomRoomProperties(Hashtable propertyHashtable)
        {
            object tempPrivacy = null;
            propertyHashtable.TryGetValue(kRoomPropertyKey_Privacy, out tempPrivacy);
            this.Privacy = ParseEnum<RoomPrivacy>(tempPrivacy as string, RoomPrivacy.Private);

            object tempStatus = null;
            propertyHashtable.TryGetValue(kRoomPropertyKey_GameStatus, out tempStatus);
            this.Status = ParseEnum<GameStatus>(tempStatus as string, GameStatus.InProgress_NotJoinable);

            object tempCampaignDefinition = null;
            propertyHashtable.TryGetValue(kRoomPropertyKey_CampaignDefinitionID, out tempCampaignDefinition);
            this.CampaignDefinition = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.FindOrGetDefault(tempCampaignDefinition as string);

            object tempLevel = null;
            propertyHashtable.TryGetValue(kRoomPropertyKey_LevelDefinitionID, out tempLevel);
            this.LevelDefinition = ApplicationManager.Instance.GameplayDatabase.LevelDefinitionDatabase.FindOrGetDefault(tempLevel as string);
        }

        /// <summary>
        /// Null or empty input returns the default. Parsing ignores case, and a numeric string such
        /// as "7" parses to an undefined value, which the IsDefined check replaces with the
        /// default; a name that is no member makes Enum.Parse throw.
        /// </summary>
        private T ParseEnum<T>(string value, T defaultValue)
        {
            T result = defaultValue;
            if (!string.IsNullOrEmpty(value))
            {
                result = (T)Enum.Parse(typeof(T), value, true);
                if (!Enum.IsDefined(typeof(T), result))
                {
                    result = defaultValue;
                }
            }
            return result;
        }
    }
    #endregion //CustomRoomProperties

    #region Public Interface
    /// <summary>
    /// How long create and join attempts wait for a ready connection before going ahead without one.
    /// </summary>
    public const float kNetworkConnectionTimeoutSeconds = 15f;

    #region Public Properties
    public NetworkListener Listener
    {
        get { return m_networkListener; }
    }

    public bool Connected
    {
        get { return PhotonNetwork.connected; }
    }

    public bool Ready
    {
        get { return PhotonNetwork.connectedAndReady; }
    }

    public bool OfflineMode
    {
        get { return PhotonNetwork.offlineMode; }
    }

    /// <summary>
    /// Offline mode counts as server, so host-side logic also runs in single-player sessions.
    /// </summary>
    public bool IsServer
    {
        get { return PhotonNetwork.offlineMode || PhotonNetwork.isMasterClient; }
    }

    public bool IsClient
    {
        get { return PhotonNetwork.isNonMasterClientInRoom; }
    }

    /// <summary>
    /// Empty string unless Photon reports being inside a lobby that is set.
    /// </summary>
    public string CurrentLobbyName
    {
        get 
        {
            if (PhotonNetwork.insideLobby && PhotonNetwork.lobby != null)
            {
                return PhotonNetwork.lobby.Name;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    public string CurrentRoomName
    {
        get
        {
            if (PhotonNetwork.inRoom && PhotonNetwork.room != null)
            {
                return PhotonNetwork.room.name;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// "Lobby" during the pre-game lobby, otherwise the pretty scene name of the room's level;
    /// empty outside a room or with no level found.
    /// </summary>
    public string CurrentRoomStatus
    {
        get
        {
            if (PhotonNetwork.inRoom && PhotonNetwork.room != null)
            {
                if (InPreGameLobby)
                {
                    return "Lobby";
                }
                else
                {
                    LevelDefinition level = GetServerLevelDefinition();
                    if (level != null)
                    {
                        return level.PrettySceneName;
                    }
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Current over maximum players, for example "3/4"; empty outside a room.
    /// </summary>
    public string RoomPlayerCount
    {
        get
        {
            if (PhotonNetwork.inRoom && PhotonNetwork.room != null)
            {
                return string.Format("{0}/{1}", PhotonNetwork.room.playerCount, PhotonNetwork.room.maxPlayers);
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// True for any named online room; offline rooms never count.
    /// </summary>
    public bool InFriendVisibleGame
    {
        get { return !string.IsNullOrEmpty(CurrentRoomName) && !OfflineMode; }
    }
    
    /// <summary>
    /// Adds a free slot test: a room at 3 of 4 players qualifies, one at 4 of 4 does not. The room
    /// check in InFriendVisibleGame comes first, so the room is set by then.
    /// </summary>
    public bool InFriendJoinableGame
    {
        get { return InFriendVisibleGame && PhotonNetwork.room.playerCount < PhotonNetwork.room.maxPlayers; }
    }

    public bool IsRunningMessageQueue
    {
        get { return PhotonNetwork.isMessageQueueRunning; }
        set { PhotonNetwork.isMessageQueueRunning = value; }
    }


    /// <summary>
    /// False outside a room, where the lookup returns an empty string, and when the status key is
    /// missing or not a string.
    /// </summary>
    public bool InPreGameLobby
    {
        get { return GetCustomRoomProperty(kRoomPropertyKey_GameStatus) == GameStatus.Lobby.ToString(); }
    }

    public CustomRoomProperties RoomProperties
    {
        get { return m_customRoomProperties; }
    }

    /// <summary>
    /// True outside a room and in the pre-game lobby, false once a game is under way.
    /// </summary>
    public bool UseQuickNetworkPumpInterval
    {
        get { return !PhotonNetwork.inRoom || PhotonNetwork.room == null || InPreGameLobby; }
    }
    #endregion //Public Properties


    #region MonoBehaviour Interface
    /// <summary>
    /// Only when InitializeSingletonInstance accepts this object does it get a NetworkListener, the
    /// component whose events every coroutine below subscribes to.
    /// </summary>
    private void Awake()
    {
        if (!InitializeSingletonInstance(this))
        {
            return;
        }

        m_networkListener = this.gameObject.AddComponent<NetworkListener>();
    }
    #endregion //MonoBehaviour Interface


    #region Networking API
    /// <summary>
    /// A fixed prefix, a dot and the platform string, so each platform string gets its own lobby.
    /// </summary>
    public string GetDesiredLobbyName()
    {
        return string.Format("RWBY.{0}", GetPlatformString());
    }

    /// <summary>
    /// The local display name, when online, then a dot and a fresh GUID, so names stay unique even
    /// for the same user; offline the name starts with the dot.
    /// </summary>
    public string GetDesiredRoomName()
    {
        string roomName = string.Empty;

        if (OnlineManager.Connected())
        {
            roomName += OnlineManager.GetLocalUserDisplayName();
        }

        roomName += string.Format(".{0}", Guid.NewGuid().ToString());

        return roomName;
    }

    /// <summary>
    /// Asserts that no connection exists yet and that a callback is given; the callback receives
    /// whether Connected holds once the attempt ends.
    /// </summary>
    public void InitializeMasterServerConnection(string version, Action<bool> onConnectionComplete)
    {
        Debug.Assert(!Connected);
        Debug.Assert(onConnectionComplete != null);
        StartCoroutine(ConnectToPhotonCloud_Coroutine(version, (result) => 
            { 
                UnityEngine.Debug.Log(string.Format("ConnectionManager.ConnectToPhotonCloud_Coroutine() completed {0}successfully", result ? string.Empty : "un"));
                onConnectionComplete(result); 
            }));
    }

    /// <summary>
    /// Makes a running connection coroutine stop waiting on its next frame and report the current
    /// Connected value.
    /// </summary>
    public void HaltMasterServerConnectionAttempt()
    {
        m_haltMasterServerConnectionAttempt = true;
    }

    public void InitializeJoinRandomMatch(Hashtable desiredRoomProperties, Action<bool> onComplete)
    {
        Debug.Assert(Connected);
        StartCoroutine(JoinRandomRoom_Coroutine(desiredRoomProperties, onComplete));
    }

    public void InitializeCreateMatch(CustomRoomProperties initialRoomProperties, Action<bool> onComplete)
    {
        Debug.Assert(Connected);
        Debug.Assert(initialRoomProperties != null);
        StartCoroutine(CreateRoom_Coroutine(initialRoomProperties, onComplete));
    }

    public void InitializeJoinMatch(string version, string photonRoom, Action<bool> onComplete)
    {
        Debug.Assert(Connected);
        StartCoroutine(JoinRoom_Coroutine(photonRoom, onComplete));
    }

    public void Disconnect(Action onDisconnectComplete)
    {
        Debug.Assert(onDisconnectComplete != null);
        StartCoroutine(Disconnect_Coroutine(onDisconnectComplete));
    }

    /// <summary>
    /// Polls each frame until Photon reports disconnection, with no timeout; when already
    /// disconnected the callback runs at once.
    /// </summary>
    private IEnumerator Disconnect_Coroutine(Action onDisconnectComplete)
    {
        Debug.Assert(onDisconnectComplete != null);

        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();

            while (PhotonNetwork.connected)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        onDisconnectComplete();
    }
    #endregion //Networking API



    #region Cloud API
    /// <summary>
    /// Photon's player name is replaced only by a non-empty display name, but the display name and
    /// prestige level are still sent as player custom properties under PlayerData's keys.
    /// </summary>
    public void PublishLocalPlayerNetworkProperties()
    {
        string displayName = OnlineManager.GetLocalUserDisplayName();
        if (!string.IsNullOrEmpty(displayName))
        {
            PhotonNetwork.playerName = displayName;
        }
        
        Hashtable customPlayerProperties = new Hashtable();
        Debug.Assert(customPlayerProperties != null);
        Config.Set(customPlayerProperties, PlayerData.kDisplayNameKey, displayName);
        Config.Set(customPlayerProperties, PlayerData.kPrestigeLevelKey, ApplicationManager.Instance.Profile.GetPrestigeLevel());
        PhotonNetwork.player.SetCustomProperties(customPlayerProperties);
    }

    /// <summary>
    /// Host only: pushes the whole current RoomProperties hashtable, so change its fields first and
    /// then call this; outside a room nothing is sent.
    /// </summary>
    public void PublishRoomProperties()
    {
        Debug.Assert(m_customRoomProperties != null);
        Debug.Assert(Connected);
        Debug.Assert(IsServer);

        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.room.SetCustomProperties(m_customRoomProperties.GetCustomRoomPropertyHashtable());
        }
    }
    #endregion //Cloud API


    #region RoomProperties API
    /// <summary>
    /// Null outside a room or when the stored level ID is missing, not a string or empty; otherwise
    /// whatever LevelDefinitionDatabase.Find returns for that ID.
    /// </summary>
    public LevelDefinition TryGetServerLevelDefinition()
    {
        LevelDefinition definition = null;

        if (PhotonNetwork.inRoom)
        {
            object storedDefinitionID = null;
            if (PhotonNetwork.room.customProperties.TryGetValue(kRoomPropertyKey_LevelDefinitionID, out storedDefinitionID))
            {
                string storedDefinitionIDString = storedDefinitionID as string;
                if (!string.IsNullOrEmpty(storedDefinitionIDString))
                {
                    definition = ApplicationManager.Instance.GameplayDatabase.LevelDefinitionDatabase.Find(storedDefinitionIDString);
                }
            }
        }

        return definition;
    }

    /// <summary>
    /// Same lookup, asserting that a level was found.
    /// </summary>
    public LevelDefinition GetServerLevelDefinition()
    {
        LevelDefinition levelDefinition = TryGetServerLevelDefinition();
        Debug.Assert(levelDefinition != null);
        return levelDefinition;
    }

    public void LeaveRoom()
    {
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
    }
    #endregion //RoomProperties API
    #endregion //Public Interface


    #region Private Interface
    /// <summary>
    /// Desktop players and both editors map to "PC", so editor sessions match PC rooms; any
    /// platform not listed becomes "&lt;unsupported&gt;" and only matches others with that string.
    /// </summary>
    private static string GetPlatformString()
    {
        string platformString;

        switch (Application.platform)
        {
            case RuntimePlatform.LinuxPlayer:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXEditor:
            {
                platformString = "PC";
                break;
            }
            case RuntimePlatform.XBOX360:
            {
                platformString = "XB360";
                break;
            }
            case RuntimePlatform.PS3:
            {
                platformString = "PS3";
                break;
            }
            case RuntimePlatform.PS4:
            {
                platformString = "PS4";
                break;
            }
            case RuntimePlatform.XboxOne:
            {
                platformString = "XBOne";
                break;
            }
            default:
            {
                platformString = "<unsupported>";
                break;
            }
        }

        return platformString;
    }

    /// <summary>
    /// Success and failure events both just end the wait; the result comes from Connected
    /// afterwards, not from which event fired.
    /// </summary>
    private IEnumerator ConnectToPhotonCloud_Coroutine(string version, System.Action<bool> onComplete)
    {
        // Connect to the Photon Cloud and wait until the connection is either complete or failed
        bool attemptingToConnect = true;
        NetworkListener.ConnectionEvent onConnected = (message) => { attemptingToConnect = false; };
        NetworkListener.ConnectionEvent onFailedToConnect = (message) => { attemptingToConnect = false; };
        Listener.event_ConnectedToNetwork += onConnected;
        Listener.event_FailedToConnect += onFailedToConnect;
        UnityEngine.Debug.Log(string.Format("ConnectionManager calling PhotonNetwork.ConnectUsingSettings({0})", version));
        // When Photon refuses to start the attempt no event will come, so the wait is ended here.
        if (!PhotonNetwork.ConnectUsingSettings(version))
        {
            attemptingToConnect = false;
        }

        while (attemptingToConnect && !m_haltMasterServerConnectionAttempt)
        {
            yield return new WaitForEndOfFrame();
        }

        // Cleared here so a halt ends only this attempt and the next one can wait normally.
        m_haltMasterServerConnectionAttempt = false;

        Listener.event_ConnectedToNetwork -= onConnected;
        Listener.event_FailedToConnect -= onFailedToConnect;

        // Handlers are removed before reporting, so a callback that starts another attempt does
        // not end up with duplicate subscriptions.
        onComplete(Connected);

        yield break; //EARLY OUT, Operation complete!
    }

    /// <summary>
    /// Creates and joins a room named by GetDesiredRoomName in this platform's lobby, limited to
    /// GlobalSettings.MaxPlayersInRoom players.
    /// </summary>
    private IEnumerator CreateRoom_Coroutine(CustomRoomProperties initialRoomProperties, System.Action<bool> onComplete)
    {
        // Create and Join a new PUN room
        bool attemptingToCreate = true;

        NetworkListener.ConnectionEvent onCreated = (message) => { attemptingToCreate = false; };
        NetworkListener.ConnectionEvent onFailedToCreate = (message) => { attemptingToCreate = false; };

        Listener.event_CreatedRoom += onCreated;
        // Creating a room also joins it, so a join event also counts as completion, and a failed
        // join counts as failure.
        Listener.event_JoinedRoom += onCreated;
        Listener.event_CreateRoomFailed += onFailedToCreate;
        Listener.event_JoinRoomFailed += onFailedToCreate;

        string lobbyName = GetDesiredLobbyName();
        string roomName = GetDesiredRoomName();
        UnityEngine.Debug.Log(string.Format("Calling PhotonNetwork.CreateRoom({0})", roomName));

        // Photon matchmaking and lobby listings see only properties exposed here, so every key the
        // random-join filter uses must be listed.
        List<string> roomPropertiesInLobby = new List<string>();
        roomPropertiesInLobby.Add(kRoomPropertyKey_ApplicationVersion);
        roomPropertiesInLobby.Add(kRoomPropertyKey_ApplicationPlatform);
        roomPropertiesInLobby.Add(kRoomPropertyKey_Privacy);
        roomPropertiesInLobby.Add(kRoomPropertyKey_GameStatus);
        roomPropertiesInLobby.Add(kRoomPropertyKey_CampaignStyle);
        roomPropertiesInLobby.Add(kRoomPropertyKey_CampaignDefinitionID);
        roomPropertiesInLobby.Add(kRoomPropertyKey_LevelDefinitionID);

        // Kept as the manager's current properties before the room exists, so
        // PublishRoomProperties later sends these same values.
        m_customRoomProperties = initialRoomProperties;
        RoomOptions roomOptions = new RoomOptions()
        {
            maxPlayers = (byte)GlobalSettings.MaxPlayersInRoom,
            customRoomProperties = m_customRoomProperties.GetCustomRoomPropertyHashtable(),
            customRoomPropertiesForLobby = roomPropertiesInLobby.ToArray()
        };

        TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.Default);

        //Photon can only create a room after its connection is completely ready
        yield return StartCoroutine(WaitForConnectionReadiness());

        // After a timeout the connection may still be up but not ready; only a lost connection
        // skips the request.
        if (Connected)
        {
            if (!PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby))
            {
                attemptingToCreate = false;
            }
        }
        else
        {
            attemptingToCreate = false;
        }

        while (attemptingToCreate)
        {
            yield return new WaitForEndOfFrame();
        }

        Listener.event_CreatedRoom -= onCreated;
        Listener.event_JoinedRoom -= onCreated;
        Listener.event_CreateRoomFailed -= onFailedToCreate;
        Listener.event_JoinRoomFailed -= onFailedToCreate;

        // Reports whether Photon is now in a room, whatever event ended the wait.
        onComplete(PhotonNetwork.inRoom);

        yield break; //EARLY OUT, Operation complete!
    }

    /// <summary>
    /// Matches only rooms with this platform string and Public privacy, plus the caller's extra
    /// properties, in this platform's lobby with the standard room size.
    /// </summary>
    private IEnumerator JoinRandomRoom_Coroutine(Hashtable desiredRoomProperties, Action<bool> onComplete)
    {
        bool attemptingToJoin = true;
        NetworkListener.ConnectionEvent onCreatedOrJoined = (message) => { attemptingToJoin = false; };
        NetworkListener.ConnectionEvent onFailedToCreateOrJoin = (message) => { attemptingToJoin = false; };

        Listener.event_CreatedRoom += onCreatedOrJoined;
        Listener.event_JoinedRoom += onCreatedOrJoined;
        Listener.event_CreateRoomFailed += onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed += onFailedToCreateOrJoin;

        var expectedRoomProperties = new Hashtable();
        expectedRoomProperties.Add(kRoomPropertyKey_ApplicationPlatform, GetPlatformString());
        expectedRoomProperties.Add(kRoomPropertyKey_Privacy, RoomPrivacy.Public.ToString());
        // The caller's entries are merged into the platform and privacy filter rather than
        // replacing it.
        expectedRoomProperties.Merge(desiredRoomProperties);

        TypedLobby typedLobby = new TypedLobby(GetDesiredLobbyName(), LobbyType.Default);

        //Photon can only join a room after its connection is completely ready
        yield return StartCoroutine(WaitForConnectionReadiness());

        if (Connected)
        {
            if (!PhotonNetwork.JoinRandomRoom(expectedRoomProperties, (byte)GlobalSettings.MaxPlayersInRoom, MatchmakingMode.SerialMatching, typedLobby, string.Empty))
            {
                attemptingToJoin = false;
            }
        }
        else
        {
            attemptingToJoin = false;
        }

        while (attemptingToJoin)
        {
            yield return new WaitForEndOfFrame();
        }

        Listener.event_CreatedRoom -= onCreatedOrJoined;
        Listener.event_JoinedRoom -= onCreatedOrJoined;
        Listener.event_CreateRoomFailed -= onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed -= onFailedToCreateOrJoin;

        onComplete(PhotonNetwork.inRoom);
    }

    /// <summary>
    /// Joins a room by exact name and reports whether Photon ended up in a room.
    /// </summary>
    private IEnumerator JoinRoom_Coroutine(string roomName, Action<bool> onComplete)
    {
        bool attemptingToJoin = true;
        NetworkListener.ConnectionEvent onCreatedOrJoined = (message) => { attemptingToJoin = false; };
        NetworkListener.ConnectionEvent onFailedToCreateOrJoin = (message) => { attemptingToJoin = false; };

        Listener.event_CreatedRoom += onCreatedOrJoined;
        Listener.event_JoinedRoom += onCreatedOrJoined;
        Listener.event_CreateRoomFailed += onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed += onFailedToCreateOrJoin;
        
        UnityEngine.Debug.Log(string.Format("Calling PhotonNetwork.JoinRoom({0})", roomName));

        //Photon can only join a room after its connection is completely ready
        yield return StartCoroutine(WaitForConnectionReadiness());
        UnityEngine.Debug.Log("connected and ready!");
        if (Connected)
        {
            if (!PhotonNetwork.JoinRoom(roomName))
            {
                attemptingToJoin = false;
            }
        }
        else
        {
            attemptingToJoin = false;
        }

        while (attemptingToJoin)
        {
            yield return new WaitForEndOfFrame();
        }

        Listener.event_CreatedRoom -= onCreatedOrJoined;
        Listener.event_JoinedRoom -= onCreatedOrJoined;
        Listener.event_CreateRoomFailed -= onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed -= onFailedToCreateOrJoin;

        onComplete(PhotonNetwork.inRoom);

        yield break; //EARLY OUT, Operation complete!
    }

    /// <summary>
    /// Checks Ready every frame for up to kNetworkConnectionTimeoutSeconds (15 s). A timeout
    /// only logs, so callers check Connected themselves afterwards.
    /// </summary>
    private IEnumerator WaitForConnectionReadiness()
    {
        Timer connectionTimeout = new Timer(kNetworkConnectionTimeoutSeconds);
        while (!Ready && !connectionTimeout.HasElapsed)
        {
            yield return new WaitForEndOfFrame();
        }
        
        // Checked after the loop, so the warning is logged whenever the timer has elapsed, even if
        // readiness came on that same frame.
        if (connectionTimeout.HasElapsed)
        {
            UnityEngine.Debug.LogWarning("ConnectionManager timed out connecting to Photon!");
        }

        yield break;
    }
    #endregion //Private Interface

    #region Private Members
    private NetworkListener m_networkListener;
    /// <summary>
    /// Set by HaltMasterServerConnectionAttempt and cleared when a connection coroutine stops
    /// waiting.
    /// </summary>
    private bool m_haltMasterServerConnectionAttempt;
    /// <summary>
    /// Replaced by the properties passed to room creation; until then it holds the defaults.
    /// </summary>
    private CustomRoomProperties m_customRoomProperties = new CustomRoomProperties();

    /// <summary>
    /// Returns an empty string outside a room, but null when the key is missing or its value is not
    /// a string.
    /// </summary>
    public string GetCustomRoomProperty(string key)
    {
        if (PhotonNetwork.inRoom && PhotonNetwork.room != null)
        {
            object value = null;
            PhotonNetwork.room.customProperties.TryGetValue(key, out value);
            return value as string;
        }
        return string.Empty;
    }
    #endregion //Private Members
}
