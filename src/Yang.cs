/*
 * Drives one player character's moves as timed coroutines. Each private method takes the move's
 * AbilityData and an optional target, cross-fades an animation, applies pushes, spawns dust,
 * swipe, muzzle and particle effects, and calls CheckHit or Damage at set moments separated by
 * WaitForSeconds yields. Animations, attacks, sounds, prefabs, projectile counts and charge times
 * come from the AbilityData, while timings and push values are written into the code. Air moves
 * write the shared m_gravity and m_gravitySpeed fields and leave them set when they finish. Longer
 * moves start helper coroutines through m_abilityCoroutineKeeper, wait on them, and get results
 * back through callbacks. Counter, TeamAttack and Quake set the hit state to Invincible, and each
 * path that sets it calls RevertToDefaultHitState before finishing.
 */
using System.Collections;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// A move's length is the sum of its waits. For example, LightCombo_03 waits 0.1 + 0.1 + 0.05 + 0.1
/// + 0.3 = 0.65 s, so a change to any single delay shifts every step after it.
/// </summary>
public class Yang : PlayerCharacter
{
    /// <summary>
    /// Grounded dodge: it calls SetDodge with 0.8 and starts a forward push of 45 together with
    /// dust. After 0.1 s it issues a second forward push of 10. The coroutine then ends, so nothing
    /// in it stops the last push.
    /// </summary>
    IEnumerator DodgeLand(AbilityData abilityData, BaseEntity target)
    {
        // The alias at the top routes Debug to Roost.Debug, so these checks go through that
        // library's Assert rather than Unity's.
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);


