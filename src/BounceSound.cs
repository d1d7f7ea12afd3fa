using UnityEngine;
using UnityEngine.UI;
using Roost;

/// <summary>
/// Script to play bounce sound effects for Backpropamine
/// this script gets put on the SFX bounce objects.
/// </summary>
public class BounceSound : MonoBehaviour
{
    /// <summary>
    /// Attached Bounce Object
    /// <remarks> This object is the object that will be producing sound </remarks>
    /// </summary>
    [SerializeField] AudioSource m_audioSource;

    /// <summary>
    /// Bool for if the Bounce Object has been played yet
    /// <remarks> turns to true if a bounce object has hit the terrain in level once and has played a sound </remarks>
    /// </summary>
    bool m_hasPlayed;
    /// <summary>
    /// If this is true then the gadget will only play sound once
    /// <remarks> If set to true the sound will only play once </remarks>
    /// </summary>
    [SerializeField] bool m_canOnlyPlayOnce = true;

    /// <summary>
    /// Plays the bounce sound when colliding with terrain
    /// <remarks> setting if layer is terrain to play script </remarks>
    /// </summary>
    /// <param name="hit"> object to get collisions from </param>
    void OnCollisionEnter(Collision hit)
    {
        // Only collisions with the terrain layer make a sound, and other contacts are ignored.
        if (hit.gameObject.layer == GameManager.Instance.Layers.TerrainLayer)
        {
            // A repeating sound restarts on every terrain hit.
            if (m_canOnlyPlayOnce == false) // if this is not set to true
            {
                Roost.Debug.Assert(m_audioSource != null); // assert that the audio source is not null
                // Stop before Play restarts the clip from the beginning instead of layering it.
                m_audioSource.Stop(); // stop current audio playing from audio source to fix multiple plays
                m_audioSource.Play(); // play audio
                m_hasPlayed = true; // set has played to true
            }
            else if (m_canOnlyPlayOnce && !m_hasPlayed) // if this is set to true and has not been played yet
            {
                Roost.Debug.Assert(m_audioSource != null); // assert that the audio source is not null
                m_audioSource.Stop(); // stop current audio playing from audio source to fix multiple plays
                m_audioSource.Play(); // play audio
                m_hasPlayed = true; // set has played to true
            }
        }  // if it hits the terrain
    } // end function
} // end class BounceSound
