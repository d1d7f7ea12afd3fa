/*
 * Database of playable characters with a query returning a new array sorted by ascending
 * OrderNumber; ties keep database order because OrderBy is stable.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu (menuName = "Databases/PlayableCharacterDatabase")]
public class PlayableCharacterDatabase : ObjectDatabase<PlayableCharacterDefinition>
{
	public PlayableCharacterDefinition[] GetOrderedPlayableCharacterDefinitions()
	{
		return GetData().OrderBy((PlayableCharacterDefinition character) =>  character.OrderNumber).ToArray();
	}
}
