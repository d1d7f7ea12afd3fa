using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the objective tests' levels from the game's own components (LevelData, GameManager, the
/// TriggeredAction family, encounters and challenges) and registers them under a level's scene
/// name. Players spawn around (0, 0, 0), or (0, 0, 20) from checkpoint 1, facing +z.
/// </summary>
public static class ObjectiveLevels
{
    // The level being built: what Add makes goes under it, since OnGameStart is broadcast to the
    // LevelData's hierarchy.
    static Transform s_levelRoot;

    static GameplayDatabase Database { get { return ApplicationManager.Instance.GameplayDatabase; } }

    /// <summary>
    /// Registers a level: the start's plain level (placement data, GameManager, floor) with a second
    /// checkpoint 20 m ahead, then what build adds; scene views get their IDs as in the editor.
    /// </summary>
    public static void Register(string sceneName, Action build)
    {
        EngineHost.RegisterScene(sceneName, () =>
        {
            LevelData levelData = Views.BuildLevelScene(sceneName);
            s_levelRoot = levelData.transform;
            LevelData.SpawnPoints checkpoint = new LevelData.SpawnPoints();
            for (int i = 0; i < checkpoint.PlayerSpawnPoints.Length; ++i)
            {
                checkpoint.PlayerSpawnPoints[i] = Point("Checkpoint1Spawn" + i, new Vector3(i * 2.0f - 3.0f, 0.0f, 20.0f));
            }
            GameContent.SetField(levelData, "m_checkpointSpawnPoints", new[] { levelData.GetCheckpointData(0), checkpoint });

            build();

            int sceneViewID = 0;
            foreach (PhotonView view in s_levelRoot.GetComponentsInChildren<PhotonView>(true))
            {
                view.viewID = ++sceneViewID;
            }
        });
    }

    /// <summary>
    /// A level component on its own object; fields are pairs of a field name and its value.
    /// </summary>
    public static T Add<T>(string name, params object[] fields) where T : Component
    {
        return AddAt<T>(name, Vector3.zero, fields);
    }

    public static T AddAt<T>(string name, Vector3 position, params object[] fields) where T : Component
    {
        T component = Point(name, position).gameObject.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            GameContent.SetField(component, (string)fields[i], fields[i + 1]);
        }
        return component;
    }

    /// <summary>
    /// A LevelLoadedAction that runs the actions one after another from the level's start.
    /// </summary>
    public static LevelLoadedAction OnStart(params TriggeredAction[] actions)
    {
        LevelLoadedAction start = Add<LevelLoadedAction>("OnStart");
        Chain(start, actions);
        return start;
    }

    /// <summary>
    /// Links each action to the next; returns the first.
    /// </summary>
    public static TriggeredAction Chain(TriggeredAction first, params TriggeredAction[] actions)
    {
        TriggeredAction previous = first;
        foreach (TriggeredAction action in actions)
        {
            previous.SetNextAction(action);
            previous = action;
        }
        return first;
    }

    public static Transform Point(string name, Vector3 position)
    {
        Transform point = new GameObject(name).transform;
        point.SetParent(s_levelRoot, false);
        point.position = position;
        return point;
    }

    public static T Under<T>(T component, Component parent) where T : Component
    {
        component.transform.SetParent(parent.transform, true);
        return component;
    }

    /// <summary>
    /// A box trigger volume of the given trigger type, 10 m wide, around position.
    /// </summary>
    public static T Volume<T>(string name, Vector3 position, TriggeredAction action) where T : Trigger
    {
        BoxCollider box = AddAt<BoxCollider>(name, position);
        box.size = new Vector3(10.0f, 4.0f, 4.0f);
        box.isTrigger = true;
        T trigger = box.gameObject.AddComponent<T>();
        GameContent.SetField(trigger, "m_action", action);
        return trigger;
    }

    public static Spawner Spawner(string enemyID, Vector3 position)
    {
        return AddAt<Spawner>(enemyID + "Spawner", position, "m_enemyDefinition", Database.Enemies.Find(enemyID));
    }

    /// <summary>
    /// An ad hoc encounter of one group, spawning from a pool of two points 25 m ahead.
    /// </summary>
    public static AdHocEncounter AdHoc(string enemyID, int count)
    {
        AdHocEncounter encounter = Add<AdHocEncounter>("AdHoc" + enemyID);
        Transform pool = Under(Point("Pool", Vector3.zero), encounter);
        Under(Point("PoolPoint0", new Vector3(-2.0f, 0.0f, 25.0f)), pool);
        Under(Point("PoolPoint1", new Vector3(2.0f, 0.0f, 25.0f)), pool);
        SubEncounter group = new SubEncounter();
        group.Data.EnemyDefinition = Database.Enemies.Find(enemyID);
        group.Data.TotalEnemies = count;
        group.Data.DelayBetweenSpawns = 0.1f;
        group.Data.DelayVariation = 0.0f;
        GameContent.SetField(encounter, "m_spawnPool", pool);
        GameContent.SetField(encounter, "m_subEncounters", new List<SubEncounter> { group });
        return encounter;
    }

    /// <summary>
    /// The action that runs a navigation system of one point: a 4 m volume at position, under
    /// parent, with a marker child.
    /// </summary>
    public static NavigationPointAction Navigate(Vector3 position, Component parent)
    {
        BoxCollider pointVolume = Under(AddAt<BoxCollider>("NavigationPoint", position), parent);
        pointVolume.size = new Vector3(4.0f, 4.0f, 4.0f);
        pointVolume.gameObject.AddComponent<PhotonView>();
        NavigationPoint point = pointVolume.gameObject.AddComponent<NavigationPoint>();
        Under(Point("Marker", pointVolume.transform.position), point);
        return Add<NavigationPointAction>("Navigate", "m_navigationPointSystem", Add<NavigationPointSystem>("Navigation", "m_navigationPoints", new[] { point }));
    }

    public static AwardDefinition Award(string id)
    {
        return Database.AwardDefinitionDatabase.Find(id);
    }

    public static CharacterMessageDefinition Message(string id)
    {
        return Database.CharacterMessages.Find(id);
    }

    // The player

    /// <summary>
    /// One step of a fight as a player makes it: the movement key towards the nearest living
    /// enemy, or also breakable, (as the camera sees it) is held, with a light attack once within
    /// reach. False when none is left.
    /// </summary>
    public static bool StrikeNearestEnemy(bool breakables)
    {
        PlayerCharacter player = GameManager.Instance.LocalPlayer;
        BaseEntity enemy = null;
        foreach (BaseEntity entity in GameManager.Instance.Entities)
        {
            if (entity != null && entity.IsAlive && player.IsHostileTowards(entity) && (breakables || entity is GrimmCharacter) && (enemy == null ||
                Vector3.Distance(entity.transform.position, player.transform.position) < Vector3.Distance(enemy.transform.position, player.transform.position)))
            {
                enemy = entity;
            }
        }
        if (enemy == null)
        {
            return false;
        }

        Vector3 toEnemy = enemy.transform.position - player.transform.position;
        string key = KeyTowards(toEnemy);
        GameStart.RunCommand("hold " + key, System.IO.TextWriter.Null);
        GameStart.RunCommand(toEnemy.magnitude > 3.0f ? "wait 0.1" : "press F", System.IO.TextWriter.Null);
        GameStart.RunCommand("release " + key, System.IO.TextWriter.Null);
        GameStart.RunCommand("wait 0.2", System.IO.TextWriter.Null);
        return true;
    }

    /// <summary>
    /// Walks the local player, a movement key at a time, until within a metre of position (on the
    /// ground plane).
    /// </summary>
    public static void WalkTo(Vector3 position)
    {
        for (int steps = 0; steps < 200; ++steps)
        {
            Vector3 toPosition = position - GameManager.Instance.LocalPlayer.transform.position;
            toPosition.y = 0.0f;
            if (toPosition.magnitude < 1.0f)
            {
                return;
            }
            string key = KeyTowards(toPosition);
            GameStart.RunCommand("hold " + key, System.IO.TextWriter.Null);
            GameStart.RunCommand("release " + key, System.IO.TextWriter.Null);
        }
    }

    // The movement key (as the camera sees it) closest to a world direction.
    static string KeyTowards(Vector3 direction)
    {
        Transform camera = Camera.main.transform;
        float forward = Vector3.Dot(direction, camera.forward);
        float right = Vector3.Dot(direction, camera.right);
        return Mathf.Abs(forward) > Mathf.Abs(right) ? (forward > 0.0f ? "W" : "S") : (right > 0.0f ? "D" : "A");
    }

    // The levels

    /// <summary>
    /// Every level of the campaign: victory 1 s after the start, then the next level.
    /// </summary>
    public static void QuickVictory()
    {
        foreach (LevelDefinition level in Database.CampaignDefinitionDatabase.GetDefault().Levels)
        {
            Register(level.SceneName, () => OnStart(Add<VictoryAction>("Victory", "m_delaySeconds", 1.0f), Add<AdvanceLevelAction>("Advance")));
        }
    }

    /// <summary>
    /// A scripted level. From the start: an objective and music. A volume 5 m ahead shows a
    /// navigation point 20 m ahead; reaching it is checkpoint 1 (a retry from there skips the
    /// volume and sets the second objective). A volume at 30 m starts an encounter of two
    /// Beowolves (one for one player); once it is won: an award, a barrier switched off, the
    /// players teleported 50 m ahead, a supply drop there, one of two random titles, victory
    /// and the next level.
    /// </summary>
    public static void Story(string sceneName)
    {
        Register(sceneName, () =>
        {
            NavigationPointAction navigate = Navigate(new Vector3(-3.0f, 0.0f, 20.0f), s_levelRoot);

            NetworkedSwitch barrier = AddAt<NetworkedSwitch>("Barrier", new Vector3(0.0f, 0.0f, 45.0f), "m_initialSwitchState", true);
            barrier.gameObject.AddComponent<PhotonView>();
            Under(Point("BarrierWall", barrier.transform.position), barrier);

            SupplyDropAction supplyDrop = AddAt<SupplyDropAction>("SupplyDrop", new Vector3(0.0f, 0.0f, 55.0f));
            PassThruAction pod = Under(Add<PassThruAction>("Pod"), supplyDrop);
            SupplyDrop crates = Add<SupplyDrop>("Crates", "m_supplyCrate", EntityViews.Prefabs.SupplyCrate, "m_supplyCrateSpecial", EntityViews.Prefabs.SupplyCrateSpecial);
            Under(AddAt<HighlightParent>("CrateSpot0", new Vector3(-2.0f, 0.0f, 55.0f)), crates);
            Under(AddAt<HighlightParent>("CrateSpot1", new Vector3(2.0f, 0.0f, 55.0f)), crates);
            pod.SetNextAction(crates);

            Encounter encounter = Add<Encounter>("Encounter");
            Under(Spawner("Beowolf", new Vector3(-2.0f, 0.0f, 40.0f)), encounter);
            Under(Spawner("Beowolf", new Vector3(2.0f, 0.0f, 40.0f)), encounter);
            Chain(encounter,
                Add<AwardAction>("Award", "m_award", Award("Award_Objective")),
                Add<SwitchAction>("OpenBarrier", "m_switches", new[] { barrier }),
                Add<TeleportPlayersAction>("Teleport", "m_teleportTransforms", new[] { Point("Extraction", new Vector3(0.0f, 0.0f, 50.0f)) }),
                supplyDrop,
                Add<RandomAction>("RandomTitle", "m_actionList", new TriggeredAction[]
                {
                    Add<TitleMessageAction>("TitleA", "m_titleMessage", "区域已肃清", "m_subtitleMessage", string.Empty),
                    Add<TitleMessageAction>("TitleB", "m_titleMessage", "区域已肃清", "m_subtitleMessage", "干得好"),
                }),
                Add<VictoryAction>("Victory", "m_delaySeconds", 1.0f),
                Add<AdvanceLevelAction>("Advance", "m_delaySeconds", 1.0f));
            Volume<SimpleTriggerVolume>("EncounterVolume", new Vector3(0.0f, 0.0f, 30.0f), encounter);

            SetObjectiveAction killObjective = Add<SetObjectiveAction>("Objective2", "m_message", "消灭狼群");
            SimpleTriggerVolume navigationVolume = Volume<SimpleTriggerVolume>("NavigationVolume", new Vector3(0.0f, 0.0f, 5.0f), Chain(
                navigate,
                Add<CheckpointAction>("Checkpoint", "m_index", 1),
                killObjective));
            LevelData.SpawnPoints checkpoint = s_levelRoot.GetComponent<LevelData>().GetCheckpointData(1);
            checkpoint.DisabledObjects = new[] { navigationVolume.gameObject };
            checkpoint.TriggeredActions = new TriggeredAction[] { killObjective };

            OnStart(
                Add<SetObjectiveAction>("Objective", "m_message", "前往哨站"),
                Add<MusicAction>("Music", "m_music", Database.MusicDatabase.Find("Music_Level")));
        });
    }

    /// <summary>
    /// Two waves behind a volume 5 m ahead that needs every player: one Beowolf group from a
    /// spawn pool, then the Beowolves encounter set; then victory and the next level.
    /// </summary>
    public static void Waves(string sceneName)
    {
        Register(sceneName, () =>
        {
            BeginChallengeAction begin = Add<BeginChallengeAction>("Begin");
            Volume<AllPlayerTrigger>("WavesVolume", new Vector3(0.0f, 0.0f, 5.0f), begin);

            WaveDefinition first = Add<WaveDefinition>("Wave1");
            first.Encounters = new EncounterBase[] { AdHoc("Beowolf", 2) };
            first.OnWaveStarted = Add<TitleMessageAction>("Wave1Title", "m_titleMessage", "第一波", "m_subtitleMessage", string.Empty);
            WaveDefinition second = Add<WaveDefinition>("Wave2");
            DynamicEncounter dynamic = AddAt<DynamicEncounter>("Dynamic", new Vector3(0.0f, 0.0f, 25.0f));
            dynamic.PrimaryEncounter = Database.EnemyEncounterSetDatabase.Find("Encounter_Beowolves");
            second.Encounters = new EncounterBase[] { dynamic };

            WaveChallengeAction waves = Add<WaveChallengeAction>("Waves", "m_beginChallengeAction", begin);
            waves.Waves = new[] { first, second };
            waves.ShowProgressBar = true;
            waves.ProgressBarLabel = "防守进度";
            waves.TimeBetweenWavesSeconds = 2.0f;
            waves.Award_WaveComplete = Award("Award_WaveComplete");
            waves.Award_WaveMVP = Award("Award_WaveMVP");

            OnStart(Add<SetObjectiveAction>("Objective", "m_message", "守住营地"), waves, Add<VictoryAction>("Victory"), Add<AdvanceLevelAction>("Advance"));
        });
    }

    /// <summary>
    /// Point defence started by a volume 5 m ahead: a generator 12 m ahead and a substation beside
    /// it, one wave of two Beowolves; losing the generator is a defeat.
    /// </summary>
    public static void PointDefense(string sceneName)
    {
        Prop generator = ObjectiveContent.CreateObjectivePropPrefab(ObjectiveContent.GeneratorName, 3000, 5.0f);
        Prop substation = ObjectiveContent.CreateObjectivePropPrefab(ObjectiveContent.SubstationName, 1500, 5.0f);
        Register(sceneName, () =>
        {
            WaveDefinition wave = Add<WaveDefinition>("Wave");
            wave.Encounters = new EncounterBase[] { AdHoc("Beowolf", 2) };

            PointDefenseChallengeAction defense = Add<PointDefenseChallengeAction>("Defense");
            defense.PrimaryPointEntityPrefab = generator;
            defense.SecondaryPointEntityPrefab = substation;
            defense.GeneratorSpawnPoint = Point("GeneratorPoint", new Vector3(0.0f, 0.0f, 12.0f));
            defense.SubstationSpawnPoints = new[] { Point("SubstationPoint", new Vector3(8.0f, 0.0f, 12.0f)) };
            defense.PointLabel = "发电机";
            defense.GeneratorLowHealthMessage = Message("Msg_Commander_Objective");
            defense.SubstationLowHealthMessage = Message("Msg_Commander_Objective");
            defense.OneSubstationLeftMessage = Message("Msg_Commander_Objective");
            defense.AllSubstationsDestroyedMessage = Message("Msg_Commander_Objective");
            defense.GeneratorUnderAttackAlert = Database.AlertMessages.Find("Alert_GeneratorUnderAttack");
            defense.SubstationUnderAttackAlert = Database.AlertMessages.Find("Alert_SubstationDestroyed");
            defense.Award_FlawlessWave = Award("Award_FlawlessWave");
            defense.Waves = new[] { wave };
            defense.OnDefeat = Add<DefeatAction>("Defeat");

            Volume<SimpleTriggerVolume>("DefenseVolume", new Vector3(0.0f, 0.0f, 5.0f), Chain(
                Add<SetObjectiveAction>("Objective", "m_message", "保护发电机"), defense, Add<VictoryAction>("Victory"), Add<AdvanceLevelAction>("Advance")));
        });
    }

    /// <summary>
    /// Point offence from the start: two crates 10 m ahead and a Creep spawner 30 m ahead that
    /// runs until both crates are broken (a gate over their actions stops it).
    /// </summary>
    public static void PointOffense(string sceneName)
    {
        Register(sceneName, () =>
        {
            Prop[] crates = new Prop[2];
            TriggeredAction[] broken = new TriggeredAction[crates.Length];
            for (int i = 0; i < crates.Length; ++i)
            {
                crates[i] = UnityEngine.Object.Instantiate(EntityViews.Prefabs.Crate, new Vector3(i * 2.0f - 4.0f, 0.0f, 8.0f), Quaternion.identity);
                crates[i].transform.SetParent(s_levelRoot, true);
                broken[i] = Add<PassThruAction>("CrateBroken" + i);
                GameContent.SetField(crates[i], "m_nextAction", broken[i]);
            }

            ContinuousSpawner spawner = Add<ContinuousSpawner>("ContinuousSpawner",
                "m_spawner", Spawner("Creep", new Vector3(0.0f, 0.0f, 30.0f)),
                "m_maxAllowedEntitiesPerPlayer", new[] { 1, 2, 3, 4 },
                "m_spawnInterval", 2.0f);
            Chain(Add<GateAction>("AllCratesBroken", "m_actions", broken),
                Add<SetContinuousSpawnerState>("StopSpawner", "m_continuousSpawners", new[] { spawner }, "m_state", false));

            PointOffenseChallengeAction offense = Add<PointOffenseChallengeAction>("Offense");
            offense.Props = crates;
            offense.ContinuousSpawners = new[] { spawner };
            offense.PropPluralNoun = "箱子";

            OnStart(Add<SetContinuousSpawnerState>("StartSpawner", "m_continuousSpawners", new[] { spawner }), offense, Add<VictoryAction>("Victory"), Add<AdvanceLevelAction>("Advance"));
        });
    }

    /// <summary>
    /// Payload started by a volume 3 m ahead: a cart on a track from 8 m ahead, 10 m on and then
    /// 10 m to the right, fuel at a point beside the start, and a 30 s defeat timer from the first
    /// track point; victory 2 s after delivery.
    /// </summary>
    public static void Payload(string sceneName)
    {
        PayloadCart cart = ObjectiveContent.CreatePayloadCartPrefab();
        Register(sceneName, () =>
        {
            PayloadFuelPoint fuel = AddAt<PayloadFuelPoint>("FuelPoint", new Vector3(-6.0f, 0.0f, 8.0f));
            fuel.gameObject.AddComponent<PhotonView>();
            GameContent.SetField(fuel, "m_fuelObject", Under(Point("Fuel", fuel.transform.position), fuel).gameObject);
            GameContent.SetField(fuel, "m_activatableObject", ObjectiveContent.CreateActivatableObject("FuelPickup", fuel.transform, "拾取燃料"));

            PayloadTrackPoint[] track = new PayloadTrackPoint[3];
            for (int i = 0; i < track.Length; ++i)
            {
                track[i] = AddAt<PayloadTrackPoint>("TrackPoint" + i, new Vector3(i == 2 ? 10.0f : 0.0f, 0.0f, i == 0 ? 8.0f : 18.0f));
                track[i].FuelSpawnPoints = new[] { fuel };
                track[i].FuelSpawnInterval = 1.0f;
            }
            track[0].StartDefeatTimer = true;

            PayloadChallengeAction payload = Add<PayloadChallengeAction>("Payload");
            payload.PayloadCartPrefab = cart;
            payload.TrackPoints = track;
            payload.ForwardSpeed = 4.0f;
            payload.TimeLimitSeconds = 30.0f;
            payload.PickedUpFuelAward = Award("Award_Objective");
            payload.DeliveredFuelAward = Award("Award_Objective");
            payload.OnDefeat = Add<DefeatAction>("Defeat");

            Volume<SimpleTriggerVolume>("PayloadVolume", new Vector3(0.0f, 0.0f, 3.0f), Chain(
                Add<SetObjectiveAction>("Objective", "m_message", "护送货车"), payload,
                Add<SetObjectiveAction>("Delivered", "m_message", "货车已送达"), Add<VictoryAction>("Victory", "m_delaySeconds", 2.0f), Add<AdvanceLevelAction>("Advance")));
        });
    }

    /// <summary>
    /// A Mutant Beowolf boss started by a volume 5 m ahead, spawned 20 m ahead, with four move points
    /// and two taunt tiers (the second from its first wound); a cannon beside the start kills
    /// every enemy when used. Then victory and the next level.
    /// </summary>
    public static void Boss(string sceneName)
    {
        Register(sceneName, () =>
        {
            BossChallengeAction boss = Add<BossChallengeAction>("Boss");
            boss.BossSpawner = Spawner("MutantBeowolf", new Vector3(0.0f, 0.0f, 20.0f));
            boss.MovePoints = new Transform[4];
            for (int i = 0; i < boss.MovePoints.Length; ++i)
            {
                boss.MovePoints[i] = Point("MovePoint" + i, new Vector3(i * 4.0f - 6.0f, 0.0f, 20.0f));
            }
            BossChallengeAction.BossTaunt healthy = new BossChallengeAction.BossTaunt();
            healthy.MinHealthPercentage = 0.99f;
            healthy.TauntMessageActions = new[] { Add<CharacterMessageAction>("Taunt", "m_messages", new[] { Message("Msg_Commander_Objective") }) };
            BossChallengeAction.BossTaunt enraged = new BossChallengeAction.BossTaunt();
            enraged.MinHealthPercentage = 0.0f;
            enraged.TierChangeTriggeredAction = Add<TitleMessageAction>("Enraged", "m_titleMessage", "首领狂暴了", "m_subtitleMessage", string.Empty);
            boss.BossTaunts = new[] { healthy, enraged };

            ActivatableObject cannon = ObjectiveContent.CreateActivatableObject("Cannon", s_levelRoot, "发射");
            cannon.transform.position = new Vector3(-8.0f, 0.0f, 6.0f);
            GameContent.SetField(cannon, "m_triggerdAction", Add<KillAllEnemiesAction>("Fire"));

            Volume<SimpleTriggerVolume>("BossVolume", new Vector3(0.0f, 0.0f, 5.0f), Chain(
                Add<SetObjectiveAction>("Objective", "m_message", "击败首领"), boss, Add<VictoryAction>("Victory"), Add<AdvanceLevelAction>("Advance")));
        });
    }

    /// <summary>
    /// A volume 5 m ahead gives every player the stat of the collector challenge, and the one who
    /// entered it the first revive (a platform achievement).
    /// </summary>
    public static void Stats(string sceneName)
    {
        Register(sceneName, () => Volume<SimpleTriggerVolume>("StatsVolume", new Vector3(0.0f, 0.0f, 5.0f), Chain(
            Add<StatAction>("Artifacts", "m_stat", Database.StatDatabase.Stat_Collected_Ten_Artifacts),
            Add<StatAction>("Revive", "m_stat", Database.StatDatabase.Stat_Revives_Total, "m_activatorOnly", true))));
    }
}
