/*
 * Plays the configured sound effect if one is set, then completes in either case.
 */
using UnityEngine;

public class SoundEffectAction : TriggeredAction 
{
    [SerializeField]
    private SoundEffect m_soundEffect;

    protected override void OnActivated()
	{
        if (m_soundEffect != null)
        {
            GameManager.Instance.PlaySoundEffect(m_soundEffect);
        }

		Complete();
	}
}
