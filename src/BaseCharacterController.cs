/*
 * Default character controller that reports the character's current facing as its desired
 * direction and no indicated direction; both queries expect local control.
 */
using UnityEngine;
using Roost;
using Debug = Roost.Debug;


public abstract class BaseCharacterController<T> : EntityComponent<T> where T : BaseCharacter
{
    public virtual Vector3 GetDesiredDirection()
    {
        Debug.Assert(m_base.IsControlledLocally);

        return transform.forward;
    }

    public virtual bool IsDirectionIndicated()
    {
        Debug.Assert(m_base.IsControlledLocally);

        // Subclasses override this to report player or AI input; the base never indicates a
        // direction.
        return false;
    }
}
