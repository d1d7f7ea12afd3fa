using UnityEngine;

/// <summary>
///     Instantiate Projectile prefabs on a timer and pass along the owner reference.
/// </summary>
public class TimedProjectileInstantiator : TimedInstantiator
{
    private BaseCharacter m_owner;
    
    public void SetOwner(BaseCharacter newOwner)
    {
        m_owner = newOwner;
    }
    
    /// <summary>
    ///     Set the owner accordingly.
    /// </summary>
    protected override void OnInstantiated(Transform instance)
    {
        // Without an owner the projectile is left ownerless and hits on entities are not applied.
        if (m_owner != null)
        {
            // Assumes every instantiated prefab has a Projectile component.
            instance.GetComponent<Projectile>().SetOwner(m_owner);
        }
    }
}
