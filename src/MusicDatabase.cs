/*
 * Database of music tracks with dedicated title and lobby track slots.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "Databases/MusicDatabase")]
public class MusicDatabase : ObjectDatabase<MusicTrack>
{
	public MusicTrack TitleMusic;
	public MusicTrack LobbyMusic;
}
