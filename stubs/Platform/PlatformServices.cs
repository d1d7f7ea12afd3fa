// Stand-in for the platform's online services (sign-in, cloud storage, achievements), which are not
// present: the user name comes from the caller, cloud storage is files under EngineHost.DataFolder.
using System.IO;
using UnityEngine;

namespace Platform
{
    public static class PlatformServices
    {
        private const string kAchievementsFile = "achievements.unlocked";

        public static bool IsSignedIn { get; private set; }
        public static string UserName { get; private set; }

        /// <summary>
        /// Signs in as userName (the game's settings give it); an empty name fails.
        /// </summary>
        public static bool SignIn(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            UserName = userName;
            IsSignedIn = true;
            return true;
        }

        public static void SignOut()
        {
            UserName = string.Empty;
            IsSignedIn = false;
        }

        /// <summary>
        /// Reads the file kept for key; false when there is none.
        /// </summary>
        public static bool ReadCloud(string key, out string data)
        {
            string path = Path.Combine(CloudFolder, key);
            if (!File.Exists(path))
            {
                data = null;
                return false;
            }

            data = File.ReadAllText(path);
            return true;
        }

        public static bool WriteCloud(string key, string data)
        {
            Directory.CreateDirectory(CloudFolder);
            File.WriteAllText(Path.Combine(CloudFolder, key), data ?? string.Empty);
            return true;
        }

        /// <summary>
        /// Logs the first unlock of apiKey and remembers it in a file, so it stays unlocked.
        /// </summary>
        public static bool UnlockAchievement(string apiKey)
        {
            string path = Path.Combine(CloudFolder, kAchievementsFile);
            string[] unlocked = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            if (System.Array.IndexOf(unlocked, apiKey) < 0)
            {
                Debug.Log("Platform achievement unlocked: " + apiKey);
                Directory.CreateDirectory(CloudFolder);
                File.AppendAllText(path, apiKey + "\n");
            }
            return true;
        }

        private static string CloudFolder
        {
            get { return Path.Combine(EngineHost.DataFolder, "cloud"); }
        }
    }
}
