using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the parent object of a minimap.
/// Minimap blips can then be parented to this minimap
/// and positioned relative to the minimap.
/// </summary>
public class Minimap : MonoBehaviour
{
	[Header( "References" )]
	public Mask Mask;
	public Transform Center;
	public RectTransform Border;
	public float Scale = 500.0f;
	public float BorderThickness = 30.0f;
	/// <summary>
	/// Taken from the mask's sizeDelta, so it is only the visible width when the mask rect is not
	/// stretched by anchors; zero without a mask.
	/// </summary>
	public float Width
	{
		get
		{
			if( Mask != null )
			{
				return Mask.rectTransform.sizeDelta.x;
			}

			return 0.0f;
		}
	}
}
