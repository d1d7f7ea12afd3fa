/*
 * Database of enemy definitions plus a separate debug enemy array, twelve empty slots by default.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/EnemyDatabase")]
public class EnemyDatabase : ObjectDatabase<EnemyDefinition>
{
    public EnemyDefinition[] DebugEnemies = new EnemyDefinition[12];
}
