/*
 * Damages BaseEntity objects that touch its trigger and sit on a layer in the attack's mask. In
 * attack-until-exit mode it also keeps damaging them on a cooldown while they stay inside.
 * OnTriggerEnter hits once and records locally controlled entities in a list, which Update walks
 * each frame and OnTriggerExit prunes. Every hit goes through DamageEntity, which also plays the
 * sound and spawns the effect.
 */
using Roost;
using UnityEngine;
using System.Collections.Generic;
using Debug = Roost.Debug;

/// <summary>
/// A prefab that will either damage entities when they enter its trigger area, or as long as the entity
/// remains in the trigger area
/// </summary>
public class DamageVolume : MonoBehaviour 
{	
    [SerializeField]
    private Attack m_attack = null;
    
    [SerializeField]
    private SoundEffect m_soundEffect = null;
    
    [SerializeField]
    private Transform m_effect = null;
    
    [SerializeField]
    private bool m_attackUntilExit;
    
    [SerializeField]
    private float m_attackCooldown;
    
    private List<EntityInVolume> m_entitiesInVolume = new List<EntityInVolume>();

    private class EntityInVolume
    {
        public BaseEntity Entity;
        public float LastAttackTime;
    }
    
    private void Awake()
    {
        if (m_attackUntilExit)
        {
            // Only the exit callback removes entities from the list, so repeated damage depends on
            // this collider being a trigger.
            Debug.Assert(GetComponent<Collider>().isTrigger);
        }
    }
    
    private void Update()
    {
        if (m_attackUntilExit)
        {
            // Walking backwards lets RemoveAt drop destroyed entities without skipping the next
            // entry, and Unity's null comparison also catches entities that have been destroyed.
            for (int i = m_entitiesInVolume.Count - 1; i >= 0; --i)
            {
                if (m_entitiesInVolume[i].Entity == null)
                {
                    m_entitiesInVolume.RemoveAt(i);
                }
                else if (Time.time - m_entitiesInVolume[i].LastAttackTime >= m_attackCooldown)
                {
                    // With a 0.5 second cooldown and entry at 10.0 seconds, the next hit lands on
                    // the first frame at or after 10.5, and the stamp then moves to that frame's
                    // time.
                    DamageEntity(m_entitiesInVolume[i].Entity);
                    m_entitiesInVolume[i].LastAttackTime = Time.time;
                }
            }    
        }
    }
    
    private void OnTriggerEnter(Collider hitCollider)
    {
        BaseEntity hitEntity = hitCollider.GetComponent<BaseEntity>();    
        DamageEntity(hitEntity);
        
        // The entry hit above has already happened, so the stamp starts now and holds off the
        // first repeat for one full cooldown.
        if (m_attackUntilExit && hitEntity != null && hitEntity.IsControlledLocally)
        {
            m_entitiesInVolume.Add(new EntityInVolume { Entity = hitEntity, LastAttackTime = Time.time });
        }
    }

    private void OnTriggerExit(Collider exitCollider)
    {       
        BaseEntity exitEntity = exitCollider.GetComponent<BaseEntity>();
    
        if (exitEntity != null && m_attackUntilExit)
        {
           for (int i = m_entitiesInVolume.Count - 1; i >= 0; --i)
           {
                if (m_entitiesInVolume[i].Entity != null && m_entitiesInVolume[i].Entity == exitEntity)
                {
                    m_entitiesInVolume.RemoveAt(i);
                }
           }
        }
    }
    
    public void DamageEntity(BaseEntity hitEntity)
    {
        Debug.Assert(m_attack != null);

        // The layer test shifts a one into the entity's layer bit, so layer 9 checks bit value 512
        // in the mask. Null, undamageable or remotely controlled entities get no damage, sound or
        // effect.
        if (hitEntity != null && hitEntity.CanBeDamaged() && hitEntity.IsControlledLocally && (m_attack.RangedLayerMask.value & (1 << hitEntity.gameObject.layer)) != 0)
        {
            hitEntity.Damage(hitEntity, m_attack, hitEntity.Center(), hitEntity.transform.rotation);
            
            if (m_soundEffect != null)
            {
                SoundEffect.Create3DAudioInstance(m_soundEffect, hitEntity.transform.position, transform);
            }
            
            if (m_effect != null)
            {
                Util.InstantiatePrefab(m_effect, hitEntity.transform.position, hitEntity.transform.rotation, transform);         
            }
        }
    }
}
