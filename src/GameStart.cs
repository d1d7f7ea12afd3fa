/*
 * Boots the game and drives it from text commands. Main builds the boot objects through Boot,
 * prints the help, then passes each line of standard input to RunCommand until input ends or
 * EngineHost reports a quit request. Boot must run first, because it registers the scenes and
 * creates the ApplicationManager that later frames advance. RunCommand turns each command into
 * input calls on EngineHost, followed by frames through Step or RunSeconds, so one command
 * advances zero, one or two frames or a span of seconds. Tests can call the same two methods with
 * their own writer.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The program's start: builds the boot objects (the ApplicationManager prefab with its data and the
/// prefabs it creates), registers the menu scene and the playable levels' scenes and runs the frame
/// loop on typed commands read from standard input. Tests boot through Boot and RunCommand too.
/// </summary>
public static class GameStart
{
    public const string Help =
        "commands: press <key> | hold <key> | release <key> | wait <seconds> | ui | click <label> | type <text> | help | quit\n" +
        "keys are engine key names, e.g. Return Escape UpArrow DownArrow LeftArrow RightArrow Space W A S D F G E Tab";

    public static int Main(string[] args)
    {
        Boot();
        Console.WriteLine(Help);

        string line;
        // The check runs before each read, so a quit requested by the previous command stops the
        // loop without waiting for more input; a null from ReadLine means input has ended.
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (!RunCommand(line, Console.Out))
            {
                break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Creates the boot objects and runs the first frame; the ApplicationManager then loads the menu
    /// scene and shows the title.
    /// </summary>
    public static ApplicationManager Boot()
    {
        // Scenes are registered as name-to-builder delegates; the menu scene's builder takes no
        // data.
        EngineHost.RegisterScene(GameContent.MenuSceneName, Views.BuildMenuScene);

        ApplicationManager prefab;
        using (EngineHost.PrefabScope())
        {
            GameplayDatabase database = GameContent.CreateGameplayDatabase();
            // Only levels with IsPlayable set get a scene, so any other level has no scene to load
            // by name.
            foreach (LevelDefinition level in database.LevelDefinitionDatabase.GetData().Where(level => level.IsPlayable))
            {
                string sceneName = level.SceneName;
                // Each delegate captures its own sceneName, read from the level at registration.
                EngineHost.RegisterScene(sceneName, () => Views.BuildLevelScene(sceneName));
            }
            prefab = new GameObject("ApplicationManager").AddComponent<ApplicationManager>();
            // The field names are plain strings, so they must match ApplicationManager's field
            // names exactly.
            GameContent.SetField(prefab, "m_gameplayDatabase", database);
            GameContent.SetField(prefab, "m_connectionManagerPrefab", Views.CreateConnectionManagerPrefab());
            GameContent.SetField(prefab, "m_uiManagerPrefab", Views.CreateUIManagerPrefab(database));
            GameContent.SetField(prefab, "m_eventSystemPrefab", Views.CreateEventSystemPrefab());
            GameContent.SetField(prefab, "m_worldUIPrefab", Views.CreateWorldUIPrefab());
            GameContent.SetField(prefab, "m_musicManagerPrefab", Views.CreateMusicManagerPrefab());
            GameContent.SetField(prefab, "m_playerCameraPrefab", Views.CreatePlayerCameraPrefab());
            GameContent.SetField(prefab, "m_debugUIPrefab", Views.CreateDebugUIPrefab());
            GameContent.SetField(prefab, "m_menuSceneName", GameContent.MenuSceneName);
        }

        ApplicationManager instance = null;
        // The instance is created through EngineHost.Build after the prefab scope has closed, and
        // one frame runs before it is returned.
        EngineHost.Build(() => { instance = UnityEngine.Object.Instantiate(prefab); });
        EngineHost.Step();
        return instance;
    }

    /// <summary>
    /// Runs one typed command; false when the program should end.
    /// </summary>
    public static bool RunCommand(string line, TextWriter output)
    {
        // Splitting into at most two parts keeps the argument's inner spaces, so "type hello
        // world" gives the argument "hello world".
        string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            // A blank line does nothing and advances no frame.
            return true;
        }
        string argument = parts.Length > 1 ? parts[1] : string.Empty;
        KeyCode key;

        switch (parts[0].ToLowerInvariant())
        {
            case "press":
            case "hold":
            case "release":
                // An unknown key name is reported, and no frame runs.
                if (!Enum.TryParse(argument, true, out key))
                {
                    output.WriteLine("unknown key: " + argument);
                    break;
                }
                // For press, the key goes down and then up, with a frame after each change. Hold
                // only sends the down frame, and release only sends the up frame.
                if (parts[0] != "release")
                {
                    EngineHost.PressKey(key);
                    EngineHost.Step();
                }
                if (parts[0] != "hold")
                {
                    EngineHost.ReleaseKey(key);
                    EngineHost.Step();
                }
                break;
            case "wait":
                float seconds;
                // With the invariant culture, "0.5" parses the same way under any system locale.
                if (!float.TryParse(argument, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                {
                    output.WriteLine("not a number: " + argument);
                    break;
                }
                EngineHost.RunSeconds(seconds);
                break;
            case "ui":
                output.Write(EngineHost.DescribeVisibleUI());
                break;
            case "click":
                if (!EngineHost.Click(argument))
                {
                    output.WriteLine("nothing to click: " + argument);
                }
                // A frame runs even when no label matched.
                EngineHost.Step();
                break;
            case "type":
                EngineHost.TypeText(argument);
                EngineHost.Step();
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                output.WriteLine(Help);
                break;
        }
        // Returns false once EngineHost reports a quit request, which ends Main's loop.
        return !EngineHost.QuitRequested;
    }
}
