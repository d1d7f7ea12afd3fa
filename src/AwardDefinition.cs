/*
 * Award settings stored as a Unity asset that can be created from the Assets menu.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class AwardDefinition : DatabaseScriptableObject
{
    public int Points;
    public int TeamworkPoints;
    public RandomCharacterMessage RandomMessage;
    public string Name = "金星";

    [Header("Only the awarded player gets this experience.")]
    public int Experience = 20;
    public bool ShowInAwardFeed = true;
    /// <summary>
    /// Defaults to an empty array, not null.
    /// </summary>
    public Stat[] Stats = new Stat[0];
}
