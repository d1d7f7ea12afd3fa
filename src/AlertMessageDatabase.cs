/*
 * Database asset of AlertMessage entries, creatable from the Databases menu.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "Databases/AlertMessageDatabase")]
public class AlertMessageDatabase : ObjectDatabase<AlertMessage>
{
}
