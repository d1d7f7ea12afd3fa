/*
 * Asset holding a single AnimationCurve, MeleeHitCurve, empty by default.
 */
using UnityEngine;

[CreateAssetMenu]
public class EngagementData : ScriptableObject
{
    public AnimationCurve MeleeHitCurve = new AnimationCurve();
}
