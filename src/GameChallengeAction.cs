/*
 * Server-only trigger that builds a concrete challenge through the subclass factory, registers it
 * with the game mode, then either hands it to a begin-challenge action or starts it directly.
 */
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

#pragma warning disable 0649

public abstract class GameChallengeAction : TriggeredAction {
	// Public:

	public TriggeredAction OnDefeat;


	// Private:

	[SerializeField] private BeginChallengeAction m_beginChallengeAction;


	protected sealed override void OnActivated() {
		Debug.Assert(ConnectionManager.Instance.IsServer);

		Debug.Assert(GameManager.Instance.Mode != null);
		GameChallenge challenge = ConstructGameChallenge();
		Debug.Assert(challenge != null);

		// The challenge is registered before it is started, so the mode already holds it when
		// start-up runs.
		GameManager.Instance.Mode.SetupGameChallenge(challenge);

		if (m_beginChallengeAction != null) {
			m_beginChallengeAction.InitializeBeginChallengeAction(challenge);
		} else {
			challenge.StartChallenge();
		}
	}

	protected abstract GameChallenge ConstructGameChallenge();
}
