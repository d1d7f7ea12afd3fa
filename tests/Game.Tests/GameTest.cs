using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: a fresh engine and data folder for each test, the game booted through the start,
/// and a failure when the game logged an error.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        EngineHost.Reset();
        EngineHost.DataFolder = DataFolder;
    }

    /// <summary>
    /// Boots as the start does and waits for the main menu.
    /// </summary>
    protected void BootToMainMenu()
    {
        GameStart.Boot();
        RunUntil(() => ApplicationManager.Instance.State is GameState_MainMenu, 10f);
    }

    protected static void RunUntil(Func<bool> condition, float maxSeconds)
    {
        float end = Time.unscaledTime + maxSeconds;
        while (!condition())
        {
            Assert.True(Time.unscaledTime < end, "timed out");
            EngineHost.Step();
        }
    }

    /// <summary>
    /// Presses and releases a key, as the start's "press" command does.
    /// </summary>
    protected static void Press(KeyCode key)
    {
        GameStart.RunCommand("press " + key, TextWriter.Null);
    }

    protected static string VisibleUI()
    {
        return EngineHost.DescribeVisibleUI();
    }

    protected static void Click(string label)
    {
        Assert.True(EngineHost.Click(label), "nothing to click: " + label);
        EngineHost.Step();
    }

    public virtual void Dispose()
    {
        string[] errors = EngineHost.Errors.ToArray();
        EngineHost.Reset();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        Assert.True(errors.Length == 0, "the game logged errors:\n" + string.Join("\n", errors));
    }
}
