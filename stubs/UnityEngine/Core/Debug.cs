// Stand-in for UnityEngine's Debug (engine not present): writes to EngineHost.Log; errors are recorded in EngineHost.Errors.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            // Unity always writes Debug.Log messages; this stub drops them unless
            // EngineHost.Verbose is true.
            if (EngineHost.Verbose)
            {
                EngineHost.Log.WriteLine(message);
            }
        }

        public static void LogWarning(object message)
        {
            EngineHost.Log.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            string text = message == null ? "Null" : message.ToString();
            EngineHost.Errors.Add(text);
            EngineHost.Log.WriteLine("Error: " + text);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            LogError(exception == null ? "null exception" : exception.ToString());
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                LogError("Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                LogError("Assertion failed: " + message);
            }
        }

        /// <summary>Pauses the editor in the real engine; nothing to pause here.</summary>
        public static void Break()
        {
        }
    }
}
