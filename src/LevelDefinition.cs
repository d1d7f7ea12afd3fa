/*
 * Defines a level as a Unity asset, created from the editor menu, that holds its scene names,
 * display text, playability flags and join-in-progress settings.
 */
using UnityEngine;
using Roost;

[CreateAssetMenu(fileName = "NewLevel", menuName = "Roost World/Misc/Level Definition")]
public class LevelDefinition : DatabaseScriptableObject {
	public Sprite LoadingImage;
	public string SceneName = "Emerald_Hill_Zone_01A";
	public string PrettySceneName = "绿宝石山区";
	public string Chapter = "Chapter 1";
	public string Description = "This is a really great level.  People are always telling me how great this level is.  Incredible.";
	public bool IsMenuLevel = false;
	public bool IsPlayable = true;
	public int StartingExperience = 0;
	/// <summary>
	/// With no initializer this field defaults to the enum's zero value, NotJoinable.
	/// </summary>
	public JoinInProgressCategory JoinInProgress;
	[Tooltip("If the game has reached the checkpoint index indicated, DON'T allow new players to join in progress.")]
	public int JoinCheckpointCutoff = 1;

	/// <summary>
	/// The explicit values keep the integers Unity stores in existing assets stable if members are
	/// reordered.
	/// </summary>
	public enum JoinInProgressCategory {
		NotJoinable = 0,
		Joinable_BestCase = 1,
		Joinable_WorstCase = 2
	}
}
