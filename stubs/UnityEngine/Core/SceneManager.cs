// Stand-in for UnityEngine.SceneManagement (engine not present): scenes are builders registered with EngineHost.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Queues the load; it happens at the end of the current frame.</summary>
        public static void LoadScene(string sceneName)
        {
            EngineHost.QueueSceneLoad(sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = EngineHost.ActiveSceneName, isLoaded = true };
        }
    }
}
