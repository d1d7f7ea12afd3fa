using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Roost;
using Debug = Roost.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The persistent application root. It creates the boot objects, owns the session data, profile,
/// input, gameplay database and player camera, runs the current GameState and ApplicationMode every
/// frame, and replicates state changes and GameData over its PhotonView. The server (master client)
/// owns GameData: clients ask it for changes to their PlayerData through RPCs.
/// </summary>
[PersistantSingleton]
public class ApplicationManager : Singleton_MonoBehaviour<ApplicationManager>
{
    /// <summary>
    /// Alternative start-ups, read from the settings key "GameSetup".
    /// </summary>
    public enum GameSetup
    {
        Default,
    }

    #region SerializedFields
    [SerializeField]
    private GameplayDatabase m_gameplayDatabase = null;

    [SerializeField]
    private ConnectionManager m_connectionManagerPrefab = null;

    [SerializeField]
    private UIManager m_uiManagerPrefab = null;

    /// <summary>
    /// An EventSystem with InControlInputModule and InputModuleActionAdapter.
    /// </summary>
    [SerializeField]
    private EventSystem m_eventSystemPrefab = null;

    [SerializeField]
    private WorldUI m_worldUIPrefab = null;

    [SerializeField]
    private MusicManager m_musicManagerPrefab = null;

    /// <summary>
    /// The player camera; its prefab object must be tagged MainCamera.
    /// </summary>
    [SerializeField]
    private RWBYCamera m_playerCameraPrefab = null;

    /// <summary>
    /// Optional: without it there is no debug overlay.
    /// </summary>
    [SerializeField]
    private DebugUI m_debugUIPrefab = null;

    /// <summary>
    /// The scene of the title, main menu and lobby; its LevelDefinition is looked up by this name.
    /// </summary>
    [SerializeField]
    private string m_menuSceneName = string.Empty;
    #endregion

    private const int kApplicationManagerPhotonView = 99999;

    /// <summary>
    /// Quick match tries these room statuses in turn: a lobby first, then games that still take
    /// joiners.
    /// </summary>
    private static readonly ConnectionManager.GameStatus[] kQuickMatchStatuses = new ConnectionManager.GameStatus[]
    {
        ConnectionManager.GameStatus.Lobby,
        ConnectionManager.GameStatus.InProgress_Joinable_BestCase,
        ConnectionManager.GameStatus.InProgress_Joinable_WorstCase,
    };

    private PhotonView m_photonView;
    private GameData m_data;
    private PlayerProfile m_profile;
    private PlayerInputActions m_playerInput;
    private RWBYCamera m_playerCamera;
    private GameState m_state;
    private ApplicationMode m_mode;
    private string m_chatLog = string.Empty;

    private Coroutine m_recoverCoroutine;
    private bool m_isRecovering;
    private bool m_isStartingSession;
    private bool m_isSessionCancelled;

    #region Accessors
    public GameData Data { get { return m_data; } }
    public PlayerProfile Profile { get { return m_profile; } }
    public PlayerInputActions PlayerInput { get { return m_playerInput; } }
    public GameplayDatabase GameplayDatabase { get { return m_gameplayDatabase; } }
    public RWBYCamera PlayerCamera { get { return m_playerCamera; } }
    public GameState State { get { return m_state; } }
    /// <summary>
    /// The running GameMode on the server; null on clients and outside a game.
    /// </summary>
    public ApplicationMode Mode { get { return m_mode; } }
    /// <summary>
    /// Every chat line of the session, one "name: text" per line; never null.
    /// </summary>
    public string ChatLog { get { return m_chatLog; } }
    #endregion


