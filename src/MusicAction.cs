/*
 * Plays the configured music track through the game manager when one is set, and completes either
 * way.
 */
using UnityEngine;

public class MusicAction : TriggeredAction
{
    // Properties
    [SerializeField]
    MusicTrack m_music = null;

	// Constructors

	public MusicAction() : base()
	{
	}
	
	// Methods

    protected override void OnActivated()
    {
        if (m_music != null)
        {
            GameManager.Instance.PlayMusic(m_music);
        }

        Complete();
    }
}
