/*
 * When the object is selected in the editor, sets each active child MeshRenderer's enabled flag to
 * m_isVisibleInEditor.
 */
using UnityEngine;

public class HideRenderers : MonoBehaviour
{

    // Properties 

    /// 
    /// Editor only visibility
    /// 

    [SerializeField]
    bool m_isVisibleInEditor = false;


    ///
    /// Editor functions
    /// 

    void OnDrawGizmosSelected()
    {
        if (gameObject.GetComponentsInChildren<MeshRenderer>().Length > 0)
        {
            MeshRenderer[] rendererArray = GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer rendererItem in rendererArray)
            {
                // The enabled flag set here stays on the renderer after the selection ends.
                rendererItem.enabled = m_isVisibleInEditor;
            }
        }
    }

}
