/*
 * Spins its object each frame at RotationAmount degrees per second about any mix of enabled axes,
 * but only while it has an enabled Renderer. PayloadCart sets this rate on its wheels every frame.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    [SerializeField] private float m_rotationAmount = 250f;
    [SerializeField] private bool m_rotateSide;
    [SerializeField] private bool m_rotateAngle;
    [SerializeField] private bool m_rotateAlt;
    [SerializeField] private bool m_rotateSideAlt;
    /// <summary>
    /// Each flag is applied on its own, so several enabled flags add up within one frame.
    /// </summary>
    [SerializeField] private bool m_rotateUp = true;
    private Renderer m_renderer = null;

    public float RotationAmount
    {
        get { return m_rotationAmount; }
        set { m_rotationAmount = value; }
    }

    private void Awake()
    {
        // With no Renderer on this object, the component never rotates it.
        m_renderer = GetComponent<Renderer>();
    }

    private void Update()
    {
        //Only rotate the object if it is rendered.
        if (m_renderer == null || !m_renderer.enabled)
        {
            return;
        }

        if (m_rotateUp)
        {
            // Rotate defaults to local space, so this spins on the object's own X axis.
            transform.Rotate(Vector3.right * m_rotationAmount * Time.deltaTime);
        }
        // Writes Euler angles, which are in world space, instead of calling Rotate; the Z flag
        // below works the same way.
        if (m_rotateSide)
        {
            Vector3 _side = transform.eulerAngles;
            _side.y += m_rotationAmount * Time.deltaTime;
            transform.eulerAngles = _side;
        }
        if (m_rotateAngle)
        {
            transform.Rotate(Vector3.up * m_rotationAmount * Time.deltaTime);
        }
        if (m_rotateAlt)
        {
            Vector3 _alt = transform.eulerAngles;
            _alt.z += m_rotationAmount * Time.deltaTime;
            transform.eulerAngles = _alt;
        }
        if (m_rotateSideAlt)
        {
            // Same local Y spin as m_rotateAngle.
            transform.Rotate(0, m_rotationAmount * Time.deltaTime, 0);
        }
    }
}
