/*
 * Asset holding an ordered list of enemy groups. It is edited through explicitly implemented
 * IEncounterDataObject members, which can be reached only through that interface.
 */
using Roost;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class EnemyEncounterSet : DatabaseScriptableObject, IEncounterDataObject
{
    public List<EncounterData> EncounterEnemyGroups = new List<EncounterData>();

    int IEncounterDataObject.SubEncounterCount()
    {
        return EncounterEnemyGroups.Count;
    }

    void IEncounterDataObject.MoveElement(int currentIndex, int newIndex)
    {
        // newIndex counts positions after the removal: moving index 0 to 2 in [A, B, C] gives [B,
        // C], then [B, C, A].
        EncounterData data = EncounterEnemyGroups[currentIndex];
        EncounterEnemyGroups.RemoveAt(currentIndex);
        EncounterEnemyGroups.Insert(newIndex, data);
    }

    void IEncounterDataObject.CloneElement(int index)
    {
        // The copy goes in at index, so the original shifts to index + 1.
        EncounterEnemyGroups.Insert(index, EncounterEnemyGroups[index].Clone());
    }

    void IEncounterDataObject.RemoveElement(int index)
    {
        EncounterEnemyGroups.RemoveAt(index);
    }

    void IEncounterDataObject.AddElement(EnemyDefinition enemyDefinition)
    {
        EncounterEnemyGroups.Add(new EncounterData()
        {
            EnemyDefinition = enemyDefinition
        });
    }

    EncounterData IEncounterDataObject.GetEncounterData(int index)
    {
        return EncounterEnemyGroups[index];
    }

    EncounterAdHocData IEncounterDataObject.GetEncounterAdHocData(int index)
    {
        // This asset keeps no ad hoc data.
        return null;
    }
}
