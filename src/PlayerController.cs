/*
 * Runs the local player's HUD and co-op revive logic. The constructor subscribes to events from
 * the player character, its stats, the game manager and the camera, and Update is then called once
 * per frame. Hit and damage handlers only change counters and progress values, and Update turns
 * them into the hitchain display, special-bar fill, combo stats and profile saves. Each frame
 * Update writes the revive target and progress onto the player character, so a dead player's
 * controller can read how far teammates have got with its revive. CleanUp detaches the named
 * handlers and releases the coroutine keepers and looping sound handles.
 */
using Photon;
using Roost;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = Roost.Debug;

public class PlayerController
{
    public const int SkillPointsPerLevel = 1;
    public const int MaxLevelSkillPointBonus = 1;

    public const float LowHealthThreshold = 0.25f;
    public const float RespawnTimeSeconds = 45f;
    public const float TotalReviveTimeSeconds = 3f;
    public const float TotalReviveLossTimeSeconds = 6f;
    public const float ReviveDistance = 3f;
    public const float RecentRevivalThresholdSeconds = 2f;
    /// <summary>
    /// Used in OnDamageReceived, where each hit scales the revive progress of this player by this
    /// factor; for example, 0.8 becomes 0.56.
    /// </summary>
    public const float DamagedWhileRevivedProgressMaintained = 0.7f; //when damaged, this fraction of progress is maintained

    readonly PlayerCharacter m_playerCharacter;
    readonly HUDPanel m_hudPanel;
    readonly CoroutineKeeper m_coroutineKeeper;
    readonly CoroutineKeeper m_damageVignetteCoroutineKeeper;
    readonly Color m_initialDamageVignetteColor;

    /// <summary>
    /// m_hitsThisFrame collects hits from OnHit until Update adds them to m_hitCount.
    /// m_hitsSustained counts damage taken since the chain last awarded special, and it is compared
    /// against the hitchain resilience stat.
    /// </summary>
    int m_hitsThisFrame, m_hitCount, m_hitsSustained;
    /// <summary>
    /// Fractional progress towards the next special point, from 0 up to 1, shown as partial fill on
    /// the current special bar.
    /// </summary>
    float m_progressTowardsSpecial;
    /// <summary>
    /// m_lastAcquiredSpecialTotal and m_lastAcquiredSpecialTime are set when AddSpecial grants a
    /// point, and Update uses them to blink the ability icon for a short time afterwards.
    /// </summary>
    int m_lastAcquiredSpecialTotal;
    float m_lastAcquiredSpecialTime;
    /// <summary>
    /// Restarted on every hit; once it elapses, Update cancels the hitchain.
    /// </summary>
    Roost.Timer m_hitCountTimer;
    UIManager.SFXHandle m_shieldRechargingSFX, m_shieldDepletedSFX;

    /// <summary>
    /// Cooldown for second wind; while it is null or elapsed, the next shield depletion can trigger
    /// second wind again.
    /// </summary>
    Roost.Timer m_secondWindTimer;

    PlayerCharacter m_reviveTarget;
    float m_reviveProgress;
    /// <summary>
    /// Maps each character this controller revived to the Time.time of that revive, so
    /// WasRecentlyRevived can skip them for a short window.
    /// </summary>
    Dictionary<BaseCharacter, float> m_recentlyRevivedCharacters = new Dictionary<BaseCharacter, float>();
    POITarget m_reticulePOITarget;

