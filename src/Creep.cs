/*
 * Base behaviour for burrowing creeps: spawning, a flip attack and its counter follow-up, digging
 * toward a target, and recovering by digging away. Each ability is a timed coroutine that
 * crossfades animations, switches counter and hit-state flags, and plays sounds and dust. Dig and
 * Recover hide the body, travel through PushToPosition run via the ability coroutine keeper, then
 * resurface. Dig ends through the virtual OnDigComplete so subclasses can change its effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Roost;
using Debug = Roost.Debug;

public class Creep : GrimmCharacter 
{
    protected override IEnumerator Spawn()
	{
        Debug.Assert(m_spawnAnimation != null);

        // Hidden for the first 0.4s. m_canLand is set only at the end, 1.0s after spawn starts.
        m_characterFX.SetVisibility(false);
        yield return new WaitForSeconds(0.4f);
        StopAndCrossFadeAnimation(m_spawnAnimation, 0.1f);

        FXManager.Instance.SmashDust(transform);
   	    m_characterFX.SetVisibility(true);
        StopPush();

        yield return new WaitForSeconds(0.5f);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.1f);
        m_canLand = true;
    }

    /// <summary>
    /// The counter window lasts the telegraph clip minus the 0.05s crossfade. An 0.8s clip gives a
    /// 0.75s window.
    /// </summary>
    protected IEnumerator Flip(AbilityData abilityData, BaseEntity target)
	{
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);

        IsWindingUp = true;
        IsCounterable = true;

        StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.05f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        yield return new WaitForSeconds(abilityData.TelegraphAnimation.length - 0.05f);
        IsWindingUp = false;
        IsCounterable = false;
        StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.05f);

        // Start the sound effect
        AddAbilityEffect(SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform));
        yield return new WaitForSeconds(abilityData.WindupAnimation.length - 0.05f);

        // From here on, the steps match FailedCounterReaction.
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.05f);
        yield return new WaitForSeconds(0.05f);

        Push(PushState.Forward, 45.0f, float.MaxValue);
        yield return new WaitForSeconds(0.1f);
        Push(PushState.Forward, -7.0f, float.MaxValue);

        // The swipe uses the first entry in SwipeEffects, rolled 90 degrees about z.
        CreateSwipe(m_baseEffects.SwipeEffects[0],
            GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 90.0f));
        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.2f);
        StopPush();
    }

    /// <summary>
    /// Performs only the strike part of Flip, with no telegraph, windup or counter window.
    /// </summary>
    protected IEnumerator FailedCounterReaction(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.05f);
        yield return new WaitForSeconds(0.05f);

        Push(PushState.Forward, 45.0f, float.MaxValue);
        yield return new WaitForSeconds(0.1f);
        Push(PushState.Forward, -7.0f, float.MaxValue);

        CreateSwipe(m_baseEffects.SwipeEffects[0],
            GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 90.0f));
        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.2f);
        StopPush();
    }

    /// <summary>
    /// Telegraphs as an unstoppable windup, then burrows while invincible, travels, and resurfaces
    /// immune before running the dig-complete hook.
    /// </summary>
    protected IEnumerator Dig(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.LoopStartSoundEffect != null);
        Debug.Assert(abilityData.LoopSoundEffect != null);
        Debug.Assert(abilityData.LoopEndSoundEffect != null);

        IsWindingUpUnstoppableAttack = true;
        StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.05f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        yield return new WaitForSeconds(abilityData.TelegraphAnimation.length - 0.05f);
        IsWindingUpUnstoppableAttack = false;
        StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.05f);
        SoundEffect.Create3DAudioInstance(abilityData.LoopStartSoundEffect, transform.position, transform);

        yield return new WaitForSeconds(abilityData.WindupAnimation.length - 0.05f);
        FXManager.Instance.LandDust(transform);

        // Invincible only while underground; it becomes Immune again once travel ends.
        SetCurrentHitState(HitState.Invincible);
        m_characterFX.SetVisibility(false);

        yield return new WaitForSeconds(0.4f);
        FXManager.Instance.SmashDust(transform);

        AudioSource loopingSoundAudioSource = SoundEffect.Create3DAudioInstance(
            abilityData.LoopSoundEffect, transform.position, transform);
        AddAbilityEffect(loopingSoundAudioSource);

        // Travel to the player, regardless of whether the target is null or not - if it is no target, fake it.
        yield return m_abilityCoroutineKeeper.StartCoroutine(
            PushToPosition(target != null ? target.transform.position : transform.position + transform.forward * 100.0f, 1.0f));

        // Set before the hook, so the creep is already Immune when OnDigComplete runs.
        SetCurrentHitState(HitState.Immune);
        if (loopingSoundAudioSource != null)
        {
            Destroy(loopingSoundAudioSource.gameObject);
        }
        SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

        // At the end of the dig, do stuff
        OnDigComplete(abilityData, target);

        FXManager.Instance.SmashDust(transform);
        m_characterFX.SetVisibility(true);

        yield return new WaitForSeconds(0.5f);
        FXManager.Instance.LandDust(transform);
    }

    /// <summary>
    /// Callback which happens after dig finishes.
    /// </summary>
    protected virtual void OnDigComplete(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        CheckHit(abilityData.PrimaryAttack);
    }


    /// <summary>
    /// Plays the recovery animation/sound fx, followed by a dig back and resurfacing.
    /// </summary>
    IEnumerator Recover(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.LoopStartSoundEffect != null);
        Debug.Assert(abilityData.LoopSoundEffect != null);
        Debug.Assert(abilityData.LoopEndSoundEffect != null);

        SetCurrentHitState(HitState.Immune);
        // Turns to face the opposite way before digging off.
        transform.rotation = Quaternion.LookRotation(-transform.forward, Vector3.up);

        StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.05f);
        SoundEffect.Create3DAudioInstance(abilityData.LoopStartSoundEffect, transform.position, transform);
        yield return new WaitForSeconds(abilityData.WindupAnimation.length - 0.05f);

        SetCurrentHitState(HitState.Invincible);
        m_characterFX.SetVisibility(false);

        yield return new WaitForSeconds(0.4f);
        FXManager.Instance.SmashDust(transform);

        AudioSource loopingSoundAudioSource = SoundEffect.Create3DAudioInstance(
            abilityData.LoopSoundEffect, transform.position, transform);
        AddAbilityEffect(loopingSoundAudioSource);

        // Only the distance to this point matters, because PushToPosition compares magnitudes. The
        // push itself runs along the new forward direction, and travel ends after 100 units or
        // 0.5s.
        yield return m_abilityCoroutineKeeper.StartCoroutine(PushToPosition(transform.position - transform.forward * 100.0f, 1.0f));
        
        if (loopingSoundAudioSource != null)
        {
            Destroy(loopingSoundAudioSource.gameObject);
        }
        SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);

        QuickLock(target);
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    	FXManager.Instance.SmashDust(transform);

        m_characterFX.SetVisibility(true);
        SetCurrentHitState(HitState.Immune);

        FXManager.Instance.LandDust(transform);
    }

    /// <summary>
    /// Pushes at 35 in the sign of pushDirection (zero counts as positive). It stops when the
    /// distance travelled exceeds the start-to-target distance, or after 0.5s.
    /// </summary>
    IEnumerator PushToPosition(Vector3 targetPosition, float pushDirection)
    {
        m_followLock = false;
        Vector3 startingPosition = transform.position;

        Push(PushState.Forward, 35.0f * Mathf.Sign(pushDirection), float.MaxValue);
        Timer timer = new Timer(0.5f);

        while (!timer.HasElapsed)
        {
            Vector3 toTarget = transform.position - startingPosition;
            // Squared lengths skip the square root. A target 10 away is compared against 100.
            if (toTarget.sqrMagnitude > (targetPosition - startingPosition).sqrMagnitude)
            {
                StopPush();
                break;
            }
            yield return null;
        }

        // Also reached after an early break, which makes the second StopPush a repeat call.
        StopPush();
    }

    public override void OnPhotonSerializeView(
        PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
