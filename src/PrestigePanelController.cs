using System.Linq;
using System.Text;
using UnityEngine.Events;

/// <summary>
/// The prestige sub-panel of the main menu: the details box lists the challenges the player's rank
/// requires for the next one and how far the player is. When they are all done (or the settings ignore them), the
/// prestige item asks for confirmation, raises the rank and shows the award panel; otherwise the item
/// is disabled and says why.
/// </summary>
public class PrestigePanelController : PanelController
{
	private readonly GenericSelectionPanel m_selectionPanel;
	private readonly UnityAction m_onBack;
	private PrestigeDetailsBox m_detailsBox;
	private PrestigeAwardPanelController m_awardPanelController;
	private bool m_showAwardPanel;

	public PrestigePanelController(GenericSelectionPanel selectionPanel, UnityAction onBack) : base(selectionPanel)
	{
		m_selectionPanel = selectionPanel;
		m_onBack = onBack;

		Roost.Debug.Assert(m_selectionPanel != null);
		Roost.Debug.Assert(m_onBack != null);
	}

	public override void Initialize()
	{
		base.Initialize();

		PlayerProfile profile = ApplicationManager.Instance.Profile;
		ProgressionCurve progressionCurve = ApplicationManager.Instance.GameplayDatabase.DefaultProgressionCurve;
		int currentPrestigeLevel = profile.GetPrestigeLevel();
		// A rank lists the challenges that lead on to the next one, as the profile's challenge
		// notices assume; the last rank has no next one.
		PrestigeLevel currentRank = (currentPrestigeLevel < progressionCurve.GetMaxPrestigeLevel()) ? progressionCurve.GetPrestigeLevel(currentPrestigeLevel) : null;

		m_selectionPanel.TitlePrefaceLabel.text = "晋升";
		m_selectionPanel.TitleLabel.text = string.Format("等级 {0}", currentPrestigeLevel);

		m_detailsBox = UIManager.Instance.CreateWidget<PrestigeDetailsBox>(UIManager.Instance.PanelPrefabs.PrestigeDetailsBox, m_selectionPanel.transform);
		Roost.Debug.Assert(m_detailsBox != null);

		string refusal = null;
		if(currentRank == null)
		{
			refusal = "已达到最高等级。";
			m_detailsBox.DetailsLabel.text = refusal;
			m_detailsBox.ProgressLabel.text = string.Empty;
		}
		else
		{
			Achievement[] requiredAchievements = currentRank.PrerequisiteAchievements.Where(achievement => achievement != null).ToArray();
			int unlockedCount = requiredAchievements.Count(achievement => profile.DidPlayerUnlockAchievement(achievement));

			StringBuilder details = new StringBuilder();
			foreach(Achievement achievement in requiredAchievements)
			{
				string progress = profile.DidPlayerUnlockAchievement(achievement) ? "已完成" : profile.GetFormattedProgressString(achievement);
				details.AppendLine(string.Format("{0}: {1}", achievement.Name, progress));
			}

			m_detailsBox.DetailsLabel.text = (requiredAchievements.Length > 0) ? details.ToString().TrimEnd() : "无需完成挑战。";
			m_detailsBox.ProgressLabel.text = string.Format("{0}/{1}", unlockedCount, requiredAchievements.Length);

			if(unlockedCount < requiredAchievements.Length && !GlobalSettings.IgnorePrestigeRequirements)
			{
				refusal = "尚未完成晋升所需的全部挑战。";
			}
		}

		GenericSelectionItem prestigeItem = m_selectionPanel.AllocateGenericSelectionItem();
		Roost.Debug.Assert(prestigeItem != null);
		prestigeItem.Label.text = "晋升";

		if(refusal == null)
		{
			prestigeItem.Button.SetDescription("晋升到下一等级。");
			YesNoWidgetController.Data confirmData = new YesNoWidgetController.Data
			{
				Mode = YesNoWidgetController.Data.WidgetMode.Binary,
				TitleLabel = "确定吗？",
				DescriptionLabel = "晋升将重置人物等级、技能和挑战进度，这一行动无法撤销。",
				PrimaryChoiceLabel = "YES",
				SecondaryChoiceLabel = "NO",
				OnPrimaryChoice = Prestige
			};
			AddShellUIWidget(new YesNoWidgetController(prestigeItem.Button, m_selectionPanel, confirmData));
			m_selectionPanel.FirstSelected = prestigeItem.Button;
		}
		else
		{
			prestigeItem.Button.interactable = false;
			prestigeItem.Button.SetDescription(refusal);
			m_selectionPanel.FirstSelected = m_selectionPanel.BackButton;
		}

		m_selectionPanel.BackButton.onClick.AddListener(m_onBack);
	}

	public override void CleanUp()
	{
		if(m_awardPanelController != null)
		{
			m_awardPanelController.CleanUp();
			m_awardPanelController = null;
		}

		base.CleanUp();
	}

	protected override void UpdateController()
	{
		base.UpdateController();

		// The award panel opens on the update after the confirmation, once the prompt has closed
		// and shown this panel again.
		if(m_showAwardPanel)
		{
			m_showAwardPanel = false;
			m_selectionPanel.Hide();

			PrestigeAwardPanel awardPanel = UIManager.Instance.CreatePanel<PrestigeAwardPanel>(UIManager.Instance.PanelPrefabs.PrestigeAwardPanel);
			if(awardPanel.FirstSelected == null)
			{
				awardPanel.FirstSelected = awardPanel.OKButton;
			}
			m_awardPanelController = new PrestigeAwardPanelController(awardPanel, m_onBack);
			m_awardPanelController.Initialize();
		}

		if(m_awardPanelController != null)
		{
			m_awardPanelController.Update();
		}
		else if(ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed && !IsShellUIWidgetActive())
		{
			m_onBack();
		}
	}

	private void Prestige()
	{
		ApplicationManager.Instance.Profile.IncreasePrestigeLevel();
		m_showAwardPanel = true;
	}
}
