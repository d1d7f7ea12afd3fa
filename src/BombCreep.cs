/*
 * A creep variant whose dig finish hurts itself instead of checking hits, and whose death is a
 * timed explosion. The death coroutine plays a charge-up with two particle effects for
 * DeathChargeTime. It then stops them, shakes the camera, spawns the blast and checks hits with
 * the explode ability's attack. The radiation particles are stopped last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

public class BombCreep : Creep
{
    private const float DeathChargeTime = 0.75f;
    
    [SerializeField]
    private AbilityData m_explodeAbility;
    [SerializeField]
    private ParticleSystem m_radiationParticles;

    /// <summary>
    /// Replaces the base hit check: surfacing from a dig damages this creep with the dig attack
    /// instead of hitting others.
    /// </summary>
    protected override void OnDigComplete(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        Damage(this, abilityData.PrimaryAttack);
    }

    protected override IEnumerator DeathSequence_Coroutine()
    {
        Debug.Assert(m_explodeAbility != null);
        Debug.Assert(m_explodeAbility.PrimaryAnimation != null);
        Debug.Assert(m_explodeAbility.PrimaryAttack != null);
        Debug.Assert(m_explodeAbility.PrimaryEffect != null);
        Debug.Assert(m_explodeAbility.SecondaryEffect != null);
        Debug.Assert(m_explodeAbility.TertiaryEffect != null);
        Debug.Assert(m_explodeAbility.PrimarySoundEffect != null);

    	StopAndCrossFadeAnimation(m_explodeAbility.PrimaryAnimation, 0.1f);
        SoundEffect.Create3DAudioInstance(m_explodeAbility.PrimarySoundEffect, transform.position);

        // The charge effects are parented to this creep, so they follow it while charging.
        ParticleSystem chargeDust = Util.InstantiatePrefab(
            m_explodeAbility.PrimaryEffect, transform.position, transform.rotation, transform).GetComponent<ParticleSystem>();
        Debug.Assert(chargeDust != null);

        ParticleSystem chargeEnergy = Util.InstantiatePrefab(
            m_explodeAbility.SecondaryEffect, transform.position, transform.rotation, transform).GetComponent<ParticleSystem>();
        Debug.Assert(chargeEnergy != null);

        yield return new WaitForSeconds(DeathChargeTime);

        // Null checks remain even after the asserts, so a prefab without a ParticleSystem does not
        // throw here.
        if (chargeDust != null)
        {
            chargeDust.Stop();
        }

        if (chargeEnergy != null)
        {
            chargeEnergy.Stop();
        }

        GameManager.Instance.PlayerCamera.Shake(transform.position,
            GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);

        // The blast effect has no parent, unlike the charge effects.
        Util.InstantiatePrefab(m_explodeAbility.TertiaryEffect, transform.position, transform.rotation);
        CheckHit(m_explodeAbility.PrimaryAttack);

        yield return new WaitForSeconds(0.1f);
        // Radiation stops 0.1s after the blast, once the hit check has run.
        if (m_radiationParticles != null)
        {
            m_radiationParticles.Stop();
        }
    }

    public override void OnPhotonSerializeView(
        PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
