/*
 * A grimm character that can be hurt only through a listed set of hittable colliders, unless the
 * weak-point-ignoring flag is set, in which case any non-null collider counts. The same flag makes
 * GetClosestTargetTransform aim at the root transform instead of the hittable collider nearest the
 * attacker.
 */
using System.Linq;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// Special grimm entities that use hitboxes instead of colliders, use multiple hit regions.
/// </summary>
public abstract class HitboxGrimm : GrimmCharacter
{
    [SerializeField]
    [Header("Hittable Points")]
    private Collider[] m_hittableColliders = new Collider[] {};

    protected bool m_ignoreWeakPoints;

    public bool IsIgnoringWeakPoints { get { return m_ignoreWeakPoints; } }

    // Accessors
    public Collider[] HittableColliders { get { return this.m_hittableColliders; } }

    protected override void Awake()
    {
        base.Awake();
        Debug.Assert(m_hittableColliders.Length > 0);
    }

    public override bool ColliderIsDamagable(Collider hitCollider)
    {
        return hitCollider != null && (m_ignoreWeakPoints || m_hittableColliders.Contains(hitCollider));
    }

    public Transform GetClosestTargetTransform(Vector3 attackerPosition)
    {
        if (this.IsIgnoringWeakPoints)
        {
            return this.transform;
        }

        // When distances tie, the earlier collider in the array wins, because OrderBy is stable.
        return this.HittableColliders.Select(hittableCollider => hittableCollider.transform)
            .OrderBy(hittableTransform => Vector3.Distance(attackerPosition, hittableTransform.position)).FirstOrDefault();
    }
}
