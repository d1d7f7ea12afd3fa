using UnityEngine;
using UnityEngine.UI;
using Roost;

using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Debug = Roost.Debug;

public class GameState_Main : GameState
{
	private const float kChatRemainSeconds										= 10.0f;	// How long each chat message should remain visible for.

	/// <summary>
	/// A queued character line paired with the Photon ID of the player who spoke it; -1 means no
	/// specific speaker.
	/// </summary>
	public class InstigatedCharacterMessage
	{
		public CharacterMessageDefinition CharacterMessageDefinition;
		/// <summary>
		/// -1 lets the chat bubble appear on any player whose character matches the message.
		/// </summary>
		public int						  SpeakingPlayerPhotonID											= -1;
	}
	private Queue<InstigatedCharacterMessage>	m_instigatedCharacterMessageQueue	= new Queue<InstigatedCharacterMessage>();

	private PlayerController					m_playerController;												// Handles moving the local player around.
	private MinimapController					m_minimapController;											// Handles the minimap.
	private MicroprogressionController			m_microprogressionController;									// Handles combat and objective progress.
	private PanelController						m_inGameMenuController;											// The in-game menu.
	private Scoreboard							m_scoreboard;													// Displays the team scores.
	private ScoreboardController				m_scoreboardController;											// Handles scoreboard logic and networking.

	private HUDPanel							m_hudPanel;														// The HUD Panel. Always present in this GameState.

	private TitleMessage						m_currentTitleMessage;											// A title message currently being displayed.
	private Text								m_currentTopAlertMessage;										// An alert message currently being displayed.
	private CoroutineKeeper						m_characterMessageCoroutineKeeper;								// Used for active character message coroutines.
	private CharacterMessageDefinition			m_currentCharacterMessageDefinition;							// A character message currently being displayed.
	private int									m_currentSpeakingPlayerPhotonID									= -1;		// Who is currently speaking the character message.
	private CharacterMessage					m_currentCharacterMessage;										// A character message currently being displayed.
	private Text								m_currentCharacterMessageSubtitle;								// The subtitle of the character message currently being displayed.
	private UIManager.SFXHandle					m_currentCharacterMessageSFX;									// The voiceover sfx for the character message currently being displayed.

	private Queue<AwardDefinition>				m_awardFeedQueue					= new Queue<AwardDefinition>();	// The queue of awards to display in the award feed.

	private CoroutineKeeper						m_cutsceneCoroutineKeeper;										// Used for cutscene coroutines.
	private bool								m_inCutscene						= false;					// If we're currently playing a cutscene.

	private bool								m_cursorLock						= true;						// Whether the cursor should lock.

	private Timer								m_chatTimer;													// A timer for how long to display the chat widget.
	private bool								m_chatting							= false;					// Whether the player is actively chatting.


	/// <summary>
	/// Player input is accepted only when every controller allows it and no cutscene, chat or menu
	/// is active; the in-game menu uses this same check through its callback.
	/// </summary>
	public override bool AllowPlayerControl()
	{
		Debug.Assert(m_scoreboardController != null);
		Debug.Assert(m_microprogressionController != null);
		return	m_cursorLock &&
				m_scoreboardController.AllowPlayerControl &&
				m_microprogressionController.AllowPlayerControl &&
				!m_inCutscene &&
				!m_chatting &&
				m_inGameMenuController.AllowPlayerControl;
	}
	/// <summary>
	/// Entities keep running during chat and menus; only cutscenes freeze them.
	/// </summary>
	public override bool AllowEntityControl()
	{
		return !m_inCutscene;
	}
	public override CharacterMessageDefinition CurrentlyPlayingCharacterMessage
	{
		get
		{
			return m_currentCharacterMessageDefinition;
		}
	}
	protected bool InCutscene
	{
		get
		{
			return m_inCutscene;
		}
	}

	/// <summary>
	/// Requires the local player to exist. The HUD panel is created first because the
	/// microprogression, player and minimap controllers all take parts of it.
	/// </summary>
	public override void Initialize(GameState previousGameState)
	{
		Debug.Assert(GameManager.Instance.LocalPlayer != null);

		base.Initialize(previousGameState);
		// Create our HUD Panel.
		m_hudPanel = UIManager.Instance.CreatePanel<HUDPanel>(UIManager.Instance.PanelPrefabs.HUDPanel);
		Debug.Assert(m_hudPanel != null);

		// Create the micro state controller.
		m_microprogressionController = new MicroprogressionController(m_hudPanel, GameManager.Instance.LocalPlayer);
		// Create the player controller.
		m_playerController = new PlayerController(GameManager.Instance.LocalPlayer, m_hudPanel);

		// Create the minimap controller.
		m_minimapController = new MinimapController(m_hudPanel.Minimap);

		// Create the scoreboard.
		CreateScoreboard(out m_scoreboard, out m_scoreboardController);
		Debug.Assert(m_scoreboard != null);
		Debug.Assert(m_scoreboardController != null);
		// The scoreboard starts hidden; Update drives its visibility each frame from the held key.
		m_scoreboard.SetVisibility(false);

		// Create the in-game menu.
		m_inGameMenuController = new InGameMenuPanelController(UIManager.Instance.CreatePanel<GenericSelectionPanel>(UIManager.Instance.PanelPrefabs.GenericSelectionPanel),
															() => { return AllowPlayerControl(); },
															() => 
															{
																m_hudPanel.Hide();
															},
															() =>
															{
																m_hudPanel.Show();
															});
		m_inGameMenuController.Initialize();

		// Let the player camera follow the local player.
		m_coroutineKeeper.StartCoroutine(SetupPlayerCamera());

		// Keep track of any clips we play.
		m_characterMessageCoroutineKeeper	= CoroutineKeeper.Create();

		// For any active cutscene coroutines.
		m_cutsceneCoroutineKeeper			= CoroutineKeeper.Create();
	}

