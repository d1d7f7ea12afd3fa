/*
 * Starts a GameChallenge when activated. The challenge is set once through
 * InitializeBeginChallengeAction, and activating without one logs an error.
 */
using UnityEngine;





public class BeginChallengeAction : TriggeredAction
{
	// data members:
	private GameChallenge m_gameChallenge;

	///
	/// public member functions:
	///
	
	public BeginChallengeAction()
	{
	}

	/// <summary>
	/// A null challenge fails the first assertion, and a second call fails the second.
	/// </summary>
	public void InitializeBeginChallengeAction(GameChallenge gameChallenge)
	{
		Roost.Debug.Assert(gameChallenge != null);
		Roost.Debug.Assert(m_gameChallenge == null);
		m_gameChallenge = gameChallenge;
	}

	
	///
	/// protected/private member functions:
	/// 

	protected override void OnActivated()
	{
		if (m_gameChallenge != null)
		{
			m_gameChallenge.StartChallenge();
		}
		else
		{
			Debug.LogError("This BeginChallengeAction was never initialized with a GameChallenge!");
		}
	}
}
