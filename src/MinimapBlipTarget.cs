/*
 * Keeps a static registry of enabled targets: enabling adds a target and disabling removes it.
 * Because it is a HashSet, repeated adds are ignored.
 */
using Roost;
using System.Collections.Generic;
using UnityEngine;

public class MinimapBlipTarget : MonoBehaviour
{
    public MinimapBlip BlipPrefab;
    public bool ShowOrientation;
    public bool AlwaysVisible;

    private static HashSet<MinimapBlipTarget> s_activeBlipTargets = new HashSet<MinimapBlipTarget>();
    /// <summary>
    /// Exposes the live set. Enabling or disabling a target while enumerating it changes the set
    /// mid-iteration, which HashSet enumeration rejects.
    /// </summary>
    public static IEnumerable<MinimapBlipTarget> ActiveBlipTargets { get { return s_activeBlipTargets; } }

    public static bool IsBlipTargetActive(MinimapBlipTarget minimapBlipTarget)
    {
        return s_activeBlipTargets.Contains(minimapBlipTarget);
    }

    private void OnEnable()
    {
        s_activeBlipTargets.Add(this);
    }

    private void OnDisable()
    {
        s_activeBlipTargets.Remove(this);
    }
}
