/*
 * Turns a player's total experience into a level, a display level, progress within that level and
 * a skill point total, using a per-level table of cumulative thresholds. It also looks up prestige
 * levels from a separate table, clamping the index to its range.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/ProgressionCurve")]
public class ProgressionCurve : ScriptableObject
{
	[SerializeField]
    private int[] ExperiencePerLevel = new int[9];	
	[SerializeField]
    private PrestigeLevel[] PrestigeLevels = new PrestigeLevel[0];
	
    public int MaxLevel
	{
		get { return ExperiencePerLevel.Length; }
	}
	
	public string GetDisplayLevel(int totalExperience)
	{
		return (GetLevel(totalExperience) + 1).ToString();
	}
	
	public int GetLevel(int totalExperience)
	{
		// For example, with thresholds {100, 250}, a total of 150 passes 100, fails 250 and
		// returns level 1, which is shown as "2". A total of 300 passes both and returns 2, the
		// maximum.
		for (int i = 0; i < ExperiencePerLevel.Length; ++i)
		{
			if (totalExperience < ExperiencePerLevel[i])
			{
				return i;
			}
		}
		
		return ExperiencePerLevel.Length;
	}
	
	public float GetProgress(int totalExperience, out int currentXP, out int neededXP)
	{
		int level = GetLevel(totalExperience);
		// Continuing the example: level 1 gives a current threshold of 100 and a next threshold of
		// 250, so currentXP is 50, neededXP is 150 and the result is about 0.33.
		int currentThreshold = level > 0 ? ExperiencePerLevel[level - 1] : 0;
		// At max level the last threshold is reused, so neededXP is 0 and the fraction is full.
		int nextThreshold = level < ExperiencePerLevel.Length ? ExperiencePerLevel[level] : ExperiencePerLevel[ExperiencePerLevel.Length - 1];
		
		currentXP = totalExperience - currentThreshold;
		neededXP = nextThreshold - currentThreshold;
		
		return neededXP > 0 ? (currentXP * 1.0f) / (neededXP * 1.0f) : 1.0f;
	}
	
	public int GetTotalSkillPointsForExperience(int experience)
	{
		int level = GetLevel(experience);
		// There is one point per level below the maximum and a bonus point at the maximum. With 9
		// thresholds, a player at the maximum gets 10.
		return level + (level == ExperiencePerLevel.Length ? 1 : 0);
	}
	
	public PrestigeLevel GetPrestigeLevel(int prestigeLevel)
	{
		if (PrestigeLevels == null || PrestigeLevels.Length == 0)
		{
			return null;
		}
		
		// Out-of-range indices return the nearest end entry; for example, -1 gives entry 0 and an
		// index past the end gives the last entry.
		return PrestigeLevels[Mathf.Clamp(prestigeLevel, 0, PrestigeLevels.Length - 1)];
	}
	
	public int GetMaxPrestigeLevel()
	{
		// With an empty table this returns -1.
		return PrestigeLevels.Length - 1;
	}
}
