/*
 * Integer variant of the base that pushes changed values to materials.
 */
using UnityEngine;

public class SetMaterialInt : SetMaterialProperty<int>
{
	protected override void SetProperty(Material material, string propertyName, int value)
	{
		material.SetInt(propertyName, value);
	}
}
