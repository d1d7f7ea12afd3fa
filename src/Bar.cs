/*
 * A UIBar that shows fullness as a Scrollbar's handle size, plus a helper that sets its own
 * RectTransform width.
 */
using UnityEngine;
using UnityEngine.UI;

public class Bar : UIBar
{
	[SerializeField] Scrollbar m_scrollbar = null;

	RectTransform m_rectTransform;

	public override void SetBarFullness (float fullness)
	{
		if (m_scrollbar != null) {
			m_scrollbar.size = Mathf.Clamp01 (fullness);
			// At zero size the handle object is hidden, e.g. a fullness of -0.3 clamps to 0 and
			// hides it.
			m_scrollbar.handleRect.gameObject.SetActive (m_scrollbar.size > 0);
		}
	}

	public void SetWidth (float width)
	{
		// The RectTransform is looked up on the first call and cached after that.
		if (m_rectTransform == null)
			m_rectTransform = GetComponent<RectTransform> ();

		if (m_rectTransform != null) {
			Vector2 sizedelta = m_rectTransform.sizeDelta;
			sizedelta.x = width;
			m_rectTransform.sizeDelta = sizedelta;
		}
	}
}
