/*
 * Shows a title and subtitle message, plays an optional sound effect, and completes.
 */
using UnityEngine;

public class TitleMessageAction : TriggeredAction 
{
    [SerializeField]
    private string m_titleMessage;

    [SerializeField]
    private string m_subtitleMessage;

    [SerializeField]
    private SoundEffect m_soundEffect;

    protected override void OnActivated()
	{
        GameManager.Instance.ShowTitleMessage(m_titleMessage, m_subtitleMessage);

        if (m_soundEffect != null)
        {
            GameManager.Instance.PlaySoundEffect(m_soundEffect);
        }

		Complete();
	}
}
