using UnityEngine;

/// <summary>
/// Base of the HUD bars; fullness runs from 0 (empty) to 1 (full).
/// </summary>
public abstract class UIBar : MonoBehaviour
{
	public abstract void SetBarFullness(float fullness);
}
