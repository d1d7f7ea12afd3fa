/*
 * Delivers an attack when its trigger touches something on a layer in the attack's mask: it hits
 * the entity owning the touched collider, optionally splashes an area attack around itself, then
 * runs Impact. Impact marks the hit, spawns the effect and may destroy the object. A detonating
 * projectile splashes its area attack once, either after a timer or when its owner dies, and goes
 * through the same Impact path. When it is destroyed with its owner, SetOwner must be called
 * before the first Update, or the projectile is removed at once.
 */
using Roost;
using UnityEngine;
using System.Collections;
using Debug = Roost.Debug;

/// <summary>
/// Projectiles fired by entities and hit 
/// </summary>
public class Projectile : MonoBehaviour 
{    
    [SerializeField]
    private Attack m_attack = null;
    
    [SerializeField]
    private Attack m_aoeSplashAttack = null;
    
    [SerializeField]
    private GameObject m_impactEffectPrefab = null;
    
    [SerializeField]
    private SphereCollider m_aoeCollider = null;
    
    [SerializeField]
    private bool m_canHitMultipleTimes;
    
    [SerializeField]
    private bool m_destroyOnCharHit = true, m_destroyOnEnvHit = true;
    
    [SerializeField]
    [Tooltip("Deal damage to enemies immediately in the trigger area, then disable the projectile.")]
    private bool m_instantaneous;
    
    [SerializeField]
    [Tooltip("Destroy the Projectile if the Owner is destroyed.")]
    private bool m_destroyWithOwner = true;
    
    [SerializeField]
    private bool m_detonates;
        
    [SerializeField] private float m_SecondsToDetonate;
    
    private BaseCharacter m_owner;
    
    private bool m_hasHit;
    
    private bool m_canHit = true;

    private enum ImpactType
    {
        Character,
        Environment
    }
    
    private void Awake()
    {
        // Without an explicit collider, the projectile's own SphereCollider supplies the splash
        // radius.
        if (m_aoeSplashAttack != null && m_aoeCollider == null)
        {
            m_aoeCollider = GetComponent<SphereCollider>();
            Debug.Assert(m_aoeCollider != null);
        }
        
        if (m_instantaneous)
        {
            // Instantaneous projectiles accept contacts for 0.1 seconds only, after which m_canHit
            // stays false.
            StartCoroutine(DisableProjectile());
        }

        if (m_detonates)
        {
            Debug.Assert(m_aoeSplashAttack != null);
            Debug.Assert(m_aoeCollider != null);
            StartCoroutine(WaitAndDetonate());
        }
    }

    private void Update()
    {
        if (m_detonates && m_owner != null && m_owner.IsDead)
        {
            // Detonate can run either here or from the timer, once.
            Detonate();
        }
    
        if (m_owner == null && m_destroyWithOwner)
        {
            UnityEngine.Debug.LogWarning("Destroying " + gameObject.name + " because its Owner has been destroyed.");
            Destroy(gameObject);
        }
    }
    
    private IEnumerator DisableProjectile()
    {
        yield return new WaitForSeconds(0.1f);
        m_canHit = false;
    }
    
    
    private IEnumerator WaitAndDetonate()
    {
        yield return new WaitForSeconds(this.m_SecondsToDetonate);
        if (m_detonates)
            this.Detonate();
    }
    
    private void Detonate()
    {
        // Clearing the flag first keeps the timer coroutine, which checks it, from detonating a
        // second time after an owner-death detonation, and stops Update from calling again.
        m_detonates = false;
        // Only the x scale enters the radius: a collider radius of 0.5 on an object scaled by 4
        // gives a 2-unit splash.
        BaseCharacter.DamageTargetsInRadius(transform.position, m_aoeCollider.radius * m_aoeCollider.transform.localScale.x, m_owner,
            null, m_aoeSplashAttack);
                    
        Impact(ImpactType.Environment, false);
    }

    public void SetOwner(BaseCharacter owner)
    {
        Debug.Assert(owner != null);
        m_owner = owner;
    }
    
    private void OnTriggerEnter(Collider hit)
    {
        if (m_canHit && !m_hasHit && (m_attack.RangedLayerMask.value & (1 << hit.gameObject.layer)) != 0)
        {
            bool hitBlocked = false;
            
            // Searching parents lets a hit on a child hitbox resolve to the entity that owns it.
            // Hit returning false marks the hit as blocked, which later suppresses the impact
            // effect.
            BaseEntity hitEntity = hit.GetComponentInParent<BaseEntity>();
            if (hitEntity != null && m_owner != null)
            {
                hitBlocked = !hitEntity.Hit(m_owner, m_attack, hit, transform.position, transform.rotation);
            }
            
            if (m_aoeSplashAttack != null)
            {
                Debug.Assert(m_aoeCollider != null);
                float radius = m_aoeCollider.radius * m_aoeCollider.transform.localScale.x;
            	BaseCharacter.DamageTargetsInRadius(transform.position, radius, m_owner, hitEntity, m_aoeSplashAttack);
        	}
            // Anything not on the terrain layer counts as a character impact, so
            // m_destroyOnCharHit decides what happens to the projectile.
            Impact(hit.gameObject.layer == GameManager.Instance.Layers.TerrainLayer ? ImpactType.Environment : ImpactType.Character, hitBlocked);
        }
    }
    
    private void Impact(ImpactType impactType, bool hitBlocked)
    {
        if (!m_canHitMultipleTimes)
        {
            // Once set, m_hasHit makes OnTriggerEnter ignore every later contact, even when the
            // destroy flags keep the object alive.
            m_hasHit = true;
        }

        if (m_impactEffectPrefab != null && !hitBlocked)
        {
            Instantiate(m_impactEffectPrefab, transform.position, transform.rotation);
        }
        
        if ((impactType == ImpactType.Character && m_destroyOnCharHit)
            || (impactType == ImpactType.Environment && m_destroyOnEnvHit))
        {
            Destroy(gameObject);
        }
    }
}
