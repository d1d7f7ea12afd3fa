using Roost;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// Provides data about an autotargeting system. Contains some static helpers but instances allow this to be state-driven in the future.
/// </summary>
[CreateAssetMenu]
public class AutotargetData : ScriptableObject
{
    [SerializeField]
    private AnimationCurve m_angleCurve = new AnimationCurve();
    [SerializeField]
    private AnimationCurve m_distanceCurve = new AnimationCurve();
    [SerializeField]
    private float m_autotargetDistance = 5.0f;
    [SerializeField]
    private float m_angleCutoffDegrees = 90.0f;
    [SerializeField]
    private float m_fullAngleWeight = 0.50f;
    [SerializeField]
    private float m_reducedAngleWeight = 0.25f;
    [SerializeField, Tooltip("How high do we need to score to qualify as a valid target?")]
    private float m_targetValue = 0.30f;
    [SerializeField, Tooltip("How much better does a target need to be before we change targets?")]
    private float m_targetImprovement = 0.10f;
    [SerializeField, Tooltip("Multiply the target's score by this amount if they're winding up for an attack.")]
    private float m_windupModifier = 1.25f;

    private bool EvaluateTarget(BaseEntity target, BaseEntity attacker, Vector3 forward, bool useFullAngleWeight, float lastTargetScore, out float score)
    {
        Debug.Assert(target != null);
        Debug.Assert(attacker != null);

        score = 0.0f;
        Vector3 targetPosition = BaseCharacter.GetTargetPosition(attacker, target);
        float angle = Vector3.Angle(forward, targetPosition - attacker.transform.position);
        float relativeDistance = Vector3.Distance(targetPosition, attacker.transform.position);
        // Targets at or beyond the distance or angle cutoff keep a base score of 0, though the
        // wind-up multiplier below still applies.
        if (relativeDistance < m_autotargetDistance && angle < m_angleCutoffDegrees)
        {
            // Angle and distance are normalised to 0–1 before the curves are sampled, e.g. 45°
            // with a 90° cutoff samples the angle curve at 0.5.
            float angleEvaluationPosition = Mathf.Clamp(angle, 0, m_angleCutoffDegrees) / m_angleCutoffDegrees;
            float angleValue = m_angleCurve.Evaluate(angleEvaluationPosition);
            relativeDistance = Mathf.Clamp(relativeDistance, 0, m_autotargetDistance) / m_autotargetDistance;
            // With a direction indicated, the angle carries 0.5 and distance 0.5; otherwise it is
            // 0.25 angle and 0.75 distance, so the two weights always sum to 1.
            float angleWeight = useFullAngleWeight ? m_fullAngleWeight : m_reducedAngleWeight;
            float distanceWeight = 1.0f - angleWeight;
            score = angleValue * angleWeight + m_distanceCurve.Evaluate(relativeDistance) * distanceWeight;
        }
        var targetAsCharacter = target as BaseCharacter;
        if (targetAsCharacter != null && targetAsCharacter.IsWindingUp)
        {
            // Raises a wind-up target's score by 1.25x, e.g. 0.28 becomes 0.35 and clears the 0.30
            // threshold.
            score = score * m_windupModifier;
        }
        // A target must clear both the absolute threshold and beat lastTargetScore by more than
        // the improvement margin.
        return score >= m_targetValue && (score - lastTargetScore) > m_targetImprovement;
    }

    /// <summary>
    /// Selects a target out of the enumeration provided given the autotarget data and the state of the attacker.
    /// </summary>
    /// <param name="filteredTargets">The enumeration of targets to select from.</param>
    /// <param name="previousTarget">The current target; kept when no direction is indicated.</param>
    /// <param name="attacker">Who are we selecting a target for (and which direction are they facing).</param>
    /// <param name="isDirectionIndicated">Is the character being pushed in a direction? If so, increase the weight of the angle value over the relative distance.</param>
    /// <returns>The target, or null if there is no valid target.</returns>
    public static BaseEntity SelectTarget(AutotargetData autotargetData, IEnumerable<BaseEntity> filteredTargets, BaseEntity previousTarget, BaseEntity attacker, bool isDirectionIndicated, Vector3 forward)
    {
        Debug.Assert(autotargetData != null);
        Debug.Assert(attacker != null);

        // No need to calculate if we don't care about direction indication.
        if (!isDirectionIndicated && previousTarget != null)
        {
            // With no indicated direction, the current target is kept without any rescoring, even
            // if it is now out of range.
            return previousTarget;
        }

        BaseEntity selectedTarget = null;
        float selectedTargetScore = 0.0f;

        float bias = 0.0f;
        // The previous target is scored against 0 so it only has to pass the threshold; its score
        // then becomes the bias that new targets must beat by the improvement margin.
        if(previousTarget != null && autotargetData.EvaluateTarget(previousTarget, attacker, forward, isDirectionIndicated, 0.0f, out bias))
        {
            selectedTarget = previousTarget;
            selectedTargetScore = bias;
        }

        foreach (BaseEntity target in filteredTargets)
        {
            Debug.Assert(target != null);
            float score = 0.0f;
            if(autotargetData.EvaluateTarget(target, attacker, forward, isDirectionIndicated, bias, out score))
            {
                // Among candidates that pass, the highest score wins; when scores tie, the earlier
                // candidate is kept.
                if(score > selectedTargetScore)
                {
                    selectedTarget = target;
                    selectedTargetScore = score;
                }
            }
        }

        return selectedTarget;
    }
}
