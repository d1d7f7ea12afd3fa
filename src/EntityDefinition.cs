/*
 * Shared entity data asset: prefab, name, awards, kill stat and default hit state.
 */
using UnityEngine;
using Roost;

public class EntityDefinition : DatabaseScriptableObject
{
    public BaseEntity Prefab;
    
    public string Name;
    public AwardDefinition Award;
    public AwardDefinition AssistAward;
    [Header("Stats")]
    public Stat Stat_Enemy_Kills;

    public BaseEntity.HitState DefaultHitState;
}
