/*
 * Calls the assigned spawner over and over while spawning is switched on. It waits a randomly
 * varied interval between spawns and pauses whenever the living count reaches a cap that depends
 * on how many players are active. The count rises on each spawn event and falls on each spawned
 * entity's killed event, both hooked up in Start, and EntityCount exposes it.
 */
using UnityEngine;
using System.Collections;

public class ContinuousSpawner : MonoBehaviour
{
    [SerializeField]
    Spawner m_spawner;
    [SerializeField]
    bool m_idle;
    [SerializeField]
    int[] m_maxAllowedEntitiesPerPlayer = new int[GameData.maxPlayers];
    [SerializeField]
    float m_spawnInterval = 3f;
    [SerializeField]
    float m_spawnIntervalRandomMagnitude = 1f;
    [SerializeField]
    bool m_randomizeInitialInterval = true;

    int m_entityCount = 0;
    bool m_isSpawning = false;

    // Public
    public int EntityCount { get { return m_entityCount; } }

    public void SetContinuousSpawnState(bool state)
    {
        // Asking for the current state again returns early, so switching on twice never starts a
        // second spawning loop.
        if (m_isSpawning == state)
        {
            return;
        }

        m_isSpawning = state;

        if (!m_isSpawning)
        {
            StopAllCoroutines();
        }
        else
        {
            StartCoroutine(SpawnContinuously());
        }
    }

    IEnumerator SpawnContinuously()
    {
        var currentSpawnInterval = GetSpawnInterval();
        if (m_randomizeInitialInterval)
        {
            // Moves the first spawn anywhere from zero up to the drawn interval; for example, a
            // drawn 3.4 s becomes a wait of between 0 and 3.4 s.
            currentSpawnInterval = Random.Range(0f, currentSpawnInterval);
        }

        while (true)
        {
            yield return new WaitForSeconds(currentSpawnInterval);

            // At the cap this checks once per frame and spawns as soon as the count drops below
            // it, without waiting out another interval.
            while (m_entityCount >= GetMaxAllowedEntities())
            {
                yield return new WaitForEndOfFrame();
            }

            m_spawner.Spawn(m_idle);
            currentSpawnInterval = GetSpawnInterval();
        }
    }

    float GetSpawnInterval()
    {
        return m_spawnInterval + Random.Range(-m_spawnIntervalRandomMagnitude, m_spawnIntervalRandomMagnitude);
    }

    int GetMaxAllowedEntities()
    {
        // Uses active player count minus one as the index, clamped to the array: 2 players read
        // entry 1, 0 players read entry 0, and more players than entries read the last entry.
        return m_maxAllowedEntitiesPerPlayer[Mathf.Clamp(ApplicationManager.Instance.Data.ActivePlayerCount - 1, 0, m_maxAllowedEntitiesPerPlayer.Length - 1)];
    }

    // Monobehaviour Functions
    void Start()
    {
        if (m_spawner != null)
        {
            m_spawner.event_EntitySpawned += (BaseEntity enemy) =>
            {
                m_entityCount++;

                enemy.event_OnKilled += (BaseEntity victim, BaseEntity killer, System.Collections.Generic.List<BaseEntity> assisters, HitInfo hitInfo) =>
                {
                    m_entityCount--;
                };
            };
        }
    }
}
