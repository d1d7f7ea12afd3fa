/*
 * Achievement asset adding a PlatformAPIKey string field.
 */
using UnityEngine;

[CreateAssetMenu]
public class PlatformAchievement : Achievement
{
	public string	PlatformAPIKey = "ACH_AN_ACHIEVEMENT";
}
