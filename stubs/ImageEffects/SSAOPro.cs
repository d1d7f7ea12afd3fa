// Stand-in for the SSAO Pro ambient-occlusion image effect (renderer not present): a plain MonoBehaviour the camera code enables and disables.
using UnityEngine;

public class SSAOPro : MonoBehaviour
{
}
