using Platform;

/// <summary>
/// The game's door to the platform's online services: the signed-in user, cloud storage and
/// platform achievements. The user name comes from the settings file ("UserName").
/// </summary>
public static class OnlineManager
{
	public const string kUserNameKey = "UserName";

	/// <summary>
	/// Signs the settings file's user in; called once at start-up, before the profile is read.
	/// </summary>
	public static bool SignIn()
	{
		string userName = Roost.Config.FindGlobal(kUserNameKey);
		if(string.IsNullOrEmpty(userName))
		{
			UnityEngine.Debug.LogWarning("No UserName in the settings file; playing signed out.");
			return false;
		}

		return PlatformServices.SignIn(userName);
	}

	public static bool Connected()
	{
		return PlatformServices.IsSignedIn;
	}

	/// <summary>
	/// The signed-in user's name, or empty when nobody is signed in.
	/// </summary>
	public static string GetLocalUserDisplayName()
	{
		return PlatformServices.IsSignedIn ? PlatformServices.UserName : string.Empty;
	}

	/// <summary>
	/// Leaves data untouched and returns false when nothing is stored under key.
	/// </summary>
	public static bool CloudStorageRead(string key, ref string data)
	{
		string storedData;
		if(!PlatformServices.IsSignedIn || !PlatformServices.ReadCloud(key, out storedData))
		{
			return false;
		}

		data = storedData;
		return true;
	}

	public static bool CloudStorageWrite(string key, string data)
	{
		return PlatformServices.IsSignedIn && PlatformServices.WriteCloud(key, data);
	}

	public static bool UnlockPlatformAchievement(string apiKey)
	{
		return PlatformServices.IsSignedIn && PlatformServices.UnlockAchievement(apiKey);
	}
}
