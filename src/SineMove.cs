/*
 * Moves forward steadily while oscillating along the up axis captured at start.
 */
using UnityEngine;

public class SineMove : MonoBehaviour
{
    public float MoveSpeed = 5f;
    private Vector3 axis;
    private Vector3 pos;
    public float frequency = 20f;
    public float magnitude = 0.5f;
 
    void Start () 
    {
        pos = transform.position;
        axis = transform.up; 
	}
 
	void Update () {
        pos += transform.forward * Time.deltaTime * MoveSpeed;
        // Frequency 20 radians per second gives one cycle about every 0.31 seconds, with an
        // amplitude of plus or minus magnitude.
        transform.position = pos + axis * Mathf.Sin(Time.time * frequency) * magnitude;
	}
}
