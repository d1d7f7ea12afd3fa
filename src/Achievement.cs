/*
 * Defines an editor-created achievement asset that pairs a required stat and count with an unlock
 * path, two flags and display text, and gives static access to the shared achievement database.
 */
using UnityEngine;
using Roost;

[CreateAssetMenu]
public class Achievement : DatabaseScriptableObject
{
    public static AchievementDatabase Database
    {
        // The chain is asserted one link at a time, from ApplicationManager through
        // GameplayDatabase to AchievementDatabase, so a failure names the first missing link.
        get
        {
            Roost.Debug.Assert(ApplicationManager.Instance != null);
            Roost.Debug.Assert(ApplicationManager.Instance.GameplayDatabase != null);
            Roost.Debug.Assert(ApplicationManager.Instance.GameplayDatabase.AchievementDatabase != null);

            return ApplicationManager.Instance.GameplayDatabase.AchievementDatabase;
        }
    }

    public enum UnlockPathEnum
    {
        Character,
        Prestige,
        System,
        LevelCompletion,
    }

	public Stat RequiredStatType;
    public UnlockPathEnum UnlockPath;
	public int RequiredStatQuantity = 5;
    public bool IsMasteryChallenge;
    public bool IsMaxLevelAchievement;
	public string Name = "穿刺胡萝卜";
	public string Description = "刺一个胡萝卜5次解锁这一成就！";
}
