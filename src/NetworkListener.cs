/// <summary>
/// Passes Photon's connection and room callbacks on as events, so ConnectionManager's coroutines can
/// wait for the outcome of a connect, create or join. ConnectionManager adds it to its own object.
/// </summary>
public class NetworkListener : Photon.PunBehaviour
{
	public delegate void ConnectionEvent(string message);

	public event ConnectionEvent event_ConnectedToNetwork;
	public event ConnectionEvent event_FailedToConnect;
	public event ConnectionEvent event_CreatedRoom;
	public event ConnectionEvent event_JoinedRoom;
	public event ConnectionEvent event_CreateRoomFailed;
	public event ConnectionEvent event_JoinRoomFailed;

	// Photon callbacks

	public override void OnConnectedToMaster()
	{
		Raise(event_ConnectedToNetwork, "Connected to master server");
	}

	/// <summary>
	/// With the lobby joined automatically, this comes instead of OnConnectedToMaster.
	/// </summary>
	public override void OnJoinedLobby()
	{
		Raise(event_ConnectedToNetwork, "Joined lobby");
	}

	public override void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		Raise(event_FailedToConnect, cause.ToString());
	}

	public override void OnCreatedRoom()
	{
		Raise(event_CreatedRoom, "Created room");
	}

	public override void OnJoinedRoom()
	{
		Raise(event_JoinedRoom, "Joined room");
	}

	public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		Raise(event_CreateRoomFailed, DescribeFailure(codeAndMsg));
	}

	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		Raise(event_JoinRoomFailed, DescribeFailure(codeAndMsg));
	}

	/// <summary>
	/// No room matched the random join's filter; reported as a failed join.
	/// </summary>
	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		Raise(event_JoinRoomFailed, DescribeFailure(codeAndMsg));
	}

	// Private

	private static void Raise(ConnectionEvent connectionEvent, string message)
	{
		if(connectionEvent != null)
		{
			connectionEvent(message);
		}
	}

	private static string DescribeFailure(object[] codeAndMsg)
	{
		return (codeAndMsg != null) ? string.Join(" ", codeAndMsg) : string.Empty;
	}
}
