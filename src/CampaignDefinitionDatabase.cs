/*
 * Database asset of campaign definitions, creatable from the Databases menu.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "Databases/CampaignDefinitionDatabase")]
public class CampaignDefinitionDatabase : ObjectDatabase<CampaignDefinition>
{
}
