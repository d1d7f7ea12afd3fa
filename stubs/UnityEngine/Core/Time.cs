// Stand-in for UnityEngine's Time (engine not present): advanced by EngineHost's fixed frame step, never by the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        static float s_timeScale = 1f;
        static double s_time;

        /// <summary>Scaled time kept in double, so waits and delayed destroys do not drift over long runs.</summary>
        internal static double preciseTime { get { return s_time; } }

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>Scales deltaTime and WaitForSeconds from the next frame on.</summary>
        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * s_timeScale;
            s_time += (double)step * s_timeScale;
            time = (float)s_time;
        }

        internal static void ResetClock()
        {
            s_time = 0.0;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            s_timeScale = 1f;
        }
    }
}
