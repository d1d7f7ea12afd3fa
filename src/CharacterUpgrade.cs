/*
 * Holds the editor-authored data for one node of a character upgrade tree. This covers its grid
 * position and icons, flat stat bonuses, flags that pick which ability it changes, the tuning
 * values for those abilities, the player abilities it grants, and links to other upgrades and
 * achievements that gate it. MicroprogressionNode reads the icons and the skill point cost to draw
 * the node.
 */
using UnityEngine;
using Roost;

[CreateAssetMenu]
public class CharacterUpgrade : DatabaseScriptableObject
{
	[Header("Position")]
	public int Column;
	public int X;
	public int Y;
	/// <summary>
	/// MicroprogressionNode shows EquippedIcon only in the Equipped states and UnequippedIcon in
	/// the Available, Locked and ChallengeLocked states.
	/// </summary>
	public Sprite EquippedIcon;
	public Sprite UnequippedIcon;
	
	// Stats
	public int ExtraHealth;
	public int ExtraSpecial;
	
	// Abilities
	[Header("Shield - Recharge Time")]
	public bool IsShieldRechargeUpgrade;
	[Header("Shield - Amount")]
	public bool IsMaxShieldUpgrade;
	[Header("Special - Hits Per")]
	public bool IsHitsPerSpecialUpgrade;
	[Header("Special - Amount Per Award")]
	public bool IsSpecialProgressForHitStreakUpgrade;
	[Header("Hitchain Resilience")]	
	public bool IsHitchainResilianceUpgrade;
	public int HitchainResiliance;
	[Header("Revive")]
	public bool IsReviveTimeUpgrade;	
	[Header("Second Wind")]
	public bool IsSecondWindUpgrade;	
	[Header("Misc")]
	public bool IsHeavyTeamAttackProbabilityUpgrade;	
	
	// Details
	[Header("Information")]
	public string Name = string.Empty;
	[TextArea(3,10)]
	public string Description = string.Empty;
		
	// Requirements
	[Header("Conditions")]
	public int SkillPointCost = 1;
	public float ShieldDepletedTimeSeconds = 5.0f;
	public float ShieldRechargeTimeSeconds = 2.0f;
	public int MaxShield = 6000;
	public int ShieldBarIndex = 1;
	public int HitsPerSpecial = 12;
	public float SpecialProgressForHitStreak = 1.0f;
	public float HitchainResetSeconds = 6.0f;
	public float TotalReviveTimeSeconds = 1.0f;
	/// <summary>
	/// The inspector limits this field to a 0 to 1 slider; values set from code are not limited by
	/// the attribute.
	/// </summary>
	[Range(0.0f, 1.0f)]	
	public float SecondWindSpecialPercentage = 1.0f;
	public float SecondWindCooldownSeconds = 30.0f;
	
	// Upgraded Details	
	[Header("Abilities")]
    public PlayerCharacter.PlayerAbilities UpgradedPlayerAbilities = new PlayerCharacter.PlayerAbilities();
	
	// Prerequisites
	[Header("Relationships")]
	public CharacterUpgrade[] Preclusions = new CharacterUpgrade[0];
	public CharacterUpgrade[] Dependencies = new CharacterUpgrade[0];	
	public Achievement[] Requirements = new Achievement[0];		
}
