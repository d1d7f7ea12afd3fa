/*
 * Spawns enemies from child Spawner components, scaled to the player count, and counts kills. The
 * kill count drives an optional auxiliary action and the encounter's completion. OnActivated picks
 * the active spawners, spawns them and links each spawned entity's death to the shared kill
 * counter. Two per-frame coroutines then compare that counter with the number of spawners, and
 * each can be cut short by its own optional timeout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;



public class Encounter : EncounterBase
{
    // data members
    [SerializeField]
    bool m_idle = false;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    float m_auxiliaryPercentage = 1.0f;

    [SerializeField]
    TriggeredAction m_auxiliaryAction = null;

    [SerializeField]
    float m_auxiliaryTimeoutSeconds = 60.0f;

    [SerializeField]
    bool m_useAuxiliaryTimeout = false;

    [SerializeField]
    float m_completionTimeoutSeconds = 60.0f;

    [SerializeField]
    bool m_useCompletionTimeout = false;

    List<Spawner> m_spawners = null;

    int m_defeatedEnemies = 0;

    /// <summary>
    /// Groups the child spawners by their enemy's difficulty and keeps only the first balanced
    /// count of each group, in GetComponentsInChildren order. With half the maximum players, a
    /// group of 5 keeps RoundToInt(2.5) = 2, because halves round to even. Any non-empty group
    /// keeps at least 1.
    /// </summary>
    public IEnumerable<Spawner> GetActiveSpawners()
    {
		Spawner[] spawners = GetComponentsInChildren<Spawner>();
		
		Dictionary<EnemyDefinition.DifficultyEnum, List<Spawner>> difficultyToSpawns = new Dictionary<EnemyDefinition.DifficultyEnum, List<Spawner> >();
		foreach (Spawner spawner in spawners)
		{
			if (!difficultyToSpawns.ContainsKey(spawner.EnemyDefinition.Difficulty))
			{
				difficultyToSpawns[spawner.EnemyDefinition.Difficulty] = new List<Spawner>();
			}
			difficultyToSpawns[spawner.EnemyDefinition.Difficulty].Add(spawner);
		}
		
		List<Spawner> finalSpawners = new List<Spawner>();
		foreach (List<Spawner> difficultyGroup in difficultyToSpawns.Values)
		{
			finalSpawners.AddRange(GetBalancedSpawns(difficultyGroup));
		}
		return finalSpawners;
    }
	
	List<Spawner> GetBalancedSpawns(List<Spawner> spawns)
	{
		return spawns.Take(SpawnPoolEncounter.GetBalancedSpawnCount(spawns.Count)).ToList();
	}

    protected override void OnActivated()
    {
        // The spawner count is the denominator for both waits below, so it fixes how many kills
        // complete the encounter.
        m_spawners = new List<Spawner>(GetActiveSpawners());

        Roost.Debug.Assert(m_spawners != null);
        foreach (var spawner in m_spawners)
        {
            spawner.Spawn(m_idle);
            spawner.event_EntitySpawned += OnEntitySpawned;
        }

        if (m_auxiliaryAction != null)
        {
            StartCoroutine(WaitForAuxiliaryAction());
        }

        StartCoroutine(WaitForCompletion());
    }

    void OnEntitySpawned(BaseEntity entity)
    {
        entity.event_OnKilled += (BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo) =>
        {
            // A single counter is shared by every spawned entity, whichever spawner produced it.
            m_defeatedEnemies++;
            if (m_onEnemyKilled != null)
            {
                m_onEnemyKilled();
            }
        };
    }

    IEnumerator WaitForAuxiliaryAction()
    {
        Roost.Debug.Assert(m_auxiliaryAction != null);
        Roost.Timer timer = new Roost.Timer(m_auxiliaryTimeoutSeconds);

        while (true)
        {
            // Float division: with 4 spawners and 3 kills, 0.75 meets a percentage of 0.75. With
            // no spawners, 0/0 is NaN, which never compares true, so only the timeout can end this
            // wait.
            if ((m_defeatedEnemies / (m_spawners.Count * 1.0f)) >= m_auxiliaryPercentage)
            {
                break;
            }

            if (m_useAuxiliaryTimeout && timer.HasElapsed)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        m_auxiliaryAction.Activate(null);
    }

    IEnumerator WaitForCompletion()
    {
        Roost.Timer timer = new Roost.Timer(m_completionTimeoutSeconds);

        while (true)
        {
            // Requires exact equality with the spawner count; with no spawners it holds on the
            // first check.
            if (m_defeatedEnemies == m_spawners.Count)
            {
                break;
            }

            if (m_useCompletionTimeout && timer.HasElapsed)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        Complete();
    }

    /// <summary>
    /// Recomputes the spawner selection, so the result follows the current player count.
    /// </summary>
    public override int GetTotalEnemiesInEncounter()
    {
        return GetActiveSpawners().Count();
    }
}
