/*
 * A UIBar that maps fullness, clamped to 0..1, onto an Image's fillAmount.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBar_Filled : UIBar
{
	[SerializeField] Image m_barImage = null;

	public override void SetBarFullness (float fullness)
	{
		if (m_barImage != null) {
			m_barImage.fillAmount = Mathf.Clamp01 (fullness);
		}
	}
}
