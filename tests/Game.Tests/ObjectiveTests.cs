/*
 * Plays each objective type and each way a level can end, on levels that ObjectiveLevels builds
 * and registers before the game starts. Play boots to the main menu, registers the levels, starts
 * an offline game and, through EnterLevel, reaches play as Ruby. The tests then move the player
 * with WalkTo, key presses and strikes, step the engine, and check the visible UI, GameData and
 * the application state. GameData.LastIncompleteLevelID shows how a level ended: "Level_02" after
 * a win on the first level and "Level_01" after a defeat that retries it. The rule tests at the
 * end call a static method directly, or set a remote player's data where that player's RPC would
 * set it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Objectives (waves, point defence and offence, payload, bosses, checkpoints) and the end of a
/// level (victory, defeat and retry, credits, stats and achievements), each played from its start on
/// levels built from the game's own components (ObjectiveLevels).
/// </summary>
public class ObjectiveTests : GameTest
{
    /// <summary>
    /// Reads ApplicationManager.Instance on every access, so after Restart it returns the new
    /// instance and not the one from before.
    /// </summary>
    static ApplicationManager App { get { return ApplicationManager.Instance; } }
    /// <summary>
    /// Goes through the instance on each read, like App, so it never keeps a GameData from an
    /// earlier boot.
    /// </summary>
    static GameData Data { get { return ApplicationManager.Instance.Data; } }

    [Fact]
    public void ScriptedLevelRunsFromItsStartThroughItsTriggersToTheNextLevel()
    {
        // The story level puts its first objective text and its level music in place as soon as
        // play begins, and the navigation marker starts hidden.
        Play(() => ObjectiveLevels.Story("Level01"));
        Assert.Contains("前往哨站", VisibleUI());
        Assert.Equal("Music_Level", Data.MusicTrackID);
        GameObject marker = LevelObject("NavigationPoint/Marker");
        Assert.False(marker.activeSelf);

        // Walking into the first volume at z 5 turns the marker on after a single engine step.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        EngineHost.Step();
        Assert.True(marker.activeSelf);
        // Reaching z 20 hides the marker again and records checkpoint 1, and the next objective
        // text appears; two frames pass before the check.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 20.0f));
        EngineHost.RunFrames(2);
        Assert.False(marker.activeSelf);
        Assert.Equal(1, Data.LastCheckpoint);
        Assert.Contains("消灭狼群", VisibleUI());

        // Walking to z 30 starts the encounter: within 2 s exactly one Grimm enemy exists.
        ObjectiveLevels.WalkTo(new Vector3(0.0f, 0.0f, 30.0f));
        RunUntil(() => GameManager.Instance.Entities.OfType<GrimmCharacter>().Any(), 2f);
        Assert.Single(GameManager.Instance.Entities.OfType<GrimmCharacter>());
        // Strikes the nearest enemy each frame until StrikeNearestEnemy returns false, with crates
        // excluded, so the area is clear before the completion text is checked.
        RunUntil(() => !ObjectiveLevels.StrikeNearestEnemy(false), 30f);
        RunUntil(() => VisibleUI().Contains("区域已肃清"), 5f);
        Assert.Contains("目标完成", VisibleUI());
        // Clearing the encounter turns the barrier wall off and leaves the local player beyond z
        // 49; two props then appear.
        Assert.False(LevelObject("Barrier/BarrierWall").activeSelf);
        Assert.True(GameManager.Instance.LocalPlayer.transform.position.z > 49.0f);
        RunUntil(() => GameManager.Instance.Entities.OfType<Prop>().Count() == 2, 2f);

        // The win leads to game over, records Level_02 as the level still to play, and moves on to
        // Level_02's intro within 15 s.
        RunUntil(() => App.State is GameState_GameOver, 3f);
        Assert.Equal("Level_02", Data.LastIncompleteLevelID);
        RunUntil(() => App.State is GameState_LevelIntro, 15f);
        Assert.Equal("Level_02", App.GetCurrentLevelDefinition().ID);
    }

    [Fact]
    public void NavigationPointSwitchedOnAsItsNavigationStartsShowsItsMarker()
    {
        Play(() => ObjectiveLevels.Register("Level01", () =>
        {
            // The switch gets a PhotonView because the shown setup adds one before the switch is
            // wired into any action.
            NetworkedSwitch route = ObjectiveLevels.Add<NetworkedSwitch>("Route");
            route.gameObject.AddComponent<PhotonView>();
            // The volume at z 5 runs two chained actions: first it switches the route on, then it
            // starts navigation to a point that is parented to that same switch.
            ObjectiveLevels.Volume<SimpleTriggerVolume>("RouteVolume", new Vector3(0.0f, 0.0f, 5.0f), ObjectiveLevels.Chain(
                ObjectiveLevels.Add<SwitchAction>("ShowRoute", "m_switches", new[] { route }),
                ObjectiveLevels.Navigate(new Vector3(-3.0f, 0.0f, 20.0f), route)));
        }));
        // The marker sits under the switch, so activeInHierarchy is checked rather than
        // activeSelf: the marker only counts as shown once its parents are active too.
        GameObject marker = LevelObject("Route/NavigationPoint/Marker");

        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        EngineHost.RunFrames(2);
        Assert.True(marker.activeInHierarchy);
    }

    [Fact]
    public void WavesStartWhenEveryPlayerIsInAndEndWithTheLastWave()
    {
        // With nobody inside the wave volume, 2 s pass and no Grimm enemy spawns.
        Play(() => ObjectiveLevels.Waves("Level01"));
        EngineHost.RunSeconds(2f);
        Assert.Empty(GameManager.Instance.Entities.OfType<GrimmCharacter>());

        // Entering the volume starts wave 1 of 2. The player fights until the wave is complete,
        // wave 2 follows within 3 s, and the win clears the mode's GameChallenge.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        RunUntil(() => VisibleUI().Contains("第一波"), 1f);
        Assert.Contains("波数 1 / 2", VisibleUI());
        FightUntil(() => VisibleUI().Contains("波次完成"));
        RunUntil(() => VisibleUI().Contains("波数 2 / 2"), 3f);
        FightUntil(() => App.State is GameState_GameOver);
        Assert.Null(((GameMode)App.Mode).GameChallenge);
        Assert.Equal("Level_02", Data.LastIncompleteLevelID);
    }

    [Fact]
    public void PointDefenceIsWonWhileTheGeneratorStands()
    {
        // Entering the volume at z 5 shows the objective to protect the generator. That word also
        // appears in the objective bar's label, and two props are counted.
        Play(() => ObjectiveLevels.PointDefense("Level01"));
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        EngineHost.Step();
        Assert.Contains("保护发电机", VisibleUI());
        Assert.Contains("发电机", Data.ObjectiveBarLabel);
        Assert.Equal(2, GameManager.Instance.Entities.OfType<Prop>().Count());

        // Striking enemies until game over wins the level, so the generator outlasts the attack.
        FightUntil(() => App.State is GameState_GameOver);
        Assert.Equal("Level_02", Data.LastIncompleteLevelID);
    }

    [Fact]
    public void LosingTheGeneratorIsADefeatThatRetriesTheLevel()
    {
        Play(() => ObjectiveLevels.PointDefense("Level01"));
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        // The player walks back to z 0 after triggering the defence, so nothing fights the enemies
        // while the generator is attacked.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 0.0f));
        // The generator is picked out from the props by its name prefix from ObjectiveContent.
        Prop generator = GameManager.Instance.Entities.OfType<Prop>().First(prop => prop.name.StartsWith(ObjectiveContent.GeneratorName));

        RunUntil(() => generator.IsDead, 30f);
        Assert.True(App.State is GameState_GameOver);
        // A KO that reaches this client on the defeat screen is no longer the level's to handle.
        PlayerCharacter player = GameManager.Instance.LocalPlayer;
        // Reports the local player's own KO from a kill volume, with no other players in the
        // array, after the defeat has already begun. The retry must still be Level_01.
        player.Die(player.photonView.viewID, new int[0], "Hit_KillVolume");
        Assert.Equal("Level_01", Data.LastIncompleteLevelID);
        RunUntil(() => App.State is GameState_LevelIntro, 15f);
        Assert.Equal("Level_01", App.GetCurrentLevelDefinition().ID);
    }

    [Fact]
    public void PointOffenceNeedsEveryCrateBrokenThenTheSpawnedEnemiesDefeated()
    {
        // The crate count reads 2 of 2 from the start, and creeps appear within 3 s.
        Play(() => ObjectiveLevels.PointOffense("Level01"));
        Assert.Contains("2 of 2 箱子 remaining", VisibleUI());
        RunUntil(() => GameManager.Instance.Entities.OfType<Creep>().Any(), 3f);

        // Passing true also strikes breakables, so the crates get broken. Once every prop is dead
        // the remaining enemies still have to be defeated before game over.
        FightUntil(() => GameManager.Instance.Entities.OfType<Prop>().All(crate => crate.IsDead), true);
        Assert.Contains("Eliminate the remaining enemies!", VisibleUI());
        FightUntil(() => App.State is GameState_GameOver);
        Assert.Equal("Level_02", Data.LastIncompleteLevelID);
    }

    [Fact]
    public void PayloadCartRunsOnDeliveredFuelToTheEndOfItsTrack()
    {
        Play(() => ObjectiveLevels.Payload("Level01"));
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        // Entering the volume at z 5 shows the fuel pickup prompt, an empty fuel gauge and the
        // countdown. The cart's moving audio is off and its stationary audio is on while it stands
        // still.
        RunUntil(() => VisibleUI().Contains("拾取燃料"), 2f);
        Assert.Contains("燃料：EMPTY", VisibleUI());
        Assert.Contains("爆炸倒计时", VisibleUI());
        PayloadCart cart = GameManager.Instance.Entities.OfType<PayloadCart>().Single();
        AudioSource moving = cart.transform.Find("MovingAudio").GetComponent<AudioSource>();
        Assert.False(moving.enabled);
        Assert.True(cart.transform.Find("StationaryAudio").GetComponent<AudioSource>().enabled);

        // The fuel lies at (-6, 0, 8): pressing E there gives the local player one fuel. At (-2,
        // 0, 8), beside the cart, pressing E puts it in and returns the count to 0.
        ObjectiveLevels.WalkTo(new Vector3(-6.0f, 0.0f, 8.0f));
        Press(KeyCode.E);
        Assert.Equal(1, Data.GetLocalPlayerData().FuelCount);
        ObjectiveLevels.WalkTo(new Vector3(-2.0f, 0.0f, 8.0f));
        Assert.Contains("放入燃料", VisibleUI());
        Press(KeyCode.E);
        Assert.Equal(0, Data.GetLocalPlayerData().FuelCount);

        // Past the turn, each wheel still spins on its own axle, across the cart.
        RunUntil(() => cart.transform.position.x > 5.0f, 6f);
        // Once the cart is past x 5 its moving audio is on. The first wheel's right axis lines up
        // with the cart's right, and the side wheel's up axis lines up with the cart's left, each
        // within 1 degree.
        Assert.True(moving.enabled);
        Assert.True(Vector3.Angle(cart.transform.right, cart.transform.Find("Wheel").right) < 1.0f);
        Assert.True(Vector3.Angle(-cart.transform.right, cart.transform.Find("SideWheel").up) < 1.0f);
        RunUntil(() => VisibleUI().Contains("货车已送达"), 8f);
        // After delivery the progress label is gone, and game over with Level_02 recorded follows
        // within 3 s.
        Assert.DoesNotContain("进度", VisibleUI());
        RunUntil(() => App.State is GameState_GameOver, 3f);
        Assert.Equal("Level_02", Data.LastIncompleteLevelID);
    }

    [Fact]
    public void PayloadTimerRunningOutIsADefeat()
    {
        Play(() => ObjectiveLevels.Payload("Level01"));
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        // After 29 s the level is still being played, and defeat comes within 2 s more. The timer
        // therefore runs out between 29 and 31 s after the trigger, and a defeat keeps Level_01.
        EngineHost.RunSeconds(29f);
        Assert.True(App.State is GameState_Main);

        RunUntil(() => App.State is GameState_GameOver, 2f);
        Assert.Equal("Level_01", Data.LastIncompleteLevelID);
    }

    [Fact]
    public void BossFightChangesTauntTierWithItsHealthAndEndsWithTheBoss()
    {
        Play(() => ObjectiveLevels.Boss("Level01"));
        // Walking to z 6 brings in the boss: its name and the objective text show within 2 s, and
        // a further line naming a commander shows within 3 s.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 6.0f));
        RunUntil(() => VisibleUI().Contains("MutantBeowolf"), 2f);
        Assert.Contains("击败首领", VisibleUI());
        RunUntil(() => VisibleUI().Contains("指挥官"), 3f);

        // The boss stays alive when its enraged text appears. An interaction with E at (-8, 0, 6)
        // then finishes the fight, and the boss is dead when game over comes.
        FightUntil(() => VisibleUI().Contains("首领狂暴了"));
        Assert.True(GameManager.Instance.Entities.OfType<MutantBeowolf>().Single().IsAlive);
        ObjectiveLevels.WalkTo(new Vector3(-8.0f, 0.0f, 6.0f));
        Press(KeyCode.E);
        RunUntil(() => App.State is GameState_GameOver, 3f);
        Assert.True(GameManager.Instance.Entities.OfType<MutantBeowolf>().Single().IsDead);
        Assert.Equal("Level_02", Data.LastIncompleteLevelID);
    }

    [Fact]
    public void DefeatAfterACheckpointRetriesFromItWithTheScoresCachedThere()
    {
        Play(() => ObjectiveLevels.Story("Level01"));
        // The player crosses the checkpoint at z 20 and then walks to z 36, which ends in one
        // death and a defeat within 30 s. The score screen follows.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 20.0f));
        ObjectiveLevels.WalkTo(new Vector3(0.0f, 0.0f, 36.0f));
        RunUntil(() => App.State is GameState_GameOver, 30f);
        Assert.Equal(1, Data.GetLocalPlayerData().Transient.Deaths);
        RunUntil(() => VisibleUI().Contains("总分"), 3f);

        // The retry starts with the deaths counted at the checkpoint, which is 0. The player is
        // placed at z 20 with the second objective's text, and the navigation volume already used
        // stays inactive.
        EnterLevel();
        Assert.Equal(0, Data.GetLocalPlayerData().Transient.Deaths);
        Assert.Equal(20.0f, GameManager.Instance.LocalPlayer.transform.position.z, 1);
        Assert.Contains("消灭狼群", VisibleUI());
        Assert.False(LevelObject("NavigationVolume").activeSelf);
    }

    [Fact]
    public void LastLevelWonRollsTheCreditsThenTheLobbyWithEveryChapterUnlocked()
    {
        // QuickVictory is passed as the registration itself, and enter is false because winning
        // the last level should go straight on to the credits, within 60 s.
        Play(ObjectiveLevels.QuickVictory, false);
        RunUntil(() => App.State is GameState_EndOfGameCredits, 60f);
        Assert.Equal(string.Empty, Data.LastIncompleteLevelID);
        RunUntil(() => VisibleUI().Contains("感谢游玩"), 15f);

        // Offline, a single Space press skips the credits. Back in the lobby, chapter select lists
        // the third chapter, and the profile reports Level_03 unlocked in the default campaign.
        Press(KeyCode.Space);
        RunUntil(() => App.State is GameState_Lobby, 2f);
        EngineHost.Step();
        Click("选择章节");
        Assert.Contains("[第三章: 码头]", VisibleUI());
        Assert.True(App.Profile.IsLevelUnlockedForPlayer(App.GameplayDatabase.CampaignDefinitionDatabase.GetDefault(), App.GameplayDatabase.LevelDefinitionDatabase.Find("Level_03")));
    }

    [Fact]
    public void StatsAndAchievementsAreShownSavedAndReadBackAtTheNextStart()
    {
        Play(() => ObjectiveLevels.Stats("Level01"));
        // Entering the volume at z 5 shows the collector achievement and a challenge unlock at
        // once. The player waits one full profile-save interval so the unlock gets written before
        // Restart.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        EngineHost.Step();
        Assert.Contains("收藏家", VisibleUI());
        Assert.Contains("挑战解锁", VisibleUI());
        EngineHost.RunSeconds(GlobalSettings.ProfileSaveIntervalSeconds);

        Restart();
        // After the restart the profile read back still holds the collector achievement, and the
        // cloud achievements file in the data folder contains the revive achievement's id.
        Achievement collector = App.GameplayDatabase.AchievementDatabase.Find("Challenge_Artifacts_10");
        Assert.True(App.Profile.DidPlayerUnlockAchievement(collector));
        Assert.Contains("ACH_FIRST_REVIVE", File.ReadAllText(Path.Combine(DataFolder, "cloud", "achievements.unlocked")));
    }

    [Fact]
    public void FiveTimeFlawlessWaveStatComesWithTheFifthFlawlessWaveOfAnEncounter()
    {
        // A volume 5 m ahead gives every player five flawless-wave awards in one encounter.
        Play(() => ObjectiveLevels.Register("Level01", () =>
        {
            // Five separate AwardAction objects, each with the same flawless-wave award.
            TriggeredAction[] awards = Enumerable.Range(0, 5).Select(i => (TriggeredAction)ObjectiveLevels.Add<AwardAction>("FlawlessWave" + i, "m_award", ObjectiveLevels.Award("Award_FlawlessWave"))).ToArray();
            // Chain takes the first action and then the rest as an array, so all five run from one
            // entry into the volume.
            ObjectiveLevels.Volume<SimpleTriggerVolume>("AwardsVolume", new Vector3(0.0f, 0.0f, 5.0f), ObjectiveLevels.Chain(awards[0], awards.Skip(1).ToArray()));
        }));
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        EngineHost.Step();

        // Five awards in one encounter give a count of 5, and the five-time stat is added exactly
        // once, on the fifth.
        Assert.Equal(5, Data.GetLocalPlayerData().FlawlessWavesThisEncounter);
        Assert.Equal(1, App.Profile.GetStat(App.GameplayDatabase.StatDatabase.Stat_Five_Time_Flawless_Waves));
    }

    // Rules the objectives rest on

    [Fact]
    public void SpawnCountsScaleWithPlayersAsAQuarterEachRoundedToEvenAndAtLeastOne()
    {
        // The expected values follow a quarter of the count per player, with halves rounded to
        // even and a floor of 1. For a count of 10: 4 players give 10, 2 players give 5, and 1
        // player gives 2.5, which rounds to 2. A count of 1 with 1 player gives 0.25, which rounds
        // to 0 and is then raised to 1.
        Assert.Equal(10, SpawnPoolEncounter.ScaleSpawnCount(10, 4));
        Assert.Equal(5, SpawnPoolEncounter.ScaleSpawnCount(10, 2));
        Assert.Equal(2, SpawnPoolEncounter.ScaleSpawnCount(10, 1));
        Assert.Equal(1, SpawnPoolEncounter.ScaleSpawnCount(1, 1));
    }

    [Fact]
    public void CreditsAreSkippedOnlyOnceEveryPlayerHasVoted()
    {
        BootToMainMenu();
        ObjectiveLevels.QuickVictory();
        Click("在线游戏");
        RunUntil(() => App.State is GameState_Lobby, 5f);
        // A remote player joins the online lobby, so two votes are needed to skip the credits.
        PhotonPlayer friend = PhotonHost.AddRemotePlayer("Friend");
        EngineHost.Step();
        Click("开始游戏");
        RunUntil(() => VisibleUI().Contains("感谢游玩"), 60f);

        // The local vote alone shows 1 of 2 votes, and the credits keep running a second later.
        Press(KeyCode.Space);
        EngineHost.RunSeconds(1f);
        Assert.Contains("1/2投票跳过制作人员名单", VisibleUI());
        Assert.True(App.State is GameState_EndOfGameCredits);
        // The friend's vote, as its RPC sets it on the host.
        Data.GetPlayerDataFromPhotonPlayer(friend).VotedToSkipCredits = true;
        RunUntil(() => App.State is GameState_Lobby, 2f);
    }

    [Fact]
    public void RoomTakesJoinersUntilTheCheckpointCutoffAndLateOnesStartBesideTheTeam()
    {
        // Levels are registered before the online game starts. The room is joinable in its best
        // case until the checkpoint at z 20 is crossed, and not joinable from then on.
        BootToMainMenu();
        EntityViews.CreateEntityPrefabs(App.GameplayDatabase);
        ObjectiveLevels.QuickVictory();
        ObjectiveLevels.Story("Level01");
        Click("在线游戏");
        RunUntil(() => App.State is GameState_Lobby, 5f);
        EngineHost.Step();
        Click("开始游戏");
        EnterLevel();
        Assert.Equal(ConnectionManager.GameStatus.InProgress_Joinable_BestCase, ConnectionManager.Instance.RoomProperties.Status);

        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 5.0f));
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 20.0f));
        EngineHost.Step();
        Assert.Equal(ConnectionManager.GameStatus.InProgress_NotJoinable, ConnectionManager.Instance.RoomProperties.Status);

        // A friend who joins after the cutoff gets a character that spawns within 1.5 m of the
        // local player, not at the level's start. This happens once the friend's client is loaded,
        // has picked a character and has confirmed it.
        ObjectiveLevels.WalkTo(new Vector3(-3.0f, 0.0f, 25.0f));
        EngineHost.RunSeconds(30f);
        PlayerData friend = Data.GetPlayerDataFromPhotonPlayer(PhotonHost.AddRemotePlayer("Friend"));
        // The friend's client loads, picks Weiss and confirms, as its RPCs set it on the host.
        friend.LoadedAndReady = true;
        friend.CharacterDefinitionID = "Weiss";
        friend.CharacterDefinitionChoiceConfirmed = true;
        EngineHost.Step();
        Assert.True(Vector3.Distance(GameManager.Instance.LocalPlayer.transform.position, friend.GetPlayerCharacter().transform.position) < 1.5f);
    }

    /// <summary>
    /// Boots with the fighting prefabs, registers every level (quick victories, then register's
    /// own), plays offline and, unless told not to, enters the first level as Ruby.
    /// </summary>
    void Play(Action register, bool enter = true)
    {
        // The fighting prefabs are created before any level is registered, and QuickVictory is
        // registered ahead of the test's own levels.
        BootToMainMenu();
        EntityViews.CreateEntityPrefabs(App.GameplayDatabase);
        ObjectiveLevels.QuickVictory();
        register();
        Click("离线游戏");
        RunUntil(() => App.State is GameState_Lobby, 5f);
        // The lobby runs one frame before its start button is clicked.
        EngineHost.Step();
        Click("开始游戏");
        // With enter false the method returns right after the start click, still in the loading
        // stage, so the caller can wait for a later state.
        if (enter)
        {
            EnterLevel();
        }
    }

    /// <summary>
    /// From the level's load: the intro, a character (Ruby, unless one is kept), then play.
    /// </summary>
    void EnterLevel()
    {
        RunUntil(() => App.State is GameState_LevelIntro, 30f);
        EngineHost.Step();
        // The start button only shows when a character is already kept, as on a retry. Otherwise
        // Ruby is chosen first.
        if (!VisibleUI().Contains("[开始游戏]"))
        {
            Click("选择人物");
            Click("RUBY");
        }
        Click("开始游戏");
        // Play must begin within 2 s of the start click. One more step then runs the first frame
        // of play before the caller checks anything.
        RunUntil(() => App.State is GameState_Main, 2f);
        EngineHost.Step();
    }

    static GameObject LevelObject(string path)
    {
        // The path is relative to the level's root and may go through several children. If nothing
        // matches, Find returns null and reading its gameObject throws.
        return GameManager.Instance.LevelData.transform.Find(path).gameObject;
    }

    static void FightUntil(Func<bool> condition, bool breakables = false)
    {
        // Each check strikes the nearest enemy first and then tests the condition, with a 40 s
        // limit. breakables decides whether crates and other props can be struck too.
        RunUntil(() => { ObjectiveLevels.StrikeNearestEnemy(breakables); return condition(); }, 40f);
    }
}
