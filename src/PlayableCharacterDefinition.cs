using UnityEngine;

/// <summary>
/// Per-character asset that defines the upgrade tree, column headers and visuals used by the
/// progression overlay.
/// </summary>
[CreateAssetMenu]
public class PlayableCharacterDefinition : EntityDefinition
{
	public string FullName = "露比·罗斯";
	public string Adjective = "Huntress";

	// CharacterBrowserPanel
	[Header( "PlayableCharacterDefinition" )]
	public Sprite CharacterPortrait;

	// CharacterSelectionPanel
	public Sprite HUDPortrait;

	// CharacterSelectionPanel
	public Sprite CharacterSelectionHighlightImage;
	public Sprite CharacterSelectionNonHighlightImage;
	public int OrderNumber;

	// MicroprogressionNode
	[Header( "Microprogression Node" )]
	public Sprite NodeBackgroundOn;
	public Sprite NodeBackgroundOff;

	// The upgrades this character can acquire
	public CharacterUpgrade[] CharacterUpgrades = new CharacterUpgrade[0];

    // The upgrades this character starts with
    public CharacterUpgrade[] StartingUpgrades = new CharacterUpgrade[0];

	// The headers of the columns from left to right.
	public string[] MicroprogressionPanelHeaders = new string[4];

	// Character stats
	[Header( "PlayableCharacterDefinition - Stats" )]
	public Stat Stat_Kills_Total;
	public Stat Stat_MaxLevel;
	public Stat Stat_Kills_ShieldDepleted;
	public Stat Stat_Game_Started;
	public Stat Stat_Game_Completed;
}
