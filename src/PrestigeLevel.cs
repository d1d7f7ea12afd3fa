/*
 * Asset for one prestige rank, holding its badge icon, the text shown on reaching it, and the
 * achievements it requires.
 */
using UnityEngine;

[CreateAssetMenu]
public class PrestigeLevel : ScriptableObject
{
	public Sprite Icon;

	[Tooltip("Displays when you go up a prestige level")]
	public string AwardDescription = "You have graduated to Rank 1.  Your character levels, challenges, and abilities have been reset but other Hunters will now view this badge next to your name.";

	public Achievement[] PrerequisiteAchievements = new Achievement[] {};
}
