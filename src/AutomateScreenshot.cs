using UnityEngine;

/// <summary>
/// Put this in a prefab to override PreviewOnGames picking to make screenshotting automatic.
/// </summary>
[ExecuteInEditMode]
public class AutomateScreenshot : MonoBehaviour
{
}
