/*
 * Plays the music track named in the application data and keeps mixer volumes in step with the
 * player's settings. Each frame, Update compares the wanted track ID with the primary TrackPlayer.
 * When they differ, it starts a new player through AddNewTrack and stops the old one, with or
 * without a fade. It then advances every player and drops the ones flagged for clean-up. Each
 * TrackPlayer owns its own AudioSource on this object, so an outgoing track can fade while the
 * next one starts, and the snapshot methods switch the mixer between its normal and in-game UI
 * states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Roost;
using Debug = Roost.Debug;

[PersistantSingleton]
public class MusicManager : Singleton_MonoBehaviour<MusicManager>
{
    [Header("Mixer Snapshots")]
    [SerializeField] private AudioMixerSnapshot m_snapshotNormal;
    [SerializeField] private AudioMixerSnapshot m_snapshotInGameUI;

    [Header("Mixer Groups")]
    [SerializeField] private AudioMixer m_masterMixer;
    [SerializeField] private AudioMixerGroup m_musicMixerGroup;

    /// <summary>
    /// Length of a track's fade-out: FadeOut lowers the volume multiplier from 1 to 0 over this
    /// many seconds.
    /// </summary>
    private const float kFadeTimeSeconds = 2.0f;
    public const int kInvalidDuckID = -1;
    /// <summary>
    /// Names of mixer parameters written every frame in Update; each has to match a parameter
    /// exposed on m_masterMixer.
    /// </summary>
    private const string kVoice2dVolumeKey = "volumeVoice2d";
    private const string kVoice3dVolumeKey = "volumeVoice3d";
    private const string kSFXVolumeKey = "volumeSFX";
    private const string kAmbientVolumeKey = "volumeAmbient";
    private const string kEnvReverbVolumeKey = "volumeEnvReverb";
    private const string kCutsceneVolumeKey = "volumeCutscene";
    private const string kUIVolumeKey = "volumeUI";
    private const string kInGameUIVolumeKey = "volumeInGameUI";
    private const string kMusicVolumeKey = "volumeMusic";

    //List of tracks to play
    private List<TrackPlayer> m_currentTracks = new List<TrackPlayer>();
    //This is the current "primary" track.
    private TrackPlayer m_primaryTrack = null;

    private void Awake()
    {
        InitializeSingletonInstance(this);
    }
    
    private void Update()
    {
        string _primaryMusicTrackID = ApplicationManager.Instance.Data.MusicTrackID;

        if (m_primaryTrack != null)
        {
            //Primary track is active
            if (String.Compare(m_primaryTrack.TrackID, _primaryMusicTrackID) != 0)
            {
                //Primary track has changed
                //old track stops, new track plays
                MusicTrack _primaryMusicTrack = GameManager.Instance.GameplayDatabase.MusicDatabase.Find(_primaryMusicTrackID);
                if (_primaryMusicTrack != null)
                {
                    //play new track
                    m_primaryTrack.Stop(_primaryMusicTrack.Crossfade);
                    m_primaryTrack = AddNewTrack(_primaryMusicTrack);
                }
                else
                {
                    //no new track
                    m_primaryTrack.Stop(true);
                    m_primaryTrack = null;
                }
            }
        }
        else
        {
            // An ID that isn't found leaves nothing playing, and the lookup repeats on the next
            // frame.
            if (!String.IsNullOrEmpty(_primaryMusicTrackID))
            {
                Debug.Assert(m_primaryTrack == null);
                MusicTrack _primaryMusicTrack = GameManager.Instance.GameplayDatabase.MusicDatabase.Find(_primaryMusicTrackID);
                if (_primaryMusicTrack != null)
                {
                    m_primaryTrack = AddNewTrack(_primaryMusicTrack);
                }
            }
        }

        // CleanUp runs inside the loop, but removal waits for RemoveAll, since changing a List
        // during foreach throws.
        foreach (var currentTrack in m_currentTracks)
        {
            Debug.Assert(currentTrack != null);
            currentTrack.Update();
            if (currentTrack.ShouldCleanUp)
            {
                currentTrack.CleanUp();
            }
        }

        m_currentTracks.RemoveAll((TrackPlayer trackPlayer) => trackPlayer.ShouldCleanUp);

        // Keeps m_primaryTrack from pointing at a player that has just been removed from the list.
        if (m_primaryTrack != null && m_primaryTrack.ShouldCleanUp)
        {
            m_primaryTrack = null;
        }

        if (m_masterMixer != null)
        {
            // Volumes are pushed every frame, so a settings change applies on the next frame. Both
            // voice parameters share VoiceVolume, six parameters share SFXVolume, and a setting of
            // 0 or below gives -80 instead of the bottom of the range.
            m_masterMixer.SetFloat(kVoice2dVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.VoiceVolume, GlobalSettings.MinVoicedB, GlobalSettings.MaxVoicedB, -80.0f));
            m_masterMixer.SetFloat(kVoice3dVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.VoiceVolume, GlobalSettings.MinVoicedB, GlobalSettings.MaxVoicedB, -80.0f));
            
            m_masterMixer.SetFloat(kSFXVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80.0f));
            m_masterMixer.SetFloat(kUIVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80.0f));
            m_masterMixer.SetFloat(kInGameUIVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80.0f));
            m_masterMixer.SetFloat(kAmbientVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80.0f));
            m_masterMixer.SetFloat(kEnvReverbVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80.0f));
            m_masterMixer.SetFloat(kCutsceneVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.SFXVolume, GlobalSettings.MinSFXdB, GlobalSettings.MaxSFXdB, -80.0f));

            m_masterMixer.SetFloat(kMusicVolumeKey, TransformVolume_dB(ApplicationManager.Instance.Profile.Settings.MusicVolume, GlobalSettings.MinMusicdB, GlobalSettings.MaxMusicdB, -80.0f));
        }
    }

    /// <summary>
    /// Maps a 0..1 setting into decibels: 0 or below returns absoluteZero, otherwise Mathf.Lerp,
    /// which clamps t; with min -30 and max 0, a t of 0.5 gives -15.
    /// </summary>
    private float TransformVolume_dB(float t, float min, float max, float absoluteZero)
    {
        if (t <= 0f)
        {
            return absoluteZero;
        }
        else
        {
            return Mathf.Lerp(min, max, t);
        }
    }

    private TrackPlayer AddNewTrack(MusicTrack musicTrack)
    {
        Debug.Assert(musicTrack != null);
        // Each track gets its own AudioSource on this object, routed to the music group, so two
        // tracks can sound together during a crossfade; TrackPlayer.CleanUp destroys it.
        var source = this.gameObject.AddComponent<AudioSource>();

        Debug.Assert(source != null);
        source.outputAudioMixerGroup = m_musicMixerGroup;

        var trackPlayer = new TrackPlayer(source, musicTrack);
        m_currentTracks.Add(trackPlayer);
        return trackPlayer;
    }

    public void TransitionToNormalSnapshot()
    {
        if (m_snapshotNormal != null)
        {
            // Blends to the snapshot over 0.1 seconds; an unassigned snapshot leaves the mixer as
            // it is.
            m_snapshotNormal.TransitionTo(0.1f);
        }
    }

    public void TransitionToInGameUISnapshot()
    {
        if (m_snapshotInGameUI != null)
        {
            m_snapshotInGameUI.TransitionTo(0.1f);
        }
    }

    /// <summary>
    /// Plays one MusicTrack on its own source: an optional intro, then the main clip, scaled by a
    /// fade multiplier that FadeOut lowers. ShouldCleanUp tells MusicManager to call CleanUp and
    /// drop the player.
    /// </summary>
    public class TrackPlayer
    {
        private AudioSource m_audioSource;
        private MusicTrack m_musicTrack;
        private CoroutineKeeper m_coroutineKeeper;

        private float m_fadeOutVolume = 1.0f;

        public TrackPlayer(AudioSource audioSource, MusicTrack track)
        {
            ShouldCleanUp = false;
            m_audioSource = audioSource;
            m_musicTrack = track;
            // TrackPlayer is a plain class and cannot run coroutines itself, so it starts them on
            // a keeper that CleanUp releases.
            m_coroutineKeeper = CoroutineKeeper.Create();

            Debug.Assert(m_audioSource != null);
            Debug.Assert(m_musicTrack != null);

            m_coroutineKeeper.StartCoroutine(PlayTrack());
        }
        public bool ShouldCleanUp { get; private set; }
        public string TrackID { get { return m_musicTrack.ID; } }

        public void Update()
        {
            // Runs every frame, so both the fade and the track's own Volume reach the source; a
            // track volume of 0.8 at fade 0.5 gives 0.4.
            m_audioSource.volume = m_fadeOutVolume * m_musicTrack.Volume;
        }

        /// <summary>
        /// A fade keeps the track playing until FadeOut finishes and sets ShouldCleanUp; without
        /// one, the track is flagged at once.
        /// </summary>
        public void Stop(bool fadeOut)
        {
            if (fadeOut)
            {
                m_coroutineKeeper.StartCoroutine(FadeOut());
            }
            else
            {
                ShouldCleanUp = true;
            }
        }

        private IEnumerator PlayTrack()
        {
            if (m_musicTrack.IntroClip != null)
            {
                m_audioSource.clip = m_musicTrack.IntroClip;
                m_audioSource.Play();
                // Waits the intro's length before swapping to the main clip, so the intro plays
                // through once.
                yield return new WaitForSeconds(m_musicTrack.IntroClip.length);
            }

            // Looping applies only to the main clip; a non-looping main clip that ends does not
            // flag the player for clean-up.
            m_audioSource.loop = m_musicTrack.Looping;
            m_audioSource.clip = m_musicTrack.MainClip;
            m_audioSource.Play();
        }

        private IEnumerator FadeOut()
        {
            var fadeoutTimer = new Timer(kFadeTimeSeconds);
            while (!fadeoutTimer.HasElapsed)
            {
                // A quarter of the way through the fade the multiplier is 0.75, which Update turns
                // into the source volume.
                m_fadeOutVolume = 1.0f - fadeoutTimer.Progress01;
                yield return new WaitForEndOfFrame();
            }

            ShouldCleanUp = true;
        }

        public void CleanUp()
        {
            Debug.Assert(m_audioSource != null);
            Debug.Assert(m_coroutineKeeper != null);

            // Disabling silences the source at once, since Destroy only takes effect at the end of
            // the frame.
            m_audioSource.enabled = false;
            UnityEngine.Object.Destroy(m_audioSource);
            m_audioSource = null;
            m_coroutineKeeper.Release();
            m_coroutineKeeper = null;
        }
    }
}
