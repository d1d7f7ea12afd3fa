/*
 * Binds the settings panel's controls to the player profile. Initialize pushes stored values into
 * each toggle and scrollbar and attaches listeners that write changes back and save the profile at
 * once. Video options are instead staged in local variables captured by closures and take effect
 * only through the Apply button and a confirm-or-revert prompt. Two yes/no widgets clear the whole
 * profile or just the settings, the latter refreshing the controls through
 * ClearSettingsAndResetUI. UpdateController nudges focused scrollbars with the analog camera
 * inputs and goes back on the menu-close input.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsController : PanelController
{
    public SettingsController(SettingsPanel settingsPanel, UnityEngine.Events.UnityAction onBack)
        : base(settingsPanel)
    {
        Roost.Debug.Assert(settingsPanel != null);
        Roost.Debug.Assert(onBack != null);

        m_settingsPanel = settingsPanel;
        m_onBack = onBack;

        // The settings and video objects are fetched once here; listeners later use whichever
        // objects m_settingsData and m_video hold when they fire.
        m_settingsData = ApplicationManager.Instance.Profile.Settings;
        m_video = ApplicationManager.Instance.Profile.Video;
    }

    public override void Initialize()
    {
        base.Initialize();

        Roost.Debug.Assert(m_settingsPanel != null);
        Roost.Debug.Assert(m_onBack != null);

        Roost.Debug.Assert(m_settingsPanel.InvertCameraButton != null);
        Roost.Debug.Assert(m_settingsPanel.InvertCameraToggle != null);

        /// Setup interactiveness
        m_settingsPanel.InvertCameraToggle.isOn = m_settingsData.InvertCamera;
        // The listener both updates the profile field and saves, so every change is written to
        // storage at once; the companion button only flips the toggle, which fires this listener
        // in turn.
        m_settingsPanel.InvertCameraToggle.onValueChanged.AddListener((bool newValue) => { m_settingsData.InvertCamera = newValue; SaveProfile(); } );
        m_settingsPanel.InvertCameraButton.onClick.AddListener(() => { m_settingsPanel.InvertCameraToggle.isOn = !m_settingsPanel.InvertCameraToggle.isOn; } );

        m_settingsPanel.ChatToggle.isOn = m_settingsData.EnableChat;
        m_settingsPanel.ChatToggle.onValueChanged.AddListener((bool newValue) => { m_settingsData.EnableChat = newValue; SaveProfile(); } );
        m_settingsPanel.ChatButton.onClick.AddListener(() => { m_settingsPanel.ChatToggle.isOn = !m_settingsPanel.ChatToggle.isOn; } );

        // Scrollbars save on every value change, including the per-frame analog nudging done in
        // UpdateController.
        m_settingsPanel.MouseSensitivityScrollbar.value = m_settingsData.CameraMouseSensitivity;
        m_settingsPanel.MouseSensitivityScrollbar.onValueChanged.AddListener((float newValue) => { m_settingsData.CameraMouseSensitivity = newValue; SaveProfile(); } );

        m_settingsPanel.AnalogSensitivityScrollbar.value = m_settingsData.CameraAnalogSensitivity;
        m_settingsPanel.AnalogSensitivityScrollbar.onValueChanged.AddListener((float newValue) => { m_settingsData.CameraAnalogSensitivity = newValue; SaveProfile(); } );

        Roost.Debug.Assert(m_settingsPanel.ResetProfileButton != null);
        
        // You cannot pass preferences while you're playing, to prevent possible exploits
        m_settingsPanel.ResetProfileButton.interactable = GameManager.Instance.State is GameState_OfflineShellUI;

        /// Setup reset
        var resetData = new YesNoWidgetController.Data()
        {
            Mode = YesNoWidgetController.Data.WidgetMode.Binary,
            TitleLabel = "确定吗？",
            DescriptionLabel = "这将永远清除所有挑战进度，这一行动无法撤销。",
            PrimaryChoiceLabel = "YES",
            SecondaryChoiceLabel = "NO",
            OnPrimaryChoice = PlayerProfile.ClearPlayerProfile
        };

        // The widget hooks the reset button to a yes/no prompt; only the YES choice runs
        // PlayerProfile.ClearPlayerProfile.
        AddShellUIWidget(new YesNoWidgetController(m_settingsPanel.ResetProfileButton, m_settingsPanel, resetData));

        Roost.Debug.Assert(m_settingsPanel.RevertToDefaultsButton != null);
        
        // Reverting to defaults goes through ClearSettingsAndResetUI, which also pushes the
        // cleared values back into the controls.
        var resetSettingsData = new YesNoWidgetController.Data()
        {
            Mode = YesNoWidgetController.Data.WidgetMode.Binary,
            TitleLabel = "确定吗？",
            DescriptionLabel = "这将使游戏，镜头和音频设置恢复为默认，视频设置和你的玩家文件不受影响。",
            PrimaryChoiceLabel = "YES",
            SecondaryChoiceLabel = "NO",
            OnPrimaryChoice = ClearSettingsAndResetUI
        };

        AddShellUIWidget(new YesNoWidgetController(m_settingsPanel.RevertToDefaultsButton, m_settingsPanel, resetSettingsData));


        /// Setup subtitles
        m_settingsPanel.SubtitlesToggle.isOn = m_settingsData.Subtitles;
        m_settingsPanel.SubtitlesToggle.onValueChanged.AddListener((bool newValue) => { m_settingsData.Subtitles = newValue; SaveProfile(); } );
        m_settingsPanel.SubtitlesButton.onClick.AddListener(() => { m_settingsPanel.SubtitlesToggle.isOn = !m_settingsPanel.SubtitlesToggle.isOn; } );

        m_settingsPanel.MusicVolumeScrollbar.value = m_settingsData.MusicVolume;
        m_settingsPanel.MusicVolumeScrollbar.onValueChanged.AddListener((float newValue) => { m_settingsData.MusicVolume = newValue; SaveProfile(); } );

        m_settingsPanel.VoiceVolumeScrollbar.value = m_settingsData.VoiceVolume;
        m_settingsPanel.VoiceVolumeScrollbar.onValueChanged.AddListener((float newValue) => { m_settingsData.VoiceVolume = newValue; SaveProfile(); } );

        m_settingsPanel.SFXVolumeScrollbar.value = m_settingsData.SFXVolume;
        m_settingsPanel.SFXVolumeScrollbar.onValueChanged.AddListener((float newValue) => { m_settingsData.SFXVolume = newValue; SaveProfile(); } );
        
        /// Video
        {
            // Initialize volatile settings state
            var initialFullscreenState = Screen.fullScreen;
            // Each video option has an initial value, the one in effect, and a current value, the
            // one the panel shows. All are locals captured by the closures below, so they persist
            // between clicks for as long as those listeners stay attached.
            var currentFullscreenState = initialFullscreenState;

            var initialSSAOState = m_video.SSAO;
            var currentSSAOState = initialSSAOState;

            var initialBloomState = m_video.Bloom;
            var currentBloomState = initialBloomState;

            // Finds the entry in Screen.resolutions that matches the current screen size. With
            // three resolutions and the screen matching the third, the loop breaks at index 2;
            // with no match it runs to Length and the index falls back to 0.
            var initialResolutionIndex = 0;
            for (; initialResolutionIndex < Screen.resolutions.Length; initialResolutionIndex++)
            {
                var res = Screen.resolutions[initialResolutionIndex];
                if (res.width == Screen.width && res.height == Screen.height)
                {
                    break;
                }
            }
            if (initialResolutionIndex == Screen.resolutions.Length)
            {
                initialResolutionIndex = 0;
            }
            int currentResolutionIndex = initialResolutionIndex;

            var qualitySettingNames = new List<string>(QualitySettings.names);
            var initialQualitySettingIndex = QualitySettings.GetQualityLevel();
            var currentQualitySettingIndex = initialQualitySettingIndex;

            // True when any staged option differs from its baseline; this drives the Apply
            // button's visibility and whether a confirmation prompt is shown.
            System.Func<bool> IsVolatileChangeDetected = () =>
            {
                return currentResolutionIndex != initialResolutionIndex ||
                       currentQualitySettingIndex != initialQualitySettingIndex ||
                       currentSSAOState != initialSSAOState ||
                       currentBloomState != initialBloomState ||
                       currentFullscreenState != initialFullscreenState;
            };

            System.Action updateApplyButton = () =>
            {
                // The Apply button is shown only while a staged change exists.
                m_settingsPanel.ApplyGraphicsButton.gameObject.SetActive(IsVolatileChangeDetected());
            };

            m_settingsPanel.ApplyGraphicsButton.onClick.AddListener(() =>
            {
                // The shallow copy keeps the pre-apply video values so a cancelled prompt can
                // restore them.
                var oldVideoData = m_video.ShallowCopy();

                // Staged values go into the profile's video data and are applied right away, so
                // the player sees the new mode while deciding whether to keep it.
                m_video.Resolution = Screen.resolutions[currentResolutionIndex];
                m_video.Fullscreen = currentFullscreenState;
                m_video.SSAO = currentSSAOState;
                m_video.Bloom = currentBloomState;
                m_video.Quality = currentQualitySettingIndex;

                var applyResolution = true;
                var applyGraphics = true;

                // Both flags are true, and the same pair is passed to the restore call so a revert
                // covers the same ground as the apply.
                ApplicationManager.Instance.Profile.ApplyVideoSettings(applyResolution, applyGraphics);

                // Promotes the staged values to the new baseline, which makes
                // IsVolatileChangeDetected false and hides the Apply button, then saves. Focus
                // moves to the panel's first selectable because the Apply button that held it may
                // just have been hidden.
                System.Action saveAndUpdateInitialState = () =>
                {
                    if (currentResolutionIndex != initialResolutionIndex || currentFullscreenState != initialFullscreenState)
                    {
                        initialResolutionIndex = currentResolutionIndex;
                        initialFullscreenState = currentFullscreenState;
                    }
                    if (currentQualitySettingIndex != initialQualitySettingIndex)
                    {
                        initialQualitySettingIndex = currentQualitySettingIndex;
                    }

                    initialSSAOState = currentSSAOState;
                    initialBloomState = currentBloomState;

                    SaveProfile();
                    updateApplyButton();

                    EventSystem.current.SetSelectedGameObject(m_settingsPanel.FirstSelected.gameObject);
                };

                // With staged changes the panel hides and a confirmation widget takes over;
                // otherwise the values are committed directly.
                if (IsVolatileChangeDetected())
                {
                    m_settingsPanel.Hide();

                    // Prompt
                    IShellUIWidgetController confirmationPanelController = null;

                    // The closure reads confirmationPanelController when it runs, after the
                    // assignment below, so declaring it null first lets the prompt's own callbacks
                    // remove it; the null check covers a call before construction.
                    System.Action closePrompt = () =>
                    {
                        if (confirmationPanelController != null)
                        {
                            confirmationPanelController.CleanUp();
                            RemoveShellUIWidget(confirmationPanelController);
                        }
                    };

                    var actions = new ConfirmSettingsChangesPanelController.Actions()
                    {
                        OnChangesConfirmed = () =>
                        {
                            closePrompt();
                            saveAndUpdateInitialState();
                        },
                        OnChangesCancelled = () =>
                        {
                            closePrompt();

                            // Restore old settings and reapply
                            ApplicationManager.Instance.Profile.RestoreVideoSettingsAndReapply(oldVideoData, applyResolution, applyGraphics);
                            // m_video is replaced by the restored copy, so later applies write
                            // into that object.
                            m_video = oldVideoData;
                        }
                    };

                    confirmationPanelController = new ConfirmSettingsChangesPanelController(m_settingsPanel, actions);
                    confirmationPanelController.Activate();
                    AddShellUIWidget(confirmationPanelController);
                }
                else
                {
                    saveAndUpdateInitialState();
                }
            });

            // Sets the Apply button's visibility once at start; with nothing staged it stays
            // hidden.
            updateApplyButton();

            m_settingsPanel.FullscreenToggle.isOn = currentFullscreenState;
            m_settingsPanel.FullscreenButton.onClick.AddListener(() => { m_settingsPanel.FullscreenToggle.isOn = !m_settingsPanel.FullscreenToggle.isOn; } );
            // Fullscreen, SSAO and bloom toggles only stage a value and refresh the Apply button;
            // nothing is applied or saved until Apply.
            m_settingsPanel.FullscreenToggle.onValueChanged.AddListener((bool value) => { currentFullscreenState = value; updateApplyButton(); } );
            
            m_settingsPanel.SSAOToggle.isOn = currentSSAOState;
            m_settingsPanel.SSAOButton.onClick.AddListener(() => { m_settingsPanel.SSAOToggle.isOn = !m_settingsPanel.SSAOToggle.isOn; });
            m_settingsPanel.SSAOToggle.onValueChanged.AddListener((bool value) => { currentSSAOState = value; updateApplyButton(); });

            m_settingsPanel.BloomToggle.isOn = currentBloomState;
            m_settingsPanel.BloomButton.onClick.AddListener(() => { m_settingsPanel.BloomToggle.isOn = !m_settingsPanel.BloomToggle.isOn; });
            m_settingsPanel.BloomToggle.onValueChanged.AddListener((bool value) => { currentBloomState = value; updateApplyButton(); });

            {
                System.Action updateResolutionButtonText = () =>
                {
                    var res = Screen.resolutions[currentResolutionIndex];
                    m_settingsPanel.ResolutionText.text = string.Format("分辨率：{0}x{1}", res.width, res.height);
                };

                m_settingsPanel.ResolutionButton.onClick.AddListener(() =>
                {
                    // Cycles through Screen.resolutions and wraps to the start: with three
                    // entries, index 2 becomes (2 + 1) % 3 = 0.
                    currentResolutionIndex = (currentResolutionIndex + 1) % Screen.resolutions.Length;
                    updateResolutionButtonText();
                    updateApplyButton();
                });

                // Shows the initial resolution before any click.
                updateResolutionButtonText();
            }
            {
                // You cannot change the quality if you're playing, to prevent possible exploits
                m_settingsPanel.QualityButton.interactable = GameManager.Instance.State is GameState_OfflineShellUI;

                System.Action updateQualitySettingsText = () =>
                {
                    m_settingsPanel.QualityLabel.text = string.Format("质量: {0}", qualitySettingNames[currentQualitySettingIndex].ToUpper());
                };

                m_settingsPanel.QualityButton.onClick.AddListener(() =>
                {
                    // Cycles quality levels the same way, wrapping after the last name; the label
                    // shows the level's name in upper case.
                    currentQualitySettingIndex = (currentQualitySettingIndex + 1) % qualitySettingNames.Count;
                    updateQualitySettingsText();
                    updateApplyButton();
                });

                updateQualitySettingsText();
            }
        }

        Roost.Debug.Assert(m_settingsPanel.BackButton != null);
        // Back only calls the callback handed to the constructor; leaving the panel is up to the
        // caller.
        m_settingsPanel.BackButton.onClick.AddListener(() => m_onBack());

        // In a demo build outside the offline shell state, every settings control is made
        // non-interactive, overriding the interactable states set above.
        if ((GameManager.Instance.State is GameState_OfflineShellUI == false) && GlobalSettings.IsDemoBuild)
        {
            // Disable controls
            m_settingsPanel.ChatButton.interactable = false;
            m_settingsPanel.ChatToggle.interactable = false;
            m_settingsPanel.RevertToDefaultsButton.interactable = false;
            m_settingsPanel.ResetProfileButton.interactable = false;
            m_settingsPanel.MouseSensitivityButton.interactable = false;
            m_settingsPanel.MouseSensitivityScrollbar.interactable = false;
            m_settingsPanel.AnalogSensitivityButton.interactable = false;
            m_settingsPanel.AnalogSensitivityScrollbar.interactable = false;
            m_settingsPanel.SubtitlesButton.interactable = false;
            m_settingsPanel.SubtitlesToggle.interactable = false;
            m_settingsPanel.MusicVolumeButton.interactable = false;
            m_settingsPanel.MusicVolumeScrollbar.interactable = false;
            m_settingsPanel.VoiceVolumeButton.interactable = false;
            m_settingsPanel.VoiceVolumeScrollbar.interactable = false;
            m_settingsPanel.SFXVolumeButton.interactable = false;
            m_settingsPanel.SFXVolumeScrollbar.interactable = false;
            m_settingsPanel.ApplyGraphicsButton.interactable = false;
            m_settingsPanel.FullscreenButton.interactable = false;
            m_settingsPanel.FullscreenToggle.interactable = false;
            m_settingsPanel.ResolutionButton.interactable = false;
            m_settingsPanel.QualityButton.interactable = false;
            m_settingsPanel.BloomButton.interactable = false;
            m_settingsPanel.BloomToggle.interactable = false;
            m_settingsPanel.SSAOButton.interactable = false;
            m_settingsPanel.SSAOToggle.interactable = false;
        }
    }

    protected override void UpdateController()
    {
        base.UpdateController();

        // While a scrollbar's button holds focus, the analog camera left and right inputs move the
        // bar at 0.5 per second: holding right for one second adds 0.5, and pressing both cancels
        // to zero.
        System.Action<ShellUIButton, Scrollbar> updateScrollbar = (ShellUIButton button, Scrollbar bar) =>
        {
            Roost.Debug.Assert(button != null);
            Roost.Debug.Assert(bar != null);

            if (EventSystem.current.currentSelectedGameObject == button.gameObject)
            {
                var analogAxis = (ApplicationManager.Instance.PlayerInput.AnalogCameraLeft.IsPressed ? -1.0f: 0.0f) +
                                    (ApplicationManager.Instance.PlayerInput.AnalogCameraRight.IsPressed ? 1.0f: 0.0f);
                bar.value += analogAxis * Time.deltaTime * 0.5f;
            }
        };

        // This runs every frame, so only the focused row's scrollbar changes.
        updateScrollbar(m_settingsPanel.MouseSensitivityButton, m_settingsPanel.MouseSensitivityScrollbar);
        updateScrollbar(m_settingsPanel.AnalogSensitivityButton, m_settingsPanel.AnalogSensitivityScrollbar);
        updateScrollbar(m_settingsPanel.MusicVolumeButton, m_settingsPanel.MusicVolumeScrollbar);
        updateScrollbar(m_settingsPanel.VoiceVolumeButton, m_settingsPanel.VoiceVolumeScrollbar);
        updateScrollbar(m_settingsPanel.SFXVolumeButton, m_settingsPanel.SFXVolumeScrollbar);

        // Menu close goes back only when no shell widget, such as a yes/no prompt or the video
        // confirmation, is active, so the press does not leave the panel while a prompt is up.
        if (ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed)
        {
            if (!IsShellUIWidgetActive())
            {
                m_onBack();
            }
        }
    }

    /// <summary>
    /// Writes the whole profile, settings and video alike, to storage.
    /// </summary>
    void SaveProfile()
    {
        ApplicationManager.Instance.Profile.SavePlayerProfile();
    }

    void ClearSettingsAndResetUI()
    {
        // The settings object is fetched again after clearing; listeners read m_settingsData when
        // they fire, so from now on they write into the object it holds.
        PlayerProfile.ClearSettings();
        m_settingsData = ApplicationManager.Instance.Profile.Settings;

        // Assigning isOn and value fires each control's change listener when the value differs, so
        // these assignments also write back and save the profile.
        m_settingsPanel.InvertCameraToggle.isOn = m_settingsData.InvertCamera;
        m_settingsPanel.ChatToggle.isOn = m_settingsData.EnableChat;
        m_settingsPanel.MouseSensitivityScrollbar.value = m_settingsData.CameraMouseSensitivity;
        m_settingsPanel.MouseSensitivityScrollbar.value = m_settingsData.CameraMouseSensitivity;
        m_settingsPanel.AnalogSensitivityScrollbar.value = m_settingsData.CameraAnalogSensitivity;

        m_settingsPanel.SubtitlesToggle.isOn = m_settingsData.Subtitles;
        m_settingsPanel.MusicVolumeScrollbar.value = m_settingsData.MusicVolume;
        m_settingsPanel.VoiceVolumeScrollbar.value = m_settingsData.VoiceVolume;
        m_settingsPanel.SFXVolumeScrollbar.value = m_settingsData.SFXVolume;
    }

    private SettingsPanel m_settingsPanel;
    /// <summary>
    /// Called by the Back button and by menu close when no widget is active.
    /// </summary>
    private UnityEngine.Events.UnityAction m_onBack;
    
    /// <summary>
    /// Both are reassigned after the settings are cleared or a video change is cancelled; listeners
    /// always use the current object.
    /// </summary>
    private PlayerProfile.SettingsData m_settingsData;
    private PlayerProfile.VideoData m_video;
}
