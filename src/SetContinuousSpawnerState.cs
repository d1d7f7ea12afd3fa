/*
 * Sets every linked continuous spawner to the same on or off state, skipping empty slots, then
 * completes.
 */
using UnityEngine;

public class SetContinuousSpawnerState : TriggeredAction
{
	[SerializeField]
	private ContinuousSpawner[] m_continuousSpawners = new ContinuousSpawner[0];

	[SerializeField]
	private bool m_state = true;

	protected override void OnActivated()
	{
		foreach (ContinuousSpawner continuousSpawner in m_continuousSpawners)
		{
			if (continuousSpawner != null)
			{
				continuousSpawner.SetContinuousSpawnState(m_state);
			}
		}
		Complete();
	}
}
