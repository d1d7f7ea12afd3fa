/*
 * Makes a networked switch start and stop particle emission instead of toggling child objects, so
 * the objects stay active while emission is turned on or off.
 */
using UnityEngine;

public class NetworkedParticlesSwitch : NetworkedSwitch
{
    protected override void UpdateSwitch()
    {
        // GetComponentsInChildren also returns systems on this object itself, and includeInactive
        // adds systems on disabled children.
        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>(includeInactive: true);
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            // The emission module is a struct handle, but setting enabled on it changes the
            // underlying particle system.
            ParticleSystem.EmissionModule emissionModule = particleSystem.emission;
            emissionModule.enabled = m_switchState;
        }
    }

    protected override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
