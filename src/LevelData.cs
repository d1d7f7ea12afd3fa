/*
 * Scene component that holds a level's spawn and camera anchors, with getters that assert the
 * setup and tolerate out-of-range indices. Player spawns are grouped per checkpoint, and each
 * group also lists objects to disable and triggered actions. Enemy lookups take either the first
 * spawn point or the nearest non-null one.
 */
using System.Linq;
using UnityEngine;

public class LevelData : MonoBehaviour
{
	[System.Serializable]
	public class SpawnPoints
	{
		public Transform[] PlayerSpawnPoints = new Transform[MaxPlayerSpawnPoints];

		public GameObject[] DisabledObjects = new GameObject[0];

		public TriggeredAction[] TriggeredActions = new TriggeredAction[0];
	}

	const int MaxPlayerSpawnPoints = 4;

	[SerializeField]
	Transform m_debugSpawnPoint;

	[SerializeField]
	Transform m_defaultPlayerSpawnPoint;

	[SerializeField]
	SpawnPoints[] m_checkpointSpawnPoints = new SpawnPoints[0];

	[SerializeField]
	Transform[] m_enemySpawnPoints = new Transform[0];

	[SerializeField]
	Transform m_cameraTransformStart;

	[SerializeField]
	Transform m_cameraTransformMain;

	public Transform GetCameraStart()
	{
		Roost.Debug.Assert(m_cameraTransformStart != null);

		return m_cameraTransformStart;
	}

	public Transform GetCameraMain()
	{
		Roost.Debug.Assert(m_cameraTransformMain != null);

		return m_cameraTransformMain;
	}

	public Transform GetPlayerSpawnPoint(int checkpointIndex, int playerIndex)
	{
		Roost.Debug.Assert(m_checkpointSpawnPoints != null);
		Roost.Debug.Assert(m_checkpointSpawnPoints.Length > 0);
		// Clamping lets callers pass any index: checkpoint 5 with three groups resolves to group
		// 2, player 7 resolves to slot 3, and negatives become 0.
		checkpointIndex = Mathf.Clamp(checkpointIndex, 0, m_checkpointSpawnPoints.Length - 1);
		playerIndex = Mathf.Clamp(playerIndex, 0, MaxPlayerSpawnPoints - 1);

		// When the global flag is on and a debug point is assigned, it overrides every checkpoint.
		if (GlobalSettings.UseDebugSpawnPoint && m_debugSpawnPoint != null)
		{
			return m_debugSpawnPoint;
		}

		// An empty slot falls back to the single default spawn point.
		if (m_checkpointSpawnPoints[checkpointIndex].PlayerSpawnPoints[playerIndex] != null)
		{
			return m_checkpointSpawnPoints[checkpointIndex].PlayerSpawnPoints[playerIndex];
		}

		return m_defaultPlayerSpawnPoint;
	}

	public Transform GetDefaultEnemySpawnPoint()
	{
		Roost.Debug.Assert(m_enemySpawnPoints != null);
		Roost.Debug.Assert(m_enemySpawnPoints.Length > 0);

		return m_enemySpawnPoints[0];
	}

	public Transform GetClosestEnemySpawnPoint(Vector3 position)
	{
		Roost.Debug.Assert(m_enemySpawnPoints != null);
		Roost.Debug.Assert(m_enemySpawnPoints.Length > 0);

		// Squared distance orders the points the same way as true distance; null entries are
		// skipped, so the result is null only if every entry is null.
		var closestSpawnPoint = m_enemySpawnPoints.Where(point => point != null).OrderBy(point => Vector3.SqrMagnitude(point.position - position)).FirstOrDefault();

		Roost.Debug.Assert(closestSpawnPoint != null);

		return closestSpawnPoint;
	}

	public SpawnPoints GetCheckpointData(int checkpointIndex)
	{
		checkpointIndex = Mathf.Clamp(checkpointIndex, 0, m_checkpointSpawnPoints.Length - 1);

		return m_checkpointSpawnPoints[checkpointIndex];
	}
}
