// Stand-in for the engine's player loop (engine not present): the host's side, calls the real engine does not have
// (step a frame, press a key, register a scene, build prefabs), plus the object registry and message dispatch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // ---- hooks implemented by the other stand-ins ----

        static partial void UpdateInput();
        static partial void StepPhysics();
        static partial void DescribeUI(StringBuilder sb);
        static partial void ResetPhysics();
        static partial void ResetInput();
        static partial void ResetNetwork();

        // ---- settings and observable state ----

        static string s_dataFolder;

        /// <summary>Seconds per frame (unscaled).</summary>
        public static float FrameStep { get; set; } = 1f / 30f;

        /// <summary>Where PlayerPrefs.json, Display.json and Application.persistentDataPath live.</summary>
        public static string DataFolder
        {
            get
            {
                if (s_dataFolder == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    s_dataFolder = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-roost");
                }
                return s_dataFolder;
            }
            set
            {
                if (s_dataFolder != value)
                {
                    s_dataFolder = value;
                    PlayerPrefs.Invalidate();
                    DisplayState.Invalidate();
                }
            }
        }

        /// <summary>A JSON file of the data folder, or fallback while it is missing or unreadable.</summary>
        internal static T ReadDataFile<T>(string fileName, T fallback) where T : class
        {
            string path = Path.Combine(DataFolder, fileName);
            try
            {
                if (File.Exists(path))
                {
                    return JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? fallback;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("could not read " + path + ": " + e.Message);
            }
            return fallback;
        }

        internal static void WriteDataFile<T>(string fileName, T value)
        {
            string path = Path.Combine(DataFolder, fileName);
            try
            {
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(path, JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e)
            {
                Debug.LogWarning("could not write " + path + ": " + e.Message);
            }
        }

        public static bool QuitRequested { get; set; }

        /// <summary>Every Debug.LogError / LogException / failed Debug.Assert message since the last Reset.</summary>
        public static List<string> Errors { get; } = new List<string>();

        /// <summary>Debug.Log is printed only when true; warnings and errors always.</summary>
        public static bool Verbose { get; set; }

        public static TextWriter Log { get; set; } = Console.Error;

        // ---- registry of live objects ----

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static int s_prefabDepth;

        internal static bool InPrefabScope { get { return s_prefabDepth > 0; } }

        internal static void Register(GameObject go)
        {
            if (!go.m_isAsset)
            {
                s_objects.Add(go);
            }
        }

        /// <summary>Live objects (or their components) of a type, on active objects, in creation order.</summary>
        internal static IEnumerable<Object> FindLive(Type type)
        {
            bool wantObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (wantObjects)
                {
                    yield return go;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (!c.m_destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>The object and its descendants, depth-first, parents first.</summary>
        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> result = new List<GameObject>();
            AddSubtree(root.m_transform, result);
            return result;
        }

        static void AddSubtree(Transform t, List<GameObject> result)
        {
            result.Add(t.m_gameObject);
            foreach (Transform child in t.m_children.ToArray())
            {
                AddSubtree(child, result);
            }
        }

        // ---- prefabs ----

        sealed class PrefabScopeHandle : IDisposable
        {
            bool m_closed;

            public void Dispose()
            {
                if (!m_closed)
                {
                    m_closed = true;
                    s_prefabDepth--;
                }
            }
        }

        /// <summary>GameObjects created while this is open are prefab assets: no messages, not found, cloned by Instantiate.</summary>
        public static IDisposable PrefabScope()
        {
            s_prefabDepth++;
            return new PrefabScopeHandle();
        }

        // ---- lifecycle ----

        static readonly List<Component> s_pendingAwake = new List<Component>();
        static readonly List<Component> s_pendingStart = new List<Component>();
        static int s_deferDepth;

        /// <summary>Runs build with Awake/OnEnable held back, then sends them in creation order (as a scene load does).</summary>
        public static void Build(Action build)
        {
            s_deferDepth++;
            try
            {
                build();
            }
            finally
            {
                s_deferDepth--;
                if (s_deferDepth == 0)
                {
                    while (s_pendingAwake.Count > 0)
                    {
                        Component[] list = s_pendingAwake.ToArray();
                        s_pendingAwake.Clear();
                        foreach (Component c in list)
                        {
                            c.m_awakeQueued = false;
                            Refresh(c);
                        }
                    }
                }
            }
        }

        /// <summary>Brings a component's messages in line with its state: Awake on first activation, OnEnable/OnDisable on change.</summary>
        internal static void Refresh(Component c)
        {
            GameObject go = c.m_gameObject;
            if (c.m_destroyed || go == null || go.m_isAsset || c is Transform)
            {
                return;
            }
            bool active = !go.m_destroying && go.activeInHierarchy;
            if (active && !c.m_awoken)
            {
                if (s_deferDepth > 0)
                {
                    if (!c.m_awakeQueued)
                    {
                        c.m_awakeQueued = true;
                        s_pendingAwake.Add(c);
                    }
                    return;
                }
                c.m_awoken = true;
                CallMessage(c, "Awake");
                if (c.m_destroyed)
                {
                    return;
                }
                active = !go.m_destroying && go.activeInHierarchy;
            }
            bool live = active && c.m_awoken && c.IsSwitchedOn;
            if (live && !c.m_isLive)
            {
                c.m_isLive = true;
                if (!c.m_started)
                {
                    s_pendingStart.Add(c);
                }
                CallMessage(c, "OnEnable");
            }
            else if (!live && c.m_isLive)
            {
                c.m_isLive = false;
                CallMessage(c, "OnDisable");
            }
        }

        /// <summary>After an activation change: refresh the subtree; coroutines stop on objects that went inactive.</summary>
        internal static void RefreshTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (!go.activeInHierarchy)
                {
                    Coroutine.StopAllOn(go);
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    Refresh(c);
                }
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100 && s_pendingStart.Count > 0; pass++)
            {
                Component[] list = s_pendingStart.ToArray();
                s_pendingStart.Clear();
                foreach (Component c in list)
                {
                    if (c.m_destroyed || !c.m_isLive || c.m_started)
                    {
                        continue;
                    }
                    c.m_started = true;
                    object result = CallMessage(c, "Start");
                    if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        /// <summary>Sends a per-frame message to every started, enabled component of every active object.</summary>
        static void RunFrameMessage(string message)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_isLive && c.m_started && !c.m_destroyed)
                    {
                        CallMessage(c, message);
                    }
                }
            }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly object[] s_noArgs = new object[0];

        /// <summary>The most-derived instance method of that name (any access); one taking no parameters also accepts one argument.</summary>
        static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo fallback = null;
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int n = m.GetParameters().Length;
                    if (n == argCount)
                    {
                        found = m;
                        break;
                    }
                    if (n == 0)
                    {
                        fallback = m;
                    }
                }
                found = found ?? fallback;
                if (found != null)
                {
                    break;
                }
            }
            s_methods[key] = found;
            return found;
        }

        /// <summary>Calls a message if the target has it; exceptions are logged (as the engine does) and swallowed.</summary>
        static bool Invoke(object target, string name, object[] args, out object result)
        {
            result = null;
            MethodInfo m = FindMessage(target.GetType(), name, args.Length);
            if (m == null)
            {
                return false;
            }
            ParameterInfo[] parameters = m.GetParameters();
            object[] callArgs = parameters.Length == 0 ? null : args;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (args[i] != null && !parameters[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            try
            {
                result = m.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        static object CallMessage(object target, string name)
        {
            object result;
            Invoke(target, name, s_noArgs, out result);
            return result;
        }

        internal static void SendAssetMessage(Object target, string name)
        {
            CallMessage(target, name);
        }

        /// <summary>SendMessage: every MonoBehaviour of the object (enabled or not); true when one had the method.</summary>
        internal static bool SendToObject(GameObject go, string methodName, object value)
        {
            bool received = false;
            object[] args = new object[] { value };
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_destroyed)
                {
                    object ignored;
                    received |= Invoke(c, methodName, args, out ignored);
                }
            }
            return received;
        }

        /// <summary>Sends a message to every enabled MonoBehaviour on every active live object (Photon callbacks).</summary>
        internal static void SendToAll(string methodName, params object[] args)
        {
            args = args ?? s_noArgs;
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c is MonoBehaviour && c.m_isLive && !c.m_destroyed)
                    {
                        object ignored;
                        Invoke(c, methodName, args, out ignored);
                    }
                }
            }
        }

        // ---- destruction ----

        struct PendingDestroy
        {
            public Object Target;
            public double Due;
        }

        static readonly List<PendingDestroy> s_pendingDestroy = new List<PendingDestroy>();

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new PendingDestroy { Target = obj, Due = Time.preciseTime + Math.Max(0f, delay) - 1e-6 });
        }

        static void RunDueDestroys()
        {
            PendingDestroy[] list = s_pendingDestroy.ToArray();
            s_pendingDestroy.Clear();
            foreach (PendingDestroy p in list)
            {
                if (p.Due <= Time.preciseTime)
                {
                    DestroyNow(p.Target);
                }
                else
                {
                    s_pendingDestroy.Add(p);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyObjectNow(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed (" + obj.name + ")");
            }
            else if (obj is Component c)
            {
                if (c.m_isLive)
                {
                    c.m_isLive = false;
                    CallMessage(c, "OnDisable");
                }
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
                if (c.m_awoken)
                {
                    CallMessage(c, "OnDestroy");
                }
                c.m_gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    CallMessage(obj, "OnDisable");
                    CallMessage(obj, "OnDestroy");
                }
                obj.m_destroyed = true;
            }
        }

        /// <summary>OnDisable over the whole subtree, then OnDestroy, then the objects become fake null.</summary>
        static void DestroyObjectNow(GameObject root)
        {
            if (root.m_destroying)
            {
                return;
            }
            List<GameObject> tree = Subtree(root);
            foreach (GameObject go in tree)
            {
                go.m_destroying = true;
            }
            foreach (GameObject go in tree)
            {
                Coroutine.StopAllOn(go);
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_isLive)
                    {
                        c.m_isLive = false;
                        CallMessage(c, "OnDisable");
                    }
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_awoken && !c.m_destroyed)
                    {
                        CallMessage(c, "OnDestroy");
                    }
                }
            }
            Transform rootTransform = root.m_transform;
            if (rootTransform.m_parent != null)
            {
                rootTransform.m_parent.m_children.Remove(rootTransform);
                rootTransform.m_parent = null;
            }
            foreach (GameObject go in tree)
            {
                Coroutine.StopAllOn(go);
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                }
                go.m_destroyed = true;
            }
        }

        // ---- scenes ----

        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static string s_queuedScene;

        internal static string ActiveSceneName { get; private set; } = "";

        public static void RegisterScene(string name, Action build)
        {
            s_scenes[name] = build;
        }

        internal static void QueueSceneLoad(string name)
        {
            if (name == null || !s_scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
                return;
            }
            s_queuedScene = name;
        }

        /// <summary>Destroys every live root not kept by DontDestroyOnLoad, then runs the scene's builder.</summary>
        static void LoadQueuedScene()
        {
            string name = s_queuedScene;
            s_queuedScene = null;
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad)
                {
                    DestroyObjectNow(go);
                }
            }
            s_objects.RemoveAll(g => g.m_destroyed);
            ActiveSceneName = name;
            Build(() =>
            {
                try
                {
                    s_scenes[name]();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }

        // ---- frame loop ----

        /// <summary>One frame: time, keyboard, input, physics, FixedUpdate, Start, Update, coroutines, LateUpdate,
        /// end-of-frame coroutines, due destroys, a queued scene load.</summary>
        public static void Step()
        {
            // Each frame hands the fixed FrameStep to Time.Advance, where Unity measures the real
            // time that passed between frames.
            Time.Advance(FrameStep);
            Input.Latch();
            UpdateInput();
            // Physics steps here before FixedUpdate is sent, while Unity runs its physics
            // simulation after the FixedUpdate calls of a fixed step.
            StepPhysics();
            s_objects.RemoveAll(g => g.m_destroyed);
            // FixedUpdate is sent exactly once per Step, where Unity sends it zero or more times
            // per frame to keep pace with Time.fixedDeltaTime; and since only started components
            // get it and RunStarts comes next, a component's first FixedUpdate falls a frame after
            // its Start, while Unity calls Start first.
            RunFrameMessage("FixedUpdate");
            RunStarts();
            RunFrameMessage("Update");
            Coroutine.RunPhase(false);
            RunFrameMessage("LateUpdate");
            Coroutine.RunEndOfFrame();
            // Objects given to Destroy are removed only here, after LateUpdate and the
            // end-of-frame coroutines, so those still find them alive; Unity destroys them after
            // the Update loop and before rendering, so its end-of-frame routines see them gone.
            RunDueDestroys();
            if (s_queuedScene != null)
            {
                LoadQueuedScene();
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Step();
            }
        }

        /// <summary>Frames of FrameStep until that much unscaled time has passed.</summary>
        public static void RunSeconds(float seconds)
        {
            RunFrames((int)Math.Ceiling(seconds / FrameStep - 1e-4));
        }

        // ---- keyboard ----

        public static void PressKey(KeyCode key) { Input.Press(key); }
        public static void ReleaseKey(KeyCode key) { Input.Release(key); }

        /// <summary>Becomes Input.inputString for the next frame.</summary>
        public static void TypeText(string text) { Input.Type(text); }

        // ---- the rest ----

        public static string DescribeVisibleUI()
        {
            StringBuilder sb = new StringBuilder();
            DescribeUI(sb);
            return sb.ToString();
        }

        /// <summary>Destroys every live object (DontDestroyOnLoad ones too) and clears all host state.</summary>
        public static void Reset()
        {
            // Teardown messages may create objects (effects, ...): repeat until nothing is left.
            for (int pass = 0; pass < 10 && s_objects.Exists(g => !g.m_destroyed); pass++)
            {
                foreach (GameObject go in s_objects.ToArray())
                {
                    if (!go.m_destroyed)
                    {
                        DestroyObjectNow(go.m_transform.root.gameObject);
                    }
                }
            }
            s_objects.Clear();
            s_pendingDestroy.Clear();
            s_pendingAwake.Clear();
            s_pendingStart.Clear();
            Coroutine.ClearAll();
            s_deferDepth = 0;
            s_prefabDepth = 0;
            s_scenes.Clear();
            s_queuedScene = null;
            ActiveSceneName = "";
            Input.Clear();
            Errors.Clear();
            QuitRequested = false;
            Time.ResetClock();
            ResetPhysics();
            ResetInput();
            ResetNetwork();
        }
    }
}
