using UnityEngine;

/// <summary>
/// Data describing an attack: its hit infos, team attack behaviour and the layers it can hit
/// </summary>
[CreateAssetMenu]
public class Attack : ScriptableObject
{
    public SphereCollider Collider;

    [Header("Hit Infos")]
    public HitInfo HitInfo;

    [Tooltip("Hit info to use for enemies that are in a vulnerable state")]
    public HitInfo CriticalHitInfo;

    [Range(0f, 1f)]
    [Header("Team Attack")]
    public float TeamAttackProbability;

    [Tooltip("Automatically spawns a team attack when hitting a stunned enemy")]
    public bool AutomaticTeamAttackOnStunned;

    /// <summary>
    /// Defaults to no layers, so an unset mask makes projectiles and damage volumes hit nothing.
    /// </summary>
    public LayerMask RangedLayerMask = 0;
}
