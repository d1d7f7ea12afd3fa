/*
 * Scripts the melee android's abilities as coroutines that chain wind-ups, dodges and timed
 * strikes. Jab and Spin open with a counterable wind-up lasting the clip length minus 0.1 s. Combo
 * chooses by target distance between a dodge and a fixed 0.5 s wind-up, and Recover always dodges
 * first. Jab, Combo and Recover run their follow-up coroutines through m_abilityCoroutineKeeper
 * and yield on them, so each step finishes before the next starts. Every strike sequence lands one
 * or more SecondaryAttack checks first and ends on a single PrimaryAttack check.
 */
#region

using System.Collections;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

#endregion

public class AndroidMelee : Android
{
    IEnumerator Jab(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.WindupAnimation != null);

        StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.1f);

        // IsWindingUp and IsCounterable are raised together and dropped together only after the
        // wait, so a 1.0 s wind-up clip gives a 0.9 s counter window.
        IsWindingUp = true;
        IsCounterable = true;
        yield return new WaitForSeconds(abilityData.WindupAnimation.length - 0.1f);
        IsWindingUp = false;
        IsCounterable = false;

        yield return m_abilityCoroutineKeeper.StartCoroutine(JabAttack(abilityData, target));
    }

    IEnumerator JabAttack(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);

        yield return new WaitForSeconds(0.033F);

        Push(PushState.Forward, 25f);
        ScalePush(target: 25f, overTime: 0.2F);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        // Four SecondaryAttack checks run 0.066 s apart, each with an effect 3 units ahead of the
        // primary muzzle. They land at about 0.033, 0.099, 0.165 and 0.231 s after the animation
        // starts.
        for (int count = 0; count < 4; count++)
        {
            Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.MuzzlePrimary.position + transform.forward * 3f, m_hardpoints.MuzzlePrimary.rotation);
            CheckHit(abilityData.SecondaryAttack);
            yield return new WaitForSeconds(0.066F);
        }

        // After the last loop wait the finisher comes at about 0.366 s (0.033 + 4 × 0.066 +
        // 0.069), with a stronger push and the PrimaryAttack check.
        yield return new WaitForSeconds(0.069F);
        Push(PushState.Forward, 35f, 0.1f);

        Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.MuzzlePrimary.position + transform.forward * 3f, m_hardpoints.MuzzlePrimary.rotation);
        CheckHit(abilityData.PrimaryAttack);
    }

    IEnumerator Combo(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.WindupAnimation != null);

        // A null target skips the distance test and takes the wind-up branch. Only a target closer
        // than MinRange triggers the dodge, which is flagged as an unstoppable wind-up rather than
        // as counterable.
        if (target != null && Vector3.Distance(transform.position, target.transform.position) < abilityData.TargetingFilters.MinRange)
        {
            IsWindingUpUnstoppableAttack = true;
            yield return m_abilityCoroutineKeeper.StartCoroutine(Dodge(abilityData, target));
            IsWindingUpUnstoppableAttack = false;
        }
        else
        {
            StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.1f);

            IsWindingUp = true;
            IsCounterable = true;
            yield return new WaitForSeconds(0.5F);
            IsWindingUp = false;
            IsCounterable = false;
        }

        yield return m_abilityCoroutineKeeper.StartCoroutine(ComboAttack(abilityData, target));
    }

    /// <summary>
    /// Plays dust and wave effects, the telegraph animation and a -30 forward push scaled toward
    /// -30 over 0.3 s, then holds for 0.5 s in total. Combo and Recover both yield on it before
    /// starting ComboAttack.
    /// </summary>
    IEnumerator Dodge(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);

        FXManager.Instance.LandDust(transform);
        FXManager.Instance.Wave(Center());
        FXManager.Instance.DashDust(transform, 5f);

        StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.1f);

        Push(PushState.Forward, -30f);
        ScalePush(target: -30f, overTime: 0.3F);

        FXManager.Instance.LandDust(transform);
        FXManager.Instance.InverseDashDust(transform, 1f);

        yield return new WaitForSeconds(0.3F);

        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.2F);
    }

    /// <summary>
    /// Two swipes are placed with TransformPoint at local offsets, so they follow the android's
    /// position and facing. The SecondaryAttack hit lands at 0.13 s and the PrimaryAttack hit at
    /// 0.48 s (0.13 + 0.15 + 0.2), with a second forward push between them.
    /// </summary>
    IEnumerator ComboAttack(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        Push(PushState.Forward, 60f);
        ScalePush(target: 60F, overTime: 0.1F);

        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);

        yield return new WaitForSeconds(0.13F);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        CreateSwipe(abilityData.PrimaryEffect, transform.TransformPoint(0.38f, 1.68f, 0.6f), Quaternion.Euler(355, 346, 20));
        CheckHit(abilityData.SecondaryAttack);

        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.15F);

        Push(PushState.Forward, 40f);
        ScalePush(target: 40F, overTime: 0.2F);

        yield return new WaitForSeconds(0.2F);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        CreateSwipe(abilityData.PrimaryEffect, transform.TransformPoint(0.37f, 1.23f, 1.48f), Quaternion.Euler(355, 36, 23));
        CheckHit(abilityData.PrimaryAttack);

        FXManager.Instance.LandDust(transform);

        // Called only after the second hit, so the pushes started above end together with the
        // attack.
        StopPush();
    }

    IEnumerator Recover(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);

        // The immune hit state is set before the dodge and is not reset inside this coroutine, so
        // it stays set through the ComboAttack that follows.
        SetCurrentHitState(HitState.Immune);

        IsWindingUpUnstoppableAttack = true;
        yield return m_abilityCoroutineKeeper.StartCoroutine(Dodge(abilityData, target));
        IsWindingUpUnstoppableAttack = false;

        yield return m_abilityCoroutineKeeper.StartCoroutine(ComboAttack(abilityData, target));
    }

    IEnumerator Spin(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.1f);

        IsWindingUp = true;
        IsCounterable = true;
        yield return new WaitForSeconds(abilityData.WindupAnimation.length - 0.1f);
        IsWindingUp = false;
        IsCounterable = false;

        // After the wind-up the three strikes land at about 0.09, 0.55 (0.09 + 0.41 + 0.05) and
        // 1.07 s, each preceded by its own 25 push. Only the last strike uses PrimaryAttack and is
        // placed at the top body point instead of the center, and a further 0.44 s is held before
        // the coroutine ends.
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);

        Push(PushState.Forward, 25f);
        ScalePush(target: 25f, overTime: 0.13F);

        yield return new WaitForSeconds(0.09F);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        CheckHit(abilityData.SecondaryAttack);
        CreateSwipe(abilityData.PrimaryEffect, Center(), Quaternion.Euler(0, 0, 0));
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.41f);

        Push(PushState.Forward, 25f);
        ScalePush(target: 25f, overTime: 0.16f);

        yield return new WaitForSeconds(0.05f);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        CheckHit(abilityData.SecondaryAttack);
        CreateSwipe(abilityData.PrimaryEffect, Center(), Quaternion.Euler(0, 0, 0));
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.46f);

        Push(PushState.Forward, 25f);
        ScalePush(target: 25f, overTime: 0.3F);

        yield return new WaitForSeconds(0.06f);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        CheckHit(abilityData.PrimaryAttack);
        CreateSwipe(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, 0, 0));
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.44f);
    }

    /// <summary>
    /// Adds nothing to the base serialization, so the melee android streams no extra state of its
    /// own.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
