/*
 * Shows a row of pips: how many are visible, with the frame sized to match, and how many are
 * filled.
 */
using UnityEngine;
using Roost;

public class PipBar : MonoBehaviour
{
	[SerializeField] RectTransform m_frame = null;

	[SerializeField] Pip[] m_pips = new Pip[0];
	[SerializeField] float[] m_widths = new float[0];

	public void SetTotalPips (int totalPips)
	{
		totalPips = Mathf.Clamp (totalPips, 0, m_pips.Length);

		for (int i = 0; i < m_pips.Length; i++) {
			m_pips [i].gameObject.SetActive (i < totalPips);
		}

		// E.g. 3 of 5 pips uses m_widths[2] for the frame; 0 pips hides all of them and leaves the
		// frame unchanged.
		if ((m_frame != null) && (m_widths.Length > totalPips - 1) && (totalPips > 0)) {
			m_frame.sizeDelta = Util.SetVector2X (m_frame.sizeDelta, m_widths [totalPips - 1]);
		}
	}

	public void SetFullPips (int fullPips)
	{
		fullPips = Mathf.Clamp (fullPips, 0, m_pips.Length);

		for (int i = 0; i < m_pips.Length; i++) {
			// Only the Full object is toggled; Empty is left as set in the scene.
			m_pips [i].Full.SetActive (i < fullPips);
		}
	}
}
