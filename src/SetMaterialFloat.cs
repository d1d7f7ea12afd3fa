/*
 * Float variant of the base that pushes changed values to materials.
 */
using UnityEngine;

public class SetMaterialFloat : SetMaterialProperty<float>
{
	protected override void SetProperty(Material material, string propertyName, float value)
	{
		material.SetFloat(propertyName, value);
	}
}