	/// <summary>
	/// Waits until the local player's data exists and is loaded before the camera follows it, since
	/// the follow target depends on that data.
	/// </summary>
	IEnumerator SetupPlayerCamera()
	{
		PlayerCharacter localPlayer = GameManager.Instance.LocalPlayer;
		Debug.Assert(null != localPlayer);

		while (localPlayer.Data == null)
		{
			yield return new WaitForEndOfFrame();
		}

		while (!localPlayer.Data.LoadedAndReady)
		{
			yield return new WaitForEndOfFrame();
		}
		
		// Yield for some delay to improve chances for intro zoom.
		yield return new WaitForSeconds(0.5f);
		
		// Unparent the camera and let it follow the player. 
		GameManager.Instance.PlayerCamera.transform.SetParent(null, true);
		GameManager.Instance.PlayerCamera.SetFollowTarget(localPlayer, localPlayer.HardPoints.CameraRoot);
		GameManager.Instance.PlayerCamera.DepthOfField.enabled = false;
	}

	public override void Update()
	{
		// Update our HUD Panel.
		Debug.Assert(m_hudPanel != null);
		Debug.Assert(m_playerController != null);

		// Update controls.
		m_inGameMenuController.Update();
		m_microprogressionController.Update();
		m_playerController.Update();

		// Update minimap.
		m_minimapController.Update();

		// Update the rest of the UI.
		UpdateUI();

		// Update the scoreboard.
		m_scoreboard.SetVisibility(ApplicationManager.Instance.PlayerInput.Scoreboard.IsPressed && m_microprogressionController.AllowPlayerControl && m_inGameMenuController.AllowPlayerControl);
		m_scoreboardController.Update();

		Compiler.Unused(m_cursorLock);
		// The cursor locks only with keyboard and mouse and when no scoreboard, microprogression
		// or menu state wants control; otherwise it is freed and shown so those UIs can be
		// clicked.
		bool lockState = ApplicationManager.Instance.PlayerInput.IsUsingKeyboardAndMouse && m_scoreboardController.AllowPlayerControl && m_microprogressionController.AllowPlayerControl && m_inGameMenuController.AllowPlayerControl && m_cursorLock;
		Cursor.lockState = lockState ? CursorLockMode.Locked : CursorLockMode.None;
		Cursor.visible = !lockState;
	}

	public override void ShowTitleMessage(string title, string subtitle)
	{
		Debug.Assert(UIManager.Instance.PanelPrefabs.TitleMessage != null);
		Debug.Assert(m_hudPanel != null);
		Debug.Assert(m_hudPanel.TitleMessageTransform != null);

		// Only one title message is shown at a time; a new one replaces the previous widget.
		if (m_currentTitleMessage != null)
		{
			Object.Destroy(m_currentTitleMessage.gameObject);
			m_currentTitleMessage = null;
		}

		m_currentTitleMessage = UIManager.Instance.CreateWidget<TitleMessage>(UIManager.Instance.PanelPrefabs.TitleMessage, m_hudPanel.TitleMessageTransform);
		Debug.Assert(m_currentTitleMessage != null);

		m_currentTitleMessage.Title.text = title;
		m_currentTitleMessage.Subtitle.text = subtitle;
	}
	public override void PlaySoundEffect(SoundEffect soundEffect)
	{
		if (soundEffect != null) UIManager.Instance.PlaySoundEffect(soundEffect);
	}

