using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A list of music that will be played at random.
/// </summary>
[CreateAssetMenu]
public class RandomMusicTrack : ScriptableObject
{
	/// <summary>
	/// Tracks to choose from at random.
	/// </summary>
	public List<MusicTrack> MusicEntries = new List<MusicTrack>();
}
