/*
 * References the filled and empty visuals of a single pip.
 */
using UnityEngine;

public class Pip : MonoBehaviour
{
	public GameObject Full;
	public GameObject Empty;
}
