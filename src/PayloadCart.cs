/*
 * Drives a payload cart from two inputs. Whether the local player carries fuel decides whether the
 * cart's marker or its deposit point is shown. The cart's own frame-to-frame movement sets how
 * fast its wheels spin and picks between the moving and stationary sounds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Roost;

public class PayloadCart : BaseEntity
{
    [SerializeField] private POITarget m_poiTarget;
    [SerializeField] private ActivatableObject m_activatableObject;
    
    [SerializeField] private AudioSource m_movingAudio;
    [SerializeField] private AudioSource m_stationaryAudio;

    [SerializeField] private Rotate[] m_wheels = new Rotate[0];
    [SerializeField] private float m_wheelCoefficient = 20f;

    private Vector3 m_previousLocation = Vector3.zero;
    private Queue<float> m_speeds = new Queue<float>();

    public void InitializePayloadCart(System.Action<int> onFuelDeposited)
    {
        // Passes the callback on to the activatable object; nothing is registered if none is
        // assigned.
        if (m_activatableObject != null)
        {
            m_activatableObject.RegisterOnActivatedCallback(onFuelDeposited);
        }
    }

    protected override void Update()
    {
        base.Update();

        bool hasFuel = false;
        if (GameManager.Instance.LocalPlayer != null && GameManager.Instance.LocalPlayer.Data != null)
        {
            hasFuel = (GameManager.Instance.LocalPlayer.Data.FuelCount > 0);
        }

        if (m_poiTarget != null)
        {
            // The marker shows only while the player has no fuel, and the deposit point only while
            // they have some.
            m_poiTarget.Show = !hasFuel;
        }

        m_activatableObject.gameObject.SetActive(hasFuel);

        if (m_activatableObject.Activated)
        {
            // Resetting right after an activation lets the deposit point be used again on a later
            // frame.
            m_activatableObject.Reset();
        }

        Vector3 _move = transform.position - m_previousLocation;
        // Under 90 degrees from forward counts as forward; zero movement gives an angle of 0 and so
        // also reads as forward, which keeps the wheels' direction while their speed dies down.
        var _direction = Vector3.Angle(_move, transform.forward) < 90f ? 1f : -1f;
        var _frameSpeed = _move.magnitude / Time.deltaTime;
        // Keeps the last 10 frame speeds for averaging; speeds 0, 0 and 3 average to 1, so after
        // the cart stops the wheels slow over about ten frames.
        m_speeds.Enqueue(_frameSpeed);
        if (m_speeds.Count > 10)
        {
            m_speeds.Dequeue();
        }

        var _speed = m_speeds.Average();
        foreach (var _wheel in m_wheels)
        {
            _wheel.RotationAmount = _speed * m_wheelCoefficient * _direction;
        }

        m_previousLocation = transform.position;

        if (m_movingAudio != null)
        {
            // The moving sound plays only for forward motion; backward motion and standing still
            // both use the stationary sound.
            m_movingAudio.enabled = _direction > 0 && _move != Vector3.zero;
        }

        if (m_stationaryAudio != null)
        {
            m_stationaryAudio.enabled = _direction <= 0 || _move == Vector3.zero;
        }
    }
}