    public PlayerController(PlayerCharacter playerCharacter, HUDPanel hudPanel)
    {
        Debug.Assert(playerCharacter != null);
        Debug.Assert(hudPanel != null);

        GameManager.Instance.event_OnEntityKilled += OnEntityKilled;

        m_playerCharacter = playerCharacter;
        m_playerCharacter.event_OnHit += OnHit;
        m_playerCharacter.event_OnDamageReceived += OnDamageReceived;
        m_playerCharacter.event_OnKilled += OnKilled;
        m_playerCharacter.event_OnNotEnoughAura += OnNotEnoughAura;

        m_hudPanel = hudPanel;
        // Captured so PulseDamagedVignette can restore the vignette's original colour after fading
        // its alpha.
        m_initialDamageVignetteColor = m_hudPanel.DamagedVignette.color;

        m_coroutineKeeper = CoroutineKeeper.Create();
        m_damageVignetteCoroutineKeeper = CoroutineKeeper.Create();

        Debug.Assert(m_hudPanel.Ability != null);
        Debug.Assert(m_hudPanel.AbilityLabel != null);
        Debug.Assert(m_hudPanel.AbilityLabelController != null);
        Debug.Assert(m_hudPanel.AbilityLabelKeyboard != null);
        m_hudPanel.AbilityLabel.text = playerCharacter.PlayableCharacterDefinition.MicroprogressionPanelHeaders[0];
        m_hudPanel.Ability.gameObject.SetActive(false);

        {
            UIManager uiManager = UIManager.Instance;
            m_shieldRechargingSFX = uiManager.CreateSFXHandle(uiManager.UISounds.ShieldRechargeLoop);
            m_shieldDepletedSFX = uiManager.CreateSFXHandle(uiManager.UISounds.ShieldDepletedLoop);
        }

        // When the shield breaks on a living player, second wind fires if the stat allows it and
        // the cooldown is free, and the cooldown then restarts. The special gain is the truncated
        // product of max special and the percentage: a max of 3 at 0.5 gives 1, which AddSpecial
        // treats as one whole point, while 0.3 gives 0.9, which truncates to 0.
        m_playerCharacter.Stats.event_shieldDepleted += () =>
        {
            if (m_playerCharacter.IsDead == false)
            {
                if (m_playerCharacter.Stats.m_stats.hasSecondWind)
                {
                    if (m_secondWindTimer == null || m_secondWindTimer.HasElapsed)
                    {
                        m_playerCharacter.SecondWind();
                        m_secondWindTimer = new Timer(m_playerCharacter.Stats.m_stats.secondWindCooldownSeconds);

                        int auraGain = (int)(m_playerCharacter.Stats.MaxSpecial * m_playerCharacter.Stats.m_stats.secondWindSpecialPercentage);
                        AddSpecial(auraGain);
                    }
                }
                UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.ShieldDepleted);
            }
        };
        m_playerCharacter.Stats.event_shieldRechargeBegin += () =>
        {
            if (m_playerCharacter.IsDead == false)
            {
                UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.ShieldRechargeBegin);
            }
        };
        m_playerCharacter.Stats.event_shieldRechargeComplete += () =>
        {
            if (m_playerCharacter.IsDead == false)
            {
                UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.ShieldRechargeComplete);
            }
        };

        // The lock-on reticle is created hidden; OnCameraLockBegin shows it and Update moves it
        // towards the lock target.
        m_reticulePOITarget = Util.InstantiatePrefab<POITarget>(UIManager.Instance.PanelPrefabs.ReticulePOITarget, Vector3.zero, Quaternion.identity, null);
        Debug.Assert(m_reticulePOITarget != null);
        m_reticulePOITarget.Show = false;

        GameManager.Instance.PlayerCamera.event_OnBeginLock += OnCameraLockBegin;
        GameManager.Instance.PlayerCamera.event_OnChangeLockTarget += OnCameraLockTargetSwitched;
        GameManager.Instance.PlayerCamera.event_OnEndLock += OnCameraLockEnded;

        ApplicationManager.Instance.Profile.IncrementStat(m_playerCharacter.PlayableCharacterDefinition.Stat_Game_Started);
    }

    public void Update()
    {
        Debug.Assert(m_hudPanel != null);
        if (m_playerCharacter != null)
        {
            Debug.Assert(m_playerCharacter.PlayableCharacterDefinition != null);
            Debug.Assert(m_playerCharacter.PlayableCharacterDefinition.HUDPortrait != null);
            Debug.Assert(m_hudPanel.PlayerWidget != null);
            Debug.Assert(m_hudPanel.PlayerWidget.CharacterImage != null);
            m_hudPanel.PlayerWidget.CharacterImage.sprite = m_playerCharacter.PlayableCharacterDefinition.HUDPortrait;
        }

        for (int i = 0; i < m_hudPanel.PlayerShieldbars.Length; ++i)
        {
            m_hudPanel.PlayerShieldbars[i].SetBarFullness(m_playerCharacter.Stats.ShieldPercentage);
            // Only the bar at ShieldBarIndex is ever active. While the shield is depleted,
            // (int)(Time.time * 5) % 2 switches every 0.2 seconds, so that bar blinks.
            m_hudPanel.PlayerShieldbars[i].gameObject.SetActive(
                (!m_playerCharacter.Stats.ShieldDepleted || ((int)(Time.time * 5) % 2) != 0) && i == m_playerCharacter.Stats.m_stats.ShieldBarIndex);
        }

        m_shieldDepletedSFX.IsPlaying = m_playerCharacter.IsAlive && m_playerCharacter.Stats.ShieldDepleted;
        m_shieldRechargingSFX.IsPlaying = m_playerCharacter.IsAlive && m_playerCharacter.Stats.ShieldRecharging;

        for (int i = 0; i < m_hudPanel.SpecialBars.Length; ++i)
        {
            // Segmented bars are used only when MaxSpecial is above 1, one per point; otherwise
            // SpecialBarMain is shown instead.
            m_hudPanel.SpecialBars[i].gameObject.SetActive(i < m_playerCharacter.Stats.MaxSpecial && m_playerCharacter.Stats.MaxSpecial > 1);

            // Points already held are full, the point being earned shows the fractional progress,
            // and later bars stay empty. For example, with CurrentSpecial 2, progress 0.4 and max
            // 3, the bars read 1, 1 and 0.4.
            float barFullness = 0f;
            if (i < m_playerCharacter.Stats.CurrentSpecial)
                barFullness = 1f;
            else if (i == m_playerCharacter.Stats.CurrentSpecial)
                barFullness = m_progressTowardsSpecial;

            m_hudPanel.SpecialBars[i].SetBarFullness(barFullness);

            if (i == 0)
                m_hudPanel.SpecialBarMain.SetBarFullness(barFullness);
        }
        m_hudPanel.SpecialBarMain.gameObject.SetActive(m_playerCharacter.Stats.MaxSpecial < 2);

        if (m_hitCountTimer != null && m_hitCountTimer.HasElapsed)
        {
            CancelHitchain();
        }
        // Clears both the target and the progress together, so the HUD and the networked revive
        // fields drop back to no target.
        Action CancelRevive = () =>
        {
            m_reviveTarget = null;
            m_reviveProgress = 0;
        };

        bool isCurrentlyReviving = false;
        //check to see if we can start reviving

        bool interactWasPressed = ApplicationManager.Instance.PlayerInput.Interact.WasPressed;
        bool interactIsPressed = ApplicationManager.Instance.PlayerInput.Interact.IsPressed;

        if (m_playerCharacter.IsDead == false)
        {
            // Goes through every other player each frame to refresh nameplates and decide revive
            // indicators, dead markers and revive progress for dead teammates.
            foreach (PlayerData otherPlayerData in GameManager.Instance.GameData.Players)
            {
                PlayerCharacter otherPlayerCharacter = otherPlayerData.GetPlayerCharacter();
                if (otherPlayerCharacter == null || otherPlayerCharacter == m_playerCharacter)
                    continue;

                //always update UI elements
                otherPlayerCharacter.PlayerNameplate.TextWidget.text = otherPlayerData.DisplayName;
                otherPlayerCharacter.PlayerNameplate.gameObject.SetActive(GlobalSettings.ShowWorldUI);
                otherPlayerCharacter.DeadPOI.Show = false;

                if (otherPlayerCharacter.IsDead && !WasRecentlyRevived(otherPlayerCharacter))
                {
                    if (Vector3.Distance(otherPlayerCharacter.transform.position, m_playerCharacter.transform.position) <= ReviveDistance)
                    {
                        if (interactWasPressed)
                        {
                            // Moving to a different dead teammate starts its revive from zero
                            // instead of carrying over progress.
                            if (m_reviveTarget != otherPlayerCharacter)
                            {
                                m_reviveProgress = 0;
                            }
                            m_reviveTarget = otherPlayerCharacter;
                        }

                        //if we're reviving this player
                        if (m_reviveTarget == otherPlayerCharacter && interactIsPressed)
                        {
                            otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(false);

                            // The rate comes from the stats value, not the class constant. With a
                            // 3-second stat at 60 fps, each frame adds about 1/180, so the revive
                            // completes after 3 seconds of holding.
                            m_reviveProgress += Time.deltaTime / m_playerCharacter.Stats.m_stats.TotalReviveTimeSeconds;
                            isCurrentlyReviving = true;
                            if (m_reviveProgress >= 1)
                            {
                                ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Revives_Total);
                                PlayerProfile.CharacterData characterData = ApplicationManager.Instance.Profile.GetCharacterData(m_playerCharacter.Data.CharacterDefinitionID);
                                // Only the first matching upgrade counts, so the medic stat is
                                // added at most once per revive.
                                foreach (string purchasedUpgradeId in characterData.PurchasedUpgrades)
                                {
                                    var upgrade = ApplicationManager.Instance.GameplayDatabase.CharacterUpgradeDatabase.Find(purchasedUpgradeId);
                                    if (upgrade.Equals(Achievement.Database.Upgrade_Medic))
                                    {
                                        ApplicationManager.Instance.Profile.AddStat(Stat.Database.Stat_Revived_With_Medic, 1);
                                        break;
                                    }
                                }
                                GameManager.Instance.RevivePlayer(m_reviveTarget);
                                GameManager.Instance.GrantAwardFromClient(m_playerCharacter.Data, GameManager.Instance.GameplayDatabase.AwardDefinitionDatabase.ReviveAward);
                                PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_Revived, m_reviveTarget);
                                // Recorded before clearing the target so this teammate is skipped
                                // for RecentRevivalThresholdSeconds while its alive state catches
                                // up.
                                m_recentlyRevivedCharacters[otherPlayerCharacter] = Time.time;

                                CancelRevive();
                            }
                        }
                        else
                        {
                            otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        // Dead teammates out of range get a marker, and their in-range indicator
                        // is hidden.
                        otherPlayerCharacter.DeadPOI.Show = true;
                        otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(false);
                    }
                }
                else
                {
                    otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            CancelRevive();
        }

        string reviveString = "REVIVING...";
        // A target that is kept but was not advanced this frame (out of range, or interact
        // released) decays at 1/TotalReviveLossTimeSeconds per second, so full progress drains in
        // 6 seconds. The label changes while interact is still held and is blank otherwise.
        if (m_reviveTarget != null && !isCurrentlyReviving)
        {
            if (ApplicationManager.Instance.PlayerInput.Interact.IsPressed)
            {
                reviveString = "太远，无法复活";
            }
            else reviveString = string.Empty;

            m_reviveProgress -= Time.deltaTime / TotalReviveLossTimeSeconds;
            if (m_reviveProgress <= 0f)
            {
                CancelRevive();
            }
        }

        // Drops the target if someone else has already revived it.
        if (m_reviveTarget != null && m_reviveTarget.IsAlive)
        {
            CancelRevive();
        }

        // -1 means no revive target. Dead players' controllers compare this view ID against their
        // own at the block below.
        m_playerCharacter.ReviveTargetPhotonViewID = m_reviveTarget != null ? m_reviveTarget.photonView.viewID : -1;
        m_playerCharacter.ReviveProgress = m_reviveProgress;

        m_hudPanel.ReviveWidget.gameObject.SetActive(m_reviveTarget != null);
        m_hudPanel.ReviveBar.SetBarFullness(m_reviveProgress);
        m_hudPanel.ReviveLabel.text = reviveString;

        // For a dead player, this overrides the widget state set just above and shows the highest
        // progress that any teammate targeting this player has reported.
        if (m_playerCharacter.IsDead)
        {
            float reviveProgress = 0;

            foreach (PlayerData otherPlayerData in GameManager.Instance.GameData.Players)
            {
                PlayerCharacter otherPlayerCharacter = otherPlayerData.GetPlayerCharacter();
                if (otherPlayerCharacter == null || otherPlayerCharacter == m_playerCharacter)
                    continue;

                if(otherPlayerCharacter.ReviveTargetPhotonViewID == m_playerCharacter.photonView.viewID)
                {
                    reviveProgress = Mathf.Max(otherPlayerCharacter.ReviveProgress, reviveProgress);
                }
            }

            m_hudPanel.ReviveWidget.gameObject.SetActive(reviveProgress > 0);
            m_hudPanel.ReviveBar.SetBarFullness(reviveProgress);
            m_hudPanel.ReviveLabel.text = "正在复活…";
        }

        m_hudPanel.LowHealthVignette.gameObject.SetActive(m_playerCharacter.Stats.HealthPercentage <= LowHealthThreshold || m_playerCharacter.Stats.ShieldDepleted);
        m_hudPanel.Hitchain.SetActive(m_hitCount > 0);

        // Hits from OnHit are applied once per frame here, so combo thresholds and special awards
        // are checked against the summed total.
        if (m_hitsThisFrame > 0)
        {
            int oldHitCount = m_hitCount;

            m_hitCount += m_hitsThisFrame;

            int hitsPerSpecial = m_playerCharacter.Stats.m_stats.hitsPerSpecialAward;

            m_hudPanel.HitchainLabel.text = string.Format("x{0}", m_hitCount.ToString());
            // Fill shows progress to the next multiple of hitsPerSpecial: with 10 per special and
            // a count of 23, the bar is at 0.3.
            m_hudPanel.HitchainBar.SetBarFullness(((m_hitCount % hitsPerSpecial) * 1f) / ((hitsPerSpecial) * 1f));

            // Special is awarded only when the count lands exactly on a multiple; a frame that
            // moves the count from 9 to 11 passes 10 without landing on it. Resetting
            // m_hitsSustained here gives the chain fresh resilience.
            if (m_hitCount % hitsPerSpecial == 0)
            {
                m_hitsSustained = 0;
                AddSpecial(m_playerCharacter.Stats.m_stats.specialProgressForHitStreak);
            }

            // Each combo stat increments only on the frame the count crosses its threshold, so one
            // chain counts each milestone once.
            if (oldHitCount < 100 && m_hitCount >= 100)
            {
                ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_One_Hundred_Combos);
            }
            if (oldHitCount < 75 && m_hitCount >= 75)
            {
                ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Seventy_Five_Combos);
            }
            if (oldHitCount < 50 && m_hitCount >= 50)
            {
                ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Fifty_Combos);
            }

            m_hitsThisFrame = 0;
        }

        if (GameManager.Instance.PlayerCamera.LockOnTarget != null)
        {
            // The factor 1 - 0.01^deltaTime keeps smoothing independent of frame rate: after one
            // second the reticle has closed 99% of the gap, and at 60 fps each frame moves it
            // about 7.4% of the way.
            m_reticulePOITarget.transform.position = Vector3.Lerp(m_reticulePOITarget.transform.position, GameManager.Instance.PlayerCamera.LockOnTarget.Center(), 1f - Mathf.Pow(.01f, Time.deltaTime));
        }

        bool displayAbility = true;
        if (m_playerCharacter.Stats.CurrentSpecial == 0)
        {
            displayAbility = false;
        }
        else
        {
            // Right after AddSpecial grants a point, the ability icon blinks every 0.2 seconds for
            // RecentRevivalThresholdSeconds, as long as the count has not dropped below the total
            // recorded then.
            if (m_playerCharacter.Stats.CurrentSpecial >= m_lastAcquiredSpecialTotal && Time.time - m_lastAcquiredSpecialTime < RecentRevivalThresholdSeconds)
            {
                displayAbility = ((int)(Time.time * 5f) % 2 == 0);
            }
        }

        m_hudPanel.Ability.SetActive(displayAbility);
        m_hudPanel.AbilityLabelController.SetActive(!ApplicationManager.Instance.PlayerInput.IsUsingKeyboardAndMouse);
        m_hudPanel.AbilityLabelKeyboard.SetActive(ApplicationManager.Instance.PlayerInput.IsUsingKeyboardAndMouse);

        PlayerData playerData = m_playerCharacter.Data;
        if (playerData != null)
        {
            // Copies in-game experience and purchased upgrades into the persistent profile and
            // saves only when one of them differs, so unchanged frames cause no save.
            PlayerProfile.CharacterData characterData = ApplicationManager.Instance.Profile.GetCharacterData(playerData.CharacterDefinitionID);
            if (characterData != null)
            {
                bool needsSave = false;
                if (characterData.Experience != playerData.Experience)
                {
                    characterData.Experience = playerData.Experience;
                    needsSave = true;
                }

                if (characterData.PurchasedUpgrades.Count != playerData.PurchasedCharacterUpgradeCount)
                {
                    // Only the first PurchasedCharacterUpgradeCount entries are valid, so the
                    // array is trimmed to that prefix before being copied.
                    characterData.PurchasedUpgrades = new List<string>(playerData.PurchasedCharacterUpgrades.Take(
                        playerData.PurchasedCharacterUpgradeCount));
                    needsSave = true;
                }

                if (needsSave)
                {
                    ApplicationManager.Instance.Profile.SavePlayerProfile();
                }
            }
        }
    }

    /// <summary>
    /// Has to run before this controller is dropped, otherwise the game manager, character and
    /// camera keep calling into it.
    /// </summary>
    public void CleanUp()
    {
        GameManager.Instance.event_OnEntityKilled -= OnEntityKilled;
        m_playerCharacter.event_OnHit -= OnHit;
        m_playerCharacter.event_OnDamageReceived -= OnDamageReceived;
        m_playerCharacter.event_OnKilled -= OnKilled;
        m_playerCharacter.event_OnNotEnoughAura -= OnNotEnoughAura;

        m_coroutineKeeper.Release();

        m_damageVignetteCoroutineKeeper.Release();

        m_shieldDepletedSFX.Release();
        m_shieldDepletedSFX = null;
        m_shieldRechargingSFX.Release();
        m_shieldRechargingSFX = null;

        GameManager.Instance.PlayerCamera.event_OnBeginLock -= OnCameraLockBegin;
        GameManager.Instance.PlayerCamera.event_OnChangeLockTarget -= OnCameraLockTargetSwitched;
        GameManager.Instance.PlayerCamera.event_OnEndLock -= OnCameraLockEnded;
    }

    /// <summary>
    /// Taking the maximum means several hits in one frame count as the largest single
    /// hitchainAmount, not their sum. Special progress is added for every hit, even ones that do
    /// not count towards the chain.
    /// </summary>
    void OnHit(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        Debug.Assert(hitInfo != null);

        if (hitInfo.countTowardsHitchain)
            m_hitsThisFrame = Mathf.Max(m_hitsThisFrame, hitInfo.hitchainAmount);
        AddSpecial(HitInfo.GetProgressTowardsSpecial(hitInfo.progressTowardsSpecial));

        // Every hit restarts the reset window, so the chain survives as long as hits keep arriving
        // within hitchainResetSeconds.
        m_hitCountTimer = new Timer(m_playerCharacter.Stats.m_stats.hitchainResetSeconds);

        foreach (Stat stat in hitInfo.HitStats)
        {
            ApplicationManager.Instance.Profile.IncrementStat(stat);
        }
    }

    void OnDamageReceived(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        //increase the cost to revive, we got whacked
        m_reviveProgress *= DamagedWhileRevivedProgressMaintained;

        // Stopping the running pulse first makes back-to-back hits restart the fade from full
        // strength instead of stacking coroutines.
        m_damageVignetteCoroutineKeeper.StopAllCoroutines();
        m_damageVignetteCoroutineKeeper.StartCoroutine(PulseDamagedVignette());

        m_hitsSustained++;
        // The chain survives up to hitchainResilaince hits taken, and the next one cancels it.
        if (m_hitsSustained > m_playerCharacter.Stats.m_stats.hitchainResilaince)
        {
            CancelHitchain();
        }
    }

    /// <summary>
    /// Fades the vignette alpha from 0.5 to 0 over 0.3 seconds, one step per frame, then restores
    /// the captured colour and hides it.
    /// </summary>
    IEnumerator PulseDamagedVignette()
    {
        m_hudPanel.DamagedVignette.gameObject.SetActive(true);
        Timer timer = new Timer(0.3f);
        while (!timer.HasElapsed)
        {
            Color c = m_initialDamageVignetteColor;
            c.a = Mathf.Lerp(0.5f, 0f, timer.Progress01);
            m_hudPanel.DamagedVignette.color = c;
            yield return new WaitForEndOfFrame();
        }
        m_hudPanel.DamagedVignette.color = m_initialDamageVignetteColor;
        m_hudPanel.DamagedVignette.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called when the chain times out in Update or when damage exceeds resilience; it clears the
    /// counters and the hitchain display.
    /// </summary>
    void CancelHitchain()
    {
        m_hitCount = 0;
        m_hitsSustained = 0;
        m_hitCountTimer = null;
        m_hudPanel.HitchainBar.SetBarFullness(0);
        m_hudPanel.HitchainLabel.text = string.Empty;
    }

    void OnKilled(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
    {
        m_coroutineKeeper.StartCoroutine(WaitAndRespawn_Coroutine(RespawnTimeSeconds));
    }

    /// <summary>
    /// Counts down while the local player stays dead and shows the whole seconds left, so 44.9
    /// displays as 44. If that player comes back early, the loop breaks and Revive does nothing
    /// because the player is no longer dead.
    /// </summary>
    IEnumerator WaitAndRespawn_Coroutine(float timeSeconds)
    {
        while (timeSeconds > 0)
        {
            if (GameManager.Instance.LocalPlayer.IsDead)
            {
                m_hudPanel.KOdMessaage.SetActive(true);
                m_hudPanel.RespawnCountdown.text = string.Format("复活时间: {0}", ((int)timeSeconds).ToString());
            }
            else
                break;

            timeSeconds -= Time.deltaTime; yield return new WaitForEndOfFrame();
        }
        Revive(true);
    }

    /// <summary>
    /// A respawn uses the checkpoint spawn point unless another player is alive, in which case it
    /// uses that player's transform. A non-respawn revive stays where the character lies.
    /// </summary>
    public void Revive(bool isRespawn)
    {
        if (m_playerCharacter.IsDead)
        {
            m_hudPanel.KOdMessaage.SetActive(false);

            Transform respawnTransform = m_playerCharacter.transform;

            if (isRespawn)
            {
                respawnTransform = GameManager.Instance.LevelData.GetPlayerSpawnPoint(GameManager.Instance.GameData.LastCheckpoint, m_playerCharacter.PlayerIndex);
                PlayerCharacter playerToRespawnOn = GameManager.Instance.GetFirstLivingPlayerCharacter();
                if (playerToRespawnOn != null)
                {
                    respawnTransform = playerToRespawnOn.transform;
                }
            }

            m_playerCharacter.Respawn(respawnTransform);
        }
    }

    public void LevelUp(int numLevels)
    {
        m_playerCharacter.LevelUp();
        m_playerCharacter.Stats.AddSpecial(999);
        m_playerCharacter.Stats.AddHealth(999);
    }

    void OnNotEnoughAura()
    {
        GameManager.Instance.State.ShowTopAlertMessage(UIManager.Instance.UIAlerts.NotEnoughSpecial);
    }

    /// <summary>
    /// True only within RecentRevivalThresholdSeconds of this controller reviving the character;
    /// characters never revived here return false.
    /// </summary>
    bool WasRecentlyRevived(PlayerCharacter playerCharacter)
    {
        Debug.Assert(playerCharacter != null);

        float revivalTime = 0;
        if (m_recentlyRevivedCharacters.TryGetValue(playerCharacter, out revivalTime))
        {
            return (Time.time - revivalTime < RecentRevivalThresholdSeconds);
        }

        return false;
    }

    void OnEntityKilled(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
    {
        // Puts a floating text at the victim, or at a Grimm's health bar position when the victim
        // is one.
        Action<string> ShowWorldAlertMessage = (message) =>
        {
            UnityEngine.UI.Text instance = Util.InstantiatePrefabAsChild<UnityEngine.UI.Text>(WorldUI.Instance.WorldSpaceMessagePrefab, WorldUI.Instance.EnemyBarTransform);
            Debug.Assert(instance != null);
            instance.text = message;
            instance.transform.position = victim.transform.position;

            GrimmCharacter grimm = victim as GrimmCharacter;
            if (grimm != null)
            {
                instance.transform.position = grimm.HealthBarTransform.position;
            }
        };

        //if this player was an assister 
        if (assisters.Contains(m_playerCharacter))
        {
            if (victim.Definition.AssistAward != null)
            {
                ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Enemy_Assists_Total);
                ShowWorldAlertMessage(string.Format("ASSIST +{0}XP", victim.Definition.AssistAward.Experience));
            }
        }

        //if this player got the kill
        if (attacker != m_playerCharacter)
            return;

        if (victim == null)
            return;

        if (victim.Definition == null)
            return;

        Debug.Assert(victim != null);
        Debug.Assert(victim.Definition != null);

        ApplicationManager.Instance.Profile.IncrementStat(victim.Definition.Stat_Enemy_Kills);
        ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Enemy_Kills_Total);
        ApplicationManager.Instance.Profile.IncrementStat(m_playerCharacter.PlayableCharacterDefinition.Stat_Kills_Total);

        foreach (Stat stat in hitInfo.KillStats)
        {
            ApplicationManager.Instance.Profile.IncrementStat(stat);
        }

        if (victim.Definition.Award != null)
        {
            ShowWorldAlertMessage(string.Format("+{0}XP", victim.Definition.Award.Experience));
        }

        // Random.value lies between 0 and 1, so a chance of 0.25 adds a bonus of
        // specialProgressForHitStreak on roughly a quarter of kills.
        if (m_playerCharacter.Stats.m_stats.bonusSpecialOnKillChance > 0 && UnityEngine.Random.value < m_playerCharacter.Stats.m_stats.bonusSpecialOnKillChance)
        {
            AddSpecial(m_playerCharacter.Stats.m_stats.specialProgressForHitStreak);
        }

        if (m_playerCharacter.Stats.ShieldDepleted)
        {
            ApplicationManager.Instance.Profile.IncrementStat(m_playerCharacter.PlayableCharacterDefinition.Stat_Kills_ShieldDepleted);
        }
    }

    /// <summary>
    /// Progress accumulates only while below max special. Once it reaches 1, the whole part is
    /// granted and the remainder is reset to zero: 0.8 plus 0.5 grants 1 point and drops the extra
    /// 0.3. It also records the time and total used by the ability-icon blink.
    /// </summary>
    public void AddSpecial(float progressTowardsSpecial)
    {
        if (m_playerCharacter.Stats.CurrentSpecial < m_playerCharacter.Stats.MaxSpecial)
        {
            m_progressTowardsSpecial += progressTowardsSpecial;
        }
        if (m_progressTowardsSpecial >= 1f)
        {
            UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.AuraGained);
            m_playerCharacter.Stats.AddSpecial((int)m_progressTowardsSpecial);
            m_progressTowardsSpecial = 0;
            m_lastAcquiredSpecialTime = Time.time;
            m_lastAcquiredSpecialTotal = m_playerCharacter.Stats.CurrentSpecial;
        }
    }

    /// <summary>
    /// Defaults the speaker to this player. The revive path passes the revived teammate, so the
    /// line is picked from that character's definition.
    /// </summary>
    public void PlayFlavorMessage(RandomCharacterMessage randomCharacterMessage, PlayerCharacter speakingPlayer = null)
    {
        Debug.Assert(randomCharacterMessage != null);

        if (speakingPlayer == null)
        {
            speakingPlayer = m_playerCharacter;
        }

        if (speakingPlayer != null)
        {
            CharacterMessageDefinition message = RandomCharacterMessage.GetRandomCharacterMessage(randomCharacterMessage, speakingPlayer.PlayableCharacterDefinition);
            if (message != null)
            {
                bool hideOnComplete = false;
                bool isSenderOnly = true;
                GameManager.Instance.ShowLocalCharacterMessage(message, hideOnComplete, isSenderOnly, speakingPlayer.Data.PhotonPlayerID);
            }
        }

    }

    void OnCameraLockBegin(BaseEntity lockTarget)
    {
        Debug.Assert(m_reticulePOITarget != null);

        // Snaps the reticle to the target on lock so that Update's smoothing starts from there
        // instead of sliding in from its old position.
        m_reticulePOITarget.transform.position = lockTarget.Center();
        m_reticulePOITarget.Show = true;
    }

    /// <summary>
    /// Left empty; Update's smoothing already follows the camera's new LockOnTarget.
    /// </summary>
    void OnCameraLockTargetSwitched(BaseEntity lockTarget)
    {

    }

    void OnCameraLockEnded(BaseEntity lockTarget)
    {
        Debug.Assert(m_reticulePOITarget != null);
        m_reticulePOITarget.Show = false;
    }
}
