// Stand-in for UnityEngine's Screen, Resolution, QualitySettings, Cursor, Gizmos and Font (engine not
// present): no window or drawing; the settings the game reads and writes are kept in memory.
namespace UnityEngine
{
    /// <summary>Public width/height/refreshRate properties, so Json.NET writes and reads it.</summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate); }
    }

    public static class Screen
    {
        private static readonly Resolution[] s_resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        private static int s_width;
        private static int s_height;
        private static bool s_fullScreen;

        static Screen()
        {
            ResetState();
        }

        /// <summary>Never empty.</summary>
        public static Resolution[] resolutions { get { return (Resolution[])s_resolutions.Clone(); } }

        /// <summary>The desktop's mode: the largest of resolutions.</summary>
        public static Resolution currentResolution { get { return s_resolutions[s_resolutions.Length - 1]; } }

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static bool fullScreen { get { return s_fullScreen; } set { s_fullScreen = value; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }

        internal static void ResetState()
        {
            Resolution desktop = currentResolution;
            SetResolution(desktop.width, desktop.height, true);
        }
    }

    public static class QualitySettings
    {
        private static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        private const int k_defaultLevel = 3;
        private static int s_level = k_defaultLevel;

        /// <summary>Never empty.</summary>
        public static string[] names { get { return (string[])s_names.Clone(); } }

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_level = Mathf.Clamp(index, 0, s_names.Length - 1);
        }

        internal static void ResetState()
        {
            s_level = k_defaultLevel;
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;

        internal static void ResetState()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }

    /// <summary>Editor drawing: nothing happens.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class Font : Object
    {
    }
}
