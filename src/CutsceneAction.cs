/*
 * Starts a networked cutscene when the trigger activates. The activating peer sends an RPC,
 * buffered via the server, that carries the current Photon server time. Every peer that receives
 * the call runs a coroutine measured against that shared start time, including later joiners
 * served from the buffer. Each frame the coroutine offers a CutsceneInfo to the game state until
 * it is accepted, shortening the length by the time already elapsed. It gives up once too little
 * time remains.
 */
using Roost;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

[RequireComponent( typeof( PhotonView ) )]
public class CutsceneAction : TriggeredAction
{
    [System.Serializable]
    public class ScreenFadeData
    {
        public float FadeToBlackSeconds = 0.25f;
        public float SecondsWhileBlack = 0.15f;
        public float FadeFromBlackSeconds = 0.25f;
    };

    /// <summary>
    /// Read-only bundle handed to RegisterCutscene; LengthSeconds holds the remaining length
    /// computed by the coroutine, not the configured length.
    /// </summary>
    public class CutsceneInfo
    {
        public readonly Transform CameraTransform;
        public readonly ScreenFadeData StartFade;
        public readonly ScreenFadeData EndFade;
        public readonly float LengthSeconds;

        public CutsceneInfo( Transform cameraTransform, ScreenFadeData startFade, ScreenFadeData endFade, float lengthSeconds )
        {
            CameraTransform = cameraTransform;
            StartFade = startFade;
            EndFade = endFade;
            LengthSeconds = lengthSeconds;
        }
    }

    [SerializeField]
    Transform m_cutsceneTransform = null;

    [SerializeField]
    private float m_lengthSeconds = 10.0f;

    [SerializeField]
    private ScreenFadeData m_startFade = new ScreenFadeData();

    [SerializeField]
    private ScreenFadeData m_endFade = new ScreenFadeData();

    private PhotonView m_photonView;
    private double m_cutsceneStartTimeServerTime = 0.0;

    private void Awake()
    {
        m_photonView = GetComponent<PhotonView>();
        Debug.Assert( m_photonView != null );
    }

    protected override void OnActivated()
    {
        m_photonView.RPC( "StartCutscene_RPC", PhotonTargets.AllBufferedViaServer, new object[] { PhotonNetwork.time } );
    }

    [PunRPC]
    private void StartCutscene_RPC( double cutsceneStartServerTime )
    {
        m_cutsceneStartTimeServerTime = cutsceneStartServerTime;
        StartCoroutine( StartCutscene_Coroutine() );
    }

    private IEnumerator StartCutscene_Coroutine()
    {
        // With the default fades and a 10 s length this is 0.25 + 0.15 + 10 + 0.15 + 0.25 = 10.8 s
        // after the start time.
        float totalSequenceTime = m_startFade.FadeToBlackSeconds + m_startFade.SecondsWhileBlack + m_lengthSeconds + m_endFade.SecondsWhileBlack + m_endFade.FadeFromBlackSeconds;
        double cutsceneEndTime = m_cutsceneStartTimeServerTime + totalSequenceTime;

        while ( PhotonNetwork.time < cutsceneEndTime )
        {
            float remainingTimeSeconds = (float)(cutsceneEndTime - PhotonNetwork.time);
            float fullFadeTimeSeconds = m_startFade.FadeFromBlackSeconds + m_endFade.FadeToBlackSeconds;
            float durationTimeBeforeFadeSeconds = totalSequenceTime - m_lengthSeconds;
            // With the defaults fullFade is 0.5 and the part before the fade is 0.8, so realLength
            // is remaining minus 1.3. That gives 9.5 s at the start, and the coroutine stops once
            // remaining falls to 1.3 s or less.
            float realLengthSeconds = remainingTimeSeconds - durationTimeBeforeFadeSeconds - fullFadeTimeSeconds;

            if ( realLengthSeconds <= 0.0f )
            {
                // Too late! Pointless!
                yield break;
            }

            // Registration can be refused, so the attempt repeats each frame with a shrinking
            // length until it is accepted or time runs out.
            bool successfullyRegistered = GameManager.Instance.State.RegisterCutscene( new CutsceneInfo( m_cutsceneTransform, m_startFade, m_endFade, realLengthSeconds ) );
            if ( successfullyRegistered )
            {
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
