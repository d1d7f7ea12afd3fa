/*
 * Inspector references for one scoreboard row: highlight plus score, teamwork, kill, assist and
 * death texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreboardEntry:MonoBehaviour
{
	public GameObject Highlight;
	public Text TotalScore;
	public Text Teamwork;
	public Text Kills;
	public Text Assists;
	public Text Deaths;
}
