/*
 * Plays this object's AudioSource when something enters its trigger, unless that source is already
 * playing.
 */
using UnityEngine;

public class Audio_Ambient_Trigger : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    private void OnTriggerEnter()
    {
        if (!this.GetComponent<AudioSource>().isPlaying)
        {
            this.GetComponent<AudioSource>().Play();
        }
    }
}
