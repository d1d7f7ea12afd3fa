/*
 * Puts one texture into a named material property on a set of renderers and can restore a default
 * texture. With m_setToDefaultOnStartup set, Awake applies the default.
 */
using UnityEngine;

public class TextureRepeater : MonoBehaviour
{
	[SerializeField]
	private Renderer[] m_renderers = new Renderer[0];

	[SerializeField]
	private Texture m_defaultTexture;

	[SerializeField]
	private string m_texturePropertyName;

	[SerializeField]
	private bool m_setToDefaultOnStartup;

	public Renderer[] ControlledRenderers
	{
		get { return m_renderers; }
	}

	private void Awake()
	{
		if (m_setToDefaultOnStartup)
		{
			RevertToDefaultTexture();
		}
	}

    public void SetTexture(Texture newTexture)
	{
		for (int i = 0; i < m_renderers.Length; ++i)
		{
			// Renderer.material gives each renderer its own material instance, so other objects
			// sharing the original material keep their texture.
			if (m_renderers[i].material != null)
			{
				m_renderers[i].material.SetTexture(m_texturePropertyName, newTexture);
			}
		}
	}

	public void RevertToDefaultTexture()
	{
		SetTexture(m_defaultTexture);
	}
}