	public override void ShowCharacterMessage(CharacterMessageDefinition characterMessageDefinition, bool interrupt, bool optional, int speakingPlayerPhotonID = -1)
	{
		Debug.Assert(UIManager.Instance.PanelPrefabs.CharacterMessage != null);
		Debug.Assert(m_hudPanel != null);
		Debug.Assert(m_hudPanel.CharacterMessageTransform != null);

		// If we don't want to override the currently playing sound, then don't play this sound if a sound is already playing.
		if (optional && m_currentCharacterMessageDefinition != null) return;

		// Queue up this message.
		m_instigatedCharacterMessageQueue.Enqueue(new InstigatedCharacterMessage { CharacterMessageDefinition = characterMessageDefinition, SpeakingPlayerPhotonID = speakingPlayerPhotonID });

		// If we're interrupting, cancel the current message and clear all subsequent messages.
		if (interrupt)
		{
			CancelCharacterMessage();
			// Interrupting keeps only the message just enqueued, so the new message becomes the
			// next one shown and everything queued before it is discarded.
			while (m_instigatedCharacterMessageQueue.Count > 1)
			{
				m_instigatedCharacterMessageQueue.Dequeue();
			}
			// Stopping the running display coroutine here is required: otherwise its pending wait
			// would later call CancelCharacterMessage on the new message and start a second chain
			// from the queue.
			m_characterMessageCoroutineKeeper.StopAllCoroutines();
		}

		// Start the character message coroutine if we're not already displaying.
		if (m_currentCharacterMessageDefinition == null)
		{
			// Only one display coroutine runs at a time; a message queued while another is showing
			// is picked up by the running coroutine when it finishes rather than starting its own.
			m_characterMessageCoroutineKeeper.StartCoroutine(DisplayCharacterMessage());
		}
	}

	public override bool CharacterMessageQueueContains(CharacterMessageDefinition characterMessageDefinition)
	{
		foreach (InstigatedCharacterMessage instigatedCharacterMessage in m_instigatedCharacterMessageQueue)
		{
			if (instigatedCharacterMessage.CharacterMessageDefinition == characterMessageDefinition)
			{
				return true;
			}
		}
		return false;
	}

	private IEnumerator DisplayCharacterMessage()
	{
		// Update our currently displayed information.
		InstigatedCharacterMessage currentInstigatedCharacterMessage = m_instigatedCharacterMessageQueue.Dequeue();
		m_currentCharacterMessageDefinition = currentInstigatedCharacterMessage.CharacterMessageDefinition;
		Debug.Assert(m_currentCharacterMessageDefinition != null);

		m_currentSpeakingPlayerPhotonID		= currentInstigatedCharacterMessage.SpeakingPlayerPhotonID;

		// Display the widget.
		if (m_currentCharacterMessageDefinition.DisplayAsScroll)
		{
			m_currentCharacterMessage = UIManager.Instance.CreateWidget<CharacterMessage>(UIManager.Instance.PanelPrefabs.CharacterMessage, m_hudPanel.CharacterMessageTransform);
			Debug.Assert(m_currentCharacterMessage != null);
			Debug.Assert(m_currentCharacterMessage.Image != null);
			Debug.Assert(m_currentCharacterMessage.CharacterTitle != null);
			Debug.Assert(m_currentCharacterMessage.CharacterName != null);

			m_currentCharacterMessage.Image.sprite = m_currentCharacterMessageDefinition.Thumbnail;
			m_currentCharacterMessage.CharacterTitle.text = m_currentCharacterMessageDefinition.CharacterTitle;
			m_currentCharacterMessage.CharacterName.text = m_currentCharacterMessageDefinition.CharacterName;
		}

		// Check to see if we should display subitles.
		if (ApplicationManager.Instance.Profile.Settings.Subtitles)
		{
			m_currentCharacterMessageSubtitle = UIManager.Instance.CreateWidget<Text>(UIManager.Instance.PanelPrefabs.SubtitleMessage, m_hudPanel.SubtitleMessageTransform);
			m_currentCharacterMessageSubtitle.text = m_currentCharacterMessageDefinition.Message;
		}

		// Play any voiceover that accompanies this message.
		if (m_currentCharacterMessageDefinition.Clip != null)
		{
			m_currentCharacterMessageSFX = UIManager.Instance.CreateSFXHandle(m_currentCharacterMessageDefinition);
			m_currentCharacterMessageSFX.Play();
		}

		// Calculate how long we should display this message. If we have an audio clip, use its time. Otherwise, use a fixed time.
		float displayLength = (m_currentCharacterMessageSFX != null) ? m_currentCharacterMessageSFX.LengthSeconds : 6.0f;
		if (m_currentCharacterMessageDefinition.OverrideDisplayTimeSeconds > 0.0f)
		{
			displayLength = m_currentCharacterMessageDefinition.OverrideDisplayTimeSeconds;
		}

		// Wait until we should finish displaying this message, and cancel if this message is over.
		yield return new WaitForSeconds(displayLength);
		// This clears the current definition before the next message is dequeued, so
		// ShowCharacterMessage called in between starts a fresh coroutine and the queue may be
		// shown by two chains at once.
		CancelCharacterMessage();

		// Start displaying the next message.
		if (m_instigatedCharacterMessageQueue.Any())
		{
			m_characterMessageCoroutineKeeper.StartCoroutine(DisplayCharacterMessage());
		}
		yield break;
	}
	/// <summary>
	/// Tears down the widget, subtitle and voiceover of the current message and resets the
	/// definition to null, which ShowCharacterMessage treats as "nothing playing". Safe to call
	/// when nothing is showing, since every part is null-checked.
	/// </summary>
	private void CancelCharacterMessage()
	{
		m_currentCharacterMessageDefinition = null;
		
		if (m_currentCharacterMessage != null)
		{
			Object.Destroy(m_currentCharacterMessage.gameObject);
			m_currentCharacterMessage = null;
		}

		if (m_currentCharacterMessageSubtitle != null)
		{
			Object.Destroy(m_currentCharacterMessageSubtitle.gameObject);
			m_currentCharacterMessageSubtitle = null;
		}

		if (m_currentCharacterMessageSFX != null)
		{
			m_currentCharacterMessageSFX.Release();
			m_currentCharacterMessageSFX = null;
		}

		Debug.Assert(m_currentCharacterMessageDefinition == null);
		Debug.Assert(m_currentCharacterMessage == null);
		Debug.Assert(m_currentCharacterMessageSubtitle == null);
		Debug.Assert(m_currentCharacterMessageSFX == null);
	}