        SetDodge(.8f);
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);

        Push(PushState.Forward, 45, float.MaxValue);
        FXManager.Instance.DashDust(transform, 1);
        yield return new WaitForSeconds(.1f);
        Push(PushState.Forward, 10, float.MaxValue);
    }
    /// <summary>
    /// Air dodge: it uses a shorter SetDodge value (0.5) than the ground version and eases the push
    /// with ScalePush instead of a second timed push. It also overrides gravity.
    /// </summary>
    IEnumerator DodgeAir(AbilityData abilityData,BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);

        SetDodge(.5f);
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        Push(PushState.Forward, 45, float.MaxValue);
        // Starts from the same 45 the push was just set to, with 5 and 0.25 s as the other
        // arguments.
        ScalePush(45, 5, .25f);
        // These gravity values stay set after the coroutine returns, because nothing in this
        // method restores them.
        m_gravitySpeed = .5f;
        m_gravity = 15;
        // No yield comes before this, so the whole dodge runs in the single step that starts the
        // coroutine.
        yield break;
    }

    /// <summary>
    /// Dash attack: a forward push of 25 with dust, then a push of 10 and a hit test 0.1 s in, then
    /// a push of 5 at 0.2 s.
    /// </summary>
    IEnumerator LightDodgeAttack(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .05f);
        Push(PushState.Forward, 25, float.MaxValue);

        FXManager.Instance.DashDust(transform, 1);
        yield return new WaitForSeconds(.1f);

        Push(PushState.Forward, 10, float.MaxValue);

        // Placing the hit test after the first wait makes it land 0.1 s into the animation rather
        // than on the first frame.
        CheckHit(abilityData.PrimaryAttack);


        yield return new WaitForSeconds(.1f);
        Push(PushState.Forward, 5, float.MaxValue);

    }

    /// <summary>
    /// First ground light hit: a push of 15 eased by ScalePush(15, 0, 0.2), with one hit test 0.1 s
    /// after the cross-fade.
    /// </summary>
    IEnumerator LightCombo_00(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null); 


        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);


        FXManager.Instance.DashDust(transform, 1);
        Push(PushState.Forward, 15, float.MaxValue);
        ScalePush(15, 0, .2f);

        yield return new WaitForSeconds(.1f);

        CheckHit(abilityData.PrimaryAttack);

    }

    /// <summary>
    /// The body matches LightCombo_00 step for step, so any difference between these two combo
    /// stages comes from the AbilityData supplied.
    /// </summary>
    IEnumerator LightCombo_01(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null); 

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);


        FXManager.Instance.DashDust(transform, 1);
        Push(PushState.Forward, 15, float.MaxValue);
        ScalePush(15, 0, .2f);

        yield return new WaitForSeconds(.1f);

        CheckHit(abilityData.PrimaryAttack);

    }

    /// <summary>
    /// Third light hit. After 0.1 s it issues a smaller push, fires the secondary muzzle effect and
    /// tests the hit. LightCombo_03 uses the primary muzzle, so the two stages alternate.
    /// </summary>
    IEnumerator LightCombo_02(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        FXManager.Instance.DashDust(transform, 1);

        Push(PushState.Forward, 15, float.MaxValue);
        yield return new WaitForSeconds(.1f);

        Push(PushState.Forward, 5, float.MaxValue);
        ShootFX(m_hardpoints.MuzzleSecondary);

        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// Two-part finisher. The first strike uses PrimaryAnimation and PrimaryAttack. The second
    /// cross-fades to SecondaryAnimation and tests SecondaryAttack. Neither of these is covered by
    /// the asserts, so the data must supply both.
    /// </summary>
    IEnumerator LightCombo_03(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        FXManager.Instance.DashDust(transform, 1);
        Push(PushState.Forward, 15, float.MaxValue);
        
        yield return new WaitForSeconds(.1f);

        Push(PushState.Forward, 5, float.MaxValue);
        ShootFX(m_hardpoints.MuzzlePrimary);

        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(.1f);

        // The second strike starts 0.2 s after the cross-fade, once the first hit has been tested.
        StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, .1f);
        FXManager.Instance.DashDust(transform, 1);
        Push(PushState.Forward, 5, float.MaxValue);


        // The push of 5 runs for only 0.05 s before the push of 30, which gives the second strike
        // a short lunge after a brief slow step.
        yield return new WaitForSeconds(.05f);

        Push(PushState.Forward, 30, float.MaxValue);

        yield return new WaitForSeconds(.1f);
        Push(PushState.Forward, 5, float.MaxValue);

        CheckHit(abilityData.SecondaryAttack);
      
        yield return new WaitForSeconds(.3f);
        // Land dust comes 0.3 s after the last hit test and is the final step of the move.
        FXManager.Instance.LandDust(transform);
    }


    /// <summary>
    /// First air light hit. Gravity is set to 15 with speed 0.1 before anything else, so the
    /// override is already in place when the push starts.
    /// </summary>
    IEnumerator LightComboAir_00(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        m_gravity = 15;
        m_gravitySpeed = .1f;

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        FXManager.Instance.DashDust(transform, 1);

        Push(PushState.Forward, 15, float.MaxValue);
        yield return new WaitForSeconds(.1f);
        Push(PushState.Forward, 5, float.MaxValue);


        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// Same steps as LightComboAir_00, with the gravity values written in the same order.
    /// </summary>
    IEnumerator LightComboAir_01(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);


        m_gravity = 15;
        m_gravitySpeed = .1f;

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        FXManager.Instance.DashDust(transform, 1);

        Push(PushState.Forward, 15, float.MaxValue);
        yield return new WaitForSeconds(.1f);
        Push(PushState.Forward, 5, float.MaxValue);
        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// Air finisher: a small negative forward push and a 0.25 s pause, then both sounds, a muzzle
    /// flash and two hit tests 0.05 s apart.
    /// </summary>
    IEnumerator LightComboAir_02(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);
        Debug.Assert(abilityData.SecondarySoundEffect != null);


        m_gravity = 15;
        m_gravitySpeed = .1f;

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .05f);
        FXManager.Instance.DashDust(transform, 1);

        // The push value is negative here, unlike the positive forward values used by the grounded
        // light hits.
        Push(PushState.Forward, -2.5f, float.MaxValue);

        yield return new WaitForSeconds(.25f);

        m_characterFX.CharSourceSound(abilityData.PrimarySoundEffect);
        m_characterFX.CharSourceSound(abilityData.SecondarySoundEffect);

        ShootFX(m_hardpoints.MuzzleSecondary);
        // Unlike the other ScalePush calls that follow a Push, this one starts from 45 rather than
        // from the -2.5 set above.
        ScalePush(45, 2.5f, .1f);

        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(.05f);

        // The second hit test uses SecondaryAttack, so PrimaryAttack lands at 0.25 s and
        // SecondaryAttack at 0.30 s.
        CheckHit(abilityData.SecondaryAttack);
    }

    /// <summary>
    /// With a target, Counter makes the character invincible, warps toward the target, and damages
    /// it only if the warp reports success. Without a target, it runs FailedCounter instead.
    /// </summary>
    IEnumerator Counter(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        if (target != null)
        {
            SetCurrentHitState(HitState.Invincible);

            bool reachedTarget = false;
            // The lambda writes into the local reachedTarget. If WarpToTarget never invokes the
            // callback, the flag stays false and no damage is dealt.
            yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToTarget(m_playerAbilities.WarpToTarget, target, (success) => reachedTarget = success));
            
            // Damage needs both the warp's success flag and a target that still compares non-null
            // at this point, after frames have passed.
            if (reachedTarget && target != null)
            {
                StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .05f);
                // Setting the clip state's time to 0.03 s starts the counter animation slightly
                // past its first frame.
                m_animation[abilityData.PrimaryAnimation.name].time = .03f;

                // Damage is applied straight to the target here instead of through CheckHit, which
                // the other melee moves use.
                target.Damage(this, abilityData.PrimaryAttack);
            }

            // This runs whether the warp succeeded or not, so invincibility never outlasts this
            // branch.
            RevertToDefaultHitState();
        }
        else
        {
            // The data comes from m_playerAbilities.FailedCounter, not from the abilityData passed
            // in. The target passed on is null on this path.
            yield return m_abilityCoroutineKeeper.StartCoroutine(FailedCounter(m_playerAbilities.FailedCounter, target));
        }
    }
    /// <summary>
    /// Calls OnFailedCounter before the animation, then waits 0.1 s so a caller that yields on this
    /// coroutine is held for that long.
    /// </summary>
    IEnumerator FailedCounter(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);


        OnFailedCounter();

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        yield return new WaitForSeconds(.1f);

        yield break;
    }

    /// <summary>
    /// A charged heavy attack. It plays a looping charge sound and the windup, and runs
    /// ChargeAbility on the Heavy input. It then picks the full or the partial strike from
    /// m_abilityFullyCharged, which is read after charging returns.
    /// </summary>
    IEnumerator Heavy(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.SecondaryAnimation != null);

        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);

        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.LoopSoundEffect != null);
        Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.LoopEndSoundEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);


        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        // The loop sound's AudioSource is parented to this transform and registered with
        // AddAbilityEffect. It is also destroyed explicitly once charging ends, below.
        AudioSource chargingAudioSource = SoundEffect.Create3DAudioInstance(abilityData.LoopSoundEffect, transform.position, transform);
        AddAbilityEffect(chargingAudioSource);

        StopAndCrossFadeAnimation(abilityData.WindupAnimation, .1f);
        // Declared here so the charge callback can assign it and later code can stop it. It stays
        // null if ChargeAbility never invokes the callback.
        ParticleSystem chargeEffect = null;

        // The delegate spawns the charge particle prefab on hands[1]. Any code in ChargeAbility
        // that calls it decides when the glow appears.
        yield return m_abilityCoroutineKeeper.StartCoroutine(ChargeAbility(ApplicationManager.Instance.PlayerInput.Heavy, abilityData.FullChargeTimeSeconds, abilityData.MaxChargeTimeSeconds, delegate ()
        {
            //START EFFECT
            chargeEffect = Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[1]).GetComponent<ParticleSystem>();
            Debug.Assert(chargeEffect != null);
            AddAbilityEffect(chargeEffect.gameObject);
        }));


        // The follow lock is set to true as soon as charging ends, before either strike branch
        // runs.
        m_followLock = true;

        if (chargingAudioSource != null)
            Destroy(chargingAudioSource.gameObject);

        if (m_abilityFullyCharged)
        {
            StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
            // ReorientPlayer takes the target by ref, so it may replace target as well as return
            // the new facing.
            transform.rotation = ReorientPlayer(abilityData, ref target);

            Push(PushState.Forward, 45, float.MaxValue);
            ScalePush(45, 2.5f, .15f);

            // The fire-fist effect is parented to hands[1] and stopped right after the hit test,
            // so it plays for about the 0.1 s strike.
            ParticleSystem fireFist = Util.InstantiatePrefabAsChild<Transform>(abilityData.PrimaryEffect, m_characterFX.BodyParts.hands[1]).GetComponent<ParticleSystem>();
            Debug.Assert(fireFist != null);
            AddAbilityEffect(fireFist);

            FXManager.Instance.DashDust(transform, 1);

            yield return new WaitForSeconds(.1f);

            m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);

            // The null check covers the case where the charge callback never created the effect.
            if (chargeEffect != null)
                chargeEffect.Stop();

            FXManager.Instance.LandDust(transform);
            FXManager.Instance.InverseDashDust(transform, 1);

            CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-5, 50, 20));

            SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);
            
            CheckHit(abilityData.PrimaryAttack);


            fireFist.Stop();

            GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
            // The full-charge branch ends with StopPush, and the partial branch does not.
            StopPush();
        }
        else
        {
            // Partial charge: SecondaryAnimation with a push of 25 eased to 0, then a swipe and a
            // hit test with SecondaryAttack at 0.15 s. SecondaryAnimation is asserted above, but
            // SecondaryAttack is not.
            StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, .1f);
            m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);

            FXManager.Instance.DashDust(transform, 1);

            Push(PushState.Forward, 25, float.MaxValue);
            ScalePush(25, 0, .2f);


            yield return new WaitForSeconds(.15f);


            CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-5, 50, 10));

            SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
            
            CheckHit(abilityData.SecondaryAttack);

            FXManager.Instance.LandDust(transform);
            FXManager.Instance.InverseDashDust(transform, 1);
            GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        }
    }
    /// <summary>
    /// Air heavy: both muzzles fire at once, then after 0.1 s the camera shakes, a PrimaryEffect
    /// swipe spawns rolled 90 degrees about z, and the hit is tested.
    /// </summary>
    IEnumerator HeavyAir(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);


        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        ShootFX(m_hardpoints.MuzzlePrimary);
        ShootFX(m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(.1f);

        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

        CreateSwipe(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 90));



        CheckHit(abilityData.PrimaryAttack);
        // Gravity is changed only after the hit test, so the earlier gravity values still apply
        // during the 0.1 s windup.
        m_gravity = 25;
        m_gravitySpeed = .25f;

    }
    /// <summary>
    /// Three strikes at 0.075 s, 0.275 s and 0.475 s. The muzzles go secondary, primary, secondary,
    /// and the third strike uses SecondaryAttack with a swipe at the Front body point instead of
    /// Center.
    /// </summary>
    IEnumerator HeavyCombo_00(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null); 

        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null); 
        Debug.Assert(abilityData.PrimarySoundEffect != null);


        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .05f);

        Push(PushState.Forward, 15, float.MaxValue);
        // ScalePush runs for 0.45 s, longer than the 0.075 s before the first strike, so the push
        // keeps easing through the early hits.
        ScalePush(15, 1, .45f);
        FXManager.Instance.DashDust(transform, 1);


        yield return new WaitForSeconds(.075f);



        m_characterFX.CharSourceSound(abilityData.PrimarySoundEffect);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-5, 50, 10));

        CheckHit(abilityData.PrimaryAttack);
        FXManager.Instance.DashDust(transform, 1);

        ShootFX(HardPoints.MuzzleSecondary);
        yield return new WaitForSeconds(.2f);


        m_characterFX.CharSourceSound(abilityData.PrimarySoundEffect);
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(350, 20, 170));

        CheckHit(abilityData.PrimaryAttack);
        FXManager.Instance.DashDust(transform, 1);

        ShootFX(HardPoints.MuzzlePrimary);
        yield return new WaitForSeconds(.2f);

        m_characterFX.CharSourceSound(abilityData.PrimarySoundEffect);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Front), Quaternion.Euler(15, 30, 40));

        CheckHit(abilityData.SecondaryAttack);
        FXManager.Instance.DashDust(transform, 1);

        ShootFX(HardPoints.MuzzleSecondary);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
    }
    /// <summary>
    /// A rising flurry. After 0.2 s it pushes up and zeroes gravity, then places six swipes 0.05 s
    /// apart at 0.20, 0.25, 0.30, 0.35, 0.40 and 0.45 s, with hit tests on the first, third and
    /// fourth swipes.
    /// </summary>
    IEnumerator HeavyCombo_01(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.SecondaryEffect != null);

        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);




        // This is the only move in the class that uses the air cross-fade variant.
        StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, .1f);



        yield return new WaitForSeconds(.2f);

        Push(PushState.Up, 15, float.MaxValue);
        ScalePush(15, 1, .45f);


        // Both gravity values are left at 0 when the coroutine ends, so the character keeps no
        // gravity until some other code writes these fields.
        m_gravity = 0;
        m_gravitySpeed = 0;

        FXManager.Instance.LandDust(transform);

        // This move uses hands[0], which HeavyCombo_02 treats as the left hand.
        ParticleSystem fireFist = Util.InstantiatePrefabAsChild<Transform>(abilityData.PrimaryEffect, m_characterFX.BodyParts.hands[0]).GetComponent<ParticleSystem>();
        Debug.Assert(fireFist != null);
        AddAbilityEffect(fireFist);

        // Unlike the fire fist, this SecondaryEffect instance is not passed to AddAbilityEffect.
        Util.InstantiatePrefabAsChild<Transform>(abilityData.SecondaryEffect, m_characterFX.BodyParts.hands[0]);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        // SetParent(null) detaches each swipe so it stays where it spawned instead of following
        // the rising character.
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-5, 15, -80)).SetParent(null);


        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        CheckHit(abilityData.PrimaryAttack);

        ShootFX(HardPoints.MuzzleSecondary);
        yield return new WaitForSeconds(.05f);

        CreateSwipe(m_baseEffects.HeavySwipeEffect,GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-10,235,230)).SetParent(null);
        
        yield return new WaitForSeconds(.05f);
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-5, 15, -80)).SetParent(null);

        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        CheckHit(abilityData.PrimaryAttack);

        ShootFX(HardPoints.MuzzleSecondary);
        yield return new WaitForSeconds(.05f);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(5, 160, 240)).SetParent(null);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        CheckHit(abilityData.PrimaryAttack);

        ShootFX(HardPoints.MuzzleSecondary);
        yield return new WaitForSeconds(.05f);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-5, 15, -80)).SetParent(null);

        yield return new WaitForSeconds(.05f);
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(-10, 235, 230)).SetParent(null);

    }

    /// <summary>
    /// Charge and blast: a small backward ease with glows on both hands, a 0.4 s pause, then a push
    /// of 10, both muzzles, a PrimaryEffect spawned 2 units ahead of the body center, a hit test
    /// and a medium camera shake.
    /// </summary>
    IEnumerator HeavyCombo_02(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.ChargeEffectPrefab != null);

        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        FXManager.Instance.InverseDashDust(transform, 0);

        Push(PushState.Forward, -2, float.MaxValue);
        ScalePush(-2, 0, .15f);

        // Both glows use the same ChargeEffectPrefab on hands[0] and hands[1], and both are
        // stopped at the moment of the blast.
        ParticleSystem leftChargeEffect = Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[0]).GetComponent<ParticleSystem>();
        Debug.Assert(leftChargeEffect != null);
        AddAbilityEffect(leftChargeEffect.gameObject);

        ParticleSystem rightChargeEffect = Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[1]).GetComponent<ParticleSystem>();
        Debug.Assert(rightChargeEffect != null);
        AddAbilityEffect(rightChargeEffect.gameObject);

        yield return new WaitForSeconds(.4f);


        Push(PushState.Forward, 10, float.MaxValue);
        ScalePush(10, 0, .2f);
        FXManager.Instance.DashDust(transform, 1);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        leftChargeEffect.Stop();
        rightChargeEffect.Stop();
        ShootFX(HardPoints.MuzzlePrimary);
        ShootFX(HardPoints.MuzzleSecondary);

        // PrimaryEffect is spawned here but is not among the asserts of this method.
        Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Center) + transform.forward * 2, transform.rotation, null);


        CheckHit(abilityData.PrimaryAttack);

        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
    }

    /// <summary>
    /// Forward blast: after 0.1 s it pushes forward 25, fires both muzzles, spawns the effect at
    /// the Front body point and tests the hit. Then it pushes back.
    /// </summary>
    IEnumerator BlastCombo(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);


        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);
        FXManager.Instance.DashDust(transform, 1);

        yield return new WaitForSeconds(.1f);
        Push(PushState.Forward, 25, float.MaxValue);
        ShootFX(m_hardpoints.MuzzlePrimary);
        ShootFX(m_hardpoints.MuzzleSecondary);

        Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Front), transform.rotation, null);

        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(.05f);
        // A negative value eased to 0 over 0.4 s. The three InverseDashDust calls that follow are
        // spaced 0.05 s apart and pass -1, 2 and 4 in turn.
        Push(PushState.Forward, -10, float.MaxValue);
        ScalePush(-10, 0, .4f);
        FXManager.Instance.InverseDashDust(transform, -1);
        yield return new WaitForSeconds(.05f);
        FXManager.Instance.InverseDashDust(transform, 2);

        yield return new WaitForSeconds(.05f);
        FXManager.Instance.InverseDashDust(transform, 4);

    }

    /// <summary>
    /// Air blast: gravity 20 with speed 0.3 during the shot, then after 0.1 s it issues a second
    /// push of 5, sets gravity to -15 with speed 0.2, and tests the hit.
    /// </summary>
    IEnumerator BlastComboAir(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        m_gravity = 20;
        m_gravitySpeed = .3f;

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);

        Push(PushState.Forward, 25, float.MaxValue);

        ShootFX(m_hardpoints.MuzzlePrimary);
        ShootFX(m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(.1f);
        Push(PushState.Forward, 5, float.MaxValue);

        // The sign of m_gravity flips here, and these values remain in effect after the coroutine
        // ends.
        m_gravity = -15;
        m_gravitySpeed = .2f;
        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// Team attack: only a GrimmCharacter target qualifies. The finisher runs only if the target
    /// reports this player's photon view as its finishing player once the attempt coroutine
    /// completes.
    /// </summary>
    IEnumerator TeamAttack(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.ChargeEffectPrefab != null);
        Debug.Assert(abilityData.PrimaryEffect != null);


        GrimmCharacter grimmTarget = target as GrimmCharacter;
        // StopPush runs before the type check, so even the early exit for a target that is not a
        // GrimmCharacter stops movement.
        StopPush();

        // This returns before invincibility or IsTeamAttacking are set, so nothing needs reverting
        // on this path.
        if (grimmTarget == null)
            yield break;


        SetCurrentHitState(HitState.Invincible);
        IsTeamAttacking = true;

        yield return m_abilityCoroutineKeeper.StartCoroutine(AttemptTeamAttack_Coroutine(abilityData, grimmTarget));


        // The target is checked again because the attempt coroutine spans frames. On failure, hit
        // state, the telegraph animation and the flag are all undone.
        if(grimmTarget == null || grimmTarget.GetTeamAttackFinishPlayerPhotonViewID() != photonView.viewID)
        {
            RevertToDefaultHitState();
            m_animation.Stop(abilityData.TelegraphAnimation.name);
            IsTeamAttacking = false;

            yield break;
        }

        // Records which player set up the team attack, as the target reports it.
        m_teamAttackSetupPlayerPhotonViewID = grimmTarget.GetTeamAttackSetupPlayerPhotonViewID();




        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .1f);

        Push(PushState.Forward, 10, float.MaxValue);
        // ScalePush starts from 75, not from the 10 just pushed.
        ScalePush(75, 1.5f, .2f);

        m_followLock = false;

        Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[1]);
        FXManager.Instance.LandDust(transform);
        yield return new WaitForSeconds(.55f);
        Push(PushState.Forward, 1, float.MaxValue);

        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Front) + transform.up, transform.rotation, null);

        if (grimmTarget != null)
        {
            // The main hit goes straight to the target through Damage, 0.55 s after the
            // cross-fade.
            grimmTarget.Damage(this, abilityData.PrimaryAttack);
        }

        for (int i = 0; i < abilityData.PrimaryProjectileCount; i++)
        {
            Debug.Assert(abilityData.SecondaryEffect != null);
            Debug.Assert(abilityData.SecondaryAttack != null);

            // Spike i spawns 2.5 × (i + 1) units ahead, pitched 25 degrees about x. With
            // PrimaryProjectileCount 3 the spikes sit at 2.5, 5 and 7.5 units.
            Transform dustSpike = Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, transform.position + (((transform.forward * 2.5f) * (i + 1))), Quaternion.Euler(transform.eulerAngles + new Vector3(25, 0, 0)), null);

            // The damage center is the spike position plus the attack collider's position rotated
            // by the character's facing, and the radius is taken from that collider.
            BaseCharacter.DamageTargetsInRadius(dustSpike.position + transform.rotation * abilityData.SecondaryAttack.Collider.transform.position, abilityData.SecondaryAttack.Collider.radius, this, grimmTarget, abilityData.SecondaryAttack);
        }
   
        yield return new WaitForSeconds(.65f);
        // After a 0.65 s recovery the character is forced to land before hit state and the
        // team-attack flag are reset.
        ForceLand();
        RevertToDefaultHitState();
        IsTeamAttacking = false;
    }


    /// <summary>
    /// Shotgun shot. The animation and gravity override depend on IsGrounded at the start. After
    /// 0.125 s a muzzle chosen by the ranged combo counter fires, the hit is tested, and a blast
    /// effect spawns at that muzzle.
    /// </summary>
    IEnumerator LightRanged(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.SecondaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryEffect != null);

        if (IsGrounded)
        {
            StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .05f);
        }
        else
        {
            m_gravity = 15;
            m_gravitySpeed = .2f;
            StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, .05f);
        }

        Push(PushState.Forward, -3, float.MaxValue);
        FXManager.Instance.InverseDashDust(transform, 0);

        yield return new WaitForSeconds(.125f);

        // An even counter picks the primary muzzle and an odd one the secondary: a counter of 0
        // gives primary, 1 gives secondary.
        Transform muzzleSpawnToUse = (m_comboCounters[ComboType.Ranged] % 2 == 0) ? m_hardpoints.MuzzlePrimary : m_hardpoints.MuzzleSecondary;

        ShootFX(muzzleSpawnToUse);

        CheckHit(abilityData.PrimaryAttack);

        // IsGrounded is read again here, 0.125 s after the animation choice, so the blast angle
        // follows the state at firing time. In the air the blast is pitched an extra 35 degrees
        // about x.
        Vector3 shotgunBlastRotation = IsGrounded ? transform.eulerAngles : transform.eulerAngles + new Vector3(35, 0, 0);

        Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, muzzleSpawnToUse.position, Quaternion.Euler(shotgunBlastRotation), null);

        yield return new WaitForSeconds(.1f);

        StopPush();
    }

    /// <summary>
    /// Missile volley: a hover with a backward push while TertiaryEffect plays at both muzzles,
    /// then after 0.3 s PrimaryProjectileCount missiles fired from alternating muzzles, each
    /// steered with OrbitalFollow toward the target when one is given.
    /// </summary>
    IEnumerator SpecialRanged(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.SecondaryAnimation != null);
        Debug.Assert(abilityData.PrimaryProjectile != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.SecondaryEffect != null);
        Debug.Assert(abilityData.TertiaryEffect != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);
        // With an even count the last shot always comes from the secondary muzzle, so every
        // missile belongs to a primary/secondary pair.
        Debug.Assert(abilityData.PrimaryProjectileCount % 2 == 0);

        StopAndCrossFadeAnimation(IsGrounded ? abilityData.PrimaryAnimation : abilityData.SecondaryAnimation, .1f);

        AirHover();

        Push(PushState.Forward, -2.5f, float.MaxValue);

        Util.InstantiatePrefab<Transform>(abilityData.TertiaryEffect, m_hardpoints.MuzzlePrimary.position, transform.rotation, m_hardpoints.MuzzlePrimary);
        Util.InstantiatePrefab<Transform>(abilityData.TertiaryEffect, m_hardpoints.MuzzleSecondary.position, transform.rotation, m_hardpoints.MuzzleSecondary);


        yield return new WaitForSeconds(.3f);

        m_characterFX.CharSourceSound(abilityData.PrimarySoundEffect);
        // AirHover is called both before the windup and again when firing starts.
        AirHover();
        ScalePush(5, 0, .3f);

        for (int i = 0; i < abilityData.PrimaryProjectileCount; i++)
        {
            bool primaryMuzzle = i % 2 == 0;
            ShootFX(primaryMuzzle ? m_hardpoints.MuzzlePrimary : m_hardpoints.MuzzleSecondary);

            Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Front), transform.rotation, null);
            Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, GetBodyPoint(BodyPoint.Front), transform.rotation, null);

            // Each missile is spawned at its muzzle with the character's facing, and SetOwner is
            // given this character. Its prefab must carry an OrbitalFollow component.
            Projectile missile = Util.InstantiatePrefab<Projectile>(abilityData.PrimaryProjectile, primaryMuzzle ? m_hardpoints.MuzzlePrimary.position : m_hardpoints.MuzzleSecondary.position, transform.rotation, null);
            missile.SetOwner(this);

            OrbitalFollow orbitalFollow = missile.GetComponent<OrbitalFollow>();
            Debug.Assert(orbitalFollow != null);

            if (target != null)
            {
                orbitalFollow.SetTarget(target);
            }

            // Only the second shot of a pair pushes back and waits, so both shots of a pair fire
            // in the same step. With count 4, shots 0 and 1 fire, a 0.05 s pause follows, then
            // shots 2 and 3 fire and the method ends without a final wait.
            if (primaryMuzzle == false)
            {
                Push(PushState.Forward, -10, float.MaxValue);
                FXManager.Instance.InverseDashDust(transform, 1);

                if (i < (abilityData.PrimaryProjectileCount - 1))
                {
                    yield return new WaitForSeconds(.05f);  
                }
            }
        }
    }

    /// <summary>
    /// Ground pound: the character turns invincible and phased, winds up, optionally holds for
    /// FullChargeTimeSeconds, then drives down with negative gravity until grounded. It then spawns
    /// the impact effect, tests the hit and fires a ring of projectiles.
    /// </summary>
    IEnumerator Quake(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.ChargeEffectPrefab != null);


        SetCurrentHitState(HitState.Invincible);

        StopAndCrossFadeGroundAnimation(abilityData.WindupAnimation, .1f);

        Push(PushState.Forward, 3, float.MaxValue);
        gameObject.layer = GameManager.Instance.Layers.PhasedLayer;
        m_gravity = 20;

        yield return new WaitForSeconds(.1f);
        Transform newQuakeChargeGlow = Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[1]);
        AddAbilityEffect(newQuakeChargeGlow.gameObject);
        m_gravitySpeed = .1f;

        yield return new WaitForSeconds(.1f);

        // Here FullChargeTimeSeconds is a fixed extra wait rather than a player-held charge as in
        // Heavy. A value of 0 or less skips it.
        if (abilityData.FullChargeTimeSeconds > 0)
        {
            yield return new WaitForSeconds(abilityData.FullChargeTimeSeconds);
        }

        StopAndCrossFadeGroundAnimation(abilityData.PrimaryAnimation, .2f);
        m_gravitySpeed = 1;
        m_gravity = -30;

        // The loop checks once per frame at end of frame and exits only when IsGrounded becomes
        // true.
        while (IsGrounded == false)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(.1f);

        Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, transform.position, abilityData.PrimaryEffect.transform.rotation, null);

        CheckHit(abilityData.PrimaryAttack);

        // A positive charge time selects the medium shake, and otherwise the small one.
        GameManager.Instance.PlayerCamera.Shake(transform.position, abilityData.FullChargeTimeSeconds > 0 ? GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium : GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

        if (newQuakeChargeGlow != null)
        {
            // Every ParticleSystem under the glow is stopped rather than only the root, and the
            // glow object itself is not destroyed here.
            foreach(ParticleSystem particles in newQuakeChargeGlow.GetComponentsInChildren<ParticleSystem>())
            {
                particles.Stop();
            }
        }

        StopPush();

        if (abilityData.PrimaryProjectile != null)
        {
            // The angle step is 2π divided by the count. With 4 projectiles the step is π/2, so
            // offsets at radius 6 land near (6,0,0), (0,0,6), (-6,0,0) and (0,0,-6). With a count
            // of 0 the division gives infinity, but the loop does not run.
            float angleOffset = Mathf.PI * 2 / abilityData.PrimaryProjectileCount;

            for (int i = 0; i < abilityData.PrimaryProjectileCount; i++)
            {
                Vector3 spawnOffset = new Vector3(6 * Mathf.Cos(i * angleOffset), 0, 6 * Mathf.Sin(i * angleOffset));

                Projectile projectile = Util.InstantiatePrefab<Projectile>(abilityData.PrimaryProjectile, transform.position + spawnOffset, (abilityData.PrimaryProjectile.transform.rotation), null);
                projectile.SetOwner(this);
            }
        }

        gameObject.layer = GameManager.Instance.Layers.PlayerLayer;

        RevertToDefaultHitState();
    }


    /// <summary>
    /// Drops the character to the ground, plays the warp animation with dust, then runs the
    /// position warp and forwards its success flag to result. Callers must pass a non-null result,
    /// since it is invoked without a check.
    /// </summary>
    IEnumerator WarpToTarget(AbilityData abilityData, BaseEntity target, System.Action<bool> result)
    {
        Debug.Assert(target != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);

        // Both helper coroutines run through m_abilityCoroutineKeeper and are waited on in order,
        // so the warp starts only after the drop finishes.
        yield return m_abilityCoroutineKeeper.StartCoroutine(DropToGround_Coroutine());

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, .05f);
        FXManager.Instance.DashDust(transform, 1);

        yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToPosition_Coroutine(target, (success) => { result(success); }));
    }
}
