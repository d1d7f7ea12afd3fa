/*
 * Runs the host side of a level: it loads or reloads levels, spawns each player's character, and
 * tracks the per-level and per-encounter flags and counters behind the achievement statistics.
 * Initialize, OnGameOverVictory and OnCheckGameOver all start the WaitForPlayersToLoadAndStartGame
 * coroutine. That coroutine tears down the previous level, waits for the load state, then starts
 * the join-in-progress timer and the engagement manager. Update then moves each loaded player from
 * character selection to a spawned character, and hooks that character's kill and ability events
 * into the checks below. Victory records the next level in GameData.LastIncompleteLevelID;
 * AdvanceLevel reads that value to choose between the credits and the game-over screen, whose
 * callback loads the next level.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameMode : ApplicationMode
{
    /// <summary>
    /// Seconds after a level finishes loading before late joiners stop appearing at the level spawn
    /// point; Update then spawns them on the first living player instead.
    /// </summary>
    private const float kJoinInProgressCutoffSeconds = 30.0f;
    
    /// <summary>
    /// Number of special kills that must fall inside kAchievementUltimateEnemyKillWindowSeconds for
    /// OnEnemyKilled to add the ultimate statistic.
    /// </summary>
    private const int kUltimateAchievementEnemyKillCount = 10;

    /// <summary>
    /// Each award check below increments its counter first and then compares it against one of
    /// these constants.
    /// </summary>
    private const int kAchievementWaveMVPCount = 5;
    private const int kAchievementFlawlessWaveCount = 5;
    private const int kAchievementArtifactCount = 10;

    /// <summary>
    /// Both windows are measured in Time.time seconds: one for a burst of special kills, the other
    /// from a Deathstalker kill to a taunt.
    /// </summary>
    private const float kAchievementUltimateEnemyKillWindowSeconds = 2.0f;
    private const float kAchievementButterTauntWindowSeconds = 5.0f;

    /// <summary>
    /// Set to null while a level is loading and recreated once loading ends, so Update checks it
    /// for null before calling it.
    /// </summary>
    private EngagementManager m_engagementManager;
    /// <summary>
    /// Holds at most one active challenge; SetupGameChallenge asserts that none is active, and
    /// CompleteGameChallenge, CleanUp and the level-load coroutine clear it.
    /// </summary>
    private GameChallenge m_currentGameChallenge;
    /// <summary>
    /// Null until the first level load finishes, so until then Update never treats a joiner as
    /// late.
    /// </summary>
    private Roost.Timer m_joinInProgressTimer;
    /// <summary>
    /// Set when a payload challenge completes with the achievement time still remaining; read and
    /// cleared at Victory through ValidateEndOfLevelAchievements.
    /// </summary>
    private bool m_didGetPayloadAchievement;
    /// <summary>
    /// Time.time of the most recent Deathstalker kill, compared against the taunt time in
    /// ValidateButterAndButterAchievement.
    /// </summary>
    private float m_timeSecondsWhenKilledDeathstalker;

    public GameMode()
    {
        m_engagementManager = new EngagementManager();
    }

    public GameChallenge GameChallenge
    {
        get { return m_currentGameChallenge; }
    }

    /// <summary>
    /// Picks the level to run and starts loading it, or returns everyone to the lobby when no level
    /// can be resolved.
    /// </summary>
    public override void Initialize(bool hostMigration)
    {
        base.Initialize(hostMigration);
		
		// Records the room's campaign ID so that Victory and OnGameOverVictory can later find the
		// campaign and work out the next level.
		CampaignDefinition campaign = ConnectionManager.Instance.RoomProperties.CampaignDefinition;
		if (campaign != null)
			GameData.CampaignID = campaign.ID;

        // Caches transient player data straight away, so a later OnCheckGameOver restore has a
        // snapshot even before the first level starts.
        ApplicationManager.Instance.CacheTransientGameData();

        ConnectionManager.Instance.RoomProperties.Status = ConnectionManager.GameStatus.InProgress_Joinable_BestCase;
        ConnectionManager.Instance.PublishRoomProperties();

        bool clearCharacterChoices = false;
        LevelDefinition nextLevel = null;
        // After a host migration the room's server level cannot be used, so the new host resumes
        // from the level ID that GameData kept; a normal start takes the server's level and stores
        // its ID for any later migration.
        if (hostMigration)
        {
            nextLevel = GameplayDatabase.LevelDefinitionDatabase.Find(GameData.LastIncompleteLevelID);
        }
        else
        {
            nextLevel = ConnectionManager.Instance.GetServerLevelDefinition();

            if (nextLevel != null)
                GameData.LastIncompleteLevelID = nextLevel.ID;
        }

        if (nextLevel != null)
        {
            // clearCharacterChoices is false here, so players keep their confirmed characters on
            // the first load.
            m_coroutineKeeper.StartCoroutine(WaitForPlayersToLoadAndStartGame(nextLevel, clearCharacterChoices, hostMigration));
        }
        else
        {
            ApplicationManager.Instance.ReturnToLobby();
        }
    }

    /// <summary>
    /// Coroutine that tears down the current level and loads nextLevel, then finishes level setup
    /// once the load state reports done. OnGameOverVictory and OnCheckGameOver pass
    /// clearCharacterChoices as true, which sends every player back through character selection in
    /// Update.
    /// </summary>
    private System.Collections.IEnumerator WaitForPlayersToLoadAndStartGame(LevelDefinition nextLevel, bool clearCharacterChoices, bool hostMigration)
    {
        Roost.Debug.Assert(nextLevel != null);

        // Resetting these flags makes Update treat each player as new, so each is routed to the
        // level intro again and gets a fresh character.
        if (clearCharacterChoices)
        {
            foreach (PlayerData playerData in GameData.Players)
            {
                playerData.WasSentToCharacterSelection = false;
                playerData.CharacterDefinitionChoiceConfirmed = false;
                playerData.ClearKeyData();
            }
        }

        // The engagement manager and the challenge belong to the old level; they are dropped
        // before networked objects are destroyed and rebuilt once the load completes.
        m_engagementManager = null;
        if (m_currentGameChallenge != null)
        {
            m_currentGameChallenge.CleanUp();
            m_currentGameChallenge = null;
        }

        GameData.ResetBetweenLevels();

        // Removes all networked objects, including player characters, before the new level loads.
        PhotonNetwork.DestroyAll();

        ConnectionManager.Instance.RoomProperties.LevelDefinition = nextLevel;
        // The room is marked not joinable for the whole load; UpdateJoinableStatus at the end of
        // the coroutine sets the real status.
        ConnectionManager.Instance.RoomProperties.Status = ConnectionManager.GameStatus.InProgress_NotJoinable;
        ConnectionManager.Instance.PublishRoomProperties();

        GameState_Load newState = null;
        if (hostMigration)
        {
            // A host migration goes through its own load state; both states share the
            // GameState_Load type, whose IsLoading is polled below.
            newState = ApplicationManager.Instance.ChangeGlobalClientState<GameState_HostMigration>(new GameState_HostMigration());
        }
        else
        {
            newState = ApplicationManager.Instance.ChangeGlobalClientState<GameState_Load>(new GameState_Load());
        }
        
        Roost.Debug.Assert(null != newState);

        while (newState.IsLoading)
        {
            yield return new WaitForEndOfFrame();
        }

        // Two extra frames after loading finishes, before level objects receive OnGameStart.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // The 30-second join-in-progress window starts here, at the end of loading, not when the
        // room opened.
        m_joinInProgressTimer = new Roost.Timer(kJoinInProgressCutoffSeconds);

        m_engagementManager = new EngagementManager();

        LevelData.BroadcastMessage("OnGameStart", SendMessageOptions.DontRequireReceiver);

        // When resuming from a checkpoint, the checkpoint's listed objects are disabled and its
        // triggered actions are fired, so the level matches its state at that checkpoint.
        LevelData.SpawnPoints checkpointData = LevelData.GetCheckpointData(GameData.LastCheckpoint);
        if (checkpointData != null)
        {
            foreach (GameObject objectToDisable in checkpointData.DisabledObjects)
            {
                if (objectToDisable != null)
                    objectToDisable.SetActive(false);
            }

            foreach (TriggeredAction triggeredAction in checkpointData.TriggeredActions)
            {
                triggeredAction.Activate(null);
            }
        }
        
        // Caches the freshly reset per-level data so that OnCheckGameOver can restore it if the
        // team wipes.
        ApplicationManager.Instance.CacheTransientGameData();
        UpdateJoinableStatus();
    }

    /// <summary>
    /// Runs every frame on the host. For each connected player whose client has loaded, it either
    /// sends them to character selection or spawns their confirmed character, then ticks the
    /// engagement manager and the active challenge.
    /// </summary>
    public override void Update()
    {
        foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
        {
            PlayerData playerData = GameData.GetPlayerDataFromPhotonPlayer(photonPlayer);
            Roost.Debug.Assert(playerData != null);

            if (playerData.LoadedAndReady)
            {
                // WasSentToCharacterSelection stops a player from being sent to the intro state
                // again on every frame while they are still choosing.
                if (playerData.CharacterDefinitionChoiceConfirmed == false && playerData.WasSentToCharacterSelection == false)
                {
                    playerData.WasSentToCharacterSelection = true;
                    ApplicationManager.Instance.ChangeIndividualClientState(photonPlayer, typeof(GameState_LevelIntro));
                }
                else if (playerData.CharacterDefinitionChoiceConfirmed
                    && playerData.CharacterDefinitionID != string.Empty
                    && playerData.GetPlayerCharacter() == null
                    && playerData.CharacterPhotonViewID == -1)
                {
                    PlayableCharacterDefinition characterDefinition = GameplayDatabase.PlayableCharacters.FindOrGetDefault(playerData.CharacterDefinitionID);
                    Roost.Debug.Assert(characterDefinition != null);
                    Roost.Debug.Assert(characterDefinition.Prefab != null);

                    // The first spawn in a session raises experience and skill points to the
                    // configured starting amounts, using Max so higher values already held are
                    // kept; the Initialized flag stops this from running again.
                    if (!playerData.Transient.Initialized)
                    {
                        Roost.Debug.Assert(!playerData.Transient.Initialized);

                        playerData.Transient.Initialized = true;
                        playerData.Experience = Mathf.Max(playerData.Experience, GlobalSettings.StartingExperience);
                        playerData.SkillPoints = Mathf.Max(playerData.SkillPoints, GlobalSettings.StartingSkillPoints);

                        Roost.Debug.Assert(playerData.Transient.Initialized);
                    }

                    Transform spawnPoint = LevelData.GetPlayerSpawnPoint(GameData.LastCheckpoint, playerData.PlayerIndex);
                    Roost.Debug.Assert(spawnPoint != null);

                    // A late joiner (timer elapsed) appears on the first living teammate, if there
                    // is one. That player is flagged as damaged, which excludes them from the
                    // undamaged-level statistic.
                    if (m_joinInProgressTimer != null && m_joinInProgressTimer.HasElapsed)
                    {
                        PlayerCharacter firstLivingPlayer = GameManager.Instance.GetFirstLivingPlayerCharacter();
                        if (firstLivingPlayer != null)
                        {
                            spawnPoint = firstLivingPlayer.transform;

                            playerData.DidPlayerGetDamagedThisLevel = true;
                        }
                    }

                    // A spawn from any checkpoint other than 0 also disqualifies the
                    // undamaged-level statistic for this level.
                    if (GameData.LastCheckpoint != 0)
                        playerData.DidPlayerGetDamagedThisLevel = true;

                    PlayerCharacter newPlayerCharacter = GameManager.Instance.NetworkInstantiateEntity<PlayerCharacter>(characterDefinition, spawnPoint.position, spawnPoint.rotation);
                    Roost.Debug.Assert(newPlayerCharacter != null);

                    // Each spawned character's death and ability events are routed into this
                    // class; the ability handlers feed the team-attack, taunt and melee/ranged
                    // checks.
                    newPlayerCharacter.event_OnKilled += OnPlayerKilled;

                    newPlayerCharacter.event_OnAbilityActivated += ValidateTeamAttackAchievementsAndUpdateStats;
                    newPlayerCharacter.event_OnAbilityActivated += ValidateButterAndButterAchievement;
                    newPlayerCharacter.event_OnAbilityActivated += CheckForRangedAbilityAndToggleFlags;

                    // Storing the view ID links PlayerData to the character for later lookups such
                    // as GetPlayerDataFromCharacterPhotonViewID and OnPlayerKilled.
                    playerData.CharacterPhotonViewID = newPlayerCharacter.photonView.viewID;
                    GameManager.Instance.TransferCharacterControlToClient(photonPlayer, newPlayerCharacter);

                    ApplicationManager.Instance.ChangeIndividualClientState(photonPlayer, typeof(GameState_Main));

                    // Rechecked after each spawn, so the full-team statistic is considered
                    // whenever a character joins.
                    ValidateFullTeamAchievement();
                }
            }
        }

        if (m_engagementManager != null)
            m_engagementManager.Update();

        if (m_currentGameChallenge != null)
        {
            m_currentGameChallenge.Update();
            ValidatePayloadDeliveryAchievement(m_currentGameChallenge);
        }
    }

    /// <summary>
    /// Adds the full-team statistic to all clients when the maximum number of players are active
    /// and their characters use that many distinct character definitions.
    /// </summary>
    private void ValidateFullTeamAchievement()
    {
        if (ApplicationManager.Instance.Data.ActivePlayerCount < GameData.maxPlayers)
            return;

        // Keys are character definition IDs. The count matches maxPlayers only if every valid
        // player has a spawned character and all their definitions differ; the loop stops at the
        // first player without a character.
        System.Collections.Hashtable characterTable = new System.Collections.Hashtable();
        bool didGetFullTeamAchievement = false;
        foreach (PlayerData validPlayer in ApplicationManager.Instance.Data.ValidPlayers)
        {
            if(validPlayer.GetPlayerCharacter() == null)
                break;

            characterTable.Add(validPlayer.CharacterDefinitionID, null);
        }
        
        if(characterTable.Count == GameData.maxPlayers)
        {
            didGetFullTeamAchievement = true;
        }
        
        if(didGetFullTeamAchievement)
        {
            ApplicationManager.Instance.AddStatForAllClients(Stat.Database.Stat_Full_Team_Matches, 1);
        }
    }

    /// <summary>
    /// Handles an ability activation: when a team attack lands on a Grimm, it credits the setup
    /// player and the finisher, and adds the sister statistic to both when the pair includes the
    /// two character definitions compared below.
    /// </summary>
    private void ValidateTeamAttackAchievementsAndUpdateStats(AbilityData abilityData, BaseEntity target, BaseEntity abilityUser)
    {
        if (abilityData.IsTeamAttack == false)
            return;

        GrimmCharacter targetEntity = target as GrimmCharacter;
        if (targetEntity == null)
            return;

        int teamAttackSetupPhotonViewID = targetEntity.GetTeamAttackSetupPlayerPhotonViewID();
        int teamAttackFinisherPhotonViewID = abilityUser.photonView.viewID;

        // A player who both set up and finished the team attack is not credited.
        if (teamAttackSetupPhotonViewID == teamAttackFinisherPhotonViewID)
            return;

        PlayerData teamAttackSetupPlayer = GameManager.Instance.GameData.GetPlayerDataFromCharacterPhotonViewID(teamAttackSetupPhotonViewID);
        PlayerData teamAttackFinisherPlayer = GameManager.Instance.GameData.GetPlayerDataFromCharacterPhotonViewID(teamAttackFinisherPhotonViewID);

        ApplicationManager.Instance.AddStatForClient(teamAttackSetupPlayer, Stat.Database.Stat_Total_Team_Attack_Setups, 1);
        ApplicationManager.Instance.AddStatForClient(teamAttackFinisherPlayer, Stat.Database.Stat_Total_Team_Attacks, 1);

        // The sister statistic needs one of the pair to use each of the two definitions, in either
        // role.
        bool isRubyPresent = teamAttackSetupPlayer.CharacterDefinitionID == Achievement.Database.Definition_Ruby.ID || teamAttackFinisherPlayer.CharacterDefinitionID == Achievement.Database.Definition_Ruby.ID;
        bool isYangPresent = teamAttackSetupPlayer.CharacterDefinitionID == Achievement.Database.Definition_Yang.ID || teamAttackFinisherPlayer.CharacterDefinitionID == Achievement.Database.Definition_Yang.ID;
        if (isRubyPresent && isYangPresent)
        {
            ApplicationManager.Instance.AddStatForClient(teamAttackSetupPlayer, Stat.Database.Stat_Total_Sister_Team_Attacks, 1);
            ApplicationManager.Instance.AddStatForClient(teamAttackFinisherPlayer, Stat.Database.Stat_Total_Sister_Team_Attacks, 1);
        }
    }

    /// <summary>
    /// Adds the taunt statistic when the ability is the specific taunt and it is used 0 to 5
    /// seconds after the last Deathstalker kill. Example: a kill at 100.0 and a taunt at 103.5
    /// gives 3.5, which is inside the window.
    /// </summary>
    private void ValidateButterAndButterAchievement(AbilityData abilityData, BaseEntity target, BaseEntity abilityUser)
    {
        if (abilityData != Achievement.Database.Ability_Blake_Taunt)
            return;

        PlayerCharacter playerCharacter = abilityUser as PlayerCharacter;
        if (playerCharacter == null)
            return;

        PlayerData playerData = playerCharacter.Data;
        float tauntSecondsSinceKill = Time.time - m_timeSecondsWhenKilledDeathstalker;
        if (tauntSecondsSinceKill >= 0.0f && tauntSecondsSinceKill <= kAchievementButterTauntWindowSeconds)
            ApplicationManager.Instance.AddStatForClient(playerData, Stat.Database.Stat_ButterAndButter, 1);
    }
    
    /// <summary>
    /// Sets the per-level melee or ranged flag that ValidateRangedOnlyAchievement reads at Victory.
    /// </summary>
    private void CheckForRangedAbilityAndToggleFlags(AbilityData abilityData, BaseEntity target, BaseEntity abilityUser)
    {
        PlayerCharacter playerCharacter = abilityUser as PlayerCharacter;
        if (playerCharacter == null)
            return;

        PlayerData playerData = playerCharacter.Data;
        if (abilityData.ComboType == PlayerCharacter.ComboType.Melee)
        {
            // A melee-combo ability with no primary, secondary or tertiary attack does not count
            // as melee use, so it does not break a ranged-only level.
            if(abilityData.PrimaryAttack == null && abilityData.SecondaryAttack == null && abilityData.TertiaryAttack == null)
                return;

            playerData.DidPlayerUseMeleeThisLevel = true;
        }
        else
        {
            playerData.DidPlayerUseRangedThisLevel = true;
        }
    }

    /// <summary>
    /// Called from Victory once per completed level; several of these checks also reset the
    /// per-level flags they read.
    /// </summary>
    private void ValidateEndOfLevelAchievements()
    {
        ValidateNoDamageAchievementAndResetDamageFlag();
        ValidateRangedOnlyAchievement();
        ValidateFourPlayerHighScoreAchievement();
        ValidatePayloadTimerAchievementAndResetFlag();
    }

    /// <summary>
    /// Counts an undamaged level for each player who still has a character and was never flagged as
    /// damaged, then clears the flag for every valid player.
    /// </summary>
    private void ValidateNoDamageAchievementAndResetDamageFlag()
    {
        foreach (PlayerData playerData in ApplicationManager.Instance.Data.ValidPlayers)
        {
            if (playerData.DidPlayerGetDamagedThisLevel == false && playerData.GetPlayerCharacter() != null)
                ApplicationManager.Instance.AddStatForClient(playerData, Stat.Database.Stat_Total_Undamaged_Levels, 1);
            playerData.DidPlayerGetDamagedThisLevel = false;
        }
    }

    /// <summary>
    /// Counts a ranged-only level for players who used ranged but never melee, then clears both
    /// flags for the next level.
    /// </summary>
    private void ValidateRangedOnlyAchievement()
    {
        foreach (PlayerData playerData in ApplicationManager.Instance.Data.ValidPlayers)
        {
            if (playerData.DidPlayerUseMeleeThisLevel == false && playerData.DidPlayerUseRangedThisLevel == true && playerData.GetPlayerCharacter() != null)
                ApplicationManager.Instance.AddStatForClient(playerData, Stat.Database.Stat_RangedOnly, 1);
            playerData.DidPlayerUseMeleeThisLevel = false;
            playerData.DidPlayerUseRangedThisLevel = false;
        }
    }

    /// <summary>
    /// With a full team, gives the top-score statistic to every player tied for the highest score
    /// gained this level. It then moves each player's CurrentLevelScore baseline up to their
    /// TotalScore.
    /// </summary>
    private void ValidateFourPlayerHighScoreAchievement()
    {
        if (ApplicationManager.Instance.Data.ActivePlayerCount < GameData.maxPlayers)
            return;

        List<PlayerData> playerDataWithHighestScore = new List<PlayerData>();
        // Starting at 0 means a level where nobody gained points still awards everyone tied at 0.
        int highestScore = 0;
        foreach (PlayerData playerData in ApplicationManager.Instance.Data.ValidPlayers)
        {
            if (playerData.GetPlayerCharacter() == null)
                return;

            // Score gained this level. Example: TotalScore 500 with CurrentLevelScore 300 gives
            // 200; a second player with 200 is added as a tie, and one with 250 replaces the list.
            int playerScore = playerData.TotalScore - playerData.CurrentLevelScore;
            if (highestScore < playerScore)
            {
                highestScore = playerScore;
                playerDataWithHighestScore.Clear();
                playerDataWithHighestScore.Add(playerData);
            }
            else if (highestScore == playerScore)
            {
                playerDataWithHighestScore.Add(playerData);
            }

            playerData.CurrentLevelScore = playerData.TotalScore;
        }

        foreach (PlayerData playerData in playerDataWithHighestScore)
        {
            ApplicationManager.Instance.AddStatForClient(playerData, Stat.Database.Stat_Total_Four_Player_Top_Scores, 1);
        }
    }

    private void ValidatePayloadTimerAchievementAndResetFlag()
    {
        if (m_didGetPayloadAchievement)
            ApplicationManager.Instance.AddStatForAllClients(Stat.Database.Stat_Payload_Timer, 1);
        m_didGetPayloadAchievement = false;
    }

    /// <summary>
    /// Called from ApplyAward; each check ignores awards other than its own definition.
    /// </summary>
    private void ValidateAwardRelatedAchievements(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        ValidateMutantBeowolfAssistAchievement(awardedPlayer, awardDefinition);
        ValidateDepletedAuraAchievement(awardedPlayer, awardDefinition);
        ValidateCollectedTenArtifactsAchievement(awardedPlayer, awardDefinition);
        ValidateFlawlessWaveAchievement(awardedPlayer, awardDefinition);
        ValidateWaveMVPAchievement(awardedPlayer, awardDefinition);
    }

    private void ValidateMutantBeowolfAssistAchievement(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        if (awardDefinition != Achievement.Database.Definition_BeowolfMutant.AssistAward)
            return;

        ApplicationManager.Instance.AddStatForClient(awardedPlayer, Stat.Database.Stat_Total_Mutant_Beowolf_Assists, 1);
    }

    private void ValidateDepletedAuraAchievement(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        if (awardDefinition != Achievement.Database.Definition_BeowolfMutant.Award ||
            awardedPlayer.GetPlayerCharacter() == null)
            return;

        if (awardedPlayer.GetPlayerCharacter().Stats.ShieldDepleted)
            ApplicationManager.Instance.AddStatForClient(awardedPlayer, Stat.Database.Stat_Total_Depleted_Aura_Mutant_Beowolf_Kills, 1);
    }

    private void SetDeathstalkerKillTimestampForAchievement(BaseEntity enemy)
    {
        Deathstalker deathstalker = enemy as Deathstalker;
        if (deathstalker == null)
            return;

        m_timeSecondsWhenKilledDeathstalker = Time.time;
    }

    /// <summary>
    /// Counts every artifact award per player and per session. The statistic is added each time the
    /// player's count reaches a multiple of ten: at 10, 20, 30 and so on.
    /// </summary>
    private void ValidateCollectedTenArtifactsAchievement(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        if (awardDefinition != Achievement.Database.Definition_Artifact)
            return;

        awardedPlayer.Transient.Artifacts++;
        ApplicationManager.Instance.Data.NumArtifactsThisSession++;

        if (awardedPlayer.Transient.Artifacts % kAchievementArtifactCount == 0)
            ApplicationManager.Instance.AddStatForClient(awardedPlayer, Stat.Database.Stat_Collected_Ten_Artifacts, 1);
    }

    /// <summary>
    /// The per-encounter counter is reset by ClearWaveAchievementStatsForAllPlayers when a
    /// challenge completes. Once it reaches five, the statistic is added on the fifth award and on
    /// each one after it in the same encounter.
    /// </summary>
    private void ValidateFlawlessWaveAchievement(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        if (awardDefinition != Achievement.Database.Definition_FlawlessWave)
            return;

        awardedPlayer.FlawlessWavesThisEncounter++;

        if (awardedPlayer.FlawlessWavesThisEncounter >= kAchievementFlawlessWaveCount)
            ApplicationManager.Instance.AddStatForClient(awardedPlayer, Stat.Database.Stat_Five_Time_Flawless_Waves, 1);
    }

    /// <summary>
    /// Same counting rule as the flawless-wave check: the statistic is added on the fifth MVP award
    /// and on each one after it in the encounter.
    /// </summary>
    private void ValidateWaveMVPAchievement(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        if (awardDefinition != Achievement.Database.Definition_WaveMVP)
            return;

        awardedPlayer.WaveMVPsThisEncounter++;

        if (awardedPlayer.WaveMVPsThisEncounter >= kAchievementWaveMVPCount)
            ApplicationManager.Instance.AddStatForClient(awardedPlayer, Stat.Database.Stat_Five_Time_MVP, 1);
    }

    /// <summary>
    /// Called every frame during a challenge. During a payload challenge with a full team, it adds
    /// the statistic once all valid players have delivered fuel, then clears their flags so the
    /// next frame does not count it again.
    /// </summary>
    private void ValidatePayloadDeliveryAchievement(GameChallenge currentChallenge)
    {
        if (ApplicationManager.Instance.Data.ActivePlayerCount < GameData.maxPlayers || currentChallenge == null)
            return;

        GameChallengePayload gameChallengePayload = currentChallenge as GameChallengePayload;
        if (gameChallengePayload == null)
            return;

        bool didAllPlayersDeliverFuel = true;

        foreach (PlayerData playerData in ApplicationManager.Instance.Data.ValidPlayers)
        {
            if (!playerData.Transient.DidPlayerDeliverFuel)
                didAllPlayersDeliverFuel = false;
        }

        if (didAllPlayersDeliverFuel)
        {   
            ApplicationManager.Instance.AddStatForAllClients(Stat.Database.Stat_All_Players_Delivered_Fuel, 1);

            foreach (PlayerData playerData in ApplicationManager.Instance.Data.ValidPlayers)
            {
                playerData.Transient.DidPlayerDeliverFuel = false;
            }
        }
    }

    private void ClearWaveAchievementStatsForAllPlayers()
    {
        foreach (PlayerData playerData in ApplicationManager.Instance.Data.ValidPlayers)
        {
            playerData.WaveMVPsThisEncounter = 0;
            playerData.FlawlessWavesThisEncounter = 0;
        }
    }

    /// <summary>
    /// Called from CompleteGameChallenge before the challenge is cleaned up, while its remaining
    /// time can still be read.
    /// </summary>
    private void CheckPayloadTimerAchievementRequirements(GameChallenge gameChallenge)
    {
        GameChallengePayload gameChallengePayload = gameChallenge as GameChallengePayload;
        if (gameChallengePayload == null)
            return;

        if (gameChallengePayload.IsAchievementSecondsRemaining)
            m_didGetPayloadAchievement = true;
    }

    /// <summary>
    /// Releases the engagement manager and the active challenge before the base class cleans up.
    /// </summary>
    public override void CleanUp()
    {
        m_engagementManager = null;
        if(m_currentGameChallenge != null)
        {
            m_currentGameChallenge.CleanUp();
            m_currentGameChallenge = null;
        }

        base.CleanUp();
    }

    /// <summary>
    /// Shows the player-died alert, then counts the death against the matching valid player. It
    /// calls GameOver once every valid player is dead.
    /// </summary>
    protected virtual void OnPlayerKilled(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
    {
        GameManager.Instance.ShowTopAlertMessage(UIManager.Instance.UIAlerts.PlayerDied);

        PlayerCharacter victimCharacter = victim as PlayerCharacter;
        if (victimCharacter == null)
            return;

        // The victim's network view ID is matched against the one Update stored when the character
        // was spawned.
        PlayerData playerData = GameManager.Instance.GameData.Players.FirstOrDefault(player => player.ValidPlayer && player.CharacterPhotonViewID == victimCharacter.photonView.viewID);
        if (playerData != null)
            playerData.Transient.Deaths++;
        
        if (AreAllPlayersDead())
            GameOver();
    }

    /// <summary>
    /// Only Grimm characters are hooked: their deaths go to OnEnemyKilled, and any with the AI
    /// component are registered with the engagement manager.
    /// </summary>
    public void OnEntityCreated(BaseEntity entity)
    {
        Roost.Debug.Assert(entity != null);

        if (entity is GrimmCharacter)
        {
            entity.event_OnKilled += OnEnemyKilled;

            RWBYAI ai = entity.GetComponent<RWBYAI>();
            if (ai != null)
                m_engagementManager.OnAICreated(ai);
        }
    }

    /// <summary>
    /// Credits the killing player with a kill, the victim's award and an entry in their kill queue,
    /// and credits each assisting player with an assist and the assist award. Non-player attackers
    /// and assisters get no credit.
    /// </summary>
    protected virtual void OnEnemyKilled(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
    {
        if (victim == null)
            return;
        
        Roost.Debug.Assert(victim.Definition != null);
        PlayerData attackerData = GameManager.Instance.GameData.GetPlayerData(attacker as PlayerCharacter);

        // Recorded for any killer, players or not, so a later taunt by anyone can be measured from
        // this kill.
        SetDeathstalkerKillTimestampForAchievement(victim);

        if (attackerData != null)
        {
            attackerData.Transient.Kills++;

            if (victim.Definition.Award != null)
                GameManager.Instance.ApplyAward(attackerData, victim.Definition.Award, true);

            GrimmCharacter victimGrimmCharacter = victim as GrimmCharacter;
            if (victimGrimmCharacter != null)
                attackerData.EnemyKillQueue.AddEntry(hitInfo, victimGrimmCharacter.EnemyDefinition);

            // Counts special-kill entries in the attacker's queue from the last 2 seconds; 10 or
            // more adds the ultimate statistic on this kill.
            if (attackerData.EnemyKillQueue.GetEnemyCountForKillStatAndWindowSeconds(Stat.Database.Stat_Special_Kills_Total, kAchievementUltimateEnemyKillWindowSeconds) >= kUltimateAchievementEnemyKillCount)
                ApplicationManager.Instance.AddStatForClient(attackerData, Stat.Database.Stat_Ultimate_Achievement, 1);
        }

        foreach (BaseEntity assister in assisters)
        {
            PlayerData assisterData = GameManager.Instance.GameData.GetPlayerData(assister as PlayerCharacter);

            if (assisterData != null)
            {
                assisterData.Transient.Assists++;

                if (victim.Definition.AssistAward != null)
                    GameManager.Instance.ApplyAward(assisterData, victim.Definition.AssistAward, true);
            }
        }
    }

    /// <summary>
    /// Adds the award's personal and teamwork points, runs the award-based achievement checks, then
    /// grants its experience.
    /// </summary>
    public void ApplyAward(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        Roost.Debug.Assert(awardedPlayer != null);
        Roost.Debug.Assert(awardDefinition != null);

        awardedPlayer.Transient.PersonalScore += awardDefinition.Points;
        awardedPlayer.Transient.TeamworkScore += awardDefinition.TeamworkPoints;

        ValidateAwardRelatedAchievements(awardedPlayer, awardDefinition);

        AwardExperience(awardedPlayer, awardDefinition.Experience);
    }

    /// <summary>
    /// Adds experience and converts any levels gained, read from the default progression curve,
    /// into skill points. Example: moving from level 2 to level 4 gives 2 gained levels, 2 skill
    /// points and one LevelUp call.
    /// </summary>
    public void AwardExperience(PlayerData playerData, int experienceReward)
    {
        Roost.Debug.Assert(playerData != null);
        Roost.Debug.Assert(experienceReward >= 0);
        
        ProgressionCurve curve = GameplayDatabase.DefaultProgressionCurve;
        Roost.Debug.Assert(curve != null);

        int oldLevel = curve.GetLevel(playerData.Experience);
        playerData.Experience += experienceReward;
        int newLevel = curve.GetLevel(playerData.Experience);

        int gainedLevels = newLevel - oldLevel;
        if (gainedLevels > 0)
        {
            playerData.SkillPoints += gainedLevels * 1;
            GameManager.Instance.LevelUp(playerData, newLevel - oldLevel);
            
            // Compared against the curve's level value as returned by GetLevel; the statistic is
            // added only on the award that lands exactly on that value.
            if(newLevel == 4)
            {
                GameManager.Instance.AwardStat(playerData, Stat.Database.Stat_Level5_Total, 1);
            }

            // Reaching the curve's maximum level grants one extra skill point plus the
            // per-character and total max-level statistics.
            if (newLevel == curve.MaxLevel)
            {
                playerData.SkillPoints += 1;
                GameManager.Instance.AwardStat(playerData, playerData.GetPlayerCharacter().PlayableCharacterDefinition.Stat_MaxLevel, 1);
                GameManager.Instance.AwardStat(playerData, Stat.Database.Stat_MaxLevel_Total, 1);
            }
        }
    }

    public void SetupGameChallenge(GameChallenge gameChallenge)
    {
        Roost.Debug.Assert(gameChallenge != null);
        Roost.Debug.Assert(m_currentGameChallenge == null);

        m_currentGameChallenge = gameChallenge;
    }

    /// <summary>
    /// Checks the payload timer before the challenge is cleaned up, then resets the per-encounter
    /// wave counters, since wave MVP and flawless counts apply to one challenge.
    /// </summary>
    public void CompleteGameChallenge()
    {
        CheckPayloadTimerAchievementRequirements(m_currentGameChallenge);
        
        m_currentGameChallenge.CleanUp();
        m_currentGameChallenge = null;

        ClearWaveAchievementStatsForAllPlayers();
    }

    /// <summary>
    /// Runs when a level is won. It unlocks the level for all clients, settles the end-of-level
    /// statistics, and stores the next level in LastIncompleteLevelID, with an empty string meaning
    /// the campaign is finished. Nothing is loaded here; AdvanceLevel and OnGameOverVictory act on
    /// the stored ID.
    /// </summary>
    public void Victory()
    {
        CampaignDefinition campaign = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.Find(GameData.CampaignID);
        LevelDefinition currentLevel = ApplicationManager.Instance.GetCurrentLevelDefinition();

        // A missing campaign ID falls back to the default campaign instead of failing.
        if (campaign == null)
        {
            Debug.LogError(string.Format("Could not find campaign with ID '{0}'.  Loading default campaign", GameData.CampaignID));
			campaign = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.GetDefault();
        }

        if (currentLevel != null)
        {
            ApplicationManager.Instance.UnlockLevelForAllClients(currentLevel);
            ValidateEndOfLevelAchievements();

            LevelDefinition nextLevel = campaign.GetNextLevel(currentLevel);

            // No next level means the campaign is complete, so each valid player with a known
            // character gets that character's completion statistic, plus an offline-completion
            // statistic when offline.
            if (nextLevel == null)
            {
                foreach (PlayerData playerData in ApplicationManager.Instance.Data.ValidPlayers)
                {
                    PlayableCharacterDefinition characterDefinition = ApplicationManager.Instance.GameplayDatabase.PlayableCharacters.Find(playerData.CharacterDefinitionID);
                    if (characterDefinition != null)
                    {
                        ApplicationManager.Instance.AddStatForClient(playerData, characterDefinition.Stat_Game_Completed, 1);

                        if (PhotonNetwork.offlineMode)
                            ApplicationManager.Instance.AddStatForClient(playerData, Stat.Database.Stat_Game_Complete_Offline, 1);
                    }
                }

                GameData.LastIncompleteLevelID = string.Empty;

                // For the demo build, continue looping through campaign
                if (GlobalSettings.IsDemoBuild)
                {
                    Roost.Debug.Assert(campaign != null);
                    Roost.Debug.Assert(campaign.GetLevelFromIndex(0) != null);

                    // Demo builds restart at the campaign's first level from checkpoint 0, rather
                    // than leaving the ID empty.
                    GameData.LastCheckpoint = 0;
                    GameData.LastIncompleteLevelID = campaign.GetLevelFromIndex(0).ID;
                }
            }
            else
            {
                // A new level always starts from checkpoint 0.
                GameData.LastCheckpoint = 0;
                GameData.LastIncompleteLevelID = nextLevel.ID;
            }
        }
    }

    /// <summary>
    /// An empty LastIncompleteLevelID, set by Victory at campaign end, leads to the credits;
    /// otherwise it leads to the game-over screen. Both use OnGameOverVictory as their callback.
    /// </summary>
    public void AdvanceLevel()
    {
        GameState_GameOver gameOverState = null;
        if (GameData.LastIncompleteLevelID == string.Empty)
            gameOverState = ApplicationManager.Instance.ChangeGlobalClientState<GameState_EndOfGameCredits>(new GameState_EndOfGameCredits(OnGameOverVictory));
        else
            gameOverState = ApplicationManager.Instance.ChangeGlobalClientState<GameState_GameOver>(new GameState_GameOver(OnGameOverVictory));

        Roost.Debug.Assert(gameOverState != null);
    }

    /// <summary>
    /// Shows the game-over screen after a team wipe; its callback OnCheckGameOver retries the
    /// current level.
    /// </summary>
    public void GameOver()
    {
        GameState_GameOver gameOverState = ApplicationManager.Instance.ChangeGlobalClientState<GameState_GameOver>(new GameState_GameOver(OnCheckGameOver));

        Roost.Debug.Assert(gameOverState != null);
    }

    /// <summary>
    /// Players without a spawned character count as dead, so the check is true when no valid player
    /// has a living character, including when there are none.
    /// </summary>
    protected virtual bool AreAllPlayersDead()
    {
        return GameManager.Instance.GameData.ValidPlayers.All(player => player.GetPlayerCharacter() == null || player.GetPlayerCharacter().IsDead);
    }

    /// <summary>
    /// Loads the level that Victory stored, sending everyone back through character selection. Demo
    /// builds also zero each player's session scores and counts first.
    /// </summary>
    private void OnGameOverVictory()
    {
        if (GlobalSettings.IsDemoBuild)
        {
            foreach (PlayerData playerData in GameData.Players)
            {
                playerData.Transient.PersonalScore = 0;
                playerData.Transient.TeamworkScore = 0;
                playerData.Transient.Kills = 0;
                playerData.Transient.Assists = 0;
                playerData.Transient.Deaths = 0;
            }
        }
        
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        CampaignDefinition campaign = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.Find(GameData.CampaignID);

        if (campaign == null)
        {
            Debug.LogError(string.Format("Could not find campaign with ID '{0}'.  Loading default campaign", GameData.CampaignID));
            campaign = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.GetDefault();
        }

        // The empty ID left at campaign end finds no level, which sends everyone back to the
        // lobby.
        LevelDefinition nextLevelDefinition = GameplayDatabase.LevelDefinitionDatabase.Find(GameData.LastIncompleteLevelID);
        if (nextLevelDefinition != null)
        {
            Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
            bool clearCharacterChoices = true;
            bool hostMigration = false;
            m_coroutineKeeper.StartCoroutine(WaitForPlayersToLoadAndStartGame(nextLevelDefinition, clearCharacterChoices, hostMigration));
        }
        else
        {
            ApplicationManager.Instance.ReturnToLobby();
        }
    }

    /// <summary>
    /// Restores the transient data cached at the last level start or checkpoint, then reloads the
    /// current level; the level resumes from GameData.LastCheckpoint.
    /// </summary>
    private void OnCheckGameOver()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        ApplicationManager.Instance.RestoreFromCachedTransientGameData();

        bool clearCharacterChoices = true;
        bool hostMigration = false;
        m_coroutineKeeper.StartCoroutine(WaitForPlayersToLoadAndStartGame(ApplicationManager.Instance.GetCurrentLevelDefinition(), clearCharacterChoices, hostMigration));
    }

    /// <summary>
    /// Checkpoints only move forward: a lower or repeated index is ignored. A new checkpoint
    /// refreshes the cached restore point and can close the room to joiners.
    /// </summary>
    public void Checkpoint(int index)
    {
        if (GameData.LastCheckpoint < index)
        {
            GameData.LastCheckpoint = index;
            ApplicationManager.Instance.CacheTransientGameData();
            UpdateJoinableStatus();
        }
    }

    /// <summary>
    /// Publishes whether the room can be joined: the level's join category applies only while the
    /// last checkpoint is below the level's cutoff. Example: with a cutoff of 2, checkpoints 0 and
    /// 1 use the category, and 2 or later publishes not joinable.
    /// </summary>
    private void UpdateJoinableStatus()
    {
        LevelDefinition currentLevelDefinition = ApplicationManager.Instance.GetCurrentLevelDefinition();
        Roost.Debug.Assert(currentLevelDefinition != null);

        ConnectionManager.GameStatus status = ConnectionManager.GameStatus.InProgress_NotJoinable;

        if (currentLevelDefinition != null && GameData.LastCheckpoint < currentLevelDefinition.JoinCheckpointCutoff)
        {
            // Any category other than the two joinable ones leaves the status at not joinable.
            switch (currentLevelDefinition.JoinInProgress)
            {
                case LevelDefinition.JoinInProgressCategory.Joinable_BestCase:
                    status = ConnectionManager.GameStatus.InProgress_Joinable_BestCase;
                    break;
                case LevelDefinition.JoinInProgressCategory.Joinable_WorstCase:
                    status = ConnectionManager.GameStatus.InProgress_Joinable_WorstCase;
                    break;
            }
        }

        ConnectionManager.Instance.RoomProperties.Status = status;
        ConnectionManager.Instance.PublishRoomProperties();
    }
}
