/*
 * Component holding a chapter preview image and chapter name text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChapterInfoWidget : MonoBehaviour
{
	public Image		ChapterPreview;
	public Text			ChapterName;
}
