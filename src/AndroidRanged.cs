/*
 * Drives the ranged android's three attacks and picks a landing direction for its rocket jump.
 * UseAbility and QueueAbility both overwrite targetPositions with the result of TargetRocketJump,
 * so any positions passed in by callers are dropped. That result is a one-element array holding a
 * direction for the ability whose ID matches m_rocketJumpAbility, and null for every other
 * ability. RocketJump reads that direction as targetDirections[0]. The grenade and machine gun
 * spawn Projectile prefabs, set this android as their owner and launch them through their
 * Rigidbody.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;
using Random = UnityEngine.Random;

#endregion

public class AndroidRanged : Android
{
    [SerializeField]
    AbilityData m_rocketJumpAbility;

    [SerializeField]
    [Header("Ranged Settings")]
    float m_minJumpClearance = 5;
    [SerializeField]
    int m_possibleJumpDirections = 8;
    [SerializeField]
    LayerMask m_jumpRaycastMask;

    IEnumerator FireGrenade(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.PrimaryProjectile != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

        yield return new WaitForSeconds(0.15f);

        Projectile grenade = Util.InstantiatePrefab(abilityData.PrimaryProjectile, m_hardpoints.MuzzleSecondary.position, m_hardpoints.MuzzleSecondary.rotation);
        grenade.SetOwner(this);

        Rigidbody grenadeRigidbody = grenade.GetComponent<Rigidbody>();

        Debug.Assert(grenadeRigidbody != null);

        // The launch direction is the secondary muzzle's forward pitched by a random 0–3° about
        // its right axis and normalized, so the force magnitude stays 2500 whatever the tilt. The
        // random torque only adds spin.
        grenadeRigidbody.AddForce((Quaternion.AngleAxis(Random.Range(0f, 3f), m_hardpoints.MuzzleSecondary.transform.right) * m_hardpoints.MuzzleSecondary.forward).normalized * 2500);
        grenadeRigidbody.AddRelativeTorque(Random.insideUnitSphere * 2000f);

        Util.InstantiatePrefabAsChild(abilityData.PrimaryEffect, m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(0.05f);
        // The clip is crossfaded again 0.05 s after firing, and the final wait of length − 0.05 s
        // makes the whole ability last about the clip length plus 0.15 s.
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

        yield return new WaitForSeconds(abilityData.PrimaryAnimation.length - 0.05f);
    }

    IEnumerator FireMachineGun(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryProjectile != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.LoopSoundEffect != null);
        Debug.Assert(abilityData.LoopEndSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

        yield return new WaitForSeconds(0.16F);

        int shotsFired = 0;

        AudioSource loopingSoundAudioSource = SoundEffect.Create3DAudioInstance(abilityData.LoopSoundEffect, transform.position, transform);
        AddAbilityEffect(loopingSoundAudioSource);

        // Fires PrimaryProjectileCount bullets 0.06 s apart, so a count of 10 takes 0.6 s. A count
        // of zero or less fires nothing, and the loop sound is destroyed right after it is
        // created.
        while (shotsFired < abilityData.PrimaryProjectileCount)
        {
            Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.MuzzlePrimary.position, m_hardpoints.MuzzlePrimary.rotation);

            // Bullets keep only the muzzle's yaw, so they fly level whatever the muzzle's pitch or
            // roll, and the force follows that flattened forward.
            Projectile bullet = Util.InstantiatePrefab(abilityData.PrimaryProjectile, m_hardpoints.MuzzlePrimary.position, Quaternion.Euler(0, m_hardpoints.MuzzlePrimary.eulerAngles.y, 0));
            bullet.SetOwner(this);

            Rigidbody bulletRigidbody = bullet.GetComponent<Rigidbody>();

            Debug.Assert(bulletRigidbody != null);

            bulletRigidbody.AddForce(bullet.transform.forward * 2500);

            m_characterFX.EjectShell(m_hardpoints.MuzzlePrimary.transform.position);

            shotsFired++;
            yield return new WaitForSeconds(0.06F);
        }

        // The end sound is played whether or not the looping source still existed to be destroyed.
        if (loopingSoundAudioSource != null)
        {
            Destroy(loopingSoundAudioSource);
        }

        SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);

        yield return new WaitForSeconds(0.34F);
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);

        yield return new WaitForSeconds(abilityData.PrimaryAnimation.length - 0.52F);
    }

    /// <summary>
    /// Sets the immune hit state and turns to face opposite targetDirections[0], which matches the
    /// negative forward push at the end. Only the first 0.35 s is flagged as an unstoppable
    /// wind-up, and that window closes with the secondary effect and a small camera shake.
    /// </summary>
    IEnumerator RocketJump(AbilityData abilityData, BaseEntity target, Vector3[] targetDirections)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.SecondaryEffect != null);
        Debug.Assert(abilityData.TertiaryEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        SetCurrentHitState(HitState.Immune);
        StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.1f);
        transform.forward = -targetDirections[0];

        IsWindingUpUnstoppableAttack = true;
        yield return new WaitForSeconds(0.35f);
        Util.InstantiatePrefab(abilityData.SecondaryEffect, m_hardpoints.MuzzlePrimary.position, transform.rotation);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        IsWindingUpUnstoppableAttack = false;

        // After another 0.25 s the blast fires: the primary and tertiary effects, a medium shake,
        // the PrimaryAttack check and both sounds. The push and a final 0.25 s hold follow.
        yield return new WaitForSeconds(0.25F);

        Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.MuzzlePrimary.position, transform.rotation);
        Util.InstantiatePrefab(abilityData.TertiaryEffect, m_hardpoints.MuzzlePrimary.position, transform.rotation);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);

        CheckHit(abilityData.PrimaryAttack);

        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        m_gravity = 20;

        Push(PushState.Forward, -40f);
        ScalePush(-40f, -5f, 0.25f);

        yield return new WaitForSeconds(0.25F);
    }

    public override void UseAbility(AbilityData abilityData, BaseEntity targetEntity, Vector3[] targetPositions = null)
    {
        targetPositions = TargetRocketJump(abilityData, targetEntity);

        base.UseAbility(abilityData, targetEntity, targetPositions);
    }

    public override void QueueAbility(AbilityData abilityData, BaseEntity targetEntity, Vector3[] targetPositions)
    {
        targetPositions = TargetRocketJump(abilityData, targetEntity);

        base.QueueAbility(abilityData, targetEntity, targetPositions);
    }

    /// <summary>
    /// Only the ability matching m_rocketJumpAbility by ID gets a direction. If the backward ray is
    /// clear within m_minJumpClearance, backward is used at once. Otherwise the other rays are cast
    /// around transform.up at even steps; with 8 directions they go at 45° steps from 45° to 315°.
    /// Any clear direction is then picked at random, and only when every ray is blocked does the
    /// direction with the farthest hit win, the backward one included.
    /// </summary>
    Vector3[] TargetRocketJump(AbilityData abilityData, BaseEntity targetEntity)
    {
        Vector3[] outboundTargets = null;

        if (abilityData != null && m_rocketJumpAbility != null && abilityData.ID == m_rocketJumpAbility.ID)
        {
            outboundTargets = new Vector3[1];
            RaycastHit hit = new RaycastHit();

            if (Physics.Raycast(transform.position, -transform.forward, out hit, m_minJumpClearance, m_jumpRaycastMask))
            {
                float hitDistance = Vector3.Distance(transform.position, hit.point);

                float angleBetweenJumps = 360f / m_possibleJumpDirections;

                Vector3 farthestHitDirection = -transform.forward;
                List<Vector3> equalOptions = new List<Vector3>();

                for (int direction = 1; direction < m_possibleJumpDirections; direction++)
                {
                    Vector3 castDirection = Quaternion.AngleAxis(angleBetweenJumps * direction, transform.up) * -transform.forward;

                    if (Physics.Raycast(transform.position, castDirection, out hit, m_minJumpClearance, m_jumpRaycastMask))
                    {
                        float thisHitDistance = Vector3.Distance(transform.position, hit.point);

                        if (thisHitDistance > hitDistance)
                        {
                            hitDistance = thisHitDistance;
                            farthestHitDirection = castDirection;
                        }
                    }
                    else
                    {
                        equalOptions.Add(castDirection);
                    }
                }

                if (equalOptions.Count > 0)
                {
                    // Random.Range with int arguments excludes the maximum, so every index of
                    // equalOptions can be chosen.
                    outboundTargets[0] = equalOptions[Random.Range(0, equalOptions.Count)];
                }
                else
                {
                    // Only a strictly longer hit replaces the current best, so on equal distances
                    // the earlier direction, starting with backward, is kept.
                    outboundTargets[0] = farthestHitDirection;
                }
            }
            else
            {
                outboundTargets[0] = -transform.forward;
            }
        }

        return outboundTargets;
    }

    /// <summary>
    /// Adds nothing to the base serialization, so the ranged android streams no extra state of its
    /// own.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
