/*
 * Color variant of the base that pushes changed values to materials.
 */
using UnityEngine;

public class SetMaterialColor : SetMaterialProperty<Color>
{
	protected override void SetProperty(Material material, string propertyName, Color value)
	{
		material.SetColor(propertyName, value);
	}
}
