using System.Linq;
using UnityEngine;

/// <summary>
/// A minimal playable level built from the game's own components, for tests that load a level: the
/// menu scene's LevelData (camera anchors, one checkpoint with four player spawns, default, debug
/// and enemy spawn points) and GameManager, plus a floor to stand on.
/// </summary>
public static class TestLevel
{
    /// <summary>
    /// Registers the level under the scene name of every playable LevelDefinition.
    /// </summary>
    public static void RegisterAll(GameplayDatabase database)
    {
        foreach (LevelDefinition level in database.LevelDefinitionDatabase.GetData().Where(level => level.IsPlayable))
        {
            string sceneName = level.SceneName;
            EngineHost.RegisterScene(sceneName, () => Build(sceneName));
        }
    }

    public static void Build(string sceneName)
    {
        Views.BuildLevelData(sceneName + "LevelData");
        Views.BuildGameManager(Views.CreateFXManagerPrefab());

        BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.center = new Vector3(0.0f, -0.5f, 0.0f);
        floor.size = new Vector3(200.0f, 1.0f, 200.0f);
    }
}
