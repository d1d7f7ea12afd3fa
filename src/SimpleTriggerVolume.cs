/*
 * Activates the trigger the first time a player character enters, passing that character as the
 * activator.
 */
using UnityEngine;

public class SimpleTriggerVolume : Trigger
{
    public void OnTriggerEnter(Collider other)
    {
        // The Activated check keeps later entries from firing it again.
        if (!Activated && other.gameObject != null && other.gameObject.GetComponent<PlayerCharacter>() != null)
        {
            ActivateTrigger(other.gameObject.GetComponent<PlayerCharacter>());
        }
    }
}
