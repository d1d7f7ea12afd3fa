/*
 * Pairs a group's spawn data with its ad hoc data, both created at construction. Clone fills a new
 * instance with the results of each part's Clone method.
 */
using UnityEngine;

[System.Serializable]
public class SubEncounter
{
	public EncounterData Data = new EncounterData();
	public EncounterAdHocData AdHocData = new EncounterAdHocData();

	public SubEncounter Clone()
	{
		return new SubEncounter
		{
			Data = this.Data.Clone(),
			AdHocData = this.AdHocData.Clone(),
		};
	}
}
