using System;
using UnityEngine;

/// <summary>
/// Range limits an ability puts on its target; AI only uses the ability on a target that passes.
/// </summary>
[Serializable]
public class TargetingFilters
{
    [Tooltip("The target must be at least this far away.")]
    public float MinRange = 0.0f;

    [Tooltip("The target must be at most this far away.")]
    public float MaxRange = 100.0f;

    /// <summary>
    /// False for a missing or dead target, or one outside [MinRange, MaxRange] of the user.
    /// </summary>
    public static bool DoesTargetPassFilter(BaseEntity user, BaseEntity target, TargetingFilters filters)
    {
        if (user == null || target == null || target.IsDead)
        {
            return false;
        }

        if (filters == null)
        {
            return true;
        }

        float distance = Vector3.Distance(user.transform.position, target.transform.position);
        return distance >= filters.MinRange && distance <= filters.MaxRange;
    }
}
