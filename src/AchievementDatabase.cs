/*
 * Inspector-created asset that holds Achievement entries through its ObjectDatabase base, plus
 * directly assigned references to particular character, enemy, award, upgrade and ability
 * definitions that code can read by field name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/AchievementDatabase")]
public class AchievementDatabase : ObjectDatabase<Achievement>
{
	[Header("Character Definitions")]
	public PlayableCharacterDefinition Definition_Ruby;

	public PlayableCharacterDefinition Definition_Yang;

	[Header("Enemy Definitions")]
	public EnemyDefinition Definition_BeowolfMutant;

	[Header("Award Definitions")]
	public AwardDefinition Definition_Artifact;

	public AwardDefinition Definition_FlawlessWave;

	public AwardDefinition Definition_WaveMVP;

	[Header("Character Upgrades")]
	public CharacterUpgrade Upgrade_Medic;

	[Header("Abillity Data")]
	public AbilityData Ability_Blake_Taunt;
}
