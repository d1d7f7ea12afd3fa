// Stand-in for UnityEngine's legacy Animation, AnimationState, AnimationClip and AnimationEvent (engine
// not present): no pose is computed; states keep their time, weight, speed and layer, and a played
// state runs for its clip's length (scaled time) then stops. Animation events are stored, never fired.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        [SerializeField] private AnimationClip m_Animation;
        [SerializeField] private List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField] private List<string> m_ClipNames = new List<string>();
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;

        [NonSerialized] private Dictionary<string, AnimationState> m_states;

        /// <summary>The default clip.</summary>
        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        /// <summary>
        /// The state of that name, made on demand: its clip is the one added under that name, else the
        /// default clip if it has that name, else the last clip EngineHost.CreateClip made with that name,
        /// else a new empty clip.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                if (m_states == null)
                {
                    m_states = new Dictionary<string, AnimationState>();
                }
                AnimationState state;
                if (!m_states.TryGetValue(name, out state))
                {
                    AnimationClip stateClip = GetClip(name) ?? EngineHost.FindClip(name);
                    if (stateClip == null)
                    {
                        stateClip = new AnimationClip();
                        stateClip.name = name;
                    }
                    state = new AnimationState(this, name, stateClip);
                    m_states.Add(name, state);
                }
                return state;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (m_states != null)
                {
                    foreach (AnimationState state in m_states.Values)
                    {
                        if (state.enabled)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state;
            return m_states != null && m_states.TryGetValue(name, out state) && state.enabled;
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        /// <summary>Stops the other states of its layer; a state already playing keeps its time.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            StopLayer(state);
            state.weight = 1f;
            state.enabled = true;
            return true;
        }

        /// <summary>Played at once, without the fade.</summary>
        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            Play(animation);
        }

        /// <summary>Sets the weight at once, without the fade; other states keep playing.</summary>
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState state = this[animation];
            state.weight = targetWeight;
            state.enabled = true;
        }

        public void Stop()
        {
            if (m_states != null)
            {
                foreach (AnimationState state in m_states.Values)
                {
                    state.Stop();
                }
            }
        }

        public void Stop(string name)
        {
            AnimationState state;
            if (m_states != null && m_states.TryGetValue(name, out state))
            {
                state.Stop();
            }
        }

        public void Sample()
        {
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (m_states != null)
            {
                m_states.Remove(newName);
            }
            int index = m_ClipNames.IndexOf(newName);
            if (index >= 0)
            {
                m_Clips[index] = clip;
            }
            else
            {
                m_ClipNames.Add(newName);
                m_Clips.Add(clip);
            }
        }

        /// <summary>The clip added under that name, or the default clip if it has that name; else null.</summary>
        public AnimationClip GetClip(string name)
        {
            int index = m_ClipNames.IndexOf(name);
            if (index >= 0)
            {
                return m_Clips[index];
            }
            return m_Animation != null && m_Animation.name == name ? m_Animation : null;
        }

        private void StopLayer(AnimationState playing)
        {
            foreach (AnimationState state in m_states.Values)
            {
                if (state != playing && state.layer == playing.layer)
                {
                    state.Stop();
                }
            }
        }
    }

    public class AnimationState
    {
        private readonly Animation m_animation;
        private readonly string m_name;
        private readonly AnimationClip m_clip;
        private bool m_enabled;
        private float m_weight;
        private float m_speed = 1f;
        private float m_time;
        // Time.time when m_time was last brought up to date.
        private float m_stamp;
        private WrapMode m_wrapMode;

        internal AnimationState(Animation animation, string name, AnimationClip clip)
        {
            m_animation = animation;
            m_name = name;
            m_clip = clip;
            m_wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : animation.wrapMode;
        }

        public string name { get { return m_name; } }
        public AnimationClip clip { get { return m_clip; } }
        public float length { get { return m_clip.length; } }
        public int layer { get; set; }
        public WrapMode wrapMode { get { return m_wrapMode; } set { m_wrapMode = value; } }
        public float speed { get { Advance(); return m_speed; } set { Advance(); m_speed = value; } }
        public float weight { get { Advance(); return m_weight; } set { Advance(); m_weight = value; } }
        public bool enabled { get { Advance(); return m_enabled; } set { Advance(); m_enabled = value; } }
        public float time { get { Advance(); return m_time; } set { Advance(); m_time = value; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        public void AddMixingTransform(Transform mix, bool recursive = true)
        {
        }

        internal void Stop()
        {
            m_enabled = false;
            m_weight = 0f;
            m_time = 0f;
        }

        /// <summary>Runs the clock since the last look; a non-looping state stops at its clip's end.</summary>
        private void Advance()
        {
            float now = Time.time;
            if (m_enabled && m_animation != null && m_animation.enabled)
            {
                m_time += (now - m_stamp) * m_speed;
                bool holds = m_wrapMode == WrapMode.Loop || m_wrapMode == WrapMode.PingPong || m_wrapMode == WrapMode.ClampForever;
                if (!holds && (m_time >= length || m_time < 0f))
                {
                    Stop();
                }
            }
            m_stamp = now;
        }
    }

    public class AnimationClip : Object
    {
        [SerializeField] internal float m_Length;
        [SerializeField] private bool m_Legacy = true;
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] private List<AnimationEvent> m_Events = new List<AnimationEvent>();

        /// <summary>Seconds; art sets it (here EngineHost.CreateClip).</summary>
        public float length { get { return m_Length; } }
        public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public AnimationEvent[] events { get { return m_Events.ToArray(); } set { m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); } }

        /// <summary>Stored only: the stand-in never calls functionName.</summary>
        public void AddEvent(AnimationEvent evt)
        {
            m_Events.Add(evt);
        }
    }

    [Serializable]
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; }
    }

    public static partial class EngineHost
    {
        // The last clip made under each name, so an Animation can find a clip it was never given.
        private static readonly Dictionary<string, AnimationClip> s_clips = new Dictionary<string, AnimationClip>();

        /// <summary>A placeholder legacy clip of a given length, as art would provide.</summary>
        public static AnimationClip CreateClip(string name, float length)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.m_Length = length;
            s_clips[name] = clip;
            return clip;
        }

        internal static AnimationClip FindClip(string name)
        {
            AnimationClip clip;
            return s_clips.TryGetValue(name, out clip) && clip != null ? clip : null;
        }
    }
}
