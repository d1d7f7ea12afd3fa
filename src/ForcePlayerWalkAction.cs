/*
 * Writes the configured force-walk flag into the shared game data and completes.
 */
using UnityEngine;

public class ForcePlayerWalkAction : TriggeredAction
{
	[SerializeField]
	bool m_forcePlayerWalk = true;

	public ForcePlayerWalkAction()
	{
	}

	protected override void OnActivated()
	{
		GameManager.Instance.GameData.ForcePlayerWalking = m_forcePlayerWalk;

		Complete();
	}
}
