// Stand-in for UnityEngine's Screen, Resolution, QualitySettings, Cursor, Gizmos and Font (engine not
// present): no window or drawing. As the engine does, the screen mode and quality level are kept
// between runs, in <EngineHost.DataFolder>/Display.json; the cursor is kept in memory.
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

        /// <summary>Never empty.</summary>
        public static Resolution[] resolutions { get { return (Resolution[])s_resolutions.Clone(); } }

        /// <summary>The desktop's mode: the largest of resolutions.</summary>
        public static Resolution currentResolution { get { return s_resolutions[s_resolutions.Length - 1]; } }

        public static int width { get { return DisplayState.Current.Width; } }
        public static int height { get { return DisplayState.Current.Height; } }
        public static bool fullScreen { get { return DisplayState.Current.FullScreen; } set { SetResolution(width, height, value); } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            DisplayState.Current.Width = width;
            DisplayState.Current.Height = height;
            DisplayState.Current.FullScreen = fullscreen;
            DisplayState.Save();
        }
    }

    public static class QualitySettings
    {
        private static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        /// <summary>Never empty.</summary>
        public static string[] names { get { return (string[])s_names.Clone(); } }

        public static int GetQualityLevel()
        {
            return DisplayState.Current.Quality;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            DisplayState.Current.Quality = Mathf.Clamp(index, 0, s_names.Length - 1);
            DisplayState.Save();
        }
    }

    /// <summary>
    /// The screen mode and quality level the program last set, read from the data folder once;
    /// a first run starts full screen at the desktop's mode with the default quality (Good).
    /// </summary>
    internal class DisplayState
    {
        public int Width { get; set; } = Screen.currentResolution.width;
        public int Height { get; set; } = Screen.currentResolution.height;
        public bool FullScreen { get; set; } = true;
        public int Quality { get; set; } = 3;

        static DisplayState s_current;

        public static DisplayState Current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = EngineHost.ReadDataFile("Display.json", new DisplayState());
                }
                return s_current;
            }
        }

        /// <summary>Forgets the loaded state (the data folder changed).</summary>
        public static void Invalidate()
        {
            s_current = null;
        }

        public static void Save()
        {
            EngineHost.WriteDataFile("Display.json", Current);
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
