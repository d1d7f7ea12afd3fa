/*
 * Drives this enemy's coroutine abilities: a spawn, a tackle, an evade that chains into a spin,
 * and the spin itself. Each ability is an IEnumerator that takes its animations, sounds and
 * attacks from an AbilityData. Each one steps through fixed timed waits, switching the IsWindingUp
 * and IsCounterable flags, pushing the body and calling CheckHit at set moments. Evade hands off
 * to Spin through UseAbility with the serialized spin data. During Spin, a temporary listener on
 * the target player's ability events records whether that player dodged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Roost;
using Debug = Roost.Debug;

public class Boarbatusk : GrimmCharacter
{
    /// <summary>
    /// A reference to the spin attack ability data. We extract this here because this is a different ability - after we
    /// evade, start the spin attack.
    /// </summary>
    [SerializeField]
    AbilityData m_spinAbilityData;

    protected override IEnumerator Spawn()
    {
        StopAndCrossFadeAnimation(m_spawnAnimation, 0.15f);
        // The land dust fires one second after the spawn crossfade starts, whatever the clip
        // length is.
        yield return new WaitForSeconds(1.0f);
        FXManager.Instance.LandDust(transform);
    }

    /// <summary>
    /// Telegraphs for 0.6s while counterable, then lunges with a single hit check at the start of
    /// the lunge, then eases off after 0.1s.
    /// </summary>
    protected IEnumerator Tackle(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);

        // Start the telegraph, allow for it to be countered
        IsWindingUp = true;
        // The counter window covers only the 0.6s telegraph wait; both flags are cleared before
        // any damage can happen.
        IsCounterable = true;
        StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.15f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        // Wind up the ability
        yield return new WaitForSeconds(0.6f);
        IsWindingUp = false;
        IsCounterable = false;

        // Push forward
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
        // Forward push at 40 with an unlimited duration. It keeps going until the later Push call
        // at -3 replaces it.
        Push(PushState.Forward, 40.0f, float.MaxValue);

        // Hit!
        CheckHit(abilityData.PrimaryAttack);
        m_followLock = false;
        FXManager.Instance.DashDust(transform, 1.0f);

        // Stop pushing forward
        yield return new WaitForSeconds(0.1f);
        // A small negative forward push brakes the lunge rather than stopping it outright.
        Push(PushState.Forward, -3.0f, float.MaxValue);
    }

    /// <summary>
    /// Backs away, then chains into the spin if a target and spin data both exist.
    /// </summary>
    protected IEnumerator Evade(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData.PrimarySoundEffect != null);

        // Resets the hit state first, so any state left by an earlier ability does not carry into
        // the dodge.
        RevertToDefaultHitState();

        // Wait a moment before dodging
        yield return new WaitForSeconds(0.4f);
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.0f);

        // Push back
        AddAbilityEffect(SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform));
        Push(PushState.Forward, -10.0f, float.MaxValue);
        m_characterFX.SetDashTrail();
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.Wave(Center(), 1.0f);
        FXManager.Instance.DashDust(transform, 5.0f);
        yield return new WaitForSeconds(0.5f);
        Push(PushState.Forward, -3.0f, float.MaxValue);

        // Wait a little bit
        yield return new WaitForSeconds(abilityData.PrimaryAnimation.length - 0.6f);
        // The total time before the push stops is 0.4 + 0.5 + (clip length − 0.6) = clip length +
        // 0.3. For a 1.2s clip that is 1.5s.
        StopPush();

        // After evading, use the spin attack
        if (target != null && m_spinAbilityData != null) {
            // Starts the spin through the normal ability path instead of calling Spin directly.
            UseAbility(m_spinAbilityData, target);
        }
    }


    /// <summary>
    /// Telegraphs, attaches a spinning effect, then charges toward the target until it hits, meets
    /// terrain, overshoots, or 1.6s pass. It is stunned and hurts itself if a local player dodged
    /// and nothing was hit.
    /// </summary>
    protected IEnumerator Spin(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.SecondaryEffect != null);

        Debug.Assert(abilityData.LoopStartSoundEffect != null);
        Debug.Assert(abilityData.LoopSoundEffect != null);
        Debug.Assert(abilityData.LoopEndSoundEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);

        // Captured by the dodge lambda below, so a player's dodge during the spin changes this
        // local.
        bool shouldBeStunned = false;
        Transform spinParent = m_characterFX.BodyParts.root;
        Transform spinEffect = null;
        AudioSource loopingAudioSource = null;

        StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.15f);
        AddAbilityEffect(SoundEffect.Create3DAudioInstance(
            abilityData.LoopStartSoundEffect, transform.position, transform));

        yield return new WaitForSeconds(0.3f);

        // If the char we're hitting is a playable character and it is locally controlled, we should
        // check to see if they've dodged when we hit.
        PlayerCharacter targetCharacter = (target as PlayerCharacter);
        // The dodge listener is attached only for a PlayerCharacter controlled on this machine.
        // Against any other target, shouldBeStunned stays false and the spin cannot stun itself.
        if (targetCharacter != null && target.IsControlledLocally)
        {
            var playerDodgedAction = new BaseCharacter.ActivatedAbilityDelegate(
                (playerAbilityData, playerTarget, player) => 
                {
                    Debug.Assert(playerAbilityData != null);

                    // Any ability the player activates whose reaction info is marked as a dodge
                    // arms the stun, even one used before the charge begins.
                    if (playerAbilityData.ReactionInfo.Dodge)
                    {
                        shouldBeStunned = true;
                    }
                }
            );

            targetCharacter.event_OnAbilityActivated += playerDodgedAction;
            // The cleanup action unsubscribes the same delegate instance, so the listener does not
            // outlive this ability.
            AddAbilityCleanupAction(() => { targetCharacter.event_OnAbilityActivated -= playerDodgedAction; });
        }

        spinEffect = Util.InstantiatePrefab(
            abilityData.PrimaryEffect,
            spinParent.position,
            transform.rotation,
            transform);

        AddAbilityEffect(spinEffect.gameObject);

        loopingAudioSource = SoundEffect.Create3DAudioInstance(
            abilityData.LoopSoundEffect, transform.position, transform);
        AddAbilityEffect(loopingAudioSource);

        Animation spinAnimation = spinEffect.GetComponent<Animation>();
        Transform mixTransform = spinEffect.Find("Spin");
        // Limits the SonicSpin clip to the "Spin" child and its descendants, and puts it on layer
        // 1 so it blends over the base layer.
        spinAnimation["SonicSpin"].AddMixingTransform(mixTransform);
        spinAnimation["SonicSpin"].layer = 1;
        spinAnimation.Play("SonicSpin");
        yield return new WaitForSeconds(0.5f);

        // start pushing to our target
        m_followLock = false;

        Vector3 startingPosition = transform.position;
        Vector3 targetPosition;

        if (target != null) {
            targetPosition = target.transform.position;
        }
        else {
            // Without a target, it aims 20 units ahead, which caps the charge at 30 units of
            // travel.
            targetPosition = transform.position + transform.forward * 20.0f;
        }

        FXManager.Instance.DashDust(transform, 1.0f);
        Push(PushState.Forward, 85.0f, float.MaxValue);
        yield return new WaitForSeconds(0.075f);
        // Counterable only while the charge runs, from 0.075s after the dash starts until the loop
        // exits.
        IsCounterable = true;

        FXManager.Instance.SpawnEffect(abilityData.SecondaryEffect, spinParent.position, transform.rotation);
        Push(PushState.Forward, 30.0f, float.MaxValue);

        Timer timer = new Timer(1.6f);
        // Checks once per frame, in this order: hit (clears any stun), terrain ahead, overshoot.
        // The timer ends the loop if none of them fires.
        while (!timer.HasElapsed)
        {
            if (CheckHit(abilityData.PrimaryAttack))
            {
                shouldBeStunned = false;
                break;
            }

            // Equal end points make this a sphere cast of radius 0.75, reaching 1 unit forward
            // from the center and tested only against the terrain layer mask.
            if (Physics.CapsuleCast(Center(), Center(), 0.75f, transform.forward, 1.0f,
                1 << GameManager.Instance.Layers.TerrainLayer))
            {
                FXManager.Instance.SpawnEffect(abilityData.TertiaryEffect, Center(), transform.rotation);
                break;
            }

            // Stops once travel exceeds the starting distance to the target plus 10. With a target
            // 15 away, it stops after 25 units.
            if ((transform.position - startingPosition).magnitude >
                (targetPosition - startingPosition).magnitude + 10.0f)
            {
                break;
            }

            FXManager.Instance.DashDust(transform, 1.0f);
            yield return new WaitForEndOfFrame();
        }

        IsCounterable = false;

        // if we have the should stunned bool active, it means we failed to hit our target,
        // since they were successfully able to dodge out of our way - so stop what we're doing
        if (shouldBeStunned)
        {
            // Guarded state, then self-damage with the secondary attack, form the stun penalty for
            // charging at a player who dodged.
            SetCurrentHitState(HitState.Guarded);
            Damage(this, abilityData.SecondaryAttack);
            SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
        }
        else
        {
            yield return new WaitForEndOfFrame();
            FXManager.Instance.DashDust(transform, 1.0f);
            FXManager.Instance.InverseDashDust(transform, 1.0f);

            StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
            Push(PushState.Forward, -10.0f, float.MaxValue);

            m_gravity = 15.0f;

            // Checked because the looping source may already be gone by this point.
            if (loopingAudioSource != null) {
                Destroy(loopingAudioSource.gameObject);
            }

            SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);
        }

        if (spinEffect != null)
        {
            // Runs on both branches, so the spin visual is removed whether or not the boar was
            // stunned.
            Destroy(spinEffect.gameObject);
        }
    }
}
