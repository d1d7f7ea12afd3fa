/*
 * Holds a serialized list of sub-encounters that is kept out of the inspector and edited only
 * through the explicit IEncounterDataObject members. It passes a copy of the list to
 * SpawnPoolEncounter, which runs the groups.
 */
using System.Collections.Generic;


public class AdHocEncounter : SpawnPoolEncounter, IEncounterDataObject
{
	[UnityEngine.HideInInspector, UnityEngine.SerializeField]
	List<SubEncounter> m_subEncounters = new List<SubEncounter>();

    int IEncounterDataObject.SubEncounterCount()
    {
        return m_subEncounters.Count;
    }

	void IEncounterDataObject.MoveElement(int currentIndex, int newIndex)
    {
        // newIndex is a position in the list after the removal: moving index 0 to index 2 in A,B,C
        // gives B,C,A.
        var subEncounter = m_subEncounters[currentIndex];
        m_subEncounters.RemoveAt(currentIndex);
        m_subEncounters.Insert(newIndex, subEncounter);
    }

    void IEncounterDataObject.CloneElement(int index)
    {
        // The copy is inserted at index, so the original moves to index + 1.
        m_subEncounters.Insert(index, m_subEncounters[index].Clone());
    }

    void IEncounterDataObject.RemoveElement(int index)
    {
        m_subEncounters.RemoveAt(index);
    }

    void IEncounterDataObject.AddElement(EnemyDefinition enemyDefinition)
    {
        var subEncounter = new SubEncounter();
        subEncounter.Data.EnemyDefinition = enemyDefinition;
        m_subEncounters.Add(subEncounter);
    }

    EncounterData IEncounterDataObject.GetEncounterData(int index)
    {
        return m_subEncounters[index].Data;
    }

    EncounterAdHocData IEncounterDataObject.GetEncounterAdHocData(int index)
    {
        return m_subEncounters[index].AdHocData;
    }

	protected override SubEncounter[] GetSubEncounters()
	{
		// ToArray takes a snapshot, so list edits made later do not change an array already handed
		// out.
		return m_subEncounters.ToArray();
	}
}
