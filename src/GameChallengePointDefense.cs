/*
 * Extends the wave challenge with structures to protect: one generator, whose destruction loses
 * the challenge, and substations, whose losses only raise messages. The constructor spawns them
 * over the network, subscribes to their damage and death events, and wraps each one in a
 * PointStatusData that raises throttled under-attack alerts. Low-health warnings fire once per
 * structure because each handler unsubscribes after its threshold is crossed. Update fills the
 * objective bar with generator health, and the wave-award overrides use that health for a
 * flawless-wave award.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class GameChallengePointDefense : GameChallengeWaves
{
    public GameChallengePointDefense(GameMode gameMode, PointDefenseChallengeAction pointDefenseChallengeAction)
        : base(gameMode, pointDefenseChallengeAction)
    {
        Roost.Debug.Assert(pointDefenseChallengeAction != null);

        m_pointDefenseChallengeAction = pointDefenseChallengeAction;

        m_generator = Roost.Util.NetworkInstantiatePrefabOnSpawnPoint<Prop>(m_pointDefenseChallengeAction.PrimaryPointEntityPrefab, m_pointDefenseChallengeAction.GeneratorSpawnPoint);
        m_generator.event_OnDamageReceived += OnGeneratorDamaged;
        m_generator.event_OnKilled += OnGeneratorDestroyed;
        // Each structure gets its own status entry, which adds a second damage handler next to the
        // ones above.
        m_pointStatuses[m_generator] = new PointStatusData(m_generator, m_pointDefenseChallengeAction.GeneratorUnderAttackAlert);

        foreach (var spawnPoint in m_pointDefenseChallengeAction.SubstationSpawnPoints)
        {
            BaseEntity substation = Roost.Util.NetworkInstantiatePrefabOnSpawnPoint<Prop>(m_pointDefenseChallengeAction.SecondaryPointEntityPrefab, spawnPoint);
            substation.event_OnDamageReceived += OnSubstationDamaged;
            substation.event_OnKilled += OnSubstationDestroyed;
            m_substations.Add(substation);

            m_pointStatuses[substation] = new PointStatusData(substation, m_pointDefenseChallengeAction.SubstationUnderAttackAlert);
        }

        // The bar is switched on here; Update fills it with generator health.
        GameManager.Instance.GameData.ShowObjectiveBarUI = true;
    }

    public override void CleanUp()
    {
        Data.ShowObjectiveBarUI = false;
        base.CleanUp();
    }

    public override void Update()
    {
        // Base Update runs first, so the generator health written below replaces any wave progress
        // it put on the objective bar.
        base.Update();

        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        GameData gameData = GameManager.Instance.GameData;
        Roost.Debug.Assert(gameData != null);

        gameData.ObjectiveBarHealth = m_generator.Stats.HealthPercentage;
        gameData.ObjectiveBarLabel = m_pointDefenseChallengeAction.PointLabel;
    }

    private void OnGeneratorDamaged(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        Roost.Debug.Assert(victim == m_generator);

        // After the message, unsubscribing turns the warning into a one-time event even though the
        // generator keeps taking damage.
        if (m_generator.Stats.HealthPercentage < m_pointDefenseChallengeAction.GeneratorLowHealthThreshold)
        {
            if (m_pointDefenseChallengeAction.GeneratorLowHealthMessage != null)
            {
                GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.GeneratorLowHealthMessage);
            }

            m_generator.event_OnDamageReceived -= OnGeneratorDamaged;
        }
    }

    private void OnGeneratorDestroyed(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
    {
        // Losing the generator ends the challenge; substation losses do not.
        Defeat();
    }

    private void OnSubstationDamaged(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        // Only the damaged substation is unsubscribed, so each substation warns once on its own.
        if (victim.Stats.HealthPercentage < m_pointDefenseChallengeAction.SubstationLowHealthThreshold)
        {
            GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.SubstationLowHealthMessage);
            victim.event_OnDamageReceived -= OnSubstationDamaged;
        }
    }

    private void OnSubstationDestroyed(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
    {
        // Every loss shows the title banner. A character message is added only when no substation
        // or exactly one substation is left alive.
        int numActiveSubstations = m_substations.Count(substation => !substation.IsDead);

        GameManager.Instance.ShowTitleMessage("变电站被毁", string.Empty);

        if (numActiveSubstations == 0)
        {
            GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.AllSubstationsDestroyedMessage);
        }
        else if (numActiveSubstations == 1)
        {
            GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.OneSubstationLeftMessage);
        }
    }

    protected override void ResetWaveAwardTracking()
    {
        base.ResetWaveAwardTracking();
        // Stores raw current health rather than a percentage, for the flawless comparison.
        m_startWavePointHealth = m_generator.Stats.m_stats.curHealth;
    }

    protected override void GiveWaveAwards()
    {
        base.GiveWaveAwards();

        // The wave is flawless if the generator ends it with at least the health it started with,
        // so healing back to that value still counts. The award goes to every player.
        if (m_pointDefenseChallengeAction.Award_FlawlessWave != null && m_generator.Stats.m_stats.curHealth >= m_startWavePointHealth)
        {
            GameManager.Instance.ApplyAwardAll(m_pointDefenseChallengeAction.Award_FlawlessWave);
        }
    }

    /// <summary>
    /// Tracks one structure: it raises an under-attack alert at most once per
    /// PointDamageAlertIntervalSeconds and measures health lost since the last OnWaveEnd snapshot.
    /// </summary>
    public class PointStatusData
    {
        public PointStatusData(BaseEntity point, AlertMessage alertMessage)
        {
            Roost.Debug.Assert(point != null);
            Roost.Debug.Assert(alertMessage != null);

            m_point = point;
            m_alertMessage = alertMessage;

            m_point.event_OnDamageReceived += OnDamaged;
            // Calling OnWaveEnd here sets the baseline, so the damage this wave starts at zero.
            OnWaveEnd();
        }

        public float PercentDamageInflictedThisWave
        {
            get
            {
                Roost.Debug.Assert(m_point != null);
                // Snapshot minus current health: positive when health was lost, negative if the
                // structure healed past the snapshot.
                return m_healthPercentageAtWaveStart - m_point.Stats.HealthPercentage;
            }
        }

        private void OnDamaged(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
        {
            Roost.Debug.Assert(victim == m_point);

            // m_lastDamageAlertTime starts at 0. Damage at 20 s and 30 s alerts once at 20 s, and
            // the next alert can come from 35 s.
            if (Time.time - m_lastDamageAlertTime >= PointDamageAlertIntervalSeconds)
            {
                m_lastDamageAlertTime = Time.time;
                GameManager.Instance.ShowTopAlertMessage(m_alertMessage);
            }
        }

        public void OnWaveEnd()
        {
            Roost.Debug.Assert(m_point != null);
            m_healthPercentageAtWaveStart = m_point.Stats.HealthPercentage;
        }

        private readonly BaseEntity m_point;
        private readonly AlertMessage m_alertMessage;

        private float m_healthPercentageAtWaveStart;
        private float m_lastDamageAlertTime;
    }

    private readonly PointDefenseChallengeAction m_pointDefenseChallengeAction;

    private Prop m_generator;

    private List<BaseEntity> m_substations = new List<BaseEntity>();

    /// <summary>
    /// Keyed by structure entity; holds the trackers for the generator and each substation.
    /// </summary>
    private Dictionary<BaseEntity, PointStatusData> m_pointStatuses = new Dictionary<BaseEntity, PointStatusData>();

    /// <summary>
    /// Generator health in raw units at wave start, set by ResetWaveAwardTracking.
    /// </summary>
    private int m_startWavePointHealth;

    private const float PointDamageAlertIntervalSeconds = 15f;
}
