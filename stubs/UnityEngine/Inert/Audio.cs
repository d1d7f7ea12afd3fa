// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (engine not present): no sound;
// a source reports playing for its clip's length (unscaled time) after Play, or until Stop if it loops.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;

        private bool m_playing;
        // Time.unscaledTime at which the clip starts (after any delay).
        private float m_startTime;

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        /// <summary>True from Play (or PlayDelayed) until the clip's end, or until Stop when looping.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_audioClip == null || !isActiveAndEnabled)
                {
                    return false;
                }
                if (!m_Loop && Time.unscaledTime - m_startTime >= m_audioClip.length)
                {
                    m_playing = false;
                }
                return m_playing;
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            m_playing = true;
            m_startTime = Time.unscaledTime + delay;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }

    public class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Channels = 1;
        [SerializeField] private int m_Frequency = 44100;

        /// <summary>Seconds: samples / frequency.</summary>
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }

        /// <summary>A silent clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            return clip;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
