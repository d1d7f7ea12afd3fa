/*
 * Scoreboard panel holding default font settings (size 32, white) and larger ones (48, yellow) for
 * best-for-stat entries, a header row, score rows and player rows.
 */
using UnityEngine;

public class Scoreboard : Panel
{
	public Font			DefaultFont;
	public int			DefaultFontSize = 32;
	public Color		DefaultFontColor = Color.white;
    public Font         BestForStatFont;
    public int          BestForStatFontSize = 48;
    public Color        BestForStatFontColor = Color.yellow;

	public GameObject 	Background;
	public ScoreboardEntry	Header;
	public ScoreboardEntry[] ScoreboardEntries = new ScoreboardEntry[0];
	public LobbyPlayerEntry[] PlayerEntries = new LobbyPlayerEntry[0];
}
