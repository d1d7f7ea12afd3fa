/*
 * Defines camera shake settings as ScriptableObject assets, together with a database of them that
 * names three default entries; RocketJump uses DefaultSmall and DefaultMedium.
 */
#region

using System;
using Roost;
using UnityEngine;

#endregion

[CreateAssetMenu(menuName = "Databases/CameraShakeDefinitionDatabase")]
public class CameraShakeDefinitionDatabase : ObjectDatabase<CameraShakeDefinition>
{
    public CameraShakeDefinition DefaultSmall;
    public CameraShakeDefinition DefaultMedium;
    public CameraShakeDefinition DefaultLarge;
}


[CreateAssetMenu]
public class CameraShakeDefinition : DatabaseScriptableObject
{
    public bool IsGlobal = false;

    /// <summary>
    /// Range limits the inspector slider to 0–2 here and to 0–10 for AngularMagnitude.
    /// </summary>
    [Range(0f, 2f)]
    public float Magnitude = 0.3f;
    [Range(0f, 10f)]
    public float AngularMagnitude = 1f;
    public AnimationCurve MagnitudeCurve = new AnimationCurve();
    public float LengthSeconds = 0.3f;

    public float FalloffStartDistance = 2f;
    public float FalloffEndDistance = 10f;
}
