/*
 * Drives the game's menus through the GameTest helpers, then checks three things after each
 * session action: the Photon room state, the application's player data and the visible UI text.
 * Each test starts from a helper such as PlayOffline, HostOnline or JoinRemoteLobby. It acts by
 * clicking labelled buttons or pressing keys, and advances the engine with Step, RunFrames or
 * RunUntil before asserting, because several changes only show after a frame. PhotonHost adds and
 * removes remote players, fails a connect on request and records the RPCs sent out, so the tests
 * can play the other side of the network.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The session jobs from the main menu: play offline, host, join, the lobby's items, chat, players
/// coming and going, starting a level and host migration.
/// </summary>
public class SessionTests : GameTest
{
    [Fact]
    public void PlayOfflineMakesARoomForTheLocalPlayerThenTheLobby()
    {
        PlayOffline();

        // Offline play is still expected to sit in a room that this client masters, which is why
        // the host's start button shows in its lobby.
        Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
        PlayerData localPlayer = ApplicationManager.Instance.Data.GetLocalPlayerData();
        Assert.True(localPlayer != null && localPlayer.ValidPlayer);
        Assert.Contains("[开始游戏]", VisibleUI());
    }

    [Fact]
    public void PlayOnlineHostsAPublicRoomWhenNoneIsOpen()
    {
        HostOnline();

        Assert.True(PhotonNetwork.isMasterClient && !PhotonNetwork.offlineMode);
        // The hosted room must be in the room list under its own name, and its custom properties
        // start at Lobby and Public.
        Assert.Contains(PhotonNetwork.GetRoomList(), room => room.name == PhotonNetwork.room.name);
        Assert.Equal("Lobby", PhotonNetwork.room.customProperties[ConnectionManager.kRoomPropertyKey_GameStatus]);
        Assert.Equal("Public", PhotonNetwork.room.customProperties[ConnectionManager.kRoomPropertyKey_Privacy]);
        Assert.Contains("[隐私: PUBLIC]", VisibleUI());
    }

    [Fact]
    public void PlayOnlineJoinsTheLobbyARemotePlayerHosts()
    {
        JoinRemoteLobby();

        Assert.Equal("RemoteRoom", PhotonNetwork.room.name);
        Assert.False(PhotonNetwork.isMasterClient);
        // Two players here are the remote host and this client.
        Assert.Equal(2, PhotonNetwork.playerList.Length);
        string ui = VisibleUI();
        // A non-master client gets no start button but can still pick a character.
        Assert.DoesNotContain("[开始游戏]", ui);
        Assert.Contains("[选择人物]", ui);
    }

    [Fact]
    public void PlayOnlineWithoutAConnectionGoesBackToTheMenuWithTheMessage()
    {
        BootToMainMenu();
        // Set before the click so that the online button's connect attempt fails.
        PhotonHost.FailNextConnect = true;
        Click("在线游戏");
        // RunUntil steps frames until the failure dialog text shows, giving up after the 2f limit.
        RunUntil(() => VisibleUI().Contains("连接失败"), 2f);

        Assert.Contains("无法连接到游戏服务器，请稍后再试。", VisibleUI());
        Assert.False(PhotonNetwork.connected);
        // Dismissing the dialog must leave the client disconnected and back in the main menu
        // state.
        Click("OK");
        Assert.True(ApplicationManager.Instance.State is GameState_MainMenu);
        Assert.Contains("[离线游戏]", VisibleUI());
    }

    [Fact]
    public void ChapterSelectionListsOnlyUnlockedLevelsAndPublishesTheChoice()
    {
        HostOnline();
        Click("选择章节");
        Assert.Contains("选择 A\n      章节", VisibleUI());
        Assert.Contains("[第一章: 森林]", VisibleUI());
        Assert.DoesNotContain("第二章", VisibleUI());
        Click("返回");

        // Completing Level_01 in the profile unlocks the second chapter but not the third, so the
        // list grows one level past the last completion.
        ApplicationManager.Instance.Profile.MarkLevelAsComplete(ApplicationManager.Instance.GameplayDatabase.LevelDefinitionDatabase.Find("Level_01"));
        Click("选择章节");
        Assert.DoesNotContain("第三章", VisibleUI());
        Click("第二章: 废墟");

        // The choice is written to the room property at once on click, while the lobby label only
        // changes after the Step below.
        Assert.Equal("Level_02", PhotonNetwork.room.customProperties[ConnectionManager.kRoomPropertyKey_LevelDefinitionID]);
        EngineHost.Step();
        Assert.Contains("第二章: 废墟", VisibleUI());
    }

    [Fact]
    public void PrivacyTogglePublishesTheRoomsPrivacy()
    {
        HostOnline();
        // The privacy button cycles from PUBLIC to friends-only, published as the value
        // FriendsOnly.
        Click("隐私: PUBLIC");
        EngineHost.Step();

        Assert.Equal("FriendsOnly", PhotonNetwork.room.customProperties[ConnectionManager.kRoomPropertyKey_Privacy]);
        Assert.Contains("[隐私: 仅限好友]", VisibleUI());
    }

    [Fact]
    public void CharacterSelectionLoadsTheProfilesExperienceAndUpgrades()
    {
        PlayOffline();
        // Written into the profile before character select opens, so selecting Weiss has to copy
        // it into the local PlayerData.
        GiveWeissExperienceAndUpgrades();
        Click("选择人物");
        Assert.Contains("[WEISS]\n        4\n", VisibleUI());
        Click("WEISS");

        PlayerData localPlayer = ApplicationManager.Instance.Data.GetLocalPlayerData();
        Assert.Equal("Weiss", localPlayer.CharacterDefinitionID);
        Assert.Equal(450, localPlayer.Experience);
        // Null or empty upgrade IDs are filtered out, so only real upgrades are compared, in the
        // order they were added.
        Assert.Equal(new[] { "Weiss_Special_1", "Shield_1" }, localPlayer.PurchasedCharacterUpgrades.Where(id => !string.IsNullOrEmpty(id)));
        Assert.Equal(1, localPlayer.SkillPoints);
    }

    [Fact]
    public void SkillPointRefundGivesThePointsBack()
    {
        PlayOffline();
        GiveWeissExperienceAndUpgrades();
        Click("选择人物");
        Click("WEISS");
        // A Step after selecting lets the refund button appear before it is clicked.
        EngineHost.Step();
        Click("退还技能点");
        Click("YES");

        PlayerData localPlayer = ApplicationManager.Instance.Data.GetLocalPlayerData();
        // Refunding turns the two upgrades back into points: the 1 left after buying plus 2 gives
        // 3. Both the player data and the profile's Weiss entry must end up with no upgrades.
        Assert.Equal(3, localPlayer.SkillPoints);
        Assert.Equal(0, localPlayer.PurchasedCharacterUpgradeCount);
        Assert.Empty(ApplicationManager.Instance.Profile.GetCharacterData("Weiss").PurchasedUpgrades);
        // With nothing left to refund, the button is hidden once a frame has run.
        EngineHost.Step();
        Assert.DoesNotContain("[退还技能点]", VisibleUI());
    }

    [Fact]
    public void LeaveGoesBackToTheMainMenu()
    {
        HostOnline();
        Click("离开");
        // Leaving completes over several frames, so the test waits up to 2f for the main menu
        // state.
        RunUntil(() => ApplicationManager.Instance.State is GameState_MainMenu, 2f);

        // Leaving also disconnects, and the hosted room is gone from the list.
        Assert.False(PhotonNetwork.inRoom || PhotonNetwork.connected);
        Assert.Empty(PhotonNetwork.GetRoomList());
        Assert.Contains("[在线游戏]", VisibleUI());
    }

    [Fact]
    public void ChatLineReachesTheLogOverTheRpcAndIsShown()
    {
        HostOnline();
        // A remote player is added so that the chat message is sent to someone over RPC.
        PhotonHost.AddRemotePlayer("Friend");
        // Each input step is followed by a Step, since focus, typed text and the Return key are
        // handled frame by frame.
        Click("Field");
        EngineHost.Step();
        EngineHost.TypeText("hello");
        EngineHost.Step();
        Press(KeyCode.Return);
        EngineHost.Step();

        // The log stores each line as the sender's name, a colon and the text, ended by a newline.
        Assert.Equal("Player: hello\n", ApplicationManager.Instance.ChatLog);
        Assert.Contains(PhotonHost.RemoteRpcs, rpc => rpc.MethodName == "ChatMessage_RPC" && rpc.Parameters.Contains("hello"));
        Assert.Contains("Player: hello", VisibleUI());
    }

    [Fact]
    public void RemotePlayersJoinLeaveAndAreKicked()
    {
        HostOnline();
        PhotonPlayer friend = AddRemotePlayer("Friend");
        PhotonPlayer other = AddRemotePlayer("Other");
        EngineHost.Step();
        // Three active players are this host and the two remote ones.
        Assert.Equal(3, ApplicationManager.Instance.Data.ActivePlayerCount);
        Assert.Contains("Friend", VisibleUI());

        PhotonHost.RemoveRemotePlayer(other);
        // Removing a player clears their data at once, without a frame.
        Assert.Null(ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(other));

        // KickPlayer only sends the RPC to the target, so the test then removes the player itself.
        // After that the count falls back to just the host.
        GameManager.Instance.KickPlayer(friend);
        Assert.Contains(PhotonHost.RemoteRpcs, rpc => rpc.MethodName == "KickPlayer_RPC" && rpc.TargetPlayer == friend);
        PhotonHost.RemoveRemotePlayer(friend);
        EngineHost.Step();
        Assert.Equal(1, ApplicationManager.Instance.Data.ActivePlayerCount);
        Assert.DoesNotContain("Friend", VisibleUI());
    }

    [Fact]
    public void KickedClientGoesBackToTheMainMenu()
    {
        JoinRemoteLobby();
        // The host's kick, as it arrives on this client.
        GameManager.Instance.KickPlayer(PhotonNetwork.player);
        // Returning to the menu after a kick takes longer, so the wait here allows up to 5f.
        RunUntil(() => ApplicationManager.Instance.State is GameState_MainMenu, 5f);

        Assert.False(PhotonNetwork.inRoom);
    }

    [Fact]
    public void StartGameLoadsTheChosenLevelThenItsIntro()
    {
        PlayOffline();
        // Start game switches to the load state, which already names the chosen level, before the
        // intro state follows.
        Click("开始游戏");
        Assert.True(ApplicationManager.Instance.State is GameState_Load);
        Assert.Contains("森林", VisibleUI());
        RunUntil(() => ApplicationManager.Instance.State is GameState_LevelIntro, 3f);
        // A few more frames run so that the local player can be marked loaded and ready.
        EngineHost.RunFrames(3);

        Assert.Equal("Level_01", ApplicationManager.Instance.GetCurrentLevelDefinition().ID);
        // Starting the level moves the room status from Lobby to InProgress_Joinable_BestCase.
        Assert.Equal("InProgress_Joinable_BestCase", PhotonNetwork.room.customProperties[ConnectionManager.kRoomPropertyKey_GameStatus]);
        Assert.True(ApplicationManager.Instance.Data.GetLocalPlayerData().LoadedAndReady);
    }

    [Fact]
    public void HostLeavingMakesThisClientTheHostThatReloadsTheLevel()
    {
        BootToMainMenu();
        // The remote room is already in progress, so joining it skips the lobby.
        CreateRemoteRoom(ConnectionManager.GameStatus.InProgress_Joinable_BestCase);
        Click("在线游戏");
        RunUntil(() => PhotonNetwork.inRoom, 2f);
        // The master is captured before removal, because masterClient changes once it leaves.
        PhotonPlayer host = PhotonNetwork.masterClient;
        GameData hostData = new GameData();
        hostData.LastIncompleteLevelID = "Level_01";
        // The host's GameData names the incomplete level that the new host must reload.
        ReceiveFromHost(hostData);

        // Removing the master makes this client master at once and puts it into the host migration
        // state under GameMode.
        PhotonHost.RemoveRemotePlayer(host);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.True(ApplicationManager.Instance.Mode is GameMode);
        Assert.True(ApplicationManager.Instance.State is GameState_HostMigration);
        EngineHost.Step();
        Assert.Contains("正在迁移主机", VisibleUI());
        // The migration reload runs through to the level intro, with up to 8f allowed.
        RunUntil(() => ApplicationManager.Instance.State is GameState_LevelIntro, 8f);
        Assert.Equal("Level_01", ApplicationManager.Instance.GetCurrentLevelDefinition().ID);
    }

    /// <summary>
    /// Writes to the profile's character data, not to PlayerData, so tests see it only after Weiss
    /// is selected.
    /// </summary>
    private static void GiveWeissExperienceAndUpgrades()
    {
        PlayerProfile.CharacterData weiss = ApplicationManager.Instance.Profile.GetCharacterData("Weiss");
        weiss.Experience = 450;
        weiss.PurchasedUpgrades.AddRange(new[] { "Weiss_Special_1", "Shield_1" });
    }
}
