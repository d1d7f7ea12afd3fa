using UnityEngine;
using Roost;
using Debug = Roost.Debug;

// Since it only has one required argument, has to subclass BaseEntity
public abstract class EntityComponent<EntityType> : Photon.MonoBehaviour where EntityType : BaseEntity
{
  protected EntityType m_base { get; private set; }

  protected virtual void Awake()
  {
    Debug.Assert(m_base == null);
    m_base = GetComponent<EntityType>();
    Debug.Assert(m_base != null);
  }
}
