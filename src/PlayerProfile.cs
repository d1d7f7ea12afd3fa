using Newtonsoft.Json;
using Roost;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Represents an object that lives on the client and stores various player profile-related things like
/// achievements, stats, and other persistent state.  This class is responsible for saving
/// and reading data to and from cloud storage.  This should really only be used on clients,
/// although this code assumes that it cannot hurt to update client profile stats with server events,
/// which allows us to run local and remote servers to test profile stat stuff (like the firefight
/// achievements that require stat info)
/// </summary>
public class PlayerProfile
{
    public class CharacterData
    {
        public List<string> PurchasedUpgrades = new List<string>();
        public int Experience = 0;

        public CharacterData()
        {
        }

        public bool IsEligibleForSkillPointRefund()
        {
            return PurchasedUpgrades.Any(upgradeID =>
                                             {
                                                 // Upgrade IDs that the database cannot find are
                                                 // ignored. A single known upgrade with a positive
                                                 // skill point cost makes the character eligible.
                                                 var upgrade = ApplicationManager.Instance.
                                                     GameplayDatabase.CharacterUpgradeDatabase.Find(upgradeID);
                                                 return (upgrade != null && upgrade.SkillPointCost > 0);
                                             });
        }
    }

    public class SettingsData
    {
        public bool InvertCamera = false;
        public bool Subtitles = false;
        public bool EnableChat = true;
        public float CameraMouseSensitivity = 0.5f;
        public float CameraAnalogSensitivity = 0.5f;
        public float MusicVolume = 1.0f;
        public float VoiceVolume = 1.0f;
        public float SFXVolume = 1.0f;

        public SettingsData()
        {
        }
    }

    public class ProfileStat
    {
        public int Count = 0;
        public string Name = string.Empty;

        public ProfileStat()
        {
        }
    }

    public class ProfileData
    {
        public int PrestigeLevel = 0;
        public string DisplayName = string.Empty;
        public Dictionary<string, CharacterData> Characters = new Dictionary<string, CharacterData>();
        public Dictionary<string, ProfileStat> Stats = new Dictionary<string, ProfileStat>();
        public List<string> UnlockedAchievements = new List<string>();
        public List<string> CompletedLevels = new List<string>();

        public ProfileData()
        {
        }
    }

    public class VideoData
    {
        public bool Fullscreen = true;
        public Resolution Resolution;
        public bool SSAO;
        public bool Bloom;
        public int Quality;

        public VideoData()
        {
            // These defaults are taken from the current screen state. Values present in stored
            // JSON overwrite them during deserialization.
            Resolution = Screen.currentResolution;
            Fullscreen = Screen.fullScreen;
            Quality = QualitySettings.GetQualityLevel();
        }

        public VideoData ShallowCopy()
        {
            // Every field is a value type, including the Resolution struct, so the copy is
            // independent and can be handed back to RestoreVideoSettingsAndReapply.
            return this.MemberwiseClone() as VideoData;
        }
    }

    const string kProfileKey = "Profile";
    const string kSettingsKey = "Settings";
    const string kVideoKey = "Video";
    ///
    /// Player information
    ///
    PlayerProfile.ProfileData m_profileData = null;
    PlayerProfile.SettingsData m_settingsData = null;
    PlayerProfile.VideoData m_videoData = null;
    Action<Achievement> m_onAchievementUnlocked = null;
    //A list of all achievements we need to return with the "GetAchievements" call, so we don't need to dynamically build this list repeatedly.
    List<Achievement> m_achievements = null;
    bool m_updateProfile = false;
    /// <summary>
    /// These per-campaign and per-mission tallies grow alongside the profile stats. They are not
    /// written to cloud storage here, only by Debug_WriteStats.
    /// </summary>
    Dictionary<string, ProfileStat> m_campaignStats = new Dictionary<string, ProfileStat>();
    Dictionary<string, ProfileStat> m_missionStats = new Dictionary<string, ProfileStat>();
    Timer m_updateTimer = null;

    public bool Initialized
    {
        get { return m_profileData != null; }
    }

    public PlayerProfile.SettingsData Settings
    {
        get { return m_settingsData; }
    }

    public PlayerProfile.VideoData Video
    {
        get { return m_videoData; }
    }

