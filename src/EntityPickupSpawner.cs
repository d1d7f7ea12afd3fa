using System.Collections.Generic;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// Spawns a given prefab at the death position if an entity with
/// this spawner attached is killed.
/// 
/// Must be attached to either the enemy or player.
/// </summary>
public class EntityPickupSpawner : EntityComponent<BaseEntity>
{
    private void Start()
    {
        m_base.event_OnKilled += OnEntityKilled;
    }

    private void OnEntityKilled(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
    {
        // Only the server rolls and spawns, so a kill gives at most one networked pickup. A
        // probability of 1 always spawns, because Random.value never exceeds 1.
        if (ConnectionManager.Instance.IsServer &&
            Random.value <= m_probability)
        {
            Pickup pickupInstance = Util.NetworkInstantiatePrefabOnSpawnPoint<Pickup>(m_pickupPrefab, transform);
            Debug.Assert(pickupInstance != null);

            // The pickup becomes the key to these objects.
            pickupInstance.Initialize(m_activatableObjects);
        }
    }

    /// <summary>
    /// Forces probability to 1 so the replacement pickup always drops.
    /// </summary>
    public void OverridePrefab(Pickup newPickup, ActivatableObject[] activatableObjects)
    {
        m_pickupPrefab = newPickup;
        m_activatableObjects = activatableObjects;
        m_probability = 1f;
    }

    [SerializeField]
    private Pickup m_pickupPrefab = null;

    [Range(0f, 1f)]
    [SerializeField]
    private float m_probability = 1f;

    [Tooltip("References to the activatable objects (ex: doors) this pickup acts as a key to.")]
    [SerializeField]
    private  ActivatableObject[] m_activatableObjects = new ActivatableObject[0];
}
