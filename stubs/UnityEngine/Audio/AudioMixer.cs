// Stand-in for UnityEngine.Audio's AudioMixer, AudioMixerGroup and AudioMixerSnapshot (engine not
// present): a mixer stores the float parameters set on it; snapshots and groups are plain assets.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_floats[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        /// <summary>No sound, so nothing to blend.</summary>
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
