/*
 * Holds the inspector references for one column of the upgrade tree: its title, title bar, footer,
 * border bars and node slots.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroprogressionColumn : MonoBehaviour
{
	// Public Properties
	
	public Text Title;
	public GameObject TitleBar;
	public RectTransform FooterTransform;
	public GameObject[] BorderBars = new GameObject[2];
	public Transform[] NodeTransforms = new Transform[0];
}
