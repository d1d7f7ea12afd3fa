/*
 * Base for a single challenge run by the game mode: holds the mode, the action that configured it
 * and a coroutine keeper, and gives subclasses a shared defeat path.
 */
using Roost;

public abstract class GameChallenge {
	// Protected:

	protected readonly GameMode m_gameMode;
	protected readonly GameChallengeAction m_gameChallengeAction;

	protected CoroutineKeeper m_coroutineKeeper;


	public abstract void StartChallenge();
	public abstract void Update();

	public GameChallenge(GameMode gameMode, GameChallengeAction gameChallengeAction) {
		Debug.Assert(gameMode != null);
		m_gameMode = gameMode;

		Debug.Assert(gameChallengeAction != null);
		m_gameChallengeAction = gameChallengeAction;

		m_coroutineKeeper = CoroutineKeeper.Create();
	}

	protected GameData Data {
		get { return GameManager.Instance.GameData; }
	}

	protected virtual void Defeat() {
		if (m_gameChallengeAction.OnDefeat != null) {
			m_gameChallengeAction.OnDefeat.Activate();
		}

		GameManager.Instance.Mode.CompleteGameChallenge();
	}

	/// <summary>
	/// Releases the keeper created in the constructor; the field is null afterward, so no more
	/// coroutines may be run through it.
	/// </summary>
	public virtual void CleanUp() {
		m_coroutineKeeper.Release();
		m_coroutineKeeper = null;
	}
}
