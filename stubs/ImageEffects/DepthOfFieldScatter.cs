// Stand-in for the DepthOfFieldScatter image effect (renderer not present): a plain MonoBehaviour the camera code enables and disables.
using UnityEngine;

public class DepthOfFieldScatter : MonoBehaviour
{
}
