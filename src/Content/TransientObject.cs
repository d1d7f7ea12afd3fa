using UnityEngine;

/// <summary>
/// Removes a short-lived view object (award line, title, world message, blank effect, one-shot
/// sound) once its lifetime has passed. An object with a playing AudioSource stays until the sound
/// ends, so looping sounds stay until their owner removes them.
/// </summary>
public class TransientObject : MonoBehaviour
{
    [SerializeField]
    private float m_lifetimeSeconds = 2.0f;

    private float m_ageSeconds;
    private AudioSource m_audioSource;

    public float LifetimeSeconds
    {
        get { return m_lifetimeSeconds; }
        set { m_lifetimeSeconds = value; }
    }

    private void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        m_ageSeconds += Time.deltaTime;

        if (m_ageSeconds >= m_lifetimeSeconds && (m_audioSource == null || !m_audioSource.isPlaying))
        {
            Destroy(gameObject);
        }
    }
}
