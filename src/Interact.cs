using UnityEngine;

/// <summary>
/// Requires a collider to get something started. Can provide playerfeedback in form a infotext. Requires
/// a RPC-function on the target to work.
/// </summary>
public class Interact : MonoBehaviour
{
    [SerializeField]
    private Transform m_pivot;
    
    [SerializeField]
    private string m_functionToCall = string.Empty;

    [SerializeField]
    private string m_infoText = string.Empty;
    
    /// <summary>
    /// Measured from the pivot.
    /// </summary>
    [SerializeField]
    private float m_distance = 20.0f;

    #region Public Methods

    /// <summary>
    /// Calls function on target.
    /// </summary>
    public void GetInteract(Transform sender)
    {
        // The method is called by name on every client, including this one. The PhotonView on this
        // GameObject needs a [PunRPC] method named m_functionToCall.
        GetComponent<PhotonView>().RPC(m_functionToCall, PhotonTargets.All);
    }
    
    /// <summary>
    /// Gets infotext shown when looked at
    /// </summary>
    public string GetInfoText()
    {
        return m_infoText;
    }

    /// <summary>
    /// The pivot point should be placed between the Highlighted-gameObject and the xRay-gameobject.
    /// It is used to calculate the distance to the player and where to show the information.
    /// </summary>
    public Transform GetPivot()
    {
        return m_pivot;
    }

    /// <summary>
    /// Gets distance where this interact is active (based on pivot point)
    /// </summary>
    public float GetDistance()
    {
        return m_distance;
    }    
    #endregion
}
