/*
 * Enemy whose attacks are coroutines: Swipe, Spin, Lunge and Dig each take an AbilityData and step
 * through animation, sound, effect spawning and CheckHit on fixed delays. The asserts at the top
 * of each check the AbilityData fields it uses. Hit timing lives in the hard-coded WaitForSeconds
 * values, so changing an animation clip usually means retuning them. Dig also moves the body with
 * Push and StopPush and switches hit state around its underground phase.
 */
using System.Collections;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

public class MiniDeathstalker : HitboxGrimm
{
    [Header("Deathstalker")]
    [SerializeField] private Transform m_stinger;

    protected override void Awake()
    {
        base.Awake();
        
        // This runs after base.Awake and doubles the playback speed of the base run clip for this
        // enemy.
        m_animation[m_baseAnimations.Run.name].speed = 2.0f;
    }

    protected override IEnumerator Spawn()
    {
        Debug.Assert(m_spawnAnimation != null);
        StopAndCrossFadeAnimation(m_spawnAnimation, 0.1f);
        // Holds the coroutine for 0.65s, so whatever waits on Spawn resumes only after the spawn
        // animation has had time to play.
        yield return new WaitForSeconds(0.65f);
    }

    private IEnumerator Swipe(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);


        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        // The first strike lands 0.7s into the animation.
        yield return new WaitForSeconds(0.7f);

        CheckHit(abilityData.PrimaryAttack);
        // The effect is placed 0.93 right of center at height 2.1 in local space and parented to
        // this transform, so it follows the body.
        Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.TransformPoint(0.93f, 2.1f, 0f), Quaternion.Euler(transform.eulerAngles + new Vector3(0, 52.94f, 213.24f)), transform);
        m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
        
        // Forward push with no duration limit. It is applied again before the second strike, whose
        // effect mirrors the first at -0.93 on the local x axis.
        Push(PushState.Forward, 5f, float.MaxValue);
        yield return new WaitForSeconds(0.25f);
        Push(PushState.Forward, 5f, float.MaxValue);

        CheckHit(abilityData.PrimaryAttack);
        Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.TransformPoint(-0.93f, 2.1f, 0f), Quaternion.Euler(transform.eulerAngles + new Vector3(0, 284.2f, 335.94f)), transform);
        m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
    }

    private IEnumerator Spin(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);        
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.SecondaryEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);
        Debug.Assert(m_stinger != null);

        StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.1f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        // The windup lasts as long as the ability's full charge time before the spin animation
        // starts.
        yield return new WaitForSeconds(abilityData.FullChargeTimeSeconds);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

        yield return new WaitForSeconds(0.15f);

        // Spawned at Center() with no parent, so the effects stay where the spin happened.
        Util.InstantiatePrefab(abilityData.PrimaryEffect, Center(), transform.rotation, null);
        Util.InstantiatePrefab(abilityData.SecondaryEffect, Center(), transform.rotation, null);
        m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, Center(), transform);

        CheckHit(abilityData.PrimaryAttack);        
    }

    private IEnumerator Lunge(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        // The stinger effect, sound and hit come 0.77s after the lunge animation starts.
        yield return new WaitForSeconds(0.77f);

        m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
        // Uses m_stinger's position and rotation at this moment; nothing is parented, so the
        // effect and sound stay where they were created.
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, m_stinger.position, null);        
        Util.InstantiatePrefab(abilityData.PrimaryEffect, m_stinger.position, m_stinger.rotation, null);

        CheckHit(abilityData.PrimaryAttack);
    }

    protected IEnumerator Dig(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.SecondaryAnimation != null);        
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.LoopStartSoundEffect != null);
        Debug.Assert(abilityData.LoopEndSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
        SoundEffect.Create3DAudioInstance(abilityData.LoopStartSoundEffect, transform.position, transform);

        // Waits the full length of the dig-in clip before going underground.
        yield return new WaitForSeconds(abilityData.PrimaryAnimation.length);        
        FXManager.Instance.LandDust(transform);

        // Invincible and hidden while tunnelling.
        SetCurrentHitState(HitState.Invincible);
        m_characterFX.SetVisibility(false);
        yield return new WaitForSeconds(0.4f);
        FXManager.Instance.SmashDust(transform);
        
        m_followLock = false;

        Vector3 startingPosition = transform.position;
        // With no target, the goal is a point 100 units straight ahead.
        Vector3 targetPosition = target != null ? target.transform.position : transform.position + transform.forward * 100f;
        Push(PushState.Forward, 35f, float.MaxValue);
        Timer timer = new Timer(0.5f);
        
        while (!timer.HasElapsed)
        {
            // The dash stops as soon as the distance moved exceeds the distance to the goal,
            // compared as squared lengths. A goal 6 units away gives 36, so moving 6.1 units
            // (37.21) ends the dash before the timer does.
            if ((transform.position - startingPosition).sqrMagnitude > (targetPosition - startingPosition).sqrMagnitude)
            {
                StopPush();
                break;
            }

            yield return new WaitForEndOfFrame();
        }
        // This ends the push on the timer path; the early-stop path also arrives here after its
        // break.
        StopPush();

        // The body surfaces as Immune rather than Invincible, becomes visible again and hits once
        // at the exit point.
        SetCurrentHitState(HitState.Immune);
        SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);
        StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, 0.1f);
        CheckHit(abilityData.PrimaryAttack);
        FXManager.Instance.SmashDust(transform);
        m_characterFX.SetVisibility(true);
        yield return new WaitForSeconds(0.5f);
        FXManager.Instance.LandDust(transform);
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Adds nothing to the base serialization.
        base.OnPhotonSerializeView(stream, info);
    }
}
