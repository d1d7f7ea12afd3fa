/*
 * Holds game-wide tuning and debug values as static fields with built-in defaults, which
 * Initialize overwrites from global config keys named after each field. Every parse helper asks
 * Config.FindGlobal for the key and returns the passed default when the key is missing, empty or
 * unparsable. Initialize passes each field's current value as that default, so a failed read
 * leaves the field unchanged and a second call keeps earlier values. Initialize has to run before
 * any code reads config-driven values.
 */
using System.Globalization;
using Roost;

/// <summary>
/// Global settings that are set through the Config class
/// </summary>
public static class GlobalSettings 
{	
	#region Const This Category
	/// <summary>
	/// Readonly and not read by Initialize, so the room size cannot come from the config.
	/// </summary>
	public static readonly int MaxPlayersInRoom = 4;
	#endregion

	#region Debug
	public static string Version = "DEFAULT";
	public static string DebugCampaignID = string.Empty;
	public static int DebugLevelIndex = 0;
	public static bool UseDebugSpawnPoint = false;
	public static bool OneHitKillMode = false;
	public static bool GodMode = false;
	public static bool InfiniteSpecial = false;
	public static int StartingSkillPoints = 0;
	public static int StartingExperience = 0;
	
	public static bool ShowHUD = true;
	public static bool ShowWorldUI = true;
	public static bool ShowCharacters = true;
	public static bool HidePlayerCharacter = false;
	public static bool EnableEnemySpawns = true;
	
	/// <summary>
	/// Sensitivity bounds come in min and max pairs, 0.5 to 3.5 for mouse and 1 to 9 for analog by
	/// default. Initialize reads each bound on its own, so the pair's order is whatever the config
	/// supplies.
	/// </summary>
	public static float MinMouseLookSensitivity = 0.5f;
	public static float MaxMouseLookSensitivity = 3.5f;
	public static float MinAnalogLookSensitivity = 1.0f;
	public static float MaxAnalogLookSensitivity = 9f;

	public static float StationaryCameraInactivityTimeSeconds = 15f;
	public static float TimeBeforeCameraAutoAdjustSeconds = 5f;
	public static float CameraDistance = -10.0f;
	public static float CameraHeight = 1.1f;
		
	public static bool SpawnEnemiesOnPlayer = true;
	public static bool ShowEnemyHealthNumbers = false;
    /// <summary>
    /// May be assigned before Initialize runs; Initialize reads the GameSetup key only while this
    /// still holds Default.
    /// </summary>
    public static ApplicationManager.GameSetup GameSetup = ApplicationManager.GameSetup.Default;
    public static string DebugEnemyID = string.Empty;
    public static bool DebugUI = true;
    public static bool ShowWatermark = true;
    public static string WatermarkMessage = "PRE-PRE-ALPHA BUILD";
	public static bool UnlockAllAbilities = false;
	public static bool UnlockAllChapters = false;
	public static bool IgnorePrestigeRequirements = false;
	
	public static float ProfileSaveIntervalSeconds = 5f;

	public static bool UseDebugPlayerCount = false;
	public static int DebugPlayerCount = 4;
	/// <summary>
	/// Whole seconds are read as an int, so a config value such as 300.5 fails to parse and the 300
	/// default stays.
	/// </summary>
	public static int InactivityTimeoutSeconds = 300;
	
	/// <summary>
	/// Volume limits in decibels, 0 at the top and -30 at the bottom by default for each of voice,
	/// effects and music.
	/// </summary>
	public static float MaxVoicedB = 0f;
	public static float MinVoicedB = -30f;

	public static float MaxSFXdB = 0f;
	public static float MinSFXdB = -30f;
	
	public static float MaxMusicdB = 0f;
	public static float MinMusicdB = -30f;

	public static float TeamAttackGracePeriodSeconds = 1f;
	public static float TeamAttackCancelFallbackSeconds = 2f;
	
	public static float HeavyTeamAttackProbabilityUpgrade = 1.5f;

	public static bool IsDemoBuild = false;
		
	#endregion