    public void Initialize(Action<Achievement> onAchievementUnlocked, IEnumerable<Achievement> allAchievements)
    {
        Roost.Debug.Assert(!Initialized);
        Roost.Debug.Assert(onAchievementUnlocked != null);

        m_onAchievementUnlocked = onAchievementUnlocked;
        m_achievements = new List<Achievement>(allAchievements);

        //Check the cloud for an existing profile.  Load it if it exists, create a new one if not
        {
            string encodedProfileJson = string.Empty;
            // A failed read and an empty stored value are both treated as no profile, giving a
            // fresh ProfileData.
            if (OnlineManager.CloudStorageRead(kProfileKey, ref encodedProfileJson))
            {
                if (!string.IsNullOrEmpty(encodedProfileJson))
                {
                    m_profileData = DecodeObject<ProfileData>(encodedProfileJson);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("No cloud ProfileData exists.  Creating...");
                    m_profileData = new ProfileData();
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("No cloud ProfileData exists.  Creating...");
                m_profileData = new ProfileData();
            }
        }

        //Check the cloud for an existing settings object.  Load it if it exists, create a new one if not
        {
            string encodedSettingsJson = string.Empty;
            if (OnlineManager.CloudStorageRead(kSettingsKey, ref encodedSettingsJson))
            {
                if (!string.IsNullOrEmpty(encodedSettingsJson))
                {
                    m_settingsData = DecodeObject<SettingsData>(encodedSettingsJson);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("No cloud SettingsData exists.  Creating...");
                    m_settingsData = new SettingsData();
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("No cloud SettingsData exists.  Creating...");
                m_settingsData = new SettingsData();
            }
        }

        //Check the player prefs for an existing video object.  Load it if it exists, create a new one if not
        {
            // GetString returns an empty string when the key is absent, which falls through to
            // defaults taken from the current screen.
            string encodedVideoJson = PlayerPrefs.GetString(kVideoKey);
            if (!string.IsNullOrEmpty(encodedVideoJson))
            {
                m_videoData = DecodeObject<VideoData>(encodedVideoJson);
            }
            else
            {
                m_videoData = new VideoData();
            }
        }

        // At startup only SSAO and Bloom are applied. Resolution and quality are left as the
        // engine started with them.
        bool applyResolution = false;
        bool applyGraphics = false;

        ApplyVideoSettings(applyResolution, applyGraphics);

        Roost.Debug.Assert(m_settingsData != null);
        Roost.Debug.Assert(m_videoData != null);
        Roost.Debug.Assert(m_onAchievementUnlocked != null);
        Roost.Debug.Assert(m_achievements != null);

        // Other players see the loaded profile's network properties only after all three objects
        // exist.
        ConnectionManager.Instance.PublishLocalPlayerNetworkProperties();
    }

    public void Update()
    {
        if (Initialized && m_updateProfile)
        {
            // The first save after startup happens at once. Afterwards, changes made during the
            // interval keep m_updateProfile set and are written together when the timer elapses.
            // For example, with a 30 second interval, ten stat changes in that window produce one
            // write.
            if(m_updateTimer == null || m_updateTimer.HasElapsed)
            {
                UpdateCloudData(kProfileKey, m_profileData);
                UpdateCloudData(kSettingsKey, m_settingsData);
                // Video options go to local PlayerPrefs rather than cloud storage, so they stay
                // per machine.
                PlayerPrefs.SetString(kVideoKey, JsonConvert.SerializeObject(m_videoData));
                ConnectionManager.Instance.PublishLocalPlayerNetworkProperties();
                m_updateProfile = false;
                // The timer is restarted only after a write. An idle period with no changes does
                // not delay the next save beyond the interval.
                m_updateTimer = new Timer(GlobalSettings.ProfileSaveIntervalSeconds);
            }        
        }
    }

    public void IncrementStat(Stat stat)
    {
        AddStat(stat, 1);
    }

    public void AddStat(Stat stat, int amount)
    {
        Roost.Debug.Assert(Initialized);
        Roost.Debug.Assert(m_profileData != null);

        if (stat == null)
        {
            return;
        }

        if (amount <= 0)
        {
            UnityEngine.Debug.LogError("Cannot add non-positive amount to stat - " + stat.ToString());
            return;
        }

        // Stats are added before the achievement checks, so the checks see the new totals. It also
        // guarantees stat.ID is a key in m_profileData.Stats, which the indexer below relies on.
        AddStatToDictionary(m_profileData.Stats, stat, amount);
        AddStatToDictionary(m_campaignStats, stat, amount);
        AddStatToDictionary(m_missionStats, stat, amount);

        //Is this stat completing any achievements?
        {
            //See if there's a player progress-based achievement.  The player must, at some point, have
            //gotten a character to the MAX level to unlock, UNLESS the stat we're sending fulfills the requirements
            Func<Achievement, bool> meetsMaxLevelAchievementRequirement = (achievement) => 
            {
                //Fast path
                if (!achievement.IsMaxLevelAchievement)
                {
                    return false;
                }

                //We send the event, and a max stat is achieved, we're done
                if((stat == achievement.RequiredStatType) && 
                   (m_profileData.Stats[stat.ID] != null && m_profileData.Stats[stat.ID].Count >= achievement.RequiredStatQuantity))
                {
                    return true;
                }

                //Go through all characters, see if any of them have reached the max level, and increment the mastery count
                int characterMasteryCount = 0;
                {
                    foreach (var characterData in m_profileData.Characters)
                    {
                        PlayerProfile.CharacterData savedCharacter = characterData.Value;
                        ProgressionCurve curve = GameManager.Instance.Mode.GameplayDatabase.DefaultProgressionCurve;
                        int level = curve.GetLevel(savedCharacter.Experience);
                        if (level == curve.MaxLevel)
                        {
                            characterMasteryCount++;
                        }
                    }
                }

                if (characterMasteryCount >= achievement.RequiredStatQuantity)
                {
                    return true;
                }

                return false;
            };

            // Candidates are achievements tied to this stat that are not yet unlocked and whose
            // count is met. Max-level achievements pass regardless of count, so they must still
            // clear meetsMaxLevelAchievementRequirement below.
            var achievementsToComplete = m_achievements.Where((item) => { return item != null && item.RequiredStatType == stat && m_profileData.Stats.ContainsKey(stat.ID) && m_profileData.Stats[stat.ID] != null && ((m_profileData.Stats[stat.ID].Count >= item.RequiredStatQuantity ||
                (item.IsMaxLevelAchievement)) && !m_profileData.UnlockedAchievements.Contains(item.ID)); });

            //Loop over the candidates so platform achievements get unlocked automatically
            foreach (var achievement in achievementsToComplete)
            {
                {
                    Roost.Debug.Assert(achievement != null);
                    Roost.Debug.Assert(!m_profileData.UnlockedAchievements.Contains(achievement.ID));

                    //Handle platform achivement unlocks.  For mastery challenges, make sure they meet the special requirements
                    if (achievement is PlatformAchievement)
                    {
                        bool canReportAchievement = true;
                        if (achievement.IsMaxLevelAchievement)
                        {
                            canReportAchievement = meetsMaxLevelAchievementRequirement(achievement);
                        }

                        if (canReportAchievement)
                        {
                            string platformApiKey = (achievement as PlatformAchievement).PlatformAPIKey;
                            if (!OnlineManager.UnlockPlatformAchievement(platformApiKey))
                            {
                                UnityEngine.Debug.LogError(string.Format("Could not unlock string {0}!", platformApiKey));
                            }
                        }
                    }
                    else if (!m_profileData.UnlockedAchievements.Contains(achievement.ID))
                    {
                        bool canReportAchievement = true;
                        if (achievement.IsMaxLevelAchievement)
                        {
                            canReportAchievement = meetsMaxLevelAchievementRequirement(achievement);
                        }

                        if (canReportAchievement)
                        {
                            // The ID is recorded before the callback check, so an achievement
                            // whose unlock path fails the check is still marked unlocked and never
                            // offered again.
                            m_profileData.UnlockedAchievements.Add(achievement.ID);
                            var prestigeLevel =
                                ApplicationManager.Instance.GameplayDatabase.
                                DefaultProgressionCurve.GetPrestigeLevel(m_profileData.PrestigeLevel);

                            // && binds tighter than ||. LevelCompletion achievements always
                            // notify; Prestige achievements notify only when the current prestige
                            // level lists them as prerequisites.
                            if (achievement.UnlockPath ==
                                Achievement.UnlockPathEnum.LevelCompletion ||
                                achievement.UnlockPath == Achievement.UnlockPathEnum.Prestige &&
                                prestigeLevel != null &&
                                prestigeLevel.PrerequisiteAchievements.Contains(achievement))
                            {
                                m_onAchievementUnlocked(achievement);

                                if (achievement.IsMasteryChallenge)
                                {
                                    // This re-enters AddStat on the application's profile for the
                                    // mastery challenge stat. That can unlock further achievements
                                    // before this loop finishes.
                                    ApplicationManager.Instance.Profile.IncrementStat(
                                        Stat.Database.Stat_Total_Mastery_Challenges);
                                }
                            }
                        }
                    }
                }
            }
        }


        //update the profile data
        m_updateProfile = true;
    }


    public void MarkLevelAsComplete(LevelDefinition levelDefinition)
    {
        Roost.Debug.Assert(levelDefinition != null);

        if (levelDefinition == null)
        {
            return;
        }

        //Add to the unlocked list if it's not there already
        if (!m_profileData.CompletedLevels.Contains(levelDefinition.ID))
        {
            m_profileData.CompletedLevels.Add(levelDefinition.ID);
        }

        UnityEngine.Debug.Log(levelDefinition.ID);
        UnityEngine.Debug.Log(m_profileData.CompletedLevels.Count);

        SavePlayerProfile();
    }

    public bool IsLevelUnlockedForPlayer(CampaignDefinition campaignDefinition, LevelDefinition levelDefinition)
    {
        Roost.Debug.Assert(campaignDefinition != null);
        Roost.Debug.Assert(levelDefinition != null);
        Roost.Debug.Assert(m_profileData != null);

        if (campaignDefinition == null || levelDefinition == null || m_profileData == null)
        {
            return false;
        }

        //The first level in each campaign always counts as unlocked
        if (campaignDefinition.Levels.First() == levelDefinition)
        {
            return true;
        }

        //If this player has already completed this level
        if (m_profileData.CompletedLevels.Contains(levelDefinition.ID))
        {
            return true;
        }

        //Not the first level, and not completed.  See if the previous level in the campaign was completed; if so, return as "unlocked"
        for (int i = campaignDefinition.Levels.Length - 1; i > 0; i--)
        {
            if (campaignDefinition.Levels[i] == levelDefinition)
            {
                var previousLevel = campaignDefinition.Levels[i - 1];
                return (previousLevel != null && m_profileData.CompletedLevels.Contains(previousLevel.ID));
            }

        }

        return false;
    }

    public bool DidPlayerUnlockAchievement(Achievement achievement)
    {
        Roost.Debug.Assert(Initialized);
        Roost.Debug.Assert(achievement != null);

        if (achievement == null)
        {
            return false;
        }

        return m_profileData.UnlockedAchievements.Contains(achievement.ID);
    }

    public string GetFormattedProgressString(Achievement achievement)
    {
        Roost.Debug.Assert(Initialized);
        Roost.Debug.Assert(achievement != null);

        if (achievement == null)
        {
            return string.Empty;
        }

        int progress = Mathf.Min(ApplicationManager.Instance.Profile.GetStat(achievement.RequiredStatType), achievement.RequiredStatQuantity);
        // For example, a stat of 3 against a requirement of 4 gives "3/4 (75%)". Progress is
        // capped at the requirement, so it never exceeds 100%.
        float progressPercentage = Mathf.Min(((float)progress / achievement.RequiredStatQuantity) * 1.0f * 100.0f, 100.0f);
        return string.Format("进度: {0}/{1} ({2:##0}%)", progress, achievement.RequiredStatQuantity, progressPercentage);
    }

    public int GetStat(Stat stat)
    {
        Roost.Debug.Assert(Initialized);
        if (stat == null)
        {
            return 0;
        }

        PlayerProfile.ProfileStat profileStat = null;
        m_profileData.Stats.TryGetValue(stat.ID, out profileStat);
        if (profileStat != null)
        {
            return profileStat.Count;
        }
        return 0;
    }

    /// <summary>
    /// This only flags the profile. The actual write waits for Update and the save interval.
    /// </summary>
    public void SavePlayerProfile()
    {
        m_updateProfile = true;
    }

    public void ApplyVideoSettings(bool applyResolution, bool applyGraphics)
    {
        // Handle quality and resolution changes separately, as a result of how the Settings dialog wants to do this
        if (ApplicationManager.Instance.PlayerCamera != null)
        {
            if (ApplicationManager.Instance.PlayerCamera.SSAO != null)
            {
                ApplicationManager.Instance.PlayerCamera.SSAO.enabled = m_videoData.SSAO;
            }

            if (ApplicationManager.Instance.PlayerCamera.Bloom != null)
            {
                ApplicationManager.Instance.PlayerCamera.Bloom.enabled = m_videoData.Bloom;
            }
        }

        if (applyResolution)
        {
            Screen.SetResolution(m_videoData.Resolution.width, m_videoData.Resolution.height, m_videoData.Fullscreen);
        }

        if (applyGraphics)
        {
            QualitySettings.SetQualityLevel(m_videoData.Quality, true);
        }
    }

    //Used by the video settings screen to switch the video mode back to what it was before
    public void RestoreVideoSettingsAndReapply(VideoData oldVideoData, bool applyResolution, bool applyGraphics)
    {
        Roost.Debug.Assert(oldVideoData != null);

        // The passed object becomes the live one by reference. Later edits by the caller change
        // the active settings.
        m_videoData = oldVideoData;
        ApplyVideoSettings(applyResolution, applyGraphics);
    }

    public string GetDisplayName()
    {
        Roost.Debug.Assert(m_profileData != null);

        if (m_profileData != null)
        {
            return m_profileData.DisplayName;
        }

        return string.Empty;
    }

    public void SetDisplayName(string newDisplayName)
    {
        Roost.Debug.Assert(m_profileData != null);

        if (m_profileData != null)
        {
            m_profileData.DisplayName = newDisplayName;
        }

        SavePlayerProfile();
    }

    //Retrieves the current prestige level as an index value 0..N into the data-driven gameplay settings list
    public int GetPrestigeLevel()
    {
        Roost.Debug.Assert(m_profileData != null);

        if (m_profileData == null)
        {
            return 0;
        }

        return m_profileData.PrestigeLevel;
    }

    public void IncreasePrestigeLevel()
    {
        Roost.Debug.Assert(m_profileData != null);

        if (m_profileData == null)
        {
            return;
        }

        var maxPrestigeLevel = ApplicationManager.Instance.
                                                 GameplayDatabase.DefaultProgressionCurve.GetMaxPrestigeLevel();

        // For example, at level 2 with max 3 the new level is 3. At the max it stays the same, and
        // the max rank stat is added again.
        int newPrestigeLevel = Mathf.Clamp(m_profileData.PrestigeLevel + 1, 0, maxPrestigeLevel);
        // Prestige starts a fresh profile: stats, characters, achievements, completed levels and
        // display name are all cleared. Only the new level carries over.
        m_profileData = new ProfileData();
        m_profileData.PrestigeLevel = newPrestigeLevel;

        // Reaching the max rank increments the max rank stat
        if (m_profileData.PrestigeLevel >= maxPrestigeLevel)
        {
            // This goes into the fresh profile's stats, so the max rank count restarts from 1
            // after every prestige.
            AddStat(Stat.Database.Stat_Max_Rank, 1);
        }

        SavePlayerProfile();
    }

    public void ResetPrestigeLevel()
    {
        Roost.Debug.Assert(m_profileData != null);

        if (m_profileData == null)
        {
            return;
        }

        // Returning to level 0 discards all progress just like a prestige.
        m_profileData = new ProfileData();
        m_profileData.PrestigeLevel = 0;

        SavePlayerProfile();
    }

    /// <summary>
    /// When we need to get character data for a certain playable character, the character will not always exist.
    /// In those cases, we want to create it on the fly.  The most "correct" way to do this would be to pre-create
    /// the character data object at game registration, but that wouldn't be backward compatible
    /// </summary>
    /// <param name="playableCharacterID"></param>
    /// <returns></returns>
    public CharacterData GetCharacterData(string playableCharacterID)
    {
        if (string.IsNullOrEmpty(playableCharacterID))
        {
            return null;
        }

        PlayerProfile.CharacterData value = null;
        // A stored null entry is treated like a missing one and replaced. The new entry is saved
        // only with the next profile write.
        if (!m_profileData.Characters.TryGetValue(playableCharacterID, out value) || value == null)
        {
            value = new CharacterData();
            m_profileData.Characters[playableCharacterID] = value;
        }

        Roost.Debug.Assert(value != null);
        return value;
    }

    private static void AddStatToDictionary(Dictionary<string, PlayerProfile.ProfileStat> dictionary, Stat stat, int amount)
    {
        Roost.Debug.Assert(dictionary != null);
        Roost.Debug.Assert(stat != null);
        Roost.Debug.Assert(amount > 0);

        if (dictionary.ContainsKey(stat.ID) && dictionary[stat.ID] != null)
        {
            dictionary[stat.ID].Count += amount;
        }
        else
        {
            // The Name is stored next to the count so the saved JSON is readable by name, not only
            // by ID.
            dictionary[stat.ID] = new ProfileStat() { Name = stat.name, Count = amount };
        }

    }

    private static void ResetStatInDictionary(Dictionary<string, PlayerProfile.ProfileStat> dictionary, Stat stat)
    {
        Roost.Debug.Assert(dictionary != null);
        Roost.Debug.Assert(stat != null);

        if (dictionary.ContainsKey(stat.ID) && dictionary[stat.ID] != null)
        {
            dictionary[stat.ID].Count = 0;
        }
        else
        {
            // A stat that is missing or null is created at zero rather than left absent, so later
            // reads find an entry.
            dictionary[stat.ID] = new ProfileStat() { Name = stat.name, Count = 0 };
        }
    }

    /// <summary>
    /// This never returns null. Bad JSON and the literal "null" both give a default-constructed
    /// object.
    /// </summary>
    private static T DecodeObject<T>(string data) where T : class, new()
    {
        T result = null;
        try
        {
            result = JsonConvert.DeserializeObject<T>(data);
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError(string.Format("Exception while decoding object {0}!!  Encoded string: '{1}'. WTF", typeof(T).ToString(), data));
            UnityEngine.Debug.LogError("Exception while decoding object: " + ex.Message);
        }

        //If the deserialization process failed for whatever reason, create a new object since we don't have one
        if (result == null)
        {
            result = new T();
        }

        return result;
    }

    private static void UpdateCloudData<T>(string key, T obj) where T : class, new()
    {
        string encodedObject = JsonConvert.SerializeObject(obj);
        // An empty serialization is not written, so the cloud copy is never overwritten with
        // nothing.
        if (!string.IsNullOrEmpty(encodedObject))
        {
            bool result = OnlineManager.CloudStorageWrite(key, encodedObject);
            if (!result)
            {
                UnityEngine.Debug.LogError(string.Format("Unable to store {0}!", typeof(T).ToString()));
            }
        }
        else
        {
            UnityEngine.Debug.LogError(string.Format("Unable to serialize {0}!", typeof(T).ToString()));
        }
    }

    public static void ClearPlayerProfile()
    {
        // The cloud copy is cleared at once rather than waiting for the save interval. The
        // in-memory profile is then replaced and saved again through the timed path.
        var fresh = new ProfileData();
        UpdateCloudData(kProfileKey, fresh);
        if (ApplicationManager.Instance != null)
        {
            ApplicationManager.Instance.Profile.m_profileData = fresh;
        }

        ApplicationManager.Instance.Profile.m_profileData = new ProfileData();
        ApplicationManager.Instance.Profile.SavePlayerProfile();
    }

    public static void ClearSettings()
    {
        // Unlike the profile, cleared settings are written only once, immediately, and are not
        // flagged for the periodic save.
        var fresh = new SettingsData();
        UpdateCloudData(kSettingsKey, fresh);
        if (ApplicationManager.Instance != null)
        {
            ApplicationManager.Instance.Profile.m_settingsData = fresh;
        }
    }

    public void Debug_WriteStats()
    {
        File.WriteAllText("ProfileData.txt", JsonConvert.SerializeObject(m_profileData));
        File.WriteAllText("Stats_Campaign.txt", JsonConvert.SerializeObject(m_campaignStats));
        File.WriteAllText("Stats_Mission.txt", JsonConvert.SerializeObject(m_missionStats));
    }
}
