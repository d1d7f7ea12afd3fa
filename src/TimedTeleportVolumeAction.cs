/*
 * Runs a server-driven countdown and then teleports every player still outside a tracking volume
 * to a target transform. The server coroutine ticks the countdown down and stops early once all
 * players are inside. It then sends an RPC that each peer runs against its own local player. The
 * countdown value and its visibility flag are synced to clients through the serialize callback.
 * Each peer's Update drives the POI marker from those values.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class TimedTeleportVolumeAction : TriggeredAction
{
    [SerializeField]
    private PhotonView m_photonView;

    [SerializeField]
    private PlayerTrackingVolume m_volume;

    [SerializeField]
    private Transform m_teleportTransform;

    [SerializeField]
    private POITarget m_poiTarget;

    private bool m_showCountdown;

    /// <summary>
    /// Written only by the server coroutine; clients receive it through OnPhotonSerializeView.
    /// </summary>
    private float m_timeRemainingSeconds;

    [SerializeField]
    private float m_waitTimeSeconds = 10f;

    [SerializeField]
    private bool m_doCameraFade = true;

    private void Awake()
    {
        m_timeRemainingSeconds = m_waitTimeSeconds;
        
        if (m_photonView == null)
        {
            m_photonView = GetComponent<PhotonView>();
        }
        
        Roost.Debug.Assert(m_photonView != null);
        Roost.Util.SetupPhotonView(this, m_photonView, ViewSynchronization.Unreliable);

        Roost.Debug.Assert(m_volume != null);
        Roost.Debug.Assert(m_teleportTransform != null);
        Roost.Debug.Assert(m_poiTarget != null);
    }

    private void Update()
    {
        if (m_poiTarget != null)
        {
            // The marker shows only to a local player outside the volume. A null local player
            // counts as outside.
            m_poiTarget.Show = (m_showCountdown && (m_volume.IsPlayerInsideVolume(GameManager.Instance.LocalPlayer) == false));
            // The label is rounded up, so 3.2 seconds remaining displays as 4.
            m_poiTarget.Label = Mathf.CeilToInt(m_timeRemainingSeconds).ToString();
        }
    }

    protected override void OnActivated()
    {
        StartCoroutine(WaitThenTeleportPlayers_Coroutine());
    }

    private IEnumerator WaitThenTeleportPlayers_Coroutine()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        m_showCountdown = true;
        m_timeRemainingSeconds = m_waitTimeSeconds;
        while (m_timeRemainingSeconds > 0.0f)
        {
            // Checked before each frame, so the wait ends as soon as everyone is inside.
            if (m_volume.AreAllPlayersInsideVolume())
            {
                break;
            }

            yield return new WaitForEndOfFrame();

            // The deduction comes after the yield, so the first frame's time is taken off only on
            // the second pass.
            m_timeRemainingSeconds -= Time.deltaTime;
        }

        m_showCountdown = false;
        // Zeroing the timer makes the last synced label read 0.
        m_timeRemainingSeconds = 0.0f;

        // PhotonTargets.All includes the server itself, so its local player is handled too.
        m_photonView.RPC("TeleportLocalPlayer_RPC", PhotonTargets.All);

        Complete();
    }

    [PunRPC]
    private void TeleportLocalPlayer_RPC()
    {
        // Each peer checks only its own local player, using its own view of the volume.
        if (GameManager.Instance.LocalPlayer != null &&
            m_volume.IsPlayerInsideVolume(GameManager.Instance.LocalPlayer) == false)
        {
            GameManager.Instance.LocalPlayer.Teleport(m_teleportTransform, m_doCameraFade);
        }
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_showCountdown);
            stream.SendNext(m_timeRemainingSeconds);
        }
        else
        {
            m_showCountdown = (bool)stream.ReceiveNext();
            m_timeRemainingSeconds = (float)stream.ReceiveNext();
        }
    }
}
