/*
 * A UIBar that shows fullness by resizing a bar's width between a minimum and a full width.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBar_Sliced : UIBar
{
	[SerializeField] RectTransform m_barRectTransform = null;
	[SerializeField] float m_minimumWidth = 0;
	[SerializeField] float m_fullWidth = 100;

	public override void SetBarFullness (float fullness)
	{
		if (m_barRectTransform != null) {

			float clampedFullness = Mathf.Clamp01 (fullness);

			Vector2 tgtSize = m_barRectTransform.sizeDelta;
			tgtSize.x = Mathf.Lerp (m_minimumWidth, m_fullWidth, clampedFullness);

			// E.g. min 10, full 100: 0.5 gives 55, but 0 gives 0 rather than 10.
			if (clampedFullness == 0)
				tgtSize.x = 0;

			m_barRectTransform.sizeDelta = tgtSize;
		}
	}
}
