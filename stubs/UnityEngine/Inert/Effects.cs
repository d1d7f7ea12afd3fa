// Stand-in for UnityEngine's ParticleSystem and Light (engine not present): nothing is emitted or lit;
// the play, emission and light settings are kept for whoever reads them.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] private bool m_EmissionEnabled = true;

        // Systems play on creation (the engine's playOnAwake default) until stopped.
        [System.NonSerialized] private bool m_playing = true;

        public bool isPlaying { get { return m_playing; } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play(bool withChildren = true)
        {
            m_playing = true;
            if (withChildren)
            {
                ForChildren(p => p.Play(false));
            }
        }

        public void Stop(bool withChildren = true)
        {
            m_playing = false;
            if (withChildren)
            {
                ForChildren(p => p.Stop(false));
            }
        }

        private void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (child != this)
                {
                    action(child);
                }
            }
        }

        /// <summary>Writes through to its system, as the engine's module does.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool enabled
            {
                get { return m_system.m_EmissionEnabled; }
                set { m_system.m_EmissionEnabled = value; }
            }
        }
    }

    public class Light : Behaviour
    {
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private Color m_Color = Color.white;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }
}
