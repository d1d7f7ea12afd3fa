/*
 * Asset describing a campaign: its style, display order, name, description and ordered level list,
 * with lookups that step through or index into that list.
 */
using System.Linq;
using UnityEngine;
using Roost;

[CreateAssetMenu]
public class CampaignDefinition : DatabaseScriptableObject
{
    public enum CampaignStyle
    {
        None = 0,
        Story = 1,
        Survival = 2
    }

    public const CampaignStyle InvalidCampaignStyle = CampaignStyle.None;
    public const CampaignStyle DefaultCampaignStyle = CampaignStyle.Story;

	public int OrderIndex;

    public CampaignStyle Style = CampaignStyle.Story;
    public string Name = string.Empty;
    public string Description = string.Empty;
    public LevelDefinition[] Levels = new LevelDefinition[0];

    /// <summary>
    /// Matches the current level by reference and returns the next one, or null when it is the
    /// last. If it is not in the list, logs an error naming the scene and campaign and returns the
    /// first level, or null for an empty list.
    /// </summary>
    public LevelDefinition GetNextLevel(LevelDefinition currentLevel)
    {
        Roost.Debug.Assert(currentLevel != null);

        for (var i = 0; i < Levels.Length; ++i)
        {
            if (Levels[i] == currentLevel)
            {
                // no levels after this one
                if (i + 1 >= Levels.Length)
                    return null;

                return Levels[i + 1];
            }
        }

        UnityEngine.Debug.LogError(string.Format("当前关卡 ({0})， 不属于这一战役 ({1})，使用第一关卡代替。", currentLevel.SceneName, Name));

        return Levels.FirstOrDefault();
    }

    /// <summary>
    /// Clamps out-of-range indexes: on a four-level list, -3 gives the first level and 10 gives the
    /// last.
    /// </summary>
    public LevelDefinition GetLevelFromIndex(int levelIndex)
    {
        if (Levels.Length == 0)
            return null;

        return Levels[Mathf.Clamp(levelIndex, 0, Levels.Length - 1)];
    }
}
