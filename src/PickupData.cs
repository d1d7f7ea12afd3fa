using UnityEngine;

/// Contains all user-editable data about each pickable item.
[CreateAssetMenu]
public class PickupData : Roost.DatabaseScriptableObject
{
    public int Health;
    public AwardDefinition Award;

    [Header("Keys")]
    public bool IsKey;
    /// <summary>
    /// Tooltip text is cut off mid-sentence.
    /// </summary>
    [Tooltip("If set, key pickups override the ")]
    public Sprite KeyPOISprite;
}
