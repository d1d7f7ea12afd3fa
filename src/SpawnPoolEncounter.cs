/*
 * Runs an ordered list of enemy groups supplied by a subclass, spawning each group's player-scaled
 * number of enemies over time, and completes once every group is defeated. RunSpawnGroups walks
 * the groups in order and can hold a group until all earlier groups have finished spawning or have
 * been defeated. For each group it starts two coroutines: one spawns the enemies and links their
 * deaths to a per-group kill count, and the other watches that count to fire the group's auxiliary
 * and next actions. Spawn points are children of a pool transform; the free point nearest a living
 * player is preferred, and each used point is reserved for ten seconds.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;


public abstract class SpawnPoolEncounter : EncounterBase
{
    // data members:
    [SerializeField]
    Transform m_spawnPool = null;

	/// <summary>
	/// Kill count per group, keyed by the SubEncounter instance. WaitForSpawnGroup resets it to
	/// zero, and the kill handler creates it if it is absent.
	/// </summary>
	Dictionary<SubEncounter, int> m_enemiesDefeatedPerGroup = new Dictionary<SubEncounter, int>();
	/// <summary>
	/// Maps each spawn point to the Time.time at which its reservation ends; a point is free once
	/// that time has passed.
	/// </summary>
	Dictionary<Transform, float> m_spawnPointUsage = new Dictionary<Transform, float>();


	///
	/// public members
	///
	
	protected SpawnPoolEncounter() : base()
	{
	}
	
	
    ///
    /// protected/private member functions:
    ///

    protected override void OnActivated()
    {
        StartCoroutine(RunSpawnGroups());
    }

	protected abstract SubEncounter[] GetSubEncounters();

	/// <summary>
	/// Skips null groups and groups missing either data object. Both running and counting use this
	/// filter, so they see the same groups.
	/// </summary>
	SubEncounter[] GetValidSubEncounters()
	{
		return GetSubEncounters().Where(subEncounter => (subEncounter != null && subEncounter.Data != null && subEncounter.AdHocData != null)).ToArray();
	}
		
    IEnumerator RunSpawnGroups()
    {
        // These counters are raised by callbacks passed to the child coroutines, which capture
        // them as shared variables.
        int spawnedGroups = 0;
        int defeatedGroups = 0;

		var validGroups = GetValidSubEncounters();
		for (int groupIndex = 0; groupIndex < validGroups.Length; groupIndex++)
        {
            var subEncounter = validGroups[groupIndex];
            Roost.Debug.Assert(subEncounter != null);
            Roost.Debug.Assert(subEncounter.Data != null);
            Roost.Debug.Assert(subEncounter.AdHocData != null);

            // Only groups before groupIndex have been started when this runs. The count reaching
            // groupIndex therefore means every earlier group has finished spawning, in whatever
            // order.
            if (subEncounter.Data.WaitForPreviousGroupsSpawned)
            {
                while (spawnedGroups < groupIndex)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            if (subEncounter.Data.WaitForPreviousGroupsDefeated)
            {
                while (defeatedGroups < groupIndex)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

			// Computed once, so the spawner and the watcher agree on the group size even if the
			// player count changes later.
			int balancedTotalEnemies = GetBalancedSpawnCount(subEncounter.Data.TotalEnemies);
			// StartCoroutine runs the watcher up to its first yield, so this group's kill count is
			// zeroed before RunSpawnGroup starts.
			StartCoroutine(WaitForSpawnGroup(subEncounter, balancedTotalEnemies, () => { defeatedGroups++; }));
            StartCoroutine(RunSpawnGroup(subEncounter, balancedTotalEnemies, () => { spawnedGroups++; }));
        }

		// With no valid groups, this check passes at once and the encounter completes immediately.
		while (defeatedGroups < validGroups.Length)
        {
            yield return new WaitForEndOfFrame();
        }

        Complete();
    }

    IEnumerator WaitForSpawnGroup(SubEncounter subEncounter, int balancedTotalEnemies, System.Action onCompletelyDefeated)
    {
        // Also clears any count left from an earlier activation of the same group.
        m_enemiesDefeatedPerGroup[subEncounter] = 0;
        bool firedAuxiliary = false;

        while (true)
        {
            if (subEncounter.AdHocData.AuxiliaryAction != null)
            {
                if (!firedAuxiliary)
                {
                    // Fires once, when the defeated fraction reaches the percentage: with 4
                    // enemies and 0.5, at the second kill. This check runs before the completion
                    // check, so when one kill crosses both, the auxiliary action fires first.
                    if ((m_enemiesDefeatedPerGroup[subEncounter] * 1.0f) / balancedTotalEnemies * 1.0f >= subEncounter.AdHocData.AuxiliaryPercentage)
                    {
                        subEncounter.AdHocData.AuxiliaryAction.Activate(null);
                        firedAuxiliary = true;
                    }
                }
            }

            // A group of zero enemies counts as defeated on the first check.
            if (m_enemiesDefeatedPerGroup[subEncounter] >= balancedTotalEnemies)
            {
                if (subEncounter.AdHocData.NextAction != null)
                {
                    subEncounter.AdHocData.NextAction.Activate(null);
                }

                break;
            }

            yield return new WaitForEndOfFrame();
        }

        if (onCompletelyDefeated != null)
        {   
            onCompletelyDefeated();
        }
    }

    IEnumerator RunSpawnGroup(SubEncounter subEncounter, int balancedTotalEnemies, System.Action onGroupCompletelySpawned)
    {
        // DelaySeconds is counted from when the group is started, after any waits in
        // RunSpawnGroups.
        yield return new WaitForSeconds(subEncounter.Data.DelaySeconds);

        for (int spawnsMade = 0; spawnsMade < balancedTotalEnemies; ++spawnsMade)
        {
            // Fallback order is the group's override pool, then the encounter's pool, then this
            // transform when no pool is set or the chosen pool has no children.
            var spawnPoint = transform;

            if (subEncounter.AdHocData.OverrideSpawnPool != null)
            {
                spawnPoint = ChooseSpawnPoint(subEncounter.AdHocData.OverrideSpawnPool);
            }
            else if (m_spawnPool != null)
            {
                spawnPoint = ChooseSpawnPoint(m_spawnPool);
            }

            if (spawnPoint == null)
            {
                spawnPoint = transform;

            }

            Roost.Debug.Assert(spawnPoint != null);
			BaseEntity spawnedEntity = GameManager.Instance.NetworkInstantiateEntity<BaseEntity>(subEncounter.Data.EnemyDefinition, spawnPoint.position, spawnPoint.rotation);

            var ai = spawnedEntity.GetComponent<RWBYAI>();
            if (ai != null && subEncounter.AdHocData.Idle)
            {
                ai.BecomeIdle();
            }

            // Each death raises the group's count, which WaitForSpawnGroup polls, and notifies
            // m_onEnemyKilled.
            spawnedEntity.event_OnKilled += (BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo) =>
            {
                if (!m_enemiesDefeatedPerGroup.ContainsKey(subEncounter))
                {
                    m_enemiesDefeatedPerGroup[subEncounter] = 0;
                }

                m_enemiesDefeatedPerGroup[subEncounter]++;

                if (m_onEnemyKilled != null)
                {
                    m_onEnemyKilled();
                }
            };

			// Jitter is drawn from -DelayVariation to +DelayVariation. This wait also follows the
			// last spawn, so the spawned callback comes one delay after the final enemy appears.
			yield return new WaitForSeconds(subEncounter.Data.DelayBetweenSpawns + Random.Range(-subEncounter.Data.DelayVariation, subEncounter.Data.DelayVariation));
        }

        if (onGroupCompletelySpawned != null)
        {
            onGroupCompletelySpawned();
        }
    }

	public static int GetBalancedSpawnCount(int spawnCount)
	{
		// This check is needed because ScaleSpawnCount never returns less than 1, even for a count
		// of 0.
		if (spawnCount <= 0)
		{
			return 0;
		}

		int playerCount = GameManager.Instance.GameData.ActivePlayerCount;

		// When enabled in GlobalSettings, the debug player count replaces the real one.
		if (GlobalSettings.UseDebugPlayerCount)
		{
			playerCount = GlobalSettings.DebugPlayerCount;
		}

		return ScaleSpawnCount(spawnCount, playerCount);
	}

	public static int ScaleSpawnCount(int spawnCount, int playerCount)
    {
        // Scales by the share of GameData.maxPlayers present and rounds to the nearest integer,
        // with halves going to even. With half the maximum players and 6 enemies, the result is 3.
        // Any result that rounds to 0 becomes 1.
        return Mathf.Max(1, Mathf.RoundToInt(playerCount * 1.0f/GameData.maxPlayers * 1.0f * spawnCount));
    }

    /// <summary>
    /// Sums the balanced count of each valid group at the current player count. This matches what
    /// RunSpawnGroups spawns only if the player count stays the same.
    /// </summary>
    public override int GetTotalEnemiesInEncounter()
    {
        int total = 0;

		var validSubEncounters = GetValidSubEncounters();

		for (int subEncounterIndex = 0; subEncounterIndex < validSubEncounters.Length; ++subEncounterIndex)
        {
			if (validSubEncounters[subEncounterIndex].Data != null)
            {
				total += GetBalancedSpawnCount(validSubEncounters[subEncounterIndex].Data.TotalEnemies);
            }
        }

        return total;
    }

    Transform ChooseSpawnPoint(Transform spawnPool)
    {
        Transform[] availableSpawns;
        if (spawnPool != null)
        {
            availableSpawns = new Transform[spawnPool.childCount];
            for (int i = 0; i < spawnPool.childCount; ++i)
            {
                availableSpawns[i] = spawnPool.GetChild(i);
            }
        }
        else
        {
            availableSpawns = new Transform[0];
        }
        if (availableSpawns.Length > 0)
        {

            const float kReservationTime = 10.0f;


            List<Vector3> playerLocations = new List<Vector3>();
            // Only living player characters draw spawns toward them.
            foreach (var playerData in GameManager.Instance.GameData.ValidPlayers)
            {
                var playerCharacter = playerData.GetPlayerCharacter();
                if (playerCharacter != null && playerCharacter.IsAlive)
                {
                    playerLocations.Add(playerCharacter.transform.position);
                }
            }

            // Returns the unreserved point with the smallest squared distance to any living
            // player. Returns null if every point is reserved or no player is alive.
            System.Func<Transform> findClosestSpawnPoint = () =>
            {
                float minDistance = float.MaxValue;
                Transform spawnPoint = null;
                for (int i = 0; i < availableSpawns.Length; ++i)
                {
                    float timeToFree;
                    if (!m_spawnPointUsage.TryGetValue(availableSpawns[i], out timeToFree) || timeToFree < Time.time)
                    {
                        for (int j = 0; j < playerLocations.Count; ++j)
                        {
                            float distance = (availableSpawns[i].transform.position - playerLocations[j]).sqrMagnitude;
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                spawnPoint = availableSpawns[i];
                            }
                        }
                    }
                }

                return spawnPoint;
            };

            var chosenSpawnPoint = findClosestSpawnPoint();

            // if we get to a point where everything else is on cooldown, then reduce cooldown quickly
            if (chosenSpawnPoint == null)
            {
				// Pulls every stored reservation back by half the reservation time, including
				// reservations for points in other pools. For example, at 8 s, a point reserved
				// until 12 s becomes free from 7 s. The keys are copied first because the
				// dictionary cannot change while it is being enumerated.
				var keys = m_spawnPointUsage.Keys.ToArray();
                for (int i = 0; i < keys.Length; ++i)
                {
                    m_spawnPointUsage[keys[i]] -= kReservationTime * 0.5f;
                }

                chosenSpawnPoint = findClosestSpawnPoint();
            }

            if (chosenSpawnPoint == null)
            {
                // Reached when there is still no point, for example when no player is alive: picks
                // any child at random, reserved or not.
                chosenSpawnPoint = availableSpawns[Random.Range(0, availableSpawns.Length)];
            }

            if (chosenSpawnPoint != null)
            {
                // Reserves the point for kReservationTime seconds from now, overwriting any
                // earlier reservation.
                m_spawnPointUsage[chosenSpawnPoint] = Time.time + kReservationTime;
            }

            return chosenSpawnPoint;
        }
        else
        {
            // Null is returned only for a missing or childless pool; RunSpawnGroup then uses its
            // own transform.
            return null;
        }
    }
}
