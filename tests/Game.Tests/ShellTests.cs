/*
 * Boots the game and walks its shell screens through clicks and key presses. After each step it
 * checks the application state, the scene objects found with FindObjectOfType and the visible UI
 * text. Most tests start from BootToMainMenu. The first one calls GameStart.Boot directly so it
 * can catch the title state before the menu.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The shell's jobs from the start: title, main menu, options, credits, prestige and exit.
/// </summary>
public class ShellTests : GameTest
{
    [Fact]
    public void StartShowsTheTitleThenTheMainMenu()
    {
        GameStart.Boot();
        RunUntil(() => ApplicationManager.Instance.State is GameState_Title, 1f);
        // During the title the loading screen's logo is shown and the menu buttons are not.
        Assert.True(Object.FindObjectOfType<LoadingScreen>().Logo.gameObject.activeInHierarchy);
        Assert.DoesNotContain("[离线游戏]", VisibleUI());

        RunUntil(() => ApplicationManager.Instance.State is GameState_MainMenu, 5f);
        EngineHost.Step();
        string ui = VisibleUI();
        // The version string must show along with every main menu button.
        foreach (string button in new[] { "[在线游戏]", "[离线游戏]", "[声望]", "[设置]", "[制作人员]", "[退出游戏]", GlobalSettings.Version })
        {
            Assert.Contains(button, ui);
        }
    }

    [Fact]
    public void OptionsAndVideoChangesAreStillSetAfterARestart()
    {
        BootToMainMenu();
        Click("设置");
        Assert.NotNull(Object.FindObjectOfType<SettingsPanel>());
        Assert.Contains("[反转镜头]\n        [ ] Toggle", VisibleUI());

        Click("反转镜头");
        Assert.True(ApplicationManager.Instance.Profile.Settings.InvertCamera);
        Click("质量: GOOD");
        Click("分辨率：1920x1080");
        Click("应用视频设置");
        // EngineHost.Click returns whether the button was found, so RunUntil keeps trying until
        // the confirm dialog appears.
        RunUntil(() => EngineHost.Click("确认更改"), 1f);

        // Restart checks that the settings were saved and loaded again, not just kept in memory.
        Restart();
        Assert.True(ApplicationManager.Instance.Profile.Settings.InvertCamera);
        Click("设置");
        Assert.Contains("[反转镜头]\n        [x] Toggle", VisibleUI());
        // Each label shows the current value and a click moves to the next one. So the clicks on
        // GOOD and 1920x1080 are expected to come back as BEAUTIFUL and 1280x720.
        Assert.Contains("[质量: BEAUTIFUL]\n      [分辨率：1280x720]", VisibleUI());
    }

    [Fact]
    public void CreditsOpenAndCloseBackToTheMainMenu()
    {
        BootToMainMenu();
        Click("制作人员");
        RunUntil(() => Object.FindObjectOfType<CreditsWidget>() != null, 3f);
        Assert.Contains("感谢游玩", VisibleUI());
        Assert.DoesNotContain("[离线游戏]", VisibleUI());

        Press(KeyCode.Escape);
        EngineHost.Step();
        // Escape must close the credits without leaving the end panel behind.
        Assert.Null(Object.FindObjectOfType<RTXEndPanel>());
        Assert.Contains("[离线游戏]", VisibleUI());
    }

    [Fact]
    public void PrestigeIsRefusedWithoutItsChallengesAndGrantedWithThem()
    {
        BootToMainMenu();
        Click("声望");
        // Without the stats, the promote button is listed as disabled.
        Assert.Contains("[晋升] (disabled)", VisibleUI());
        Press(KeyCode.Escape);

        PlayerProfile profile = ApplicationManager.Instance.Profile;
        // The two stats are added to meet the prestige challenges before trying again.
        profile.AddStat(Stat.Database.Stat_Level5_Total, 1);
        profile.AddStat(Stat.Database.Stat_Enemy_Kills_Total, 200);
        Click("声望");
        Click("晋升");
        Click("YES");
        EngineHost.Step();
        Assert.Equal(1, profile.GetPrestigeLevel());
        Assert.NotNull(Object.FindObjectOfType<PrestigeAwardPanel>());
    }

    [Fact]
    public void ExitEndsTheProgram()
    {
        BootToMainMenu();
        // RunCommand returns false for the exit click. The quit is recorded on EngineHost rather
        // than ending the test process.
        Assert.False(GameStart.RunCommand("click 退出游戏", TextWriter.Null));
        Assert.True(EngineHost.QuitRequested);
    }
}
