/*
 * Database asset of input bindings, creatable from the Databases menu.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "Databases/InputBindingDatabase")]
public class InputBindingDatabase : ObjectDatabase<InputBinding>
{
}
