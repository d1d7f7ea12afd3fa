/*
 * Component holding two text labels, for details and progress.
 */
using UnityEngine;
using UnityEngine.UI;


public class PrestigeDetailsBox : MonoBehaviour
{
	public Text	DetailsLabel;
	public Text	ProgressLabel;
}
