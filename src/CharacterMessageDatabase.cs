/*
 * Asset holding CharacterMessageDefinition entries, plus RandomCharacterMessage pools for
 * level-up, revive, team-attack and solo-attack moments.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/CharacterMessageDatabase")]
public class CharacterMessageDatabase : ObjectDatabase<CharacterMessageDefinition>
{
	public RandomCharacterMessage RandomMessage_LevelUp;

	public RandomCharacterMessage RandomMessage_Revived;

	public RandomCharacterMessage RandomMessage_TeamAttack;

	public RandomCharacterMessage RandomMessage_SoloAttack;
}
