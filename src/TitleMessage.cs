/*
 * Component holding a title and subtitle Text pair.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleMessage : MonoBehaviour
{
	public Text	Title;
	public Text	Subtitle;

}