	public override void ShowTopAlertMessage(AlertMessage alertMessage)
	{
		Debug.Assert(UIManager.Instance.PanelPrefabs.AlertMessage != null);
		Debug.Assert(m_hudPanel != null);
		Debug.Assert(m_hudPanel.TopAlertMessageTransform != null);
		Debug.Assert(alertMessage != null);

		// Only one top alert is shown at a time; a new one replaces the previous widget.
		if (m_currentTopAlertMessage != null)
		{
			Object.Destroy(m_currentTopAlertMessage.gameObject);
			m_currentTopAlertMessage = null;
		}

		m_currentTopAlertMessage = UIManager.Instance.CreateWidget<Text>(UIManager.Instance.PanelPrefabs.AlertMessage, m_hudPanel.TopAlertMessageTransform);
		Debug.Assert(m_currentTopAlertMessage != null);

		m_currentTopAlertMessage.text = alertMessage.Message;

		if (alertMessage.SoundEffect != null)
		{
			UIManager.Instance.PlaySoundEffect(alertMessage.SoundEffect);
		}
	}

	public override void LevelUp(int numLevels)
	{
		// Show an alert message and play a sound.
		ShowTitleMessage("升级", "获得技能点");
		PlaySoundEffect(UIManager.Instance.UISounds.LevelUp);

		// Cause the MP to level up.
		m_microprogressionController.LevelUp(numLevels);

		// Level up the player.
		m_playerController.LevelUp(numLevels);

		// Play a flavor message.
		m_playerController.PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_LevelUp, null);
	}
	public override void SoloAttack()
	{
		// Play a flavor message.
		m_playerController.PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_SoloAttack, null);
	}

	public void RevivePlayer()
	{
		// Revive the player.
		m_playerController.Revive(false);

		// Play a flavor message.
		m_playerController.PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_Revived, null);
	}

	private void UpdateUI()
	{
		Debug.Assert(m_hudPanel != null);
		Debug.Assert(m_hudPanel.WaveInfo != null);
		Debug.Assert(m_hudPanel.EnemyCountInfo != null);

		// Show/Hide the HUD.
		UIManager.Instance.CanvasGroup.alpha = GlobalSettings.ShowHUD ? 1.0f : 0.0f;

		GameData gameData = GameManager.Instance.GameData;
		Debug.Assert(gameData != null);

		// Update common UI (objective bar, wave count, enemy count, chat, etc.)
		{
			// Update objective bar UI
			m_hudPanel.ObjectiveBarWidgets.SetActive(gameData.ShowObjectiveBarUI);
			m_hudPanel.ObjectiveBar.SetBarFullness(gameData.ObjectiveBarHealth);
			m_hudPanel.ObjectiveBarLabel.text = gameData.ObjectiveBarLabel;

			m_hudPanel.ObjectiveInfo.text = gameData.Objective;
			m_hudPanel.WaveInfo.text = gameData.WaveInfo;
			m_hudPanel.EnemyCountInfo.text = gameData.EnemyCount;

			// Update payload UI
			m_hudPanel.PayloadWidgets.SetActive(gameData.ShowPayloadUI);
			m_hudPanel.PayloadBar.value = gameData.PayloadProgress;
			m_hudPanel.PayloadLabel.text = gameData.PayloadLabel;

			// Update timer UI
			m_hudPanel.TimerWidgets.SetActive(gameData.ShowTimer);
			if (gameData.ShowTimer)
			{
				// Remaining time uses the Photon network clock so all clients show the same
				// countdown, and is clamped at zero once the timer has expired. Example: 125.7
				// seconds left truncates to 125 and shows "02:05".
				int remainingTimeSeconds = (int)(gameData.NetworkTimerExpireTime - PhotonNetwork.time);
				remainingTimeSeconds = Mathf.Max(remainingTimeSeconds, 0);

				m_hudPanel.TimerLabel.text = gameData.TimerLabel + string.Format("{0:00}:{1:00}", remainingTimeSeconds / 60, remainingTimeSeconds % 60);
			}
		}

		// Update player info.
		bool showedChatBubble = false;
		ProgressionCurve progressionCurve = ApplicationManager.Instance.GameplayDatabase.DefaultProgressionCurve;
		Debug.Assert(progressionCurve != null);
		// Captured local closure so showedChatBubble carries across the local player and every
		// teammate within one UpdateUI pass.
		System.Action<LobbyPlayerEntry, PlayerCharacter> UpdatePlayer = (LobbyPlayerEntry playerWidget, PlayerCharacter playerCharacter) =>
		{
			Debug.Assert(playerWidget != null);
			Debug.Assert(playerWidget.CharacterImage != null);
			Debug.Assert(playerWidget.PrestigeLevelWidget != null);
			Debug.Assert(playerWidget.PrestigeLevelImage != null);
			Debug.Assert(playerWidget.CharacterLevelLabel != null);
			Debug.Assert(playerWidget.ChatBubble != null);

			Debug.Assert(playerCharacter != null);
			Debug.Assert(playerCharacter.Data != null);
			Debug.Assert(playerCharacter.PlayableCharacterDefinition != null);

			playerWidget.gameObject.SetActive(true);

			// Update their widget.
			playerWidget.CharacterImage.sprite = playerCharacter.PlayableCharacterDefinition.HUDPortrait;
			playerWidget.CharacterLevelLabel.text = progressionCurve.GetDisplayLevel(playerCharacter.Data.Experience);
			PrestigeLevel prestigeLevel = progressionCurve.GetPrestigeLevel(playerCharacter.Data.PrestigeLevel);
			Debug.Assert(prestigeLevel != null);
			if (prestigeLevel != null)
			{
				playerWidget.PrestigeLevelWidget.SetActive(prestigeLevel.Icon != null);
				playerWidget.PrestigeLevelImage.sprite = prestigeLevel.Icon;
			}
			if (playerWidget.SessionPlayerNameText != null)
			{
				playerWidget.SessionPlayerNameText.text = playerCharacter.Data.DisplayName;
			}

			// Only the first matching widget gets a bubble per frame, local player first. A
			// speaker ID of -1 matches any player using that character; otherwise the Photon ID
			// must match as well.
			bool displayChatBubble = !showedChatBubble && m_currentCharacterMessageDefinition != null && m_currentCharacterMessageDefinition.PlayableCharacter == playerCharacter.PlayableCharacterDefinition && (m_currentSpeakingPlayerPhotonID == -1 || m_currentSpeakingPlayerPhotonID == playerCharacter.Data.PhotonPlayerID);
			playerWidget.ChatBubble.SetActive(displayChatBubble);
			showedChatBubble |= displayChatBubble;
		};

		// Update local player.
		if (GameManager.Instance.LocalPlayer != null && GameManager.Instance.LocalPlayer.Data != null)
		{
			UpdatePlayer(m_hudPanel.PlayerWidget, GameManager.Instance.LocalPlayer);
		}

		// Update teammates.
		int entityIndex = 0;
		for (int i = 0; i < m_hudPanel.TeammateWidgets.Length; i++)
		{
			LobbyPlayerEntry teammateWidget = m_hudPanel.TeammateWidgets[i];
			Debug.Assert(teammateWidget != null);

			PlayerCharacter playerCharacter = null;
			// entityIndex is shared across teammate widgets, so each widget takes the next remote
			// player with a character; locally controlled or character-less entries are skipped
			// and never fill a widget.
			while (entityIndex < gameData.Players.Length)
			{
				PlayerCharacter possiblePlayerCharacter = gameData.Players[entityIndex++].GetPlayerCharacter();
				if (possiblePlayerCharacter != null && !possiblePlayerCharacter.IsControlledLocally)
				{
					playerCharacter = possiblePlayerCharacter;
					break;
				}
			}

			if (playerCharacter != null && playerCharacter.Data != null)
			{
				UpdatePlayer(teammateWidget, playerCharacter);
			}
			else
			{
				// Widgets beyond the number of remote players are hidden.
				teammateWidget.gameObject.SetActive(false);
			}
		}

		// Show award messages if any are available.
		while (m_awardFeedQueue.Any())
		{
			// An award slot is free only when it has no children; the award widgets are assumed to
			// remove themselves, otherwise the queue stops draining once every slot is full.
			Transform validAwardTransform = m_hudPanel.AwardTransforms.FirstOrDefault(item => item.childCount == 0);
			if (validAwardTransform != null)
			{
				AwardDefinition awardDefinition = m_awardFeedQueue.Dequeue();
				Debug.Assert(awardDefinition != null);
				Debug.Assert(awardDefinition.ShowInAwardFeed);

				Text awardMessage = UIManager.Instance.CreateWidget<Text>(UIManager.Instance.PanelPrefabs.AwardMessage, validAwardTransform);
				Debug.Assert(awardMessage != null);

				int experience = awardDefinition.Experience;
				if (experience > 0) awardMessage.text = string.Format("{0} ({1}经验)", awardDefinition.Name, experience);
				else awardMessage.text = awardDefinition.Name;
			}
			else
			{
				// No message spot available. Keep it in the queue.
				break;
			}
		}

		// Update chat.
		if (ApplicationManager.Instance.Profile.Settings.EnableChat)
		{
			// The chat box is initialised lazily on the first frame chat is enabled; the cancel
			// callback hides the input and keeps the log visible for kChatRemainSeconds.
			if (!m_hudPanel.ChatBox.Initialized) m_hudPanel.ChatBox.Initialize(ApplicationManager.Instance.SendChatMessage, () =>
			{
				// On cancel.
				m_chatting								= false;
				m_hudPanel.ChatBox.InputWidget.alpha	= 0.0f;
				m_hudPanel.ChatBox.InputWidget.interactable = false;
				m_chatTimer								= new Timer(kChatRemainSeconds);
			});

			// Start chatting.
			if (!m_chatting && ApplicationManager.Instance.PlayerInput.Chat.WasPressed && AllowPlayerControl())
			{
				m_chatting								= true;
				m_hudPanel.ChatBox.InputWidget.alpha	= 1.0f;
				m_hudPanel.ChatBox.InputWidget.interactable = true;
				m_hudPanel.ChatBox.ActivateAndClearInputField();
			}

			// Update chat UI.
			if (m_hudPanel.ChatBox.UpdateChatText(ApplicationManager.Instance.ChatLog, true))
			{
				// Opportunity to show chat widget.
				m_chatTimer = new Timer(kChatRemainSeconds);
			}
			// The chat box is hidden only when not typing and either no timer was ever started or
			// it has run out.
			m_hudPanel.ChatBox.ChatBoxCanvasGroup.alpha = (!m_chatting && (m_chatTimer == null || m_chatTimer.HasElapsed)) ? 0.0f : 1.0f;
		}

		// Show/Hide the UI based on whether we're in a cutscene or not.
		for (int i = 0; i < m_hudPanel.NonCutsceneWidgets.Length; i++)
		{
			m_hudPanel.NonCutsceneWidgets[i].SetActive(!m_inCutscene);
		}

		// Show world space UI if desired.
		WorldUI.Instance.CanvasGroup.alpha = (GlobalSettings.ShowWorldUI && !m_inCutscene) ? 1.0f : 0.0f;
		UIManager.Instance.POICanvasGroup.alpha = (GlobalSettings.ShowWorldUI && !m_inCutscene) ? 1.0f : 0.0f;

		// Update Debug stuff.
		if (AllowPlayerControl() && Config.AllowDebugging)
		{
			Debug_Update();
		}
	}

	/// <summary>
	/// Character messages are cancelled before their coroutine keeper is released, so the widgets
	/// and voiceover are freed rather than left behind.
	/// </summary>
	public override void OnEndState(GameState nextGameState)
	{
		// Cleanup controllers.
		m_scoreboardController.CleanUp();
		m_microprogressionController.CleanUp();
		m_playerController.CleanUp();
		m_minimapController.CleanUp();
		m_inGameMenuController.CleanUp();

		// Destroy our created HUD Panel.
		UIManager.Instance.DestroyPanel(m_hudPanel);

		// Reset UI Alpha.
		UIManager.Instance.CanvasGroup.alpha = 1.0f;

		// Stop displaying character message.
		CancelCharacterMessage();
		m_characterMessageCoroutineKeeper.Release();
		m_characterMessageCoroutineKeeper = null;


		// Release cutscene coroutine keeper.
		m_cutsceneCoroutineKeeper.Release();
		m_cutsceneCoroutineKeeper = null;

		base.OnEndState(nextGameState);
	}




	/// <summary>
	/// Stats are counted for every award, but only awards marked for the feed are queued for
	/// display.
	/// </summary>
	public override void ApplyAward(AwardDefinition awardDefinition, bool isPrimaryRecipient)
	{
		// Update stats and award feed.
		Debug.Assert(m_awardFeedQueue != null);
		Debug.Assert(awardDefinition != null);
		foreach (Stat stat in awardDefinition.Stats)
		{
			ApplicationManager.Instance.Profile.IncrementStat(stat);
		}
		if (awardDefinition.ShowInAwardFeed)
		{
			m_awardFeedQueue.Enqueue(awardDefinition);
		}

		// Play a character message commensurate with this award, if we are the main recipient.
		if (isPrimaryRecipient && awardDefinition.RandomMessage != null && GameManager.Instance.LocalPlayer != null)
		{
			CharacterMessageDefinition message = RandomCharacterMessage.GetRandomCharacterMessage(awardDefinition.RandomMessage, GameManager.Instance.LocalPlayer.PlayableCharacterDefinition);
			if (message != null)
			{
				// An award line is optional, so it is dropped when another character message is
				// already playing rather than interrupting it.
				const bool kInterrupt	= false;
				const bool kOptional	= true;
				// The speaker ID ties the chat bubble to the local player's widget and not to a
				// teammate using the same character.
				ShowCharacterMessage(message, kInterrupt, kOptional, GameManager.Instance.LocalPlayer.Data.PhotonPlayerID);
			}
		}
	}
	private void Debug_Update()
	{
		// Debug Mode controls.
		if (GameManager.Instance.Mode != null)
		{
			// Test victory.
			if (Input.GetKeyDown(KeyCode.Comma))
			{
				GameManager.Instance.Mode.GameOver();
			}
			if (Input.GetKeyDown(KeyCode.Period))
			{
				GameManager.Instance.Mode.Victory();
				GameManager.Instance.Mode.AdvanceLevel();
			}

			// Cache transient data.
			if (Input.GetKeyDown(KeyCode.Slash))
			{
				ApplicationManager.Instance.CacheTransientGameData();
			}
		}

		// Increase Special.
		if (Input.GetKeyDown(KeyCode.V))
		{
			m_playerController.AddSpecial(0.35f);
		}

		// Damage myself.
		if (Input.GetKeyDown(KeyCode.X))
		{
			GameManager.Instance.LocalPlayer.Damage(GameManager.Instance.LocalPlayer, GameManager.Instance.GameplayDatabase.HitInfo.DefaultAttack);
		}

		// Award core.
		if (Input.GetKeyDown(KeyCode.L))
		{
			GameManager.Instance.GrantAwardFromClient(GameManager.Instance.LocalPlayer.Data, GameManager.Instance.GameplayDatabase.AwardDefinitionDatabase.DebugAward);
		}

		// Destroy enemies.
		if (Input.GetKeyDown(KeyCode.N))
		{
			GameManager.Instance.KillAllEnemies();
		}

		// Write Profile.
		if (Input.GetKeyDown(KeyCode.Z))
		{
			ApplicationManager.Instance.Profile.Debug_WriteStats();
		}

		// Slomo
		if (Input.GetKeyDown(KeyCode.M) || (ApplicationManager.Instance.PlayerInput.L3.WasPressed && ApplicationManager.Instance.PlayerInput.R3.WasPressed))
		{
			// Toggles between normal speed and 0.3; any other time scale is set to 0.3.
			Time.timeScale = 	Time.timeScale == 0.3f ? 1.0f : 0.3f;
		}

		// Spawn enemies.
		System.Action<EnemyDefinition> spawnEnemy =
		(enemyDefinition) =>
		{
			if (enemyDefinition == null) return;

			Transform spawnPoint = null;

			if (GlobalSettings.SpawnEnemiesOnPlayer)
			{
				spawnPoint = GameManager.Instance.LocalPlayer.transform;
			}
			else
			{
				spawnPoint = GameManager.Instance.LevelData.GetClosestEnemySpawnPoint(GameManager.Instance.LocalPlayer.transform.position);
			}
			Debug.Assert(spawnPoint != null);

			GameManager.Instance.Debug_SpawnEntity(enemyDefinition, spawnPoint.position, spawnPoint.rotation);
		};

		// Use Debug_SpawnEnemyID
		if (Input.GetKeyDown(KeyCode.B))
		{
			spawnEnemy(GameManager.Instance.GameplayDatabase.Enemies.FindOrGetDefault(GlobalSettings.DebugEnemyID));
		}

		// Debug default enemies.
		int debugEnemyIndexOffset = 0;
		if (Input.GetKey(KeyCode.Space)) { debugEnemyIndexOffset = 1; }
		if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
		{
			debugEnemyIndexOffset = 2;
		}

		for (int i = 0; i < Mathf.Ceil(GameManager.Instance.GameplayDatabase.Enemies.DebugEnemies.Length / 3.0f); i++)
		{
			// Skips a number key whose group lacks the chosen variant, which can happen for the
			// last, partly filled group.
			if (i * 3 + debugEnemyIndexOffset >= GameManager.Instance.GameplayDatabase.Enemies.DebugEnemies.Length)
			{
				continue;
			}
			if (!Input.GetKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), "Alpha" + (i + 1).ToString())) && !Input.GetKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), "Keypad" + (i + 1).ToString())))
			{
				continue;
			}

			EnemyDefinition enemyDefinition = GameManager.Instance.GameplayDatabase.Enemies.DebugEnemies[i * 3 + debugEnemyIndexOffset];
			spawnEnemy(enemyDefinition);
		}
	}

	public override void UnlockAchievement(Achievement achievement)
	{
		Debug.Assert(achievement != null);

		// Show an alert message and play a sound.
		ShowTitleMessage(achievement.Name.ToUpper(), "挑战解锁");

		// Play a flavor message.
		m_playerController.PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_LevelUp, null);
	}

	public override bool RegisterCutscene(CutsceneAction.CutsceneInfo cutsceneInfo)
	{
		Debug.Assert(cutsceneInfo != null);
		// Only one cutscene runs at a time; a request made during one is refused and returns false
		// so the caller knows it was not played.
		if (InCutscene) return false;

		// Fade the screen and zoom the camera in on the cutscene location.
		m_cutsceneCoroutineKeeper.StartCoroutine(PlayCutscene_Coroutine(cutsceneInfo));
		return true;
	}

	/// <summary>
	/// The camera is moved only while the screen is fully black, so both cuts look instant.
	/// m_inCutscene stays true for the whole sequence, blocking player and entity control and
	/// hiding the non-cutscene widgets.
	/// </summary>
	private IEnumerator PlayCutscene_Coroutine(CutsceneAction.CutsceneInfo cutsceneInfo)
	{
		Debug.Assert(cutsceneInfo != null);

		// Raise in cutscene flag.
		m_inCutscene = true;

		// Cache current information.
		Transform originalCameraTransform		= null;

		// Start fading to black.
		m_hudPanel.CutsceneBlackBackground.gameObject.SetActive(true);
		m_hudPanel.CutsceneBlackBackground.alpha = 0.0f;

		// Fade to black.
		yield return m_cutsceneCoroutineKeeper.StartCoroutine(FadeScreen_Coroutine(1.0f, cutsceneInfo.StartFade.FadeToBlackSeconds));

		// Set the camera up for the shot and make sure the cut is instantaneous after this fade.
		RWBYCamera playerCamera = GameManager.Instance.PlayerCamera;
		Debug.Assert(playerCamera != null);

		// The camera's original parent is stored so it can be restored after the shot; the camera
		// component is disabled so it does not fight the parenting.
		originalCameraTransform = playerCamera.transform.parent;
		playerCamera.enabled = false;
		playerCamera.transform.SetParent(cutsceneInfo.CameraTransform);
		playerCamera.transform.localPosition = Vector3.zero;
		playerCamera.transform.localRotation = Quaternion.identity;

		// Wait a brief moment while hidden from the player.
		yield return new WaitForSeconds(cutsceneInfo.StartFade.SecondsWhileBlack);

		// Fade to normal.
		yield return m_cutsceneCoroutineKeeper.StartCoroutine(FadeScreen_Coroutine(0.0f, cutsceneInfo.StartFade.FadeFromBlackSeconds));

		// Let the cutscene play for some duration.
		yield return new WaitForSeconds(cutsceneInfo.LengthSeconds);

		// Fade to black.
		yield return m_cutsceneCoroutineKeeper.StartCoroutine(FadeScreen_Coroutine(1.0f, cutsceneInfo.EndFade.FadeToBlackSeconds));

		// Return the camera and make sure the cut is instantaneous after this fade. Center back onto the player's position.
		yield return new WaitForSeconds(cutsceneInfo.EndFade.SecondsWhileBlack);

		// The camera is re-centred on the player while the screen is still black, before fading
		// back in.
		playerCamera.transform.SetParent(originalCameraTransform);
		playerCamera.InstantCenterCameraOnPlayer();
		
		// Fade to normal.
		yield return m_cutsceneCoroutineKeeper.StartCoroutine(FadeScreen_Coroutine(0.0f, cutsceneInfo.EndFade.FadeFromBlackSeconds));


		// Re-enable camera controls.
		playerCamera.enabled = true;

		// Lower the in cutscene flag.
		m_inCutscene = false;
	}
	/// <summary>
	/// Fades from the current alpha, not from a fixed value, so an interrupted fade continues
	/// smoothly. The final assignment ensures the exact target is reached even when fadeTimeSeconds
	/// is zero and the loop never runs.
	/// </summary>
	private IEnumerator FadeScreen_Coroutine(float desiredAlpha, float fadeTimeSeconds)
	{
		float startingAlpha = m_hudPanel.CutsceneBlackBackground.alpha;

		// Fade the image to black/unblack.
		Timer timer = new Timer(fadeTimeSeconds);
		while (!timer.HasElapsed)
		{
			m_hudPanel.CutsceneBlackBackground.alpha = Mathf.Lerp(startingAlpha, desiredAlpha, timer.Progress01);
			yield return new WaitForEndOfFrame();
		}
		m_hudPanel.CutsceneBlackBackground.alpha = desiredAlpha;
	}
}
