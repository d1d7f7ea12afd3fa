/*
 * The server stamps a start time from PhotonNetwork.time when the action fires or is reactivated,
 * and OnPhotonSerializeView carries that stamp to clients. Every peer's Update notices a stamp it
 * has not yet consumed and samples the clip at the point matching the network time elapsed since
 * that stamp, so a peer that receives it late joins the clip part way through.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class AnimationAction : TriggeredAction
{
    void Awake()
    {
        var pv = GetComponent<PhotonView>();
        Roost.Debug.Assert(pv != null);
        if (pv != null)
        {
            Roost.Util.SetupPhotonView(this, pv, ViewSynchronization.Unreliable);
        }
    }

    protected override void OnActivated()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);
        PlayAnimation();
        Complete();
    }

    /// <summary>
    /// Base handling runs first, then the clip replays without calling Complete again.
    /// </summary>
    protected override void OnReactivated(PlayerCharacter activator)
    {
        base.OnReactivated(activator);
        PlayAnimation();
    }

    void PlayAnimation()
    {
        m_serverLastNetworkStartTime = PhotonNetwork.time;
    }

    void Update()
    {
        Roost.Debug.Assert(m_animation != null);

        // Both times start at 0.0, so nothing plays until the server sets a stamp; a stamp still
        // ahead of this peer's network clock waits until the clock reaches it.
        var clientPlayStart = m_serverLastNetworkStartTime <= PhotonNetwork.time &&
                            m_lastConsumedNetworkStartTime != m_serverLastNetworkStartTime;

        if (clientPlayStart)
        {
            var serverClipStartTime = m_serverLastNetworkStartTime;
            var clipTotalTime = m_animation.clip.length;
            var serverClipEndTime = serverClipStartTime + clipTotalTime;

            var normalizedTimeForCurrentTime = Roost.Util.MapToRange01((float)PhotonNetwork.time, (float)serverClipStartTime, (float)serverClipEndTime);
            m_animation[m_animation.clip.name].normalizedTime = normalizedTimeForCurrentTime;
            m_animation[m_animation.clip.name].enabled = true;
            m_animation[m_animation.clip.name].weight = 1;
            m_animation.Sample();

            // Recording the consumed stamp makes each start play only once per peer.
            m_lastConsumedNetworkStartTime = m_serverLastNetworkStartTime;
        }
    }

    [SerializeField]
    private UnityEngine.Animation m_animation;
    private double m_lastConsumedNetworkStartTime = 0.0;
    private double m_serverLastNetworkStartTime = 0.0;

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_serverLastNetworkStartTime);
        }
        else
        {
            m_serverLastNetworkStartTime = (double)stream.ReceiveNext();
        }
    }
}
