/*
 * Each test boots to the main menu, registers what the fight level spawns, and enters it offline
 * or online with a friend, always registering first. It then drives play with key presses, held
 * keys or direct RPC calls, and advances the engine host by frames or seconds. Assertions read
 * health, shield, experience, kill and assist counters, profile stats, the abilities recorded from
 * event_OnAbilityActivated and the visible UI text. RunUntil waits on a condition with a time
 * limit, while RunSeconds and RunFrames advance a fixed amount.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The fight's rules, played with keys against enemies of the fight level: damage and
/// the kill, a death explosion, abilities from their input, the AI's turns, assists, the
/// special's cost, combos, guard and counter.
/// </summary>
public class CombatTests : GameTest
{
    /// <summary>
    /// Read again on each use, so it gives the local player of the level entered last.
    /// </summary>
    static PlayerCharacter Player { get { return GameManager.Instance.LocalPlayer; } }

    /// <summary>
    /// T's class name is passed as the enemy's ID, so T must be an enemy type that FightLevel.Enemy
    /// spawns by that name. The first T found in the scene is returned.
    /// </summary>
    T EnterWith<T>(string characterID, Vector3 enemyPosition, bool idle = true) where T : GrimmCharacter
    {
        BootToMainMenu();
        FightLevel.Register(() => FightLevel.Enemy(typeof(T).Name, enemyPosition, idle));
        FightLevel.EnterOffline(characterID);
        return Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// The handler stays subscribed for the rest of the test, and the returned list keeps growing
    /// as abilities start. Only each ability's coroutine name is kept.
    /// </summary>
    static List<string> RecordAbilities(BaseCharacter character)
    {
        List<string> abilities = new List<string>();
        character.event_OnAbilityActivated += (ability, target, user) => abilities.Add(ability.CoroutineName);
        return abilities;
    }

    [Fact]
    public void HitsDamageAnEnemyUntilTheKillingBlowGivesItsExperience()
    {
        Beowolf wolf = EnterWith<Beowolf>("Ruby", new Vector3(-3.0f, 0.0f, 2.5f));
        Press(KeyCode.F);
        // The wolf starts at 1200 health, the untouched value the air-blast test checks, so any
        // damage ends this wait.
        RunUntil(() => wolf.Stats.CurrentHealth < 1200, 1f);
        Assert.True(wolf.IsAlive);
        // The hit's stutter is over: the body is back to its full size.
        EngineHost.RunSeconds(0.2f);
        Assert.Equal(Vector3.one, wolf.GetComponent<CharacterFX>().BodyParts.root.localScale);

        // The next hit's voice replaces the first's, which fades out.
        AudioSource[] voices = wolf.GetComponentsInChildren<AudioSource>();
        Press(KeyCode.F);
        RunUntil(() => wolf.Stats.CurrentHealth < 700, 1f);
        // Each voice's volume is read right after the second hit and compared three frames later.
        // None may have risen, and at least one must already be under 1.0.
        float[] volumes = voices.Select(voice => voice.volume).ToArray();
        EngineHost.RunFrames(3);
        Assert.All(Enumerable.Range(0, voices.Length), i => Assert.True(voices[i].volume <= volumes[i]));
        Assert.Contains(voices, voice => voice.volume < 1.0f);

        // At most ten more presses, 0.4 s apart. The loop stops once the wolf is dead.
        for (int i = 0; i < 10 && wolf.IsAlive; ++i)
        {
            Press(KeyCode.F);
            EngineHost.RunSeconds(0.4f);
        }
        Assert.True(wolf.IsDead);
        // The killing blow's reward is 20 experience, one transient kill and one count in the
        // profile's total enemy kills.
        Assert.Equal(20, Player.Data.Experience);
        Assert.Equal(1, Player.Data.Transient.Kills);
        Assert.Equal(1, ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Enemy_Kills_Total));
        // The equality check against null uses Unity's rule for destroyed objects, so this waits
        // for the body to be removed.
        RunUntil(() => wolf == null, 3f);
    }

    [Fact]
    public void BombCreepExplodesAsItDiesAndHurtsThePlayerNearby()
    {
        BombCreep creep = EnterWith<BombCreep>("Ruby", new Vector3(-3.0f, 0.0f, 2.5f));
        int blasts = 0;
        // Only damage dealt by the creep after it is dead counts, so blows it landed while alive
        // are ignored. The wait below needs exactly one.
        Player.event_OnDamageReceived += (victim, attacker, hitInfo) => blasts += attacker == creep && creep.IsDead ? 1 : 0;
        for (int i = 0; i < 10 && creep.IsAlive; ++i)
        {
            Press(KeyCode.F);
            EngineHost.RunSeconds(0.4f);
        }
        RunUntil(() => blasts == 1, 2f);
    }

    [Fact]
    public void HeldHeavyChargesItsCoroutineAndTheFullChargeStrikes()
    {
        BootToMainMenu();
        FightLevel.Register(() => FightLevel.Crate(new Vector3(-3.0f, 0.0f, 3.0f)));
        FightLevel.EnterOffline("Ruby");
        Prop crate = Object.FindObjectOfType<Prop>();
        List<string> hits = new List<string>();
        Player.event_OnHit += (victim, attacker, hitInfo) => hits.Add(hitInfo.ID);
        // "hold G" keeps the key down across frames. After 1.2 s the heavy ability is running but
        // has not yet struck the crate.
        GameStart.RunCommand("hold G", TextWriter.Null);
        EngineHost.RunSeconds(1.2f);
        Assert.Equal("Ruby_Heavy", Player.CurrentAbility.ID);
        Assert.True(crate.IsAlive);

        // Releasing lets the charged strike out. Over the whole charge, exactly one hit,
        // Hit_Heavy, is recorded, and the crate dies.
        GameStart.RunCommand("release G", TextWriter.Null);
        EngineHost.RunSeconds(0.5f);
        Assert.True(crate.IsDead);
        Assert.Equal(new[] { "Hit_Heavy" }, hits);
    }

    [Fact]
    public void IdleEnemyEngagesThePlayerInSightAndAttacksOnItsTurn()
    {
        Beowolf wolf = EnterWith<Beowolf>("Yang", new Vector3(-3.0f, 0.0f, 26.0f));
        List<BaseEntity> attackers = new List<BaseEntity>();
        Player.event_OnDamageReceived += (victim, attacker, hitInfo) => attackers.Add(attacker);
        EngineHost.RunSeconds(2.0f);
        // After two seconds the idle wolf is still at z 26, compared to one decimal place.
        Assert.Equal(26.0f, wolf.transform.position.z, 1);

        // The player moves for 1.6 s. Up to ten seconds are then allowed for a blow, and the first
        // damage must come from this wolf.
        GameStart.RunCommand("hold W", TextWriter.Null);
        EngineHost.RunSeconds(1.6f);
        GameStart.RunCommand("release W", TextWriter.Null);
        RunUntil(() => attackers.Count > 0, 10f);
        Assert.Same(wolf, attackers[0]);
        Assert.True(Player.Stats.m_stats.curShield < 1000);
    }

    [Fact]
    public void KillingBlowRewardsTheKillerAndATeammateWhoDidAsMuchDamageGetsTheAssist()
    {
        BootToMainMenu();
        FightLevel.Register(() => FightLevel.Enemy("Beowolf", new Vector3(-3.0f, 0.0f, 2.5f)));
        PlayerCharacter friend = FightLevel.EnterOnlineWithFriend("Ruby", "Weiss");
        Beowolf wolf = Object.FindObjectOfType<Beowolf>();
        // The friend's client lands two strikes.
        wolf.Damage_RPC(friend.photonView.viewID, "Hit_Critical", false);
        wolf.Damage_RPC(friend.photonView.viewID, "Hit_Critical", false);
        // 1200 − 2 × 500 = 200. Each critical from the friend takes 500, leaving the player's
        // light hit to land the kill.
        Assert.Equal(200, wolf.Stats.CurrentHealth);

        Press(KeyCode.F);
        RunUntil(() => wolf.IsDead, 1f);
        // The killer gets 20 experience and the kill. The friend dealt 1000 of the 1200 damage and
        // gets one assist and 5 experience, through an award RPC sent to the friend's owner.
        Assert.Equal(1, Player.Data.Transient.Kills);
        Assert.Equal(20, Player.Data.Experience);
        Assert.Equal(1, friend.Data.Transient.Assists);
        Assert.Equal(5, friend.Data.Experience);
        Assert.Contains(PhotonHost.RemoteRpcs, rpc => rpc.MethodName == "ApplyAward_RPC" && rpc.TargetPlayer == friend.photonView.owner && rpc.Parameters.Contains("Award_Assist_Beowolf"));
    }

    [Fact]
    public void IdleEnemyKilledBeforeItTurnsOnItsAttackerLeavesTheFight()
    {
        BootToMainMenu();
        FightLevel.Register(() => FightLevel.Enemy("Beowolf", new Vector3(-3.0f, 0.0f, 26.0f)));
        PlayerCharacter friend = FightLevel.EnterOnlineWithFriend("Ruby", "Weiss");
        Beowolf wolf = Object.FindObjectOfType<Beowolf>();
        // The friend's client lands three strikes in one frame.
        for (int i = 0; i < 3; ++i)
        {
            wolf.Damage_RPC(friend.photonView.viewID, "Hit_Critical", false);
        }
        // Three criticals of 500 add up to 1500, which is more than the 1200 health. The wolf dies
        // within the frame while still idle, and its body must then be removed within five
        // seconds.
        Assert.True(wolf.IsDead);
        RunUntil(() => wolf == null, 5f);
    }

    [Fact]
    public void SpecialIsRefusedWithoutAuraAndSpendsItWhenCharged()
    {
        BootToMainMenu();
        FightLevel.Register();
        FightLevel.EnterOffline("Ruby");
        List<string> abilities = RecordAbilities(Player);
        GameStart.RunCommand("hold F", TextWriter.Null);
        // G pressed while F is held is the input for Crescendo. With no aura, the ability never
        // starts and the message string appears in the visible UI.
        Press(KeyCode.G);
        GameStart.RunCommand("release F", TextWriter.Null);
        EngineHost.RunSeconds(1.0f);
        Assert.DoesNotContain("Crescendo", abilities);
        Assert.Contains("灵光不足", VisibleUI());

        // Aura charged by an earlier hit chain.
        Player.Stats.AddSpecial(1);
        // After one unit of special is added, the same input starts Crescendo, and CurrentSpecial
        // drops back to 0.
        GameStart.RunCommand("hold F", TextWriter.Null);
        Press(KeyCode.G);
        GameStart.RunCommand("release F", TextWriter.Null);
        EngineHost.RunSeconds(1.0f);
        Assert.Contains("Crescendo", abilities);
        Assert.Equal(0, Player.Stats.CurrentSpecial);
    }

    [Fact]
    public void AirBlastCutShortByAKnockoutStrikesNothing()
    {
        Beowolf wolf = EnterWith<Beowolf>("Weiss", new Vector3(-3.0f, 0.0f, 1.5f));
        Press(KeyCode.Space);
        Press(KeyCode.Q);
        // Q pressed after Space starts the airborne blast. Die is called straight away with the
        // wolf as the killer, as the network would deliver it.
        Assert.Equal("Weiss_BlastAir", Player.CurrentAbility.ID);
        // The player's knockout reaches this client before the blast goes off.
        Player.Die(wolf.photonView.viewID, new int[0], "Hit_Enemy");
        EngineHost.RunSeconds(0.5f);
        // Half a second later the wolf still has all 1200 health, so the cut-short blast dealt
        // nothing.
        Assert.Equal(1200, wolf.Stats.CurrentHealth);
    }

    [Fact]
    public void LightComboAdvancesWithinItsWindowAndStartsOverAfterIt()
    {
        BootToMainMenu();
        FightLevel.Register();
        FightLevel.EnterOffline("Weiss");
        List<string> abilities = RecordAbilities(Player);
        Press(KeyCode.F);
        EngineHost.RunSeconds(0.4f);
        Press(KeyCode.F);
        EngineHost.RunSeconds(1.5f);
        Press(KeyCode.F);
        // The press 0.4 s after the first falls inside the combo window and gives LightCombo_01.
        // The press 1.5 s later falls outside it and starts over at LightCombo_00.
        Assert.Equal(new[] { "LightCombo_00", "LightCombo_01", "LightCombo_00" }, abilities);
    }

    [Fact]
    public void GuardedEnemyShrugsOffHitsUntilItsGuardBreaks()
    {
        Ursa ursa = EnterWith<Ursa>("Ruby", new Vector3(-3.0f, 0.0f, 17.0f));
        RunUntil(() => !ursa.IsSpawning, 3f);
        // Once spawning ends, the Ursa stands Guarded.
        Assert.Equal(BaseEntity.HitState.Guarded, ursa.CurrentHitState);
        int hits = 0;
        Player.event_OnHit += (victim, attacker, hitInfo) => hits += victim == ursa ? 1 : 0;
        Press(KeyCode.RightControl);

        Press(KeyCode.R);
        RunUntil(() => hits == 1, 1f);
        // The first hit lands, but the guard keeps the Ursa out of its hit state. The second hit
        // breaks the guard.
        Assert.False(ursa.IsHit);
        Press(KeyCode.R);
        RunUntil(() => hits == 2, 1f);
        Assert.True(ursa.IsHit);
        // Both hits deal their 60 damage, guarded or not: 4800 − 2 × 60 = 4680.
        Assert.Equal(4800 - 2 * 60, ursa.Stats.CurrentHealth);
    }

    [Fact]
    public void EnemiesEngagingThePlayerTakeTurnsToAttack()
    {
        BootToMainMenu();
        FightLevel.Register(() =>
        {
            FightLevel.Enemy("Beowolf", new Vector3(-5.0f, 0.0f, 4.0f), false);
            FightLevel.Enemy("Beowolf", new Vector3(-1.0f, 0.0f, 4.0f), false);
        });
        FightLevel.EnterOffline("Blake");
        RWBYAI[] wolves = Object.FindObjectsOfType<RWBYAI>();
        List<KeyValuePair<RWBYAI, float>> attacks = new List<KeyValuePair<RWBYAI, float>>();
        RunUntil(() =>
        {
            // An attack is appended only if its time is later than the last recorded one. Where is
            // lazy, so once one wolf is appended its time becomes the threshold within the same
            // poll. For example, with a last recorded time of 1.0 and new times of 2.0 and 1.9,
            // only the 2.0 attack is taken.
            foreach (RWBYAI wolf in wolves.Where(w => w.Engagement.LastAttackTime > (attacks.Count > 0 ? attacks.Last().Value : 0.0f)))
            {
                attacks.Add(new KeyValuePair<RWBYAI, float>(wolf, wolf.Engagement.LastAttackTime));
            }
            return attacks.Count >= 3;
        }, 10f);

        // Both wolves must be among the three attacks, and each attack must start at least 0.8 s
        // after the previous one. For example, times of 1.0, 1.9 and 2.8 pass.
        Assert.Equal(wolves.Length, attacks.Select(attack => attack.Key).Distinct().Count());
        for (int i = 1; i < attacks.Count; ++i)
        {
            Assert.True(attacks[i].Value - attacks[i - 1].Value >= 0.8f);
        }
    }

    [Fact]
    public void CounterOnAWindingUpEnemyStunsIt()
    {
        Beowolf wolf = EnterWith<Beowolf>("Ruby", new Vector3(-3.0f, 0.0f, 4.0f), false);
        List<string> abilities = RecordAbilities(Player);
        RunUntil(() => wolf.IsCounterable, 10f);
        // One frame passes so the UI shows the counter prompt before its text is read. The
        // expected strings are compared as they stand.
        EngineHost.Step();
        Assert.Contains("反击", VisibleUI());

        Press(KeyCode.Q);
        RunUntil(() => wolf.IsStunned, 1f);
        EngineHost.Step();
        Assert.Equal("Counter", abilities.Last());
        Assert.Contains("眩晕", VisibleUI());
        // The counter must stun the wolf, be the last ability started, show its string, and add
        // one to the profile's counter-hit total.
        Assert.Equal(1, ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Counter_Hits_Total));
    }
}
