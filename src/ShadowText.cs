/*
 * Text wrapper that writes the same string to a main Text and its shadow copy so both stay in
 * step.
 */
using Roost;
using UnityEngine;
using UnityEngine.UI;

public class ShadowText : MonoBehaviour
{
	public string text
	{
		get
		{
			// Reads from the main Text only, giving an empty string when it is unset.
			if(m_regularText != null)
			{
				return m_regularText.text;
			}

			return string.Empty;
		}

		set
		{
			if(m_regularText != null)
			{
				m_regularText.text = value;
			}

			if (m_shadowText != null)
			{
				m_shadowText.text = value;
			}
		}
	}

	[SerializeField] Text m_regularText = null;
	[SerializeField] Text m_shadowText = null;
}
