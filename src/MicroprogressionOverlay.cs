/*
 * Holds the progression overlay's scene references; MicroprogressionController fills the header
 * labels, moves SkillInfo or ChallengeInfoWidgets to the selected column's footer, and shows
 * AcquireSkill only for an eligible upgrade.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroprogressionOverlay : Panel
{
	[Header( "Header" )]
	public Text CharacterNameLabel;
	public Text CharacterLevelLabel;
	public Text SkillPointLabel;

	public MicroprogressionColumn[] Columns = new MicroprogressionColumn[0];

	[Header( "Skill Info" )]
	public RectTransform SkillInfo;
	public Text SkillNameLabel;
	public Text SkillCostLabel;
	public Text SkillDescriptionLabel;
	public GameObject AcquireSkill;

	[Header( "Challenge Info" )]
	public RectTransform ChallengeInfoWidgets;
	public Text ChallengeTitle;
	public Text ChallengeDescription;
	public Text ChallengeProgress;
}
