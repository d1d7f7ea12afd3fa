using Roost;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Empty marker component with no behaviour.
/// </summary>
public class MinimapBlip : MonoBehaviour
{
}
