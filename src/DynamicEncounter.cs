/*
 * Builds an encounter's sub-encounters from an EnemyEncounterSet. A fixed PrimaryEncounter wins;
 * otherwise one of the weighted RandomChoices is picked. GetSubEncounters chooses the set, and
 * CreateSubEncounters turns each enemy group in it into one SubEncounter.
 */
using Roost;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;

public class DynamicEncounter : SpawnPoolEncounter
{
    [System.Serializable]
    public class RandomEncounterChoice
    {
        public EnemyEncounterSet EncounterSet;
        public float Probability = 1f;
    }

    [HideInInspector]
    public EnemyEncounterSet PrimaryEncounter;

    [HideInInspector]
    public List<RandomEncounterChoice> RandomChoices = new List<RandomEncounterChoice>();

    private const int kInvalidChoiceIndex = -1;

    /// <summary>
    /// Holds the random pick; it stays at kInvalidChoiceIndex until the first GetSubEncounters call
    /// that reaches the random branch.
    /// </summary>
    int m_randomChoiceIndex = kInvalidChoiceIndex;

    protected override SubEncounter[] GetSubEncounters()
    {
        if (PrimaryEncounter != null)
        {
            return CreateSubEncounters(PrimaryEncounter);
        }
        else if (RandomChoices != null && RandomChoices.Count > 0)
        {
            // The roll happens only once, so later calls on this instance return the same set
            // instead of a new random one.
            if (m_randomChoiceIndex == kInvalidChoiceIndex)
            {
                m_randomChoiceIndex = Util.SelectIndexFromProbabilities(RandomChoices.Select(item => item.Probability).ToArray());
            }
            return CreateSubEncounters(RandomChoices[m_randomChoiceIndex].EncounterSet);
        }

        // With neither a primary set nor any random choices, the encounter has no sub-encounters.
        return new SubEncounter[] { };
    }

    private SubEncounter[] CreateSubEncounters(EnemyEncounterSet enemyEncounterSet)
    {
        Debug.Assert(enemyEncounterSet != null);
        Debug.Assert(enemyEncounterSet.EncounterEnemyGroups != null);

        SubEncounter[] subEncounters = new SubEncounter[enemyEncounterSet.EncounterEnemyGroups.Count];

        for (int i = 0; i < subEncounters.Length; ++i)
        {
            // Each group gets its own fresh EncounterAdHocData.
            subEncounters[i] = new SubEncounter()
            {
                Data = enemyEncounterSet.EncounterEnemyGroups[i],
                AdHocData = new EncounterAdHocData()
            };
        }

        return subEncounters;
    }
}
