/*
 * Debug overlay that shows watermark and version text from GlobalSettings and, each frame, the
 * connection and Photon room state. Awake switches the whole object off when
 * GlobalSettings.DebugUI is false, which also stops Update from running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using Roost;
using Debug = Roost.Debug;

public class DebugUI:MonoBehaviour
{
	[SerializeField] Text Watermark;
	[SerializeField] Text Version;
	[SerializeField] Text AdditionalInfo;

	void Awake ()
	{
		Debug.Assert (Watermark != null);
		Debug.Assert (Version != null);
		Debug.Assert (AdditionalInfo != null);

		this.Watermark.text = GlobalSettings.WatermarkMessage;
		this.Watermark.gameObject.SetActive (GlobalSettings.ShowWatermark);
		this.Version.text = GlobalSettings.Version;

		if (GlobalSettings.DebugUI == false) {
			this.gameObject.SetActive (false);
		}
	}

	void Update ()
	{
		// The overlay text is rebuilt from scratch every frame.
		StringBuilder sb = new StringBuilder ();

		// Connection Status
		sb.AppendLine (string.Format ("光子：{0}{1}", (ConnectionManager.Instance.Connected ? "Connected" : "Disconnected"), (ConnectionManager.Instance.Ready ? ", Ready" : string.Empty)));

		// Server is tested first, so a manager reporting both roles is shown as server.
		if (ConnectionManager.Instance.IsServer) {
			sb.AppendLine ("Room Status: Server");
		} else if (ConnectionManager.Instance.IsClient) {
			sb.AppendLine ("Room Status: Client");
		} else {
			sb.AppendLine ("Not in room");
		}
		// Room properties are read only while PhotonNetwork reports being in a room.
		if (PhotonNetwork.inRoom) {
			sb.AppendLine (string.Format ("隐私: {0}", ConnectionManager.Instance.GetCustomRoomProperty ("privacy")));
			sb.AppendLine (string.Format ("状态: {0}", ConnectionManager.Instance.GetCustomRoomProperty ("game_status")));
		}

		// Update the overlay
		AdditionalInfo.text = sb.ToString ();
	}
}
