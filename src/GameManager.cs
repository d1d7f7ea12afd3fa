/*
 * Runs gameplay for a networked session as a scene singleton: it holds the level data, layer
 * lookups and the live entity list, and passes through to shared services owned by
 * ApplicationManager. Most public methods are senders that call an RPC on one PhotonView with a
 * fixed ID. The matching private [PunRPC] methods run on the receiving peers, turn the string IDs
 * they get back into definitions through GameplayDatabase, and hand them to the current GameState,
 * the camera or the player profile. Awake must run before anything reads LevelData or Entities,
 * and Start assigns the fixed view ID that every peer's RPCs rely on. Spawning allocates a view ID
 * on the caller, buffers the instantiate RPC for other peers and runs the same RPC body locally.
 */
using System;
using UnityEngine;
using Roost;
using System.Collections.Generic;
using System.Linq;
using Debug = Roost.Debug;

public sealed class GameManager : Singleton_MonoBehaviour<GameManager>
{
  /// <summary>
  /// Looks up each layer index by name on every access, so nothing is cached; Unity's NameToLayer
  /// returns -1 for a layer name the project does not define.
  /// </summary>
  public class LayerDefinitions
  {
    public int TerrainLayer { get { return LayerMask.NameToLayer("Terrain"); } }
    public int PlayerLayer  { get { return LayerMask.NameToLayer("Character"); } }
    public int EnemyLayer   { get { return LayerMask.NameToLayer("Enemy"); } }
    public int PhasedLayer  { get { return LayerMask.NameToLayer("Phased"); } }
  }

  /// <summary>
  /// Serializable so the prefab references can be assigned in the inspector; Awake asserts
  /// FXManager is set and then instantiates it.
  /// </summary>
  [Serializable]
  public class Prefabs
  {
    public FXManager       FXManager;
  }

  [SerializeField]
  private Prefabs          m_prefabs = new Prefabs();
  private LayerDefinitions m_layerDefinitions = new LayerDefinitions();
  private LevelData        m_levelData;


  /// <summary>
  /// Raised only through EntityKilled, which passes its arguments through unchanged.
  /// </summary>
  public delegate void KilledEventDelegate(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo);
  public event KilledEventDelegate event_OnEntityKilled;

  public delegate void PlayerCharacterDelegate(PlayerCharacter playerCharacter);
  /// <summary>
  /// Raised by MakeLocalPlayer_RPC after LocalPlayer has been set, and only when the character
  /// lookup succeeds.
  /// </summary>
  public event PlayerCharacterDelegate event_OnLocalPlayerCreated;

  /// <summary>
  /// Start assigns this same constant on every peer, so RPCs sent from one peer reach this
  /// manager's view on the others.
  /// </summary>
  private const int   kGameManagerPhotonView = 99998;
  [SerializeField]
  private PhotonView  m_photonView;


  #region Accessors
  /// <summary>
  /// Set only in MakeLocalPlayer_RPC; it stays null until the server hands a character to this
  /// client.
  /// </summary>
  public PlayerCharacter LocalPlayer { get; private set; }
  public RWBYCamera PlayerCamera { get { return ApplicationManager.Instance.PlayerCamera; } }
  /// <summary>
  /// Created empty in Awake; KillAllEnemies walks it, but nothing in this class adds entries.
  /// </summary>
  public List<BaseEntity> Entities { get; private set; }

  public LayerDefinitions Layers { get { return m_layerDefinitions; } }
  public GameplayDatabase GameplayDatabase { get { return ApplicationManager.Instance.GameplayDatabase; } }
  public LevelData LevelData { get { return m_levelData; } }
  public GameData GameData { get { return ApplicationManager.Instance.Data; } }

  /// <summary>
  /// Both control flags are answered by the current GameState, which must exist when they are read.
  /// </summary>
  public bool AllowPlayerControl { get { Debug.Assert(State != null); return State.AllowPlayerControl(); } }
  public bool AllowEntityControl { get { Debug.Assert(State != null); return State.AllowEntityControl(); } }
  public GameState State { get { return ApplicationManager.Instance.State; } }
  /// <summary>
  /// The `as` cast yields null when the application's mode is not a GameMode; spawning and award
  /// code asserts it is non-null.
  /// </summary>
  public GameMode Mode { get { return ApplicationManager.Instance.Mode as GameMode; } }
  #endregion


