/*
 * Serializable records for one encounter group: which enemy, how many, spawn timing and whether to
 * wait on earlier groups, plus ad hoc overrides for spawn pool, follow-up actions and an auxiliary
 * percentage.
 */
using System;
using UnityEngine;

[Serializable]
public class EncounterData
{
    [HideInInspector]
    public bool Expanded = true;

    public EnemyDefinition EnemyDefinition;
    public bool WaitForPreviousGroupsDefeated = false;
    public bool WaitForPreviousGroupsSpawned = true;
    public int TotalEnemies = 1;
    public float DelaySeconds = 0;
    public float DelayBetweenSpawns = 1f;
    public float DelayVariation = 0.5f;

    /// <summary>
    /// Experience per enemy times TotalEnemies, so 25 experience with 4 enemies gives 100; zero
    /// when the definition or its award is missing.
    /// </summary>
    public int GetTotalExperience()
    {
        int exp = 0;

        if (EnemyDefinition != null && EnemyDefinition.Award != null)
        {
            exp = EnemyDefinition.Award.Experience;
        }

        return exp * TotalEnemies;
    }

    /// <summary>
    /// MemberwiseClone is a shallow copy, so the clone shares the same EnemyDefinition reference.
    /// </summary>
    public EncounterData Clone()
    {
        return MemberwiseClone() as EncounterData;
    }
}

[Serializable]
public class EncounterAdHocData
{
    public bool Idle;
    public Transform OverrideSpawnPool;
    public TriggeredAction NextAction;

    [Header("Auxiliary")]
    public TriggeredAction AuxiliaryAction;
    [Range(0, 1)] public float AuxiliaryPercentage = 1f;

    public EncounterAdHocData Clone()
    {
        return MemberwiseClone() as EncounterAdHocData;
    }
}
