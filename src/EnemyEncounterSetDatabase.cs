using UnityEngine;

/// <summary>
/// An asset listing every EnemyEncounterSet so they can be found at runtime.
/// </summary>
[CreateAssetMenu (menuName = "Databases/EnemyEncounterSet")]
public class EnemyEncounterSetDatabase : ObjectDatabase<EnemyEncounterSet>
{
}