  private void Awake()
  {
    // A false result means another instance already holds the singleton, so this one stops before
    // touching shared state.
    if(!InitializeSingletonInstance(this))
    { return; }

    Debug.Assert(m_photonView != null);
    Debug.Assert(m_prefabs.FXManager != null);

    // Takes the first LevelData in the scene and ignores any others; PutCameraInMenuMode depends
    // on this being set.
    m_levelData = FindObjectsOfType<LevelData>().FirstOrDefault();
    Debug.Assert(m_levelData != null);

    Entities = new List<BaseEntity>();

    Util.InstantiatePrefab(m_prefabs.FXManager);
  }


  private void Start()
  {
    // The view is set up first and given the fixed ID afterward, so the constant is the value it
    // ends with.
    Util.SetupPhotonView(this, m_photonView, ViewSynchronization.Unreliable);
    m_photonView.viewID = kGameManagerPhotonView;

    PutCameraInMenuMode();
  }


  /// <summary>
  /// Does not play audio itself; it stores the track ID in GameData, and a null track leaves the
  /// stored ID unchanged.
  /// </summary>
  public void PlayMusic(MusicTrack track)
  {
    Debug.Assert(track != null);

    if(track != null)
    {
      GameData.MusicTrackID = track.ID;
    }
  }

  public void StopMusic()
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);

    // Clears the stored track ID; it asserts server authority, which PlayMusic does not.
    GameData.MusicTrackID = string.Empty;
  }


  /// <summary>
  /// Server-only: hands the network view of the character to the client, then tells only that
  /// client to adopt the character as its local player.
  /// </summary>
  public void TransferCharacterControlToClient(PhotonPlayer client, BaseCharacter character)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(client != null);
    Debug.Assert(character != null);

    UnityEngine.Debug.Log(string.Format("GameManager.TransferCharacterControlToClient(): '{0}' : {1}", client.name, character.photonView.viewID));

    character.PhotonView.TransferOwnership(client);
    m_photonView.RPC("MakeLocalPlayer_RPC", client, character.photonView.viewID);
  }

  [PunRPC]
  private void MakeLocalPlayer_RPC(int playerNetworkViewID)
  { 
    // A second call on the same client trips this assert; on a lookup failure LocalPlayer stays
    // null, the event is not raised and an error is logged.
    Debug.Assert(LocalPlayer == null);
    PlayerCharacter playerCharacter = Util.GetComponentFromPhotonViewID<PlayerCharacter>(playerNetworkViewID);

    if(playerCharacter != null)
    { 
      LocalPlayer = playerCharacter;

      if(event_OnLocalPlayerCreated != null)
      {
        event_OnLocalPlayerCreated(LocalPlayer);
      }
    }
    else
    {
      UnityEngine.Debug.LogError("MakeLocalPlayer failed because we were unable to find a PhotonView with ID: " + playerNetworkViewID);
    }
  }


  /// <summary>
  /// Sends to that one player only; the receiver asserts that it is a client and aborts its current
  /// state.
  /// </summary>
  public void KickPlayer(PhotonPlayer photonPlayer)
  {
    Debug.Assert(photonPlayer != null);
    m_photonView.RPC("KickPlayer_RPC", photonPlayer);
  }

  [PunRPC]
  private void KickPlayer_RPC()
  {
    Debug.Assert(ConnectionManager.Instance.IsClient);
    ApplicationManager.Instance.AbortStateAndRecover(false, true);
  }




  public void PutCameraInMenuMode()
  {
    // SetParent with worldPositionStays false, followed by zeroed local position and rotation,
    // puts the camera exactly on the level's camera start transform.
    Transform cameraStart = m_levelData.GetCameraStart();
    PlayerCamera.transform.SetParent(cameraStart, false);
    PlayerCamera.transform.localPosition = Vector3.zero;
    PlayerCamera.transform.localRotation = Quaternion.identity;
    PlayerCamera.DepthOfField.enabled = true;
  }


  public void ShowTitleMessage(string title, string subtitle)
  {
    // PhotonTargets.All includes the sender, so the caller also shows the message through the same
    // RPC body.
    m_photonView.RPC("ShowTitleMessage_RPC", PhotonTargets.All, title, subtitle);
  }

  [PunRPC]
  private void ShowTitleMessage_RPC(string title, string subtitle)
  {
    Debug.Assert(State != null);
    State.ShowTitleMessage(title, subtitle);
  }


  public void PlaySoundEffect(SoundEffect soundEffect)
  { 
    // A null effect is sent as an empty ID, which the receiver passes to FindOrGetDefault like any
    // other ID.
    m_photonView.RPC("PlaySoundEffect_RPC", PhotonTargets.All, (soundEffect != null) ? soundEffect.ID : string.Empty);
  }

  [PunRPC]
  private void PlaySoundEffect_RPC(string soundEffectID)
  {
    Debug.Assert(State != null);
    State.PlaySoundEffect(GameplayDatabase.SoundEffectDatabase.FindOrGetDefault(soundEffectID));
  }


  public void ShowCharacterMessage(CharacterMessageDefinition characterMessageDefinition, bool interrupt = false, int speakingPlayerPhotonID = -1)
  { 
    // Broadcasts to all peers including the sender; receivers always show the message as
    // non-optional, and -1 is the default speaker ID.
    m_photonView.RPC("ShowCharacterMessage_RPC", PhotonTargets.All, characterMessageDefinition.ID, interrupt, speakingPlayerPhotonID);
  }

  /// <summary>
  /// Shows the message on this peer only, with no RPC, and lets the caller choose whether it is
  /// optional.
  /// </summary>
  public void ShowLocalCharacterMessage(CharacterMessageDefinition characterMessageDefinition, bool interrupt, bool optional, int speakingPlayerPhotonID)
  {
    Debug.Assert(characterMessageDefinition != null);
    State.ShowCharacterMessage(characterMessageDefinition, interrupt, optional, speakingPlayerPhotonID);
  }

  [PunRPC]
  private void ShowCharacterMessage_RPC(string id, bool interrupt, int speakingPlayerPhotonID)
  {
    Debug.Assert(State != null);
    CharacterMessageDefinition characterMessageDefinition = GameplayDatabase.CharacterMessages.FindOrGetDefault(id);
    Debug.Assert(characterMessageDefinition != null);
    State.ShowCharacterMessage(characterMessageDefinition, interrupt, false, speakingPlayerPhotonID);
  }


  public void Debug_SpawnEntity(EntityDefinition entityDefinition, Vector3 position, Quaternion rotation)
  {
    // Any peer may call this; only the master client runs the spawn, through
    // NetworkInstantiateEntity.
    m_photonView.RPC("Debug_SpawnEntity_RPC", PhotonTargets.MasterClient, entityDefinition.ID, position, rotation);
  }

  [PunRPC]
  private void Debug_SpawnEntity_RPC(string entityID, Vector3 position, Quaternion rotation)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);

    EntityDefinition entityDefinition = GameplayDatabase.GetEntityDefinitionByID(entityID);
    Debug.Assert(entityDefinition != null);

    NetworkInstantiateEntity<BaseEntity>(entityDefinition, position, rotation);
  }


  public void ShowTopAlertMessage(AlertMessage alertMessage)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(alertMessage != null);
    // Server-only; receivers use Find, so an alert ID they cannot resolve is skipped without an
    // error.
    m_photonView.RPC("ShowTopAlertMessage_RPC", PhotonTargets.All, alertMessage.ID);
  }

  [PunRPC]
  private void ShowTopAlertMessage_RPC(string alertMessageID)
  {
    Debug.Assert(State != null);
    AlertMessage alertMessageDefinition = GameplayDatabase.AlertMessages.Find(alertMessageID);

    if(alertMessageDefinition != null)
    {
      State.ShowTopAlertMessage(alertMessageDefinition);
    }
  }


  public void CameraShake(Vector3 center, CameraShakeDefinition cameraShakeDefinition)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(cameraShakeDefinition != null);
    // Server-only; each peer shakes its own camera around the same world-space center.
    m_photonView.RPC("CameraShake_RPC", PhotonTargets.All, center, cameraShakeDefinition.ID);
  }

  [PunRPC]
  private void CameraShake_RPC(Vector3 center, string cameraShakeDefinitionID)
  {
    CameraShakeDefinition cameraShakeDefinition = GameplayDatabase.CameraShakeDefinitionDatabase.Find(cameraShakeDefinitionID);
    Debug.Assert(cameraShakeDefinition != null);
    PlayerCamera.Shake(center, cameraShakeDefinition);
  }


  /// <summary>
  /// Example: the caller allocates view ID 1005, other peers get a buffered RPC to build the entity
  /// with 1005, and the caller runs the same RPC body directly, so every copy shares view ID 1005.
  /// The local copy is then looked up by that ID, tagged with it and reported to the mode.
  /// </summary>
  public T NetworkInstantiateEntity<T>(EntityDefinition entityDefinition, Vector3 position, Quaternion rotation) where T : BaseEntity
  {
    Debug.Assert(entityDefinition != null);
    Debug.Assert(Mode != null);

    int networkViewID = PhotonNetwork.AllocateViewID();

    // OthersBuffered excludes the sender, so the local copy is made by the direct call on the next
    // line; buffering also replays the RPC to peers who join later.
    m_photonView.RPC("NetworkInstantiateCharacter_RPC", PhotonTargets.OthersBuffered, networkViewID, entityDefinition.ID, position, rotation);
    NetworkInstantiateCharacter_RPC(networkViewID, entityDefinition.ID, position, rotation);

    T entity = Util.GetComponentFromPhotonViewID<T>(networkViewID);
    Debug.Assert(entity != null);
    entity.photonView.instantiationId = networkViewID;

    Mode.OnEntityCreated(entity);

    return entity;
  }
    

  /// <summary>
  /// Handles any BaseEntity despite its name; it gives the new copy the shared view ID and makes
  /// the master client the owner before initializing it from its definition.
  /// </summary>
  [PunRPC]
  private void NetworkInstantiateCharacter_RPC(int networkID, string id, Vector3 position, Quaternion rotation)
  {
    EntityDefinition entityDefinition = GameplayDatabase.GetEntityDefinitionByID(id);
    Debug.Assert(entityDefinition != null);

    BaseEntity entity = Util.InstantiatePrefab<BaseEntity>(entityDefinition.Prefab, position, rotation);
    entity.photonView.viewID = networkID;
    entity.photonView.instantiationId = networkID;
    entity.photonView.ownerId = PhotonNetwork.masterClient.ID;
    entity.Initialize(entityDefinition);
  }


  public void NetworkDestroyEntity(BaseEntity entity)
  {
    Debug.Assert(entity != null);
    Debug.Assert(ConnectionManager.Instance.IsServer);

    // The view ID is read before Destroy removes the object, because it is still needed to release
    // the ID afterward.
    int photonID = entity.photonView.viewID;
    PhotonNetwork.Destroy(entity.gameObject);
    PhotonNetwork.UnAllocateViewID(photonID);
  }

  public void RevivePlayer(PlayerCharacter player)
  {
    Debug.Assert(player != null);
    // Sends the request to whichever peer owns the character's view.
    m_photonView.RPC("RevivePlayer_RPC", player.photonView.owner, player.photonView.viewID);
  }

  [PunRPC]
  private void RevivePlayer_RPC(int playerCharacterID)
  {
    PlayerCharacter playerCharacter = Util.GetComponentFromPhotonViewID<PlayerCharacter>(playerCharacterID);

    if(playerCharacter != null)
    {
      // Only the owning peer revives, and only while the state is GameState_Main; a peer that does
      // not control the character passes the request on to the owner it sees.
      if(playerCharacter.IsControlledLocally)
      {
        GameState_Main mainState = State as GameState_Main;
        if(mainState != null)
        {
          mainState.RevivePlayer();
        }
      }
      else
      {
        m_photonView.RPC("RevivePlayer_RPC", playerCharacter.photonView.owner, playerCharacterID);
      }
    }
  }


  public PlayerCharacter GetFirstLivingPlayerCharacter()
  {
    // Follows the order of ValidPlayers and returns null when no player has a living character.
    PlayerData player = GameData.ValidPlayers.FirstOrDefault(player => {
      PlayerCharacter playerCharacter = player.GetPlayerCharacter(); 
      return playerCharacter != null && playerCharacter.IsAlive; 
    });

    if(player != null)
    {
      return player.GetPlayerCharacter();
    }

    return null;
  }


  public void LevelUp(PlayerData player, int numLevels)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(player != null);
    Debug.Assert(player.ValidPlayer);

    // When the player has no PhotonPlayer, nothing is sent and the level-up is dropped.
    PhotonPlayer photonPlayer = player.GetPhotonPlayer();

    if(photonPlayer != null)
    {
      m_photonView.RPC("LevelUp_RPC", photonPlayer, numLevels);
    }
  }

  [PunRPC]
  private void LevelUp_RPC(int numLevels)
  {
    Debug.Assert(State != null);
    State.LevelUp(numLevels);
  }


  /// <summary>
  /// Any connected peer may ask; the master client applies the upgrade only if both the player and
  /// the upgrade ID resolve, and otherwise drops the request.
  /// </summary>
  public void AcquireCharacterUpgrade(PlayerData playerData, CharacterUpgrade characterUpgrade)
  {
    Debug.Assert(ConnectionManager.Instance.Connected);
    Debug.Assert(playerData != null);
    Debug.Assert(characterUpgrade != null);
    m_photonView.RPC("AcquireCharacterUpgrade_RPC", PhotonTargets.MasterClient, playerData.PhotonPlayerID, characterUpgrade.ID);
  }

  [PunRPC]
  private void AcquireCharacterUpgrade_RPC(int playerID, string characterUpgradeID)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    PlayerData player = GameData.GetPlayerDataFromPhotonPlayerID(playerID);
    CharacterUpgrade upgrade = GameplayDatabase.CharacterUpgradeDatabase.Find(characterUpgradeID);

    if(player != null && upgrade != null)
    {
      player.AddCharacterUpgrade(upgrade);
    }
  }


  /// <summary>
  /// Routes through the master client, which always applies the award with isPrimaryRecipient set
  /// to true.
  /// </summary>
  public void GrantAwardFromClient(PlayerData awardedPlayer, AwardDefinition awardDefinition)
  {
    Debug.Assert(awardedPlayer != null);
    Debug.Assert(awardDefinition != null);
    m_photonView.RPC("Debug_GrantAward_RPC", PhotonTargets.MasterClient, awardedPlayer.PhotonPlayerID, awardDefinition.ID);
  }


  [PunRPC]
  private void Debug_GrantAward_RPC(int photonPlayerID, string awardDefinitionID)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(Mode != null);

    PlayerData player = GameData.GetPlayerDataFromPhotonPlayerID(photonPlayerID);
    AwardDefinition awardDefinition = GameplayDatabase.AwardDefinitionDatabase.Find(awardDefinitionID);

    if(player != null && awardDefinition != null)
    {
      ApplyAward(player, awardDefinition, true);
    }
  }

  /// <summary>
  /// Example: with three valid players and primaryRecipient being the second player's character,
  /// only the second player gets true; when primaryRecipient is null, every player gets false.
  /// </summary>
  public void ApplyAwardAll(AwardDefinition awardDefinition, PlayerCharacter primaryRecipient = null)
  {
    Debug.Assert(awardDefinition);
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(Mode != null);

    foreach(PlayerData player in GameData.ValidPlayers)
    {
      bool isPrimaryRecipient = primaryRecipient != null && primaryRecipient.Data == player;
      ApplyAward(player, awardDefinition, isPrimaryRecipient);
    }
  }

  /// <summary>
  /// Applies the award's game effect on the server through the mode, then tells only the awarded
  /// player's client to show it through its state.
  /// </summary>
  public void ApplyAward(PlayerData awardedPlayer, AwardDefinition awardDefinition, bool isPrimaryRecipient)
  {
    Debug.Assert(awardedPlayer != null);
    Debug.Assert(awardDefinition != null);
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(Mode != null);

    Mode.ApplyAward(awardedPlayer, awardDefinition);
    m_photonView.RPC("ApplyAward_RPC", awardedPlayer.GetPhotonPlayer(), awardDefinition.ID, isPrimaryRecipient);
  }

  [PunRPC]
  private void ApplyAward_RPC(string awardDefinitionID, bool isPrimaryRecipient)
  {
    AwardDefinition awardDefinition = GameplayDatabase.AwardDefinitionDatabase.Find(awardDefinitionID);

    if(awardDefinition != null)
    {
      State.ApplyAward(awardDefinition, isPrimaryRecipient);
    }
  }


  public void CompleteTeamAttack(PlayerData attackingPlayer, PlayerData setupPlayer)
  {
    Debug.Assert(attackingPlayer != null);
    Debug.Assert(GameplayDatabase.AwardDefinitionDatabase.TeamAttackSetupAward != null);
    Debug.Assert(GameplayDatabase.AwardDefinitionDatabase.TeamAttackExecuteAward != null);

    // The message is picked once on the server, so both players receive the same ID; it stays
    // empty when the attacker has no character or no message is picked.
    string teamAttackMessageID = string.Empty;
    {
      if(attackingPlayer.GetPlayerCharacter() != null)
      {
        CharacterMessageDefinition teamAttackMessage = RandomCharacterMessage.GetRandomCharacterMessage(GameplayDatabase.CharacterMessages.RandomMessage_TeamAttack, attackingPlayer.GetPlayerCharacter().PlayableCharacterDefinition);

        if(teamAttackMessage != null)
        {
          teamAttackMessageID = teamAttackMessage.ID;
        }
      }
    }

    // The setup player is optional, and the attacker is always awarded; both RPCs name the
    // attacker as the speaker of the message.
    if(setupPlayer != null)
    {
      Mode.ApplyAward(setupPlayer, GameplayDatabase.AwardDefinitionDatabase.TeamAttackSetupAward);
      m_photonView.RPC("CompleteTeamAttack_RPC", setupPlayer.GetPhotonPlayer(), teamAttackMessageID, GameplayDatabase.AwardDefinitionDatabase.TeamAttackSetupAward.ID, attackingPlayer.PhotonPlayerID);
    }

    Mode.ApplyAward(attackingPlayer, GameplayDatabase.AwardDefinitionDatabase.TeamAttackExecuteAward);
    m_photonView.RPC("CompleteTeamAttack_RPC", attackingPlayer.GetPhotonPlayer(), teamAttackMessageID, GameplayDatabase.AwardDefinitionDatabase.TeamAttackExecuteAward.ID, attackingPlayer.PhotonPlayerID);
  }

  [PunRPC]
  private void CompleteTeamAttack_RPC(string messageDefinitionID, string awardDefinitionID, int finishingPlayerPhotonID)
  {
    // The received award is always shown as primary, and the message is shown locally as optional
    // without interrupting.
    var awardDefinition = GameplayDatabase.AwardDefinitionDatabase.FindOrGetDefault(awardDefinitionID);
    var messageDefinition = GameplayDatabase.CharacterMessages.FindOrGetDefault(messageDefinitionID);

    if(awardDefinition != null)
    {
      State.ApplyAward(awardDefinition, true);
    }

    if(messageDefinition != null)
    {
      bool interrupt = false;
      bool optional = true;
      ShowLocalCharacterMessage(messageDefinition, interrupt, optional, finishingPlayerPhotonID);
    }
  }


  public void AwardStat(PlayerData awardedPlayer, Stat awardedStat, int amount)
  {
    Debug.Assert(awardedPlayer != null);
    Debug.Assert(ConnectionManager.Instance.IsServer);
    // The amount must be non-negative, and a null stat sends nothing.
    Debug.Assert(amount >= 0);

    if(awardedStat != null)
    {
      m_photonView.RPC("AwardStat_RPC", awardedPlayer.GetPhotonPlayer(), awardedStat.ID, amount);
    }
  }

  [PunRPC]
  private void AwardStat_RPC(string statID, int amount)
  {
    Stat stat = GameplayDatabase.StatDatabase.FindOrGetDefault(statID);

    if(stat != null)
    {
      // The stat is added to the profile on the receiving client, not on the server.
      ApplicationManager.Instance.Profile.AddStat(stat, amount);
    }
  }


  /// <summary>
  /// Only raises the event; with no subscribers it does nothing.
  /// </summary>
  public void EntityKilled(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
  {
    if(event_OnEntityKilled != null)
    {
      event_OnEntityKilled(victim, attacker, assisters, hitInfo);
    }
  }

  public void KillAllEnemies()
  {
    foreach(BaseEntity entity in Entities)
    {
      // Only GrimmCharacter entities are hit, each using the kill-volume hit and naming itself as
      // the attacker.
      if(entity is GrimmCharacter)
      {
        entity.Damage(entity, GameplayDatabase.HitInfo.KillVolumeAttack);
      }
    }
  }


  #region Network Callbacks

  /// <summary>
  /// Photon calls this for observed views; it reads and writes nothing, so this view streams no
  /// state.
  /// </summary>
  private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  { }

  #endregion


}
