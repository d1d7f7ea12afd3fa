/*
 * Keeps an Image's sprite matching the sprite PlayerInput returns for one binding, refreshing on
 * enable and every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;
using Roost;

public class DynamicInputIcon : MonoBehaviour
{
	[SerializeField] InputBinding m_inputBinding = null;

	Image m_image;

	private void Awake ()
	{
		m_image = GetComponent<Image> ();
	}

	private void OnEnable ()
	{
		UpdateImage ();
	}

	private void Update ()
	{
		UpdateImage ();
	}

	private void UpdateImage ()
	{
		if ((m_inputBinding != null) && (m_image != null)) {
			Sprite sprite = ApplicationManager.Instance.PlayerInput.GetSpriteForBinding (m_inputBinding);
			// Assigns only when the returned sprite differs from the current one.
			if (sprite != m_image.sprite) {
				m_image.sprite = sprite;
			}
		}
	}
}
