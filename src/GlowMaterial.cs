/*
 * Each frame sets a color property on each listed renderer's material, cycling between two colors.
 */
using UnityEngine;

public class GlowMaterial : MonoBehaviour
{
	[SerializeField] private Renderer[] m_renderers = new Renderer[0];
	[SerializeField] private string m_materialProperty = "_TintColor";
	[SerializeField] private float m_speed = 1;
	[SerializeField] private Color m_startColor = Color.white;
	[SerializeField] private Color m_endColor = Color.black;


	private void Start()
	{

	}

	private void Update()
	{
		if (m_renderers.Length > 0)
		{
			// PingPong returns a value between 0 and 1
			var lerpValue = Mathf.PingPong(Time.time * m_speed, 1.0f);
			foreach (var r in m_renderers)
			{
				// At speed 1 the color goes from start to end in one second and back in the next.
				r.material.SetColor(m_materialProperty, Color.Lerp(m_startColor, m_endColor, lerpValue));
			}
		}
	}
}