    #region MonoBehaviour
    private void Awake()
    {
        if(!InitializeSingletonInstance(this))
        {
            return;
        }

        Debug.Assert(m_gameplayDatabase != null);
        Debug.Assert(m_connectionManagerPrefab != null);
        Debug.Assert(m_uiManagerPrefab != null);
        Debug.Assert(m_eventSystemPrefab != null);
        Debug.Assert(m_worldUIPrefab != null);
        Debug.Assert(m_musicManagerPrefab != null);
        Debug.Assert(m_playerCameraPrefab != null);
        Debug.Assert(!string.IsNullOrEmpty(m_menuSceneName));

        // Settings first: the debug overlay and Photon read them.
        GlobalSettings.Initialize();
        OnlineManager.SignIn();
        m_gameplayDatabase.Initialize();

        m_data = new GameData();
        m_profile = new PlayerProfile();
        m_playerInput = new PlayerInputActions();

        m_photonView = GetComponent<PhotonView>();
        if(m_photonView == null)
        {
            m_photonView = gameObject.AddComponent<PhotonView>();
        }
        Util.SetupPhotonView(this, m_photonView, ViewSynchronization.Unreliable);
        m_photonView.viewID = kApplicationManagerPhotonView;

        // ConnectionManager comes before the profile is initialised (in Start), which publishes the
        // player's network properties through it.
        Util.InstantiatePrefab(m_connectionManagerPrefab);

        Util.InstantiatePrefab(m_uiManagerPrefab);

        // Panels need an EventSystem.
        EventSystem eventSystem = Util.InstantiatePrefab(m_eventSystemPrefab);
        DontDestroyOnLoad(eventSystem.gameObject);

        Util.InstantiatePrefab(m_worldUIPrefab);

        // MusicManager reads the profile from its first Update, after the profile is initialised in
        // Start.
        Util.InstantiatePrefab(m_musicManagerPrefab);

        // The camera must exist before any scene's GameManager starts.
        m_playerCamera = Util.InstantiatePrefab(m_playerCameraPrefab);

        if(m_debugUIPrefab != null)
        {
            DebugUI debugUI = Util.InstantiatePrefab(m_debugUIPrefab);
            DontDestroyOnLoad(debugUI.gameObject);
        }
    }

    /// <summary>
    /// Runs after every boot object's Awake, so ConnectionManager exists for the profile.
    /// </summary>
    private void Start()
    {
        m_profile.Initialize(OnAchievementUnlocked, m_gameplayDatabase.AchievementDatabase.GetData());
        StartCoroutine(Boot_Coroutine());
    }

    private void Update()
    {
        m_profile.Update();

        if(m_mode != null)
        {
            m_mode.Update();
        }

        if(m_state != null)
        {
            if(m_state.RequireConnectedAndReady() && !ConnectionManager.Instance.Ready)
            {
                AbortStateAndRecover(false, true);
            }

            m_state.Update();
        }
    }

