/*
 * Component type with no members; it adds nothing beyond MonoBehaviour itself.
 */
using Roost;
using UnityEngine;

public class MinimapBlip : MonoBehaviour
{
}
