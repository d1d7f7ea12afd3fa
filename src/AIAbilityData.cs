/*
 * Asset extending AbilityData with AI limits: a single-use flag, a count interval, a distance
 * range (0 to 100 by default) and a 0–100 health-percent range.
 */
using UnityEngine;

[CreateAssetMenu (fileName = "AIAbilityData", menuName = "AbilityData/AI AbilityData")]
public class AIAbilityData : AbilityData
{
	public bool	SingleUse;
	public int	AbilityCountInterval;
	public float MinDistance;
	public float MaxDistance = 100f;
	[Range(0.0f, 100.0f)]
	public float MinHealthPercent;
	[Range(0.0f, 100.0f)]
	public float MaxHealthPercent = 100f;
}
