/*
 * Boots the application and checks the global settings it read, including under a culture that
 * writes decimals with a comma. It then joins a remote lobby as a client and plays the host's
 * state-change RPC against it. In that test, host data naming both players arrives before the RPC,
 * the new state is checked at once, and frames run until loading ends.
 */
using System.Globalization;
using Xunit;

/// <summary>
/// Rules of the application core that the shell and session jobs rest on.
/// </summary>
public class AppCoreTests : GameTest
{
    [Fact]
    public void SettingsFileValuesReplaceTheBuiltInDefaults()
    {
        BootToMainMenu();

        Assert.Equal("1.0.0", GlobalSettings.Version);
        Assert.False(GlobalSettings.DebugUI);
        Assert.Equal(-10.0f, GlobalSettings.CameraDistance);
        Assert.Equal("Player", OnlineManager.GetLocalUserDisplayName());
    }

    [Fact]
    public void SettingsFileDecimalsReadTheSameOnADecimalCommaLocale()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Only the boot, where the settings are read, runs under de-DE. The finally block restores
        // the culture even if the boot throws, so later code keeps the original one.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            BootToMainMenu();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal(0.5f, GlobalSettings.MinMouseLookSensitivity);
        Assert.Equal(-10.0f, GlobalSettings.CameraDistance);
    }

    [Fact]
    public void HostsStateChangeReachesAClientByItsTypeID()
    {
        JoinRemoteLobby();
        GameData hostData = new GameData();
        // Slot 0 holds the master client's ID and slot 1 holds this client's, and both are marked
        // valid.
        hostData.Players[0].PhotonPlayerID = PhotonNetwork.masterClient.ID;
        hostData.Players[1].PhotonPlayerID = PhotonNetwork.player.ID;
        hostData.Players[0].ValidPlayer = hostData.Players[1].ValidPlayer = true;
        ReceiveFromHost(hostData);

        // What the host's ApplicationManager sends this client when its game starts.
        ApplicationManager.Instance.GetComponent<PhotonView>().RPC("ChangeClientState_RPC", PhotonNetwork.player, GameState.GetSerializationTypeID(typeof(GameState_Load)));
        // The state is already GameState_Load when the RPC call returns. Its loading then gets up
        // to two seconds of frames to finish.
        Assert.True(ApplicationManager.Instance.State is GameState_Load);
        RunUntil(() => !((GameState_Load)ApplicationManager.Instance.State).IsLoading, 2f);

        // Once loading is done, the client must have sent its readiness RPC to the master client.
        Assert.Equal("Level_01", ApplicationManager.Instance.GetCurrentLevelDefinition().ID);
        Assert.Contains(PhotonHost.RemoteRpcs, rpc => rpc.MethodName == "SignalGameLoadedAndReady_RPC" && rpc.Target == PhotonTargets.MasterClient);
    }
}
