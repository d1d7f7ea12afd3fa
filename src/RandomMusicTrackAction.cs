/*
 * Plays a random track from the linked RandomMusicTrack and always completes, even when nothing
 * plays.
 */
using UnityEngine;
using System;
using System.Linq;

public class RandomMusicTrackAction : TriggeredAction
{
    [SerializeField]
    private RandomMusicTrack m_randomMusicTrack;

    protected override void OnActivated()
    {
        if (m_randomMusicTrack == null)
        {
            Debug.LogError("No RandomMusicTrack hooked up.");
        }
        else
        {
            MusicTrack musicTrack = GetRandomMusicTrack();
            if (musicTrack != null)
            {
                GameManager.Instance.PlayMusic(musicTrack);
            }
        }

        Complete();
    }

    private MusicTrack GetRandomMusicTrack()
    {
        // An empty entry list gives null, which the caller skips like a null entry.
        if (m_randomMusicTrack.MusicEntries.Count() == 0)
        {
            return null;
        }
        // The upper bound is excluded, so with 4 entries the index is 0 to 3.
        return m_randomMusicTrack.MusicEntries[
            UnityEngine.Random.Range(0, m_randomMusicTrack.MusicEntries.Count())];
    }
}
