/*
 * Panel holding a skip hint object and a vote text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class RTXEndPanel : Panel
{
	public GameObject	SkipHint;
	public Text			VoteText;
}