	public static void Initialize()
	{
		Version = ParseString("Version", Version);
		DebugCampaignID = ParseString("DebugCampaignID", DebugCampaignID);
		DebugLevelIndex = ParseInt("DebugLevelIndex", DebugLevelIndex);
		UseDebugSpawnPoint = ParseBool("UseDebugSpawnPoint", UseDebugSpawnPoint);
		OneHitKillMode = ParseBool("OneHitKillMode", OneHitKillMode);
		GodMode = ParseBool("GodMode", GodMode);
		InfiniteSpecial = ParseBool("InfiniteSpecial", InfiniteSpecial);
		StartingSkillPoints = ParseInt("StartingSkillPoints", StartingSkillPoints);
		StartingExperience = ParseInt("StartingExperience", StartingExperience);
		
		ShowHUD = ParseBool("ShowHUD", ShowHUD);
		ShowWorldUI = ParseBool("ShowWorldUI", ShowWorldUI);
		ShowCharacters = ParseBool("ShowCharacters", ShowCharacters);
		HidePlayerCharacter = ParseBool("HidePlayerCharacter", HidePlayerCharacter);		
		EnableEnemySpawns = ParseBool("EnableEnemySpawns", EnableEnemySpawns);
		
		MinMouseLookSensitivity = ParseFloat("MinMouseLookSensitivity", MinMouseLookSensitivity);
		MaxMouseLookSensitivity = ParseFloat("MaxMouseLookSensitivity", MaxMouseLookSensitivity);
		
		MinAnalogLookSensitivity = ParseFloat("MinAnalogLookSensitivity", MinAnalogLookSensitivity);
		MaxAnalogLookSensitivity = ParseFloat("MaxAnalogLookSensitivity", MaxAnalogLookSensitivity);
		
		StationaryCameraInactivityTimeSeconds = ParseFloat("StationaryCameraInactivityTimeSeconds", StationaryCameraInactivityTimeSeconds);
		TimeBeforeCameraAutoAdjustSeconds = ParseFloat("TimeBeforeCameraAutoAdjustSeconds", TimeBeforeCameraAutoAdjustSeconds);
		CameraDistance = ParseFloat("CameraDistance", CameraDistance);
		CameraHeight = ParseFloat("CameraHeight", CameraHeight);
		
		SpawnEnemiesOnPlayer = ParseBool("SpawnEnemiesOnPlayer", SpawnEnemiesOnPlayer);
		ShowEnemyHealthNumbers = ParseBool("ShowEnemyHealthNumbers", ShowEnemyHealthNumbers);
		
		if (GameSetup == ApplicationManager.GameSetup.Default)
		{
		    // game setup value is still default, so parse it from the config
		    GameSetup = ParseEnum("GameSetup", GameSetup);
		}
		
		DebugEnemyID = ParseString("DebugEnemyID", DebugEnemyID);
		
		DebugUI = ParseBool("DebugUI", DebugUI);
        ShowWatermark = ParseBool("ShowWatermark", ShowWatermark);
        WatermarkMessage = ParseString("WatermarkMessage", WatermarkMessage);
		
		UnlockAllAbilities = ParseBool("UnlockAllAbilities", UnlockAllAbilities);
		UnlockAllChapters = ParseBool("UnlockAllChapters", UnlockAllChapters);
		IgnorePrestigeRequirements = ParseBool("IgnorePrestigeRequirements", IgnorePrestigeRequirements);
		
		ProfileSaveIntervalSeconds = ParseFloat("ProfileSaveIntervalSeconds", ProfileSaveIntervalSeconds);
		
		UseDebugPlayerCount = ParseBool("UseDebugPlayerCount", UseDebugPlayerCount);
		DebugPlayerCount = ParseInt("DebugPlayerCount", DebugPlayerCount);
		
		InactivityTimeoutSeconds = ParseInt("InactivityTimeoutSeconds", InactivityTimeoutSeconds);

		MaxVoicedB = ParseFloat("MaxVoicedB", MaxVoicedB);
		MinVoicedB = ParseFloat("MinVoicedB", MinVoicedB);

		MaxSFXdB = ParseFloat("MaxSFXdB", MaxSFXdB);
		MinSFXdB = ParseFloat("MinSFXdB", MinSFXdB);

		MaxMusicdB = ParseFloat("MaxMusicdB", MaxMusicdB);
		MinMusicdB = ParseFloat("MinMusicdB", MinMusicdB);
		
		TeamAttackGracePeriodSeconds = ParseFloat("TeamAttackGracePeriodSeconds", TeamAttackGracePeriodSeconds);
		TeamAttackCancelFallbackSeconds = ParseFloat("TeamAttackCancelFallbackSeconds", TeamAttackCancelFallbackSeconds);
		
		HeavyTeamAttackProbabilityUpgrade = ParseFloat("HeavyTeamAttackProbabilityUpgrade", HeavyTeamAttackProbabilityUpgrade);
		
		IsDemoBuild = ParseBool("IsDemoBuild", IsDemoBuild);
	}

	// Helper functions to shorten the parse syntax
	static string ParseString(string key, string defaultValue)
	{
		string value = Config.FindGlobal(key);
		// A key present with an empty value counts as absent, so the config cannot set a string
		// setting to empty.
		return (!string.IsNullOrEmpty(value)) ? value : defaultValue;
	}
	
	/// <summary>
	/// Names are matched case-insensitively, so default and DEFAULT both match. An unknown name
	/// makes Enum.Parse throw, which is logged and falls back to the default rather than stopping
	/// Initialize.
	/// </summary>
	static T ParseEnum<T>(string key, T defaultValue)
	{
		System.Type type = typeof(T);
		var parsedValue = defaultValue;

		try
		{
			string value = Config.FindGlobal(key);
			if(!string.IsNullOrEmpty(value))
			{
				parsedValue = (T)System.Enum.Parse(type, value, true);
				
				// Enum parsing returns a cast value of an int, even if there's no valid member of the Enum type
				// with that value
				if(!System.Enum.IsDefined(type, parsedValue))
				{
					parsedValue = defaultValue;
				}
			}
		}
		catch(System.Exception e)
		{
			parsedValue = defaultValue;
			UnityEngine.Debug.LogException(e);
		}
		
		return parsedValue;
	}
	
	static bool ParseBool(string key, bool defaultValue)
	{
		string value = Config.FindGlobal(key);
		bool result;
		// bool.TryParse takes true or false in any letter case and fails on null, so values like
		// yes or 1 keep the default.
		if(bool.TryParse(value, out result))
		{
			return result;
		}
		else
		{
			return defaultValue;
		}
	}

	static int ParseInt(string key, int defaultValue)
	{
		string value = Config.FindGlobal(key);
		int result;
		// Unlike ParseFloat, this uses the current culture's integer rules. A missing key gives
		// null, which TryParse rejects.
		if(int.TryParse(value, out result))
		{
			return result;
		}
		else
		{
			return defaultValue;
		}
	}
	
	static float ParseFloat(string key, float defaultValue)
	{
		// Text such as 1.5 gives one and a half on any locale. 1,5 fails because
		// NumberStyles.Float allows no group separator, and the default is kept.
		string value = Config.FindGlobal(key);
		float result;
		// Parsed with the invariant culture, so the file's decimal point reads the same on every
		// machine's locale.
		if(float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		else
		{
			return defaultValue;
		}
	}
}
