using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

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

    /// <summary>
    /// Ends the program (no errors logged so far) and boots it again on the same data folder.
    /// </summary>
    protected void Restart()
    {
        Assert.Empty(EngineHost.Errors);
        EngineHost.Reset();
        EngineHost.DataFolder = DataFolder;
        BootToMainMenu();
    }

    /// <summary>
    /// Play Offline from the main menu, into the lobby.
    /// </summary>
    protected void PlayOffline()
    {
        BootToMainMenu();
        Click("离线游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Lobby, 2f);
        EngineHost.Step();
    }

    /// <summary>
    /// Play Online from the main menu with no room open: this client hosts a lobby.
    /// </summary>
    protected void HostOnline()
    {
        BootToMainMenu();
        Click("在线游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Lobby, 2f);
        EngineHost.Step();
    }

    /// <summary>
    /// A remote player hosts a public lobby of this version, which Play Online's quick match joins.
    /// </summary>
    protected void JoinRemoteLobby()
    {
        BootToMainMenu();
        CreateRemoteRoom(ConnectionManager.GameStatus.Lobby);
        Click("在线游戏");
        RunUntil(() => ApplicationManager.Instance.State is GameState_Lobby, 2f);
        EngineHost.Step();
    }

    /// <summary>
    /// A public room of this version hosted by a remote player, with the host's room properties.
    /// </summary>
    protected static void CreateRemoteRoom(ConnectionManager.GameStatus status)
    {
        ConnectionManager.CustomRoomProperties properties = new ConnectionManager.CustomRoomProperties();
        properties.CampaignDefinition = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.GetDefault();
        properties.LevelDefinition = properties.CampaignDefinition.Levels[0];
        properties.Privacy = ConnectionManager.RoomPrivacy.Public;
        properties.Status = status;
        PhotonHost.CreateRemoteRoom("RemoteRoom", new RoomOptions { maxPlayers = 4, customRoomProperties = properties.GetCustomRoomPropertyHashtable() }, "Host");
    }

    /// <summary>
    /// The host's GameData as its ApplicationManager's view serializes it to this client.
    /// </summary>
    protected static void ReceiveFromHost(GameData hostData)
    {
        PhotonStream written = new PhotonStream(true, null);
        hostData.OnPhotonSerializeView(written, new PhotonMessageInfo(PhotonNetwork.masterClient, PhotonNetwork.time, null));
        ApplicationManager.Instance.Data.OnPhotonSerializeView(new PhotonStream(false, written.ToArray()), new PhotonMessageInfo(PhotonNetwork.masterClient, PhotonNetwork.time, null));
    }

    /// <summary>
    /// A remote player joins and its game publishes its name, as PublishLocalPlayerNetworkProperties does.
    /// </summary>
    protected static PhotonPlayer AddRemotePlayer(string name)
    {
        PhotonPlayer player = PhotonHost.AddRemotePlayer(name);
        player.SetCustomProperties(new Hashtable { { PlayerData.kDisplayNameKey, name } });
        return player;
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
