/*
 * Plays the fight level through FightLevel: offline with an optional builder that adds enemies,
 * bosses, crates, doors or pickups, or online with remote friends added as Photon players. Keys
 * are pressed, or held and released through console commands while the engine runs. The tests then
 * check the local player, entities, visible UI, profile stats and the RPCs sent to remote players.
 * Where a remote client would send an RPC, such as a teammate's KO, the test calls the method or
 * sets the data on the host itself.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a level: into the level, fighting, pickups and doors, KO and revive, level up
/// and the skill tree, the scoreboard and the in-game menu, played with keys on the fight level.
/// </summary>
public class PlayTests : GameTest
{
    /// <summary>
    /// Reads the local player from GameManager on every access, so it follows a new character after
    /// a respawn or after the game is entered again.
    /// </summary>
    static PlayerCharacter Player { get { return GameManager.Instance.LocalPlayer; } }

    /// <summary>
    /// Boots to the main menu, registers the fight level with buildLevel's extra content, if any,
    /// and enters it offline with the given character.
    /// </summary>
    void EnterOffline(string characterID, Action buildLevel = null)
    {
        BootToMainMenu();
        FightLevel.Register(buildLevel);
        FightLevel.EnterOffline(characterID);
    }

    static void Hold(KeyCode key, float seconds)
    {
        // The command's output goes to TextWriter.Null. The key stays held for every frame of the
        // wait and is released only afterwards.
        GameStart.RunCommand("hold " + key, TextWriter.Null);
        EngineHost.RunSeconds(seconds);
        GameStart.RunCommand("release " + key, TextWriter.Null);
    }

    [Fact]
    public void ConfirmedCharacterSpawnsAtTheCheckpointAsTheLocalPlayerWithTheHud()
    {
        // Without a character already kept, the intro hides its start button until Weiss is
        // chosen.
        BootToMainMenu();
        Click("离线游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Lobby, 2f);
        Click("开始游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_LevelIntro, 3f);
        Assert.DoesNotContain("[开始游戏]", VisibleUI());
        Click("选择人物");
        Click("WEISS");
        Click("开始游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Main, 1f);

        // The confirmed choice becomes a Weiss, controlled locally and standing within 0.1 m of
        // spawn point (0, 0). After one second the camera has no parent, the minimap exists, and
        // the HUD shows 0/100.
        Assert.IsType<Weiss>(Player);
        Assert.True(Player.IsControlledLocally);
        Assert.True(Vector3.Distance(GameManager.Instance.LevelData.GetPlayerSpawnPoint(0, 0).position, Player.transform.position) < 0.1f);
        EngineHost.RunSeconds(1.0f);
        Assert.Null(GameManager.Instance.PlayerCamera.transform.parent);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<Minimap>());
        Assert.Contains("(0/100)", VisibleUI());
    }

    [Fact]
    public void PlayerMovesJumpsTurnsTheCameraLocksOnAndDodges()
    {
        EnterOffline("Ruby", () => FightLevel.Enemy("Beowolf", new Vector3(-3.0f, 0.0f, 22.0f)));
        // Holding W for 0.5 s moves the player past z 3. Space leaves the ground, and the player
        // lands within 2 s.
        Hold(KeyCode.W, 0.5f);
        Assert.True(Player.transform.position.z > 3.0f);
        Press(KeyCode.Space);
        Assert.False(Player.IsGrounded);
        RunUntil(() => Player.IsGrounded, 2f);

        float yaw = GameManager.Instance.PlayerCamera.transform.eulerAngles.y;
        // Holding L for 0.3 s changes the camera's yaw.
        Hold(KeyCode.L, 0.3f);
        Assert.NotEqual(yaw, GameManager.Instance.PlayerCamera.transform.eulerAngles.y);

        // RightControl locks onto the Beowolf, and the camera shares that same lock target. While
        // locked, Space becomes a dodge: Ruby's dodge ability, with the player invincible.
        Press(KeyCode.RightControl);
        Assert.IsType<Beowolf>(Player.LockTarget);
        Assert.Same(Player.LockTarget, GameManager.Instance.PlayerCamera.LockOnTarget);
        Press(KeyCode.Space);
        Assert.Equal("Ruby_DodgeLand", Player.CurrentAbility.ID);
        Assert.Equal(BaseEntity.HitState.Invincible, Player.CurrentHitState);
    }

    [Fact]
    public void WalkingSpeedIsTheSameWithTheCameraPitchedDown()
    {
        EnterOffline("Ruby");
        // The camera is pitched down with K first. Holding W for one second must then cover more
        // than 95% of MovementSpeed.
        Hold(KeyCode.K, 1.0f);
        float z = Player.transform.position.z;
        Hold(KeyCode.W, 1.0f);
        Assert.True(Player.transform.position.z - z > 0.95f * Player.MovementSpeed);
    }

    [Fact]
    public void BossAttacksByItsPatternAndCanBeHurtOnlyWhileItsStingerIsStuck()
    {
        EnterOffline("Yang", () => FightLevel.Boss("Deathstalker", new Vector3(-3.0f, 0.0f, 3.0f)));
        Deathstalker boss = UnityEngine.Object.FindObjectOfType<Deathstalker>();
        RunUntil(() => !boss.IsSpawning, 3f);
        // A strike made right after spawning leaves the boss at its full 8000 health.
        Press(KeyCode.F);
        EngineHost.RunSeconds(0.3f);
        Assert.Equal(8000, boss.Stats.CurrentHealth);

        // By the time the boss becomes vulnerable, its pattern has hurt the player: the shield is
        // below 1000 or health is below 2000. A strike made then lowers the boss's health.
        RunUntil(() => boss.CurrentHitState == BaseEntity.HitState.Vulnerable, 30f);
        Assert.True(Player.Stats.m_stats.curShield < 1000 || Player.Stats.CurrentHealth < 2000);
        EngineHost.RunSeconds(0.5f);
        Press(KeyCode.F);
        EngineHost.RunSeconds(0.5f);
        Assert.True(boss.Stats.CurrentHealth < 8000);
    }

    [Fact]
    public void BossAcidFanFliesInThreeEqualWavesEachFasterThanTheLast()
    {
        EnterOffline("Yang", () => FightLevel.Boss("Deathstalker", new Vector3(-3.0f, 0.0f, 15.0f)));
        Deathstalker boss = UnityEngine.Object.FindObjectOfType<Deathstalker>();
        AbilityData acid = GameManager.Instance.GameplayDatabase.AbilityDataDatabase.Find("Deathstalker_ShootAcid");
        // Each volley's pattern (fan, ring or spray) is picked at random: fire until a fan comes.
        for (int volley = 0; volley < 10; ++volley)
        {
            // Each volley waits until the boss has finished spawning and no action is running.
            // Projectiles that already exist are excluded, so only this volley's shots are
            // measured.
            RunUntil(() => !boss.IsSpawning && !boss.InAction, 10f);
            Projectile[] earlier = UnityEngine.Object.FindObjectsOfType<Projectile>();
            boss.UseAbility(acid, Player);
            EngineHost.RunSeconds(0.3f);
            // Each speed is measured across the ground, with the y velocity zeroed, and rounded to
            // one decimal.
            float[] speeds = UnityEngine.Object.FindObjectsOfType<Projectile>().Except(earlier)
                .Select(shot => Vector3.Scale(shot.GetComponent<Rigidbody>().velocity, new Vector3(1.0f, 0.0f, 1.0f)).magnitude)
                .Select(speed => Mathf.Round(speed * 10.0f) / 10.0f).OrderBy(speed => speed).ToArray();
            // A fan is recognised as six shots, with more than one distinct speed, all of them
            // multiples of 2.5. It must then be three pairs at 5, 7.5 and 10: each wave 2.5 faster
            // than the one before.
            if (speeds.Length == 6 && speeds.Distinct().Count() > 1 && speeds.All(speed => speed % 2.5f == 0.0f))
            {
                Assert.Equal(new[] { 5.0f, 5.0f, 7.5f, 7.5f, 10.0f, 10.0f }, speeds);
                return;
            }
            EngineHost.RunSeconds(1.0f);
        }
        Assert.Fail("no fan in ten volleys");
    }

    [Fact]
    public void BrokenCrateDropsTheKeyThatOpensTheLockedDoor()
    {
        ActivatableObject door = null;
        EnterOffline("Ruby", () =>
        {
            // The door at x -11 is locked. The crate 2 m ahead drops a key pickup tied to that
            // door.
            door = FightLevel.Door(new Vector3(-11.0f, 0.0f, 0.0f), true);
            FightLevel.Crate(new Vector3(-3.0f, 0.0f, 2.0f), EntityViews.Prefabs.KeyPickup, door);
        });
        // One strike breaks the crate. The key is picked up within 2 s, the break's experience
        // text appears, and the destroyed-props stat becomes 1.
        Press(KeyCode.F);
        RunUntil(() => Player.Data.KeyPickupDataID == "Pickup_Key", 2f);
        Assert.Contains("破坏 (5经验)", VisibleUI());
        Assert.Equal(1, ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Total_Props_Destroyed));

        // Holding A for 1.4 s reaches the door's prompt. E opens the door, clears the held key id
        // and completes the objective for 100 experience.
        Hold(KeyCode.A, 1.4f);
        Assert.Contains("按 E 打开", VisibleUI());
        Press(KeyCode.E);
        Assert.True(door.Activated);
        Assert.Empty(Player.Data.KeyPickupDataID);
        Assert.Contains("目标完成 (100经验)", VisibleUI());
    }

    [Fact]
    public void AmbientSoundFadesInOverItsFadeTimeAndPlaysEachSecondaryAlongItsChain()
    {
        // X plays Y and Z, Y plays W, W plays X again, Z plays V.
        SoundEffect[] sounds = Enumerable.Range(0, 5).Select(i => ScriptableObject.CreateInstance<SoundEffect>()).ToArray();
        // Five sound effects in all: the chain loops back to the first, yet the check still
        // expects exactly five sources.
        sounds[0].Secondary3DSoundEffects = new[] { sounds[1], sounds[2] };
        sounds[1].Secondary3DSoundEffects = new[] { sounds[3] };
        sounds[3].Secondary3DSoundEffects = new[] { sounds[0] };
        sounds[2].Secondary3DSoundEffects = new[] { sounds[4] };
        sounds[0].AmbientFadeInTimeSeconds = 2.0f;
        using (EngineHost.PrefabScope())
        {
            // The ambient source prefab is made inside EngineHost.PrefabScope and is given to the
            // first sound only.
            sounds[0].AudioSourcePrefab = new GameObject("AmbientSource").AddComponent<AudioSource>();
        }
        AmbientSoundEffect ambient = null;
        EnterOffline("Ruby", () =>
        {
            BoxCollider box = new GameObject("Ambient").AddComponent<BoxCollider>();
            box.transform.position = new Vector3(0.0f, 0.0f, 4.0f);
            box.size = new Vector3(10.0f, 4.0f, 4.0f);
            box.isTrigger = true;
            ambient = box.gameObject.AddComponent<AmbientSoundEffect>();
            GameContent.SetField(ambient, "m_soundEffect", sounds[0]);
        });

        // The player walks forward into the trigger box at z 4 until it gets its first child
        // source, then stops.
        GameStart.RunCommand("hold W", TextWriter.Null);
        RunUntil(() => ambient.transform.childCount > 0, 2f);
        GameStart.RunCommand("release W", TextWriter.Null);
        Assert.Equal(5, ambient.GetComponentsInChildren<AudioSource>().Length);
        EngineHost.RunSeconds(1.0f);
        // One second into the two-second fade, the first child source's volume lies between 0.4
        // and 0.6.
        Assert.InRange(ambient.transform.GetChild(0).GetComponent<AudioSource>().volume, 0.4f, 0.6f);
    }

    [Fact]
    public void HealthPickupIsLeftWhileUnhurtAndHealsOnceHurt()
    {
        EnterOffline("Ruby", () => FightLevel.Pickup(EntityViews.Prefabs.HealthPickup, new Vector3(-3.0f, 0.0f, 3.0f)));
        Pickup pickup = UnityEngine.Object.FindObjectOfType<Pickup>();
        // Walking over the pickup at full health leaves it in place.
        Hold(KeyCode.W, 0.8f);
        Assert.NotNull(pickup);

        // Hurt earlier in the fight.
        Player.Stats.AddHealth(-1500);
        // Walking back over it after losing 1500 health heals the player to 2000. The pickup is
        // gone one step later, which is checked with == null because it was destroyed.
        Hold(KeyCode.S, 0.8f);
        Assert.Equal(2000, Player.Stats.CurrentHealth);
        EngineHost.Step();
        Assert.True(pickup == null);
    }

    [Fact]
    public void KnockedOutPlayerCountsDownThenRespawnsOnALivingTeammate()
    {
        BootToMainMenu();
        // The kill volume lies behind the spawn, so holding S for 0.6 s knocks the local player
        // out.
        FightLevel.Register(() => FightLevel.KillVolume(new Vector3(-3.0f, 0.0f, -5.0f)));
        PlayerCharacter friend = FightLevel.EnterOnlineWithFriend("Ruby", "Weiss");
        Hold(KeyCode.S, 0.6f);
        RunUntil(() => Player.IsDead, 2f);
        // One second after the KO the countdown shows 43 while the level keeps playing. The player
        // respawns within 46 s, at 2000 health and within 1.5 m of the living teammate.
        EngineHost.RunSeconds(1.0f);
        Assert.Contains("复活时间: 43", VisibleUI());
        Assert.True(ApplicationManager.Instance.State is GameState_Main);

        RunUntil(() => Player.IsAlive, 46f);
        Assert.Equal(2000, Player.Stats.CurrentHealth);
        Assert.True(Vector3.Distance(friend.transform.position, Player.transform.position) < 1.5f);
    }

    [Fact]
    public void HoldingInteractNextToADownedTeammateRevivesThem()
    {
        BootToMainMenu();
        FightLevel.Register();
        PlayerCharacter friend = FightLevel.EnterOnlineWithFriend("Ruby", "Weiss");
        // The friend's client reports its KO.
        friend.Die(friend.photonView.viewID, new int[0], "Hit_KillVolume");
        EngineHost.Step();
        Assert.Contains("队友倒下了", VisibleUI());
        Assert.Contains("复活", VisibleUI());

        // Holding E for 3.2 s sends the revive RPC to the teammate's owner. It also gives the
        // reviver 50 experience and adds 1 to the revives stat.
        GameStart.RunCommand("hold E", TextWriter.Null);
        EngineHost.RunSeconds(3.2f);
        GameStart.RunCommand("release E", TextWriter.Null);
        Assert.Contains(PhotonHost.RemoteRpcs, rpc => rpc.MethodName == "RevivePlayer_RPC" && rpc.TargetPlayer == friend.photonView.owner);
        Assert.Equal(50, Player.Data.Experience);
        Assert.Equal(1, ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Revives_Total));
    }

    [Fact]
    public void OnlyTheTeammateBeingRevivedGainsProgressAndIsMarkedRevived()
    {
        BootToMainMenu();
        FightLevel.Register();
        PlayerCharacter[] friends = FightLevel.EnterOnlineWithFriends("Ruby", "Weiss", "Blake");
        // Up to the nearer teammate: both are within reach.
        Hold(KeyCode.D, 0.3f);
        foreach (PlayerCharacter friend in friends)
        {
            friend.Die(friend.photonView.viewID, new int[0], "Hit_KillVolume");
        }
        EngineHost.Step();

        GameStart.RunCommand("hold E", TextWriter.Null);
        // After 2 s of holding E no revive has been sent yet. By 3.2 s exactly one has.
        EngineHost.RunSeconds(2.0f);
        Assert.DoesNotContain(PhotonHost.RemoteRpcs, rpc => rpc.MethodName == "RevivePlayer_RPC");
        EngineHost.RunSeconds(1.2f);
        PhotonPlayer revived = PhotonHost.RemoteRpcs.Single(rpc => rpc.MethodName == "RevivePlayer_RPC").TargetPlayer;
        // The revived teammate still reads as dead until its client answers; the other is next.
        GameStart.RunCommand("release E", TextWriter.Null);
        // A second hold of 3.2 s sends a second revive, and it goes to the other teammate rather
        // than the one just revived.
        EngineHost.Step();
        GameStart.RunCommand("hold E", TextWriter.Null);
        EngineHost.RunSeconds(3.2f);
        GameStart.RunCommand("release E", TextWriter.Null);
        Assert.Equal(2, PhotonHost.RemoteRpcs.Count(rpc => rpc.MethodName == "RevivePlayer_RPC"));
        Assert.NotEqual(revived, PhotonHost.RemoteRpcs.Last(rpc => rpc.MethodName == "RevivePlayer_RPC").TargetPlayer);
    }

    [Fact]
    public void LevelUpGivesASkillPointThatTheSkillTreeSpendsOnAnUpgrade()
    {
        EnterOffline("Ruby", () => FightLevel.Crate(new Vector3(-3.0f, 0.0f, 2.0f), EntityViews.Prefabs.ArtifactPickup));
        // Breaking the crate drops an artifact, which brings the player to one skill point with
        // the level-up texts.
        Press(KeyCode.F);
        RunUntil(() => Player.Data.SkillPoints == 1, 2f);
        Assert.Contains("升级", VisibleUI());
        Assert.Contains("有可用的技能点", VisibleUI());

        // P opens the skill tree with 1 point and an upgrade listed. Return spends the point,
        // which sets hitsPerSpecialAward to 9. The tree no longer shows a count of 0 when it is
        // opened again.
        Press(KeyCode.P);
        Assert.Contains("技能点: 1", VisibleUI());
        Assert.Contains("灵光聚集", VisibleUI());
        Press(KeyCode.Return);
        Assert.Equal(0, Player.Data.SkillPoints);
        Assert.Equal(9, Player.Stats.m_stats.hitsPerSpecialAward);
        Press(KeyCode.P);
        Assert.DoesNotContain("技能点: 0", VisibleUI());
    }

    [Fact]
    public void HoldingTabShowsTheScoreboard()
    {
        EnterOffline("Yang");
        Assert.DoesNotContain("总分", VisibleUI());
        // No frames run between the hold and the check, so the scoreboard must appear on the hold
        // itself and go away on release.
        GameStart.RunCommand("hold Tab", TextWriter.Null);
        Assert.Contains("总分", VisibleUI());
        GameStart.RunCommand("release Tab", TextWriter.Null);
        Assert.DoesNotContain("总分", VisibleUI());
    }

    [Fact]
    public void InGameMenuResumesShowsSettingsAndHelpAndQuitsToTheMainMenu()
    {
        EnterOffline("Ruby");
        // Escape pauses player control and the resume button gives it back. The settings and help
        // pages are reached from the menu, each closed again with Escape.
        Press(KeyCode.Escape);
        Assert.False(GameManager.Instance.AllowPlayerControl);
        Click("继续游戏");
        Assert.True(GameManager.Instance.AllowPlayerControl);

        Press(KeyCode.Escape);
        Click("设置");
        Assert.Contains("[反转镜头]", VisibleUI());
        Press(KeyCode.Escape);
        Click("帮助");
        Assert.Contains("在倒下的队友身边按住互动键即可复活队友。", VisibleUI());
        Press(KeyCode.Escape);
        // Quitting and confirming returns to the main menu within 5 s and leaves the Photon room.
        // The level can then be entered again offline, here as Weiss.
        Click("退出游戏");
        Click("YES");
        RunUntil(() => ApplicationManager.Instance.State is GameState_MainMenu, 5f);
        Assert.False(PhotonNetwork.inRoom);

        FightLevel.EnterOffline("Weiss");
        Assert.IsType<Weiss>(Player);
    }
}
