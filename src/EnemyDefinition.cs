/*
 * Editor-creatable asset that adds enemy tuning to the shared entity data: difficulty tier,
 * applicable status effect states, guard resistance and regeneration, damage scaling while immune,
 * and team-attack stun settings.
 */
using UnityEngine;

[CreateAssetMenu]
public class EnemyDefinition : EntityDefinition
{
    [Header("EnemyDefinition")]
    public DifficultyEnum Difficulty = DifficultyEnum.easy;
    /// <summary>
    /// Starts empty, so no status effect states apply until some are assigned.
    /// </summary>
    public HitInfo.StatusEffectState[] ApplicableStatusEffectStates = new HitInfo.StatusEffectState[0];

    public int GuardResistance = 1000; //Health / guardResistance = Number of hits to knockdown
    public float GuardRegenTimeSeconds = 1.0f;
    [Tooltip("Amount of guard to regain after each time increment")]
    public int GuardRegenAmount = 500;

    [Tooltip("While immune, multiply the damage the enemy takes by this amount.")]
    [Range(0.0f, 1.0f)]
    public float ImmuneDamageMultiplier = 1.0f;

    [Tooltip("Amount of time (seconds) to remain in the team attackable state")]
    public float TeamAttackStunnedTimeSeconds = 8.0f;
    public Color TeamAttackFlashColor = Color.white;
    /// <summary>
    /// Stored as a fraction: the default 0.30 means 30 percent.
    /// </summary>
    public float TeamAttackHealthPercentage = 0.30f;


    public enum DifficultyEnum
    {
        //Enum entries are order dependent for auto-leveling
        easy,
        medium,
        hard
    }
}
