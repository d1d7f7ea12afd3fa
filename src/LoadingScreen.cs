/*
 * Loading screen panel referencing its header, title texts, description, tip, spinner, background
 * image, black background and logo.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading screen controller class.
/// </summary>
public class LoadingScreen : Panel
{
	public GameObject	Header;
	public Text			TitlePreface;
	public Text			Title;
	public Text			Description;
	public Text			Tip;
	public GameObject	Spinner;
	public Image		ImageBackground;
	public Transform	BlackBackground;
	public Transform    Logo;
}
