using UnityEngine;

/// <summary>
/// Combined data object for an intro/main music clip pair and associated mix parameters.
/// </summary>
[CreateAssetMenu]
public class MusicTrack : Roost.DatabaseScriptableObject
{
	public AudioClip	IntroClip;
	public AudioClip	MainClip;
	/// <summary>
	/// A mix volume applied to this track.
	/// </summary>
	public float		Volume = 1f;
	/// <summary>
	/// Looping and Crossfade are playback settings stored with the clips.
	/// </summary>
	public bool			Looping = true;
	public bool			Crossfade = true;
}