    /// <summary>
    /// Only the server writes; clients take the server's GameData.
    /// </summary>
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        m_data.OnPhotonSerializeView(stream, info);
    }
    #endregion


    #region States
    /// <summary>
    /// Ends the current state and starts newState on this client only.
    /// </summary>
    public void ChangeLocalClientState(GameState newState)
    {
        Debug.Assert(newState != null);

        GameState previousState = m_state;
        if(previousState != null)
        {
            previousState.OnEndState(newState);
        }

        m_state = newState;
        newState.Initialize(previousState);
    }

    /// <summary>
    /// Server: starts newState here and the same state type on every other client.
    /// </summary>
    public T ChangeGlobalClientState<T>(T newState) where T : GameState
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(newState != null);

        ChangeLocalClientState(newState);

        if(PhotonNetwork.inRoom && !PhotonNetwork.offlineMode)
        {
            m_photonView.RPC("ChangeClientState_RPC", PhotonTargets.Others, newState.GetTypeID());
        }

        return newState;
    }

    /// <summary>
    /// Server: starts a state of stateType on one client (which may be this one).
    /// </summary>
    public void ChangeIndividualClientState(PhotonPlayer player, Type stateType)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(player != null);

        int stateTypeID = GameState.GetSerializationTypeID(stateType);
        if(player.ID == PhotonNetwork.player.ID)
        {
            ChangeClientState_RPC(stateTypeID);
        }
        else
        {
            m_photonView.RPC("ChangeClientState_RPC", player, stateTypeID);
        }
    }

    [PunRPC]
    private void ChangeClientState_RPC(int stateTypeID)
    {
        GameState newState = GameState.CreateFromSerializationTypeID(stateTypeID);
        if(newState != null)
        {
            ChangeLocalClientState(newState);
        }
    }

    /// <summary>
    /// Server: replaces the running GameMode with a new one (after a host migration, one that
    /// reloads the level the old host was playing).
    /// </summary>
    public void StartGameMode(bool hostMigration)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        EndMode();
        // Assigned before Initialize, which can end the mode again through ReturnToLobby.
        m_mode = new GameMode();
        m_mode.Initialize(hostMigration);
    }

    /// <summary>
    /// Leaves the session (room and connection) and goes back to the main menu. With
    /// showFiestaOverlay the return-to-shell screen shows meanwhile; shouldReload reloads the menu
    /// scene even when it is the current one. A second call while recovering returns the first.
    /// </summary>
    public Coroutine AbortStateAndRecover(bool shouldReload, bool showFiestaOverlay)
    {
        if(!m_isRecovering)
        {
            m_isRecovering = true;
            m_recoverCoroutine = StartCoroutine(AbortStateAndRecover_Coroutine(shouldReload, showFiestaOverlay));
        }

        return m_recoverCoroutine;
    }

    /// <summary>
    /// Server: ends the game and brings every client back to the lobby in the menu scene.
    /// </summary>
    public void ReturnToLobby()
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        EndMode();

        m_data.ResetBetweenLevels();
        // The next game starts its level from the beginning.
        m_data.LastCheckpoint = 0;

        if(PhotonNetwork.inRoom)
        {
            PhotonNetwork.DestroyAll();
        }

        ConnectionManager.Instance.RoomProperties.Status = ConnectionManager.GameStatus.Lobby;
        ConnectionManager.Instance.PublishRoomProperties();

        SendToAll(ReturnToLobby_RPC, "ReturnToLobby_RPC");
    }

    [PunRPC]
    private void ReturnToLobby_RPC()
    {
        StartCoroutine(ReturnToLobby_Coroutine());
    }
    #endregion


    #region Levels
    public void LoadLevel(LevelDefinition levelDefinition)
    {
        Debug.Assert(levelDefinition != null);
        LoadScene(levelDefinition.SceneName);
    }

    /// <summary>
    /// The LevelDefinition of the scene loaded now.
    /// </summary>
    public LevelDefinition GetCurrentLevelDefinition()
    {
        return m_gameplayDatabase.LevelDefinitionDatabase.FindLevelFromSceneName(SceneManager.GetActiveScene().name);
    }

    public void SignalGameLoadedAndReady()
    {
        int photonPlayerID = PhotonNetwork.player.ID;
        SendToServer(() => SignalGameLoadedAndReady_RPC(photonPlayerID), "SignalGameLoadedAndReady_RPC", photonPlayerID);
    }

    [PunRPC]
    private void SignalGameLoadedAndReady_RPC(int photonPlayerID)
    {
        PlayerData playerData = m_data.GetPlayerDataFromPhotonPlayerID(photonPlayerID);
        if(playerData != null)
        {
            playerData.LoadedAndReady = true;
        }
    }

    /// <summary>
    /// Server: every player's round stats are kept, to be restored when the level is retried.
    /// </summary>
    public void CacheTransientGameData()
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        foreach(PlayerData playerData in m_data.Players)
        {
            playerData.StoredTransient = new PlayerData.TransientData(playerData.Transient);
        }
    }

    public void RestoreFromCachedTransientGameData()
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        foreach(PlayerData playerData in m_data.Players)
        {
            playerData.Transient = new PlayerData.TransientData(playerData.StoredTransient);
        }
    }

    public void UnlockLevelForAllClients(LevelDefinition levelDefinition)
    {
        Debug.Assert(levelDefinition != null);

        string levelID = levelDefinition.ID;
        SendToAll(() => UnlockLevel_RPC(levelID), "UnlockLevel_RPC", levelID);
    }

    [PunRPC]
    private void UnlockLevel_RPC(string levelID)
    {
        LevelDefinition levelDefinition = m_gameplayDatabase.LevelDefinitionDatabase.Find(levelID);
        if(levelDefinition != null)
        {
            m_profile.MarkLevelAsComplete(levelDefinition);
        }
    }
    #endregion


    #region Players
    /// <summary>
    /// Chooses the local player's character; the server takes the experience and upgrades saved for
    /// it in this client's profile.
    /// </summary>
    public void SelectCharacterDefinition(string characterID)
    {
        Debug.Assert(!string.IsNullOrEmpty(characterID));

        PlayerProfile.CharacterData characterData = m_profile.GetCharacterData(characterID);
        Debug.Assert(characterData != null);

        int photonPlayerID = PhotonNetwork.player.ID;
        int experience = characterData.Experience;
        string[] upgradeIDs = characterData.PurchasedUpgrades.ToArray();
        SendToServer(() => SelectCharacterDefinition_RPC(photonPlayerID, characterID, experience, upgradeIDs),
                     "SelectCharacterDefinition_RPC", photonPlayerID, characterID, experience, upgradeIDs);
    }

    /// <summary>
    /// A character another player holds is refused, so every valid player's character differs (the
    /// full-team check in GameMode relies on it), as is a change after the choice was confirmed.
    /// Skill points are those the experience gives, less the upgrades bought again.
    /// </summary>
    [PunRPC]
    private void SelectCharacterDefinition_RPC(int photonPlayerID, string characterID, int experience, string[] upgradeIDs)
    {
        PlayerData playerData = m_data.GetPlayerDataFromPhotonPlayerID(photonPlayerID);
        PlayableCharacterDefinition characterDefinition = m_gameplayDatabase.PlayableCharacters.Find(characterID);
        if(playerData == null || characterDefinition == null || playerData.CharacterDefinitionChoiceConfirmed)
        {
            return;
        }

        if(m_data.ValidPlayers.Any(otherPlayer => otherPlayer != playerData && otherPlayer.CharacterDefinitionID == characterID))
        {
            return;
        }

        playerData.CharacterDefinitionID = characterID;
        playerData.Experience = experience;
        playerData.SkillPoints = m_gameplayDatabase.DefaultProgressionCurve.GetTotalSkillPointsForExperience(experience);
        playerData.ClearCharacterUpgrades();
        foreach(string upgradeID in upgradeIDs)
        {
            CharacterUpgrade upgrade = m_gameplayDatabase.CharacterUpgradeDatabase.Find(upgradeID);
            if(upgrade != null)
            {
                playerData.AddCharacterUpgrade(upgrade);
            }
        }
    }

    public void ConfirmCharacterDefinitionSelection()
    {
        int photonPlayerID = PhotonNetwork.player.ID;
        SendToServer(() => ConfirmCharacterDefinitionSelection_RPC(photonPlayerID), "ConfirmCharacterDefinitionSelection_RPC", photonPlayerID);
    }

    [PunRPC]
    private void ConfirmCharacterDefinitionSelection_RPC(int photonPlayerID)
    {
        PlayerData playerData = m_data.GetPlayerDataFromPhotonPlayerID(photonPlayerID);
        if(playerData != null && !string.IsNullOrEmpty(playerData.CharacterDefinitionID))
        {
            playerData.CharacterDefinitionChoiceConfirmed = true;
        }
    }

    /// <summary>
    /// Removes the upgrades bought for the local player's character from the profile, then selects
    /// the character again so the server gives back their skill points.
    /// </summary>
    public void RefundSelectedCharacterSkillPoints()
    {
        PlayerData localPlayerData = m_data.GetLocalPlayerData();
        if(localPlayerData == null || string.IsNullOrEmpty(localPlayerData.CharacterDefinitionID))
        {
            return;
        }

        PlayerProfile.CharacterData characterData = m_profile.GetCharacterData(localPlayerData.CharacterDefinitionID);
        int refundedPoints = characterData.PurchasedUpgrades
            .Select(upgradeID => m_gameplayDatabase.CharacterUpgradeDatabase.Find(upgradeID))
            .Where(upgrade => upgrade != null)
            .Sum(upgrade => upgrade.SkillPointCost);

        characterData.PurchasedUpgrades.Clear();
        if(refundedPoints > 0)
        {
            m_profile.AddStat(m_gameplayDatabase.StatDatabase.Stat_Refunded_Points, refundedPoints);
        }
        m_profile.SavePlayerProfile();

        SelectCharacterDefinition(localPlayerData.CharacterDefinitionID);
    }

    public void VoteToSkipCredits()
    {
        int photonPlayerID = PhotonNetwork.player.ID;
        SendToServer(() => VoteToSkipCredits_RPC(photonPlayerID), "VoteToSkipCredits_RPC", photonPlayerID);
    }

    [PunRPC]
    private void VoteToSkipCredits_RPC(int photonPlayerID)
    {
        PlayerData playerData = m_data.GetPlayerDataFromPhotonPlayerID(photonPlayerID);
        if(playerData != null)
        {
            playerData.VotedToSkipCredits = true;
        }
    }

    /// <summary>
    /// Server: the stat goes to that player's own profile.
    /// </summary>
    public void AddStatForClient(PlayerData playerData, Stat stat, int amount)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        if(playerData == null || stat == null || playerData.GetPhotonPlayer() == null)
        {
            return;
        }

        GameManager.Instance.AwardStat(playerData, stat, amount);
    }

    public void AddStatForAllClients(Stat stat, int amount)
    {
        foreach(PlayerData playerData in m_data.ValidPlayers)
        {
            AddStatForClient(playerData, stat, amount);
        }
    }

    public void SendChatMessage(string message)
    {
        if(string.IsNullOrEmpty(message))
        {
            return;
        }

        string senderName = OnlineManager.GetLocalUserDisplayName();
        SendToAll(() => ChatMessage_RPC(senderName, message), "ChatMessage_RPC", senderName, message);
    }

    [PunRPC]
    private void ChatMessage_RPC(string senderName, string message)
    {
        m_chatLog += string.Format("{0}: {1}\n", senderName, message);
    }
    #endregion


    #region Sessions
    /// <summary>
    /// Play Offline: a room of its own in Photon's offline mode, then the lobby.
    /// </summary>
    public void StartOfflineSession(Action onFailed)
    {
        if(!m_isStartingSession)
        {
            StartCoroutine(StartSession_Coroutine(false, onFailed));
        }
    }

    /// <summary>
    /// Play Online: connect, join a public room of this version (a lobby, else a game that takes
    /// joiners), or host a new one; onFailed runs when none of that works.
    /// </summary>
    public void StartOnlineSession(Action onFailed)
    {
        if(!m_isStartingSession)
        {
            StartCoroutine(StartSession_Coroutine(true, onFailed));
        }
    }

    /// <summary>
    /// Stops a session start still under way and leaves what it reached.
    /// </summary>
    public void CancelSession()
    {
        if(m_isStartingSession)
        {
            m_isSessionCancelled = true;
            if(!ConnectionManager.Instance.Connected)
            {
                ConnectionManager.Instance.HaltMasterServerConnectionAttempt();
            }
        }
    }

    private ConnectionManager.CustomRoomProperties CreateInitialRoomProperties(bool online)
    {
        CampaignDefinition campaign = m_gameplayDatabase.CampaignDefinitionDatabase.Find(GlobalSettings.DebugCampaignID);
        if(campaign == null)
        {
            campaign = m_gameplayDatabase.CampaignDefinitionDatabase.GetDefault();
        }
        Debug.Assert(campaign != null);

        ConnectionManager.CustomRoomProperties roomProperties = new ConnectionManager.CustomRoomProperties();
        roomProperties.CampaignDefinition = campaign;
        roomProperties.LevelDefinition = (campaign != null) ? campaign.GetLevelFromIndex(GlobalSettings.DebugLevelIndex) : null;
        roomProperties.Privacy = online ? ConnectionManager.RoomPrivacy.Public : ConnectionManager.RoomPrivacy.Private;
        roomProperties.Status = ConnectionManager.GameStatus.Lobby;
        return roomProperties;
    }
    #endregion


    #region Photon callbacks
    private void OnCreatedRoom()
    {
        ReconcilePlayerData();
    }

    private void OnJoinedRoom()
    {
        ReconcilePlayerData();
        CopyRoomPropertiesFromServer();
    }

    private void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        CopyRoomPropertiesFromServer();
    }

    /// <summary>
    /// Server: a player who joins a game in progress is sent to load its level; GameMode takes the
    /// player on from there.
    /// </summary>
    private void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if(!ConnectionManager.Instance.IsServer)
        {
            return;
        }

        ReconcilePlayerData();

        if(m_mode != null && !ConnectionManager.Instance.InPreGameLobby)
        {
            ChangeIndividualClientState(newPlayer, typeof(GameState_Load));
        }
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if(ConnectionManager.Instance.IsServer)
        {
            ReleasePlayerData(m_data.GetPlayerDataFromPhotonPlayerID(otherPlayer.ID));
        }
    }

    /// <summary>
    /// Host migration: the new host takes over the players' data and, in a game, starts a GameMode
    /// that reloads the level the old host was playing. In the lobby nothing more is needed.
    /// </summary>
    private void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if(!ConnectionManager.Instance.IsServer || m_isRecovering)
        {
            return;
        }

        ReconcilePlayerData();

        if(!ConnectionManager.Instance.InPreGameLobby && m_mode == null)
        {
            StartGameMode(true);
        }
    }

    /// <summary>
    /// A connection lost outside the menus ends the session.
    /// </summary>
    private void OnDisconnectedFromPhoton()
    {
        if(!m_isRecovering && !m_isStartingSession && !(m_state is GameState_MainMenu) && !(m_state is GameState_Title))
        {
            AbortStateAndRecover(false, true);
        }
    }
    #endregion


    #region Private
    private IEnumerator Boot_Coroutine()
    {
        yield return StartCoroutine(LoadScene_Coroutine(m_menuSceneName));
        ChangeLocalClientState(new GameState_Title());
    }

    private IEnumerator AbortStateAndRecover_Coroutine(bool shouldReload, bool showFiestaOverlay)
    {
        // Waits a frame, so the state that asked (from its own update) has finished before it ends.
        yield return null;

        EndMode();

        if(showFiestaOverlay)
        {
            bool returnScreenShown = false;
            ChangeLocalClientState(new GameState_ReturnToShell(() => returnScreenShown = true));
            while(!returnScreenShown)
            {
                yield return null;
            }
        }

        yield return StartCoroutine(LeaveNetworkSession_Coroutine());

        m_data = new GameData();
        m_chatLog = string.Empty;

        if(shouldReload || SceneManager.GetActiveScene().name != m_menuSceneName)
        {
            yield return StartCoroutine(LoadScene_Coroutine(m_menuSceneName));
        }

        ChangeLocalClientState(new GameState_MainMenu());

        m_isRecovering = false;
        m_recoverCoroutine = null;
    }

    private IEnumerator StartSession_Coroutine(bool online, Action onFailed)
    {
        m_isStartingSession = true;
        m_isSessionCancelled = false;

        bool inRoom = false;
        if(online)
        {
            if(!ConnectionManager.Instance.Connected)
            {
                bool connecting = true;
                ConnectionManager.Instance.InitializeMasterServerConnection(GlobalSettings.Version, (connected) => connecting = false);
                while(connecting)
                {
                    yield return null;
                }
            }

            foreach(ConnectionManager.GameStatus status in kQuickMatchStatuses)
            {
                if(inRoom || m_isSessionCancelled || !ConnectionManager.Instance.Connected)
                {
                    break;
                }

                Hashtable desiredRoomProperties = new Hashtable();
                desiredRoomProperties[ConnectionManager.kRoomPropertyKey_ApplicationVersion] = GlobalSettings.Version;
                desiredRoomProperties[ConnectionManager.kRoomPropertyKey_GameStatus] = status.ToString();

                bool joining = true;
                ConnectionManager.Instance.InitializeJoinRandomMatch(desiredRoomProperties, (joined) => { inRoom = joined; joining = false; });
                while(joining)
                {
                    yield return null;
                }
            }
        }
        else
        {
            // Offline, Photon counts as connected and creating a room succeeds at once.
            PhotonNetwork.offlineMode = true;
        }

        if(!inRoom && !m_isSessionCancelled && ConnectionManager.Instance.Connected)
        {
            bool creating = true;
            ConnectionManager.Instance.InitializeCreateMatch(CreateInitialRoomProperties(online), (created) => { inRoom = created; creating = false; });
            while(creating)
            {
                yield return null;
            }
        }

        if(!inRoom || m_isSessionCancelled)
        {
            yield return StartCoroutine(LeaveNetworkSession_Coroutine());
            m_isStartingSession = false;

            if(!m_isSessionCancelled && onFailed != null)
            {
                onFailed();
            }
            yield break;
        }

        m_isStartingSession = false;

        ReconcilePlayerData();
        CopyRoomPropertiesFromServer();

        // A player joining a game in progress gets its loading state from the host instead.
        if(m_state is GameState_MainMenu && (ConnectionManager.Instance.IsServer || ConnectionManager.Instance.InPreGameLobby))
        {
            ChangeLocalClientState(new GameState_Lobby());
        }
    }

    /// <summary>
    /// Leaves the room, then Photon's offline mode or the connection.
    /// </summary>
    private IEnumerator LeaveNetworkSession_Coroutine()
    {
        Timer timeout = new Timer(ConnectionManager.kNetworkConnectionTimeoutSeconds);

        // A level load that was cut short may have held Photon's messages back.
        ConnectionManager.Instance.IsRunningMessageQueue = true;

        if(PhotonNetwork.inRoom)
        {
            ConnectionManager.Instance.LeaveRoom();
            while(PhotonNetwork.inRoom && !timeout.HasElapsed)
            {
                yield return null;
            }
        }

        if(PhotonNetwork.offlineMode)
        {
            PhotonNetwork.offlineMode = false;
        }
        else if(ConnectionManager.Instance.Connected)
        {
            bool disconnecting = true;
            ConnectionManager.Instance.Disconnect(() => disconnecting = false);
            while(disconnecting)
            {
                yield return null;
            }
        }
    }

    private IEnumerator ReturnToLobby_Coroutine()
    {
        yield return StartCoroutine(LoadScene_Coroutine(m_menuSceneName));
        ChangeLocalClientState(new GameState_Lobby());
    }

    private IEnumerator LoadScene_Coroutine(string sceneName)
    {
        LoadScene(sceneName);

        // The load happens at the end of the frame; its objects have started by the next Update.
        do
        {
            yield return null;
        }
        while(SceneManager.GetActiveScene().name != sceneName);
    }

    private void LoadScene(string sceneName)
    {
        // The camera may hang under the old scene's camera start; it is taken out first so the
        // unload does not destroy it.
        if(m_playerCamera != null)
        {
            m_playerCamera.Reset();
            DontDestroyOnLoad(m_playerCamera.gameObject);
        }

        SceneManager.LoadScene(sceneName);
    }

    private void EndMode()
    {
        if(m_mode != null)
        {
            ApplicationMode mode = m_mode;
            m_mode = null;
            mode.CleanUp();
        }
    }

    /// <summary>
    /// Server: frees the data of players who have left and gives a free PlayerData slot to every
    /// player in the room who has none.
    /// </summary>
    private void ReconcilePlayerData()
    {
        if(!PhotonNetwork.inRoom || !ConnectionManager.Instance.IsServer)
        {
            return;
        }

        foreach(PlayerData playerData in m_data.Players.ToArray())
        {
            if(playerData.ValidPlayer && playerData.GetPhotonPlayer() == null)
            {
                ReleasePlayerData(playerData);
            }
        }

        foreach(PhotonPlayer photonPlayer in PhotonNetwork.playerList)
        {
            if(m_data.GetPlayerDataFromPhotonPlayer(photonPlayer) != null)
            {
                continue;
            }

            PlayerData playerData = m_data.GetFirstUnallocatedPlayerData();
            if(playerData == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("No free player slot for player {0}.", photonPlayer.ID));
                continue;
            }

            playerData.PhotonPlayerID = photonPlayer.ID;
            playerData.ValidPlayer = true;
            playerData.ClearKeyData();
            playerData.ClearCharacterUpgrades();
        }
    }

    /// <summary>
    /// Server: the player's character leaves with the player and the slot is freed.
    /// </summary>
    private void ReleasePlayerData(PlayerData playerData)
    {
        if(playerData == null || !playerData.ValidPlayer)
        {
            return;
        }

        PlayerCharacter playerCharacter = playerData.GetPlayerCharacter();
        if(playerCharacter != null && GameManager.Instance != null)
        {
            GameManager.Instance.NetworkDestroyEntity(playerCharacter);
        }

        m_data.ResetPlayerData(playerData);
    }

    /// <summary>
    /// Clients keep a copy of the room properties the server published (privacy, level, status).
    /// </summary>
    private void CopyRoomPropertiesFromServer()
    {
        if(PhotonNetwork.inRoom && PhotonNetwork.room != null && !ConnectionManager.Instance.IsServer)
        {
            ConnectionManager.Instance.RoomProperties.SetCustomRoomProperties(PhotonNetwork.room.customProperties);
        }
    }

    private void OnAchievementUnlocked(Achievement achievement)
    {
        if(m_state != null)
        {
            m_state.UnlockAchievement(achievement);
        }
    }

    /// <summary>
    /// On the server the change is made here at once; a client sends it to the server.
    /// </summary>
    private void SendToServer(Action onServer, string rpcName, params object[] parameters)
    {
        if(ConnectionManager.Instance.IsServer)
        {
            onServer();
        }
        else
        {
            m_photonView.RPC(rpcName, PhotonTargets.MasterClient, parameters);
        }
    }

    /// <summary>
    /// Runs on every client in an online room; otherwise (offline, or no room) only here.
    /// </summary>
    private void SendToAll(Action onThisClient, string rpcName, params object[] parameters)
    {
        if(PhotonNetwork.inRoom && !PhotonNetwork.offlineMode)
        {
            m_photonView.RPC(rpcName, PhotonTargets.All, parameters);
        }
        else
        {
            onThisClient();
        }
    }
    #endregion
}
