/*
 * When the object is selected in the editor, draws a red line to its parent; a root object draws
 * nothing.
 */
using UnityEngine;

public class HighlightParent : MonoBehaviour
{
    void OnDrawGizmosSelected()
    {
        if (transform.parent != null && transform.parent.gameObject != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.parent.gameObject.transform.position);
        }
    }
}
