/*
 * Database of HitInfo assets that also names the default and kill-volume attacks.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/HitInfoDatabase")]
public class HitInfoDatabase : ObjectDatabase<HitInfo>
{
    public Attack DefaultAttack;

    public Attack KillVolumeAttack;
}
