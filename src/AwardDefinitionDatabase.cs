/*
 * Asset holding AwardDefinition entries through ObjectDatabase, plus named references to the
 * debug, revive and team-attack awards.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/AwardDefinitionDatabase")]
public class AwardDefinitionDatabase : ObjectDatabase<AwardDefinition>
{
	public AwardDefinition DebugAward;

	public AwardDefinition ReviveAward;

	public AwardDefinition TeamAttackSetupAward;

	public AwardDefinition TeamAttackExecuteAward;
}
