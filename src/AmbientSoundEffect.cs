using UnityEngine;

/// <summary>
/// This guy is expected to be placed in a trigger on the map
/// </summary>
[RequireComponent(typeof(Collider))]
public class AmbientSoundEffect : MonoBehaviour
{
    [SerializeField]
    private SoundEffect m_soundEffect;
    private AudioSource m_ambientAudioSource;
    private float m_originalAmbientAudioSourceVolume;
    private bool m_fadingIn = true;

    void Update()
    {
        if (m_soundEffect == null)
        {
            return;
        }
        if (m_ambientAudioSource == null)
        {
            return;
        }

        // Works in fractions of the original volume so fade rates are independent of the clip's
        // own volume.
        var currentVolume = m_ambientAudioSource.volume / m_originalAmbientAudioSourceVolume;
        // The fade value is a time in seconds, so deltaTime over it is this frame's share of a
        // full fade: a value of 2 takes 2 seconds for a full fade.
        var delta = (Time.deltaTime / (m_fadingIn ? m_soundEffect.AmbientFadeInTimeSeconds : m_soundEffect.AmbientFadeOutTimeSeconds)) * (m_fadingIn ? 1.0f : -1.0f);

        m_ambientAudioSource.volume = Mathf.Clamp01(currentVolume + delta) * m_originalAmbientAudioSourceVolume;

        // Only a fully faded out source is destroyed; re-entering mid fade just reverses the
        // direction.
        if (!m_fadingIn && m_ambientAudioSource.volume == 0.0f)
        {
            Destroy(m_ambientAudioSource.gameObject);
            m_ambientAudioSource = null;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (m_soundEffect == null)
        {
            return;
        }
        if (GameManager.Instance.LocalPlayer == null ||
            other.gameObject != GameManager.Instance.LocalPlayer.gameObject)
        {
            return;
        }

        m_fadingIn = true;

        // Re-entering while a source still exists reuses it instead of starting a second one.
        if (m_ambientAudioSource != null)
        {
            return;
        }

        m_ambientAudioSource = SoundEffect.Create3DAudioInstance(m_soundEffect, this.transform.position, this.transform);
        Roost.Debug.Assert(m_ambientAudioSource != null);

        // A zero starting volume would make the ratio above divide by zero, so such a source is
        // discarded.
        if (m_ambientAudioSource.volume == 0.0f)
        {
            Debug.LogWarning("Cannot fade in SoundEffect with zero volume!");
            Destroy(m_ambientAudioSource.gameObject);
            m_ambientAudioSource = null;
        }
        else
        {
            // Prepare for fade in
            m_originalAmbientAudioSourceVolume = m_ambientAudioSource.volume;
            m_ambientAudioSource.volume = 0.0f;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (GameManager.Instance.LocalPlayer == null ||
            other.gameObject != GameManager.Instance.LocalPlayer.gameObject)
        {
            return;
        }

        m_fadingIn = false;
    }
}
