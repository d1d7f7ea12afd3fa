// Stand-in for UnityEngine's Application and RuntimePlatform (engine not present): a Linux desktop player.
namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isPlaying { get { return true; } }
        public static string persistentDataPath { get { return EngineHost.DataFolder; } }
        public static string version { get; set; } = "1.0";

        /// <summary>Sets EngineHost.QuitRequested; the host's loop decides when to stop.</summary>
        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        LinuxPlayer,
        LinuxEditor,
        PS3,
        XBOX360,
        PS4,
        XboxOne
    }
}
