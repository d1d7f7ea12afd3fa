// Stand-in for the FastBloom image effect (renderer not present): a plain MonoBehaviour the camera code enables and disables.
using UnityEngine;

public class FastBloom : MonoBehaviour
{
}
