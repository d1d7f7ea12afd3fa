/*
 * When the public Value changes, writes it on that frame to the named property of every material
 * on the listed renderers, through a setter each subclass supplies.
 */
using UnityEngine;

public abstract class SetMaterialProperty<T> : MonoBehaviour
{
	[HideInInspector] public T Value = default(T);
	[SerializeField] private string m_propertyName;
	[SerializeField] private Renderer[] m_meshes = new Renderer[0];

	private T m_previousValue = default(T);

	private void Update()
	{
		// A Value left at its default is not written, because the previous value also starts at
		// the default.
		if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(m_previousValue, Value))
		{
			foreach (var r in m_meshes)
			{
				foreach (var m in r.materials)
				{
					if (!m.HasProperty(m_propertyName))
					{
						Debug.LogWarning(string.Format("Property {0} cannot be set on material {1}", m_propertyName, m.name));
                        continue;
					}

					SetProperty(m, m_propertyName, Value);
				}
			}

            m_previousValue = Value;
		}
	}

	protected abstract void SetProperty(Material material, string propertyName, T value);
}
