using UnityEngine;

/// The database that holds all data related to pickup items. See PickupData.cs for more information.
[CreateAssetMenu(menuName = "Databases/PickupData Database")]
public class PickupDataDatabase : ObjectDatabase<PickupData>
{
}
