/*
 * Asset menu entry for a database of CharacterUpgrade entries, adding nothing further.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/CharacterUpgradeDatabase")]
public class CharacterUpgradeDatabase : ObjectDatabase<CharacterUpgrade>
{
}
