/*
 * Server-side enemy spawner: Spawn starts a coroutine that waits the configured delay,
 * network-instantiates the enemy at this transform's position and rotation, optionally idles its
 * AI and raises event_EntitySpawned with the new entity.
 */
using Roost;
using System.Collections;
using UnityEngine;

#pragma warning disable 0649

public class Spawner : MonoBehaviour {
	public delegate void EntitySpawnedDelegate(BaseEntity spawnedEntity);
	public event EntitySpawnedDelegate event_EntitySpawned;


	// Private:

	[SerializeField] private EnemyDefinition m_enemyDefinition;
	[SerializeField] private float m_delay;
	[SerializeField] private bool m_isWaveTwo;

	public bool IsWaveTwo {
		get { return m_isWaveTwo; }
	}

	public EnemyDefinition EnemyDefinition {
		get { return m_enemyDefinition; }
	}

	public void Spawn(bool idle) {
		// Nothing happens on clients or when enemy spawns are globally disabled, and in those
		// cases the spawned event never fires.
		if (ConnectionManager.Instance.IsServer && GlobalSettings.EnableEnemySpawns) {
			StartCoroutine(Spawn_Coroutine(idle));
		}
	}

	private IEnumerator Spawn_Coroutine(bool idle) {
		yield return new WaitForSeconds(m_delay);

		// Server status is checked again after the delay in case it changed during the wait.
		if (ConnectionManager.Instance.IsServer) {
			BaseEntity spawnedEntity = GameManager.Instance.NetworkInstantiateEntity<BaseEntity>(m_enemyDefinition, transform.position, transform.rotation);
			RWBYAI ai = spawnedEntity.GetComponent<RWBYAI>();
			// Idling applies only when requested and when the entity has an RWBYAI component;
			// otherwise the AI is left as spawned.
			if (ai != null && idle) {
				ai.BecomeIdle();
			}
			if (event_EntitySpawned != null) {
				event_EntitySpawned(spawnedEntity);
			}
		}
	}
}
