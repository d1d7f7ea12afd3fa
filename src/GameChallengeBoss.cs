/*
 * Runs a boss fight. Starting subscribes to the configured spawner and spawns the boss; the spawn
 * callback hooks the kill event and gives the boss AI its move points. Each Update mirrors boss
 * health to the objective bar and drives taunts grouped in health tiers. When health falls below
 * the current tier's threshold, a new tier is chosen, its messages are reloaded and its tier
 * action fires. Killing the boss deactivates the combat volume and completes both the action and
 * the challenge, and CleanUp unsubscribes and hides the bar.
 */
using System;
using Roost;
using System.Collections.Generic;
using System.Linq;

public class GameChallengeBoss : GameChallenge {
	// Private:

	private readonly BossChallengeAction m_bossChallengeAction;
	private BaseEntity m_bossEntity;
	private List<CharacterMessageAction> m_remainingTauntMessages = new List<CharacterMessageAction>();
	private BossChallengeAction.BossTaunt m_currentBossTaunt;
	private Timer m_bossTauntTimer;


	public GameChallengeBoss(GameMode gameMode, BossChallengeAction bossChallengeAction) : base(gameMode, bossChallengeAction) {
		Debug.Assert(bossChallengeAction != null);
		m_bossChallengeAction = bossChallengeAction;
	}

	public override void StartChallenge() {
		Debug.Assert(m_bossChallengeAction != null);
		Debug.Assert(m_bossChallengeAction.BossSpawner != null);
		m_bossChallengeAction.BossSpawner.event_EntitySpawned += OnBossSpawned;

		m_bossChallengeAction.BossSpawner.Spawn(false);
	}

	public override void CleanUp() {
		m_bossChallengeAction.BossSpawner.event_EntitySpawned -= OnBossSpawned;

		GameData data = GameManager.Instance.GameData;
		Debug.Assert(data != null);
		data.ShowObjectiveBarUI = false;

		base.CleanUp();
	}

	public override void Update() {
		GameData data = GameManager.Instance.GameData;
		Debug.Assert(data != null);

		// The bar shows only while a spawned boss is alive, so it stays hidden before the spawn
		// and after the death.
		bool showObjectiveBar = m_bossEntity != null && m_bossEntity.IsAlive;

		if (showObjectiveBar) {
			data.ObjectiveBarHealth = m_bossEntity.Stats.HealthPercentage;
			data.ObjectiveBarLabel = m_bossEntity.Definition.Name;

			if (m_bossChallengeAction.BossTaunts.Length > 0) {
				if (m_currentBossTaunt == null || m_bossEntity.Stats.HealthPercentage < m_currentBossTaunt.MinHealthPercentage) {
					// Picks the qualifying tier with the highest threshold. For example, with
					// thresholds 1, 0.5 and 0.25 and health 0.4, only 0.25 is at or below 0.4, so
					// it is chosen. First() throws if no tier qualifies, so one tier needs a
					// threshold at or below any health the boss can have while alive.
					m_currentBossTaunt = m_bossChallengeAction.BossTaunts.Where(taunt => taunt.MinHealthPercentage <= m_bossEntity.Stats.HealthPercentage).OrderByDescending(taunt => taunt.MinHealthPercentage).First();
					Debug.Assert(m_currentBossTaunt != null);
					m_bossTauntTimer = new Timer(m_currentBossTaunt.MessageIntervalSeconds);
					m_remainingTauntMessages = new List<CharacterMessageAction>(m_currentBossTaunt.TauntMessageActions);
					
					if (m_currentBossTaunt.TierChangeTriggeredAction != null) {
						m_currentBossTaunt.TierChangeTriggeredAction.Activate();
					}
				} else {
					if (m_bossTauntTimer.HasElapsed && m_remainingTauntMessages.Count > 0) {
						// Each taunt in a tier plays at most once, in random order, one per
						// interval. Once the list is empty the tier stays silent until the next
						// tier change.
						CharacterMessageAction characterMessageAction = m_remainingTauntMessages[UnityEngine.Random.Range(0, m_remainingTauntMessages.Count)];
						characterMessageAction.Activate();
						m_remainingTauntMessages.Remove(characterMessageAction);
						m_bossTauntTimer = new Timer(m_currentBossTaunt.MessageIntervalSeconds);
					}
				}
			}
		}

		data.ShowObjectiveBarUI = showObjectiveBar;
	}

	private void OnBossSpawned(BaseEntity baseEntity) {
		Debug.Assert(baseEntity != null);
		m_bossEntity = baseEntity;
		m_bossEntity.event_OnKilled += OnBossDefeated;

		PatternAI ai = m_bossEntity.GetComponent<PatternAI>();
		Debug.Assert(ai != null);
		ai.SetMovePoints(m_bossChallengeAction.MovePoints);
	}

	private void OnBossDefeated(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo) {
		if (m_bossChallengeAction.CombatVolume != null) {
			m_bossChallengeAction.CombatVolume.Deactivate();
		}

		m_bossChallengeAction.Complete();
		GameManager.Instance.Mode.CompleteGameChallenge();
	}
}
