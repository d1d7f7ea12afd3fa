/*
 * Asset type holding AbilityData entries, creatable from the editor's Databases menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/AbilityData Database")]
public class AbilityDataDatabase : ObjectDatabase<AbilityData>
{
}
