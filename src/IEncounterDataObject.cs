/// <summary>
/// Editing access to the list of sub-encounters of an encounter or encounter set, for authoring tools.
/// </summary>
public interface IEncounterDataObject
{
	int SubEncounterCount();
	void MoveElement(int currentIndex, int newIndex);
	void CloneElement(int index);
	void RemoveElement(int index);
	void AddElement(EnemyDefinition enemyDefinition);
	EncounterData GetEncounterData(int index);
	EncounterAdHocData GetEncounterAdHocData(int index);
}
