/*
 * Scene-side setup for a boss fight: the spawner, combat volume, move points and health-tiered
 * taunts that GameChallengeBoss reads, plus the factory that builds that challenge.
 */
using UnityEngine;

#pragma warning disable 0649

public class BossChallengeAction : GameChallengeAction {
	// Public:

	public Spawner BossSpawner;
	public CombatVolume CombatVolume;
	public Transform[] MovePoints = new Transform[0];
	public BossTaunt[] BossTaunts = new BossTaunt[0];


	protected override GameChallenge ConstructGameChallenge() {
		return new GameChallengeBoss(GameManager.Instance.Mode, this);
	}

	[System.Serializable]
	public class BossTaunt {
		public TriggeredAction TierChangeTriggeredAction;
		/// <summary>
		/// This is the tier threshold as a health fraction. The active tier is the one with the
		/// highest threshold at or below the boss's current health.
		/// </summary>
		[Range(0, 1)]
		public float MinHealthPercentage = 1;
		public float MessageIntervalSeconds = 1;
		public CharacterMessageAction[] TauntMessageActions = new CharacterMessageAction[0];
	}
}
