/*
 * Runs a player character's abilities as Unity coroutines. Each one takes an AbilityData and an
 * optional target, and steps through animation cross-fades, Push and ScalePush calls, swipe
 * effects and CheckHit or Damage calls, with WaitForSeconds delays between them. Several routines
 * write the inherited m_gravity and m_gravitySpeed fields partway through a move and write them
 * again later in the same routine, so where those writes sit relative to the waits shapes the
 * move. Longer abilities start nested coroutines on m_abilityCoroutineKeeper and yield on them;
 * nested results come back through delegates that set captured locals, which are read only after
 * the yield resumes. FireProjectile is a plain helper that FinalRanged uses to spawn and launch a
 * projectile.
 */
using System.Collections;
using Roost;
using Debug = Roost.Debug;
using UnityEngine;

/// <summary>
/// Declares no fields of its own; every routine reads and writes state reached through
/// PlayerCharacter, such as m_gravity, m_gravitySpeed, m_hardpoints, m_characterFX, m_baseEffects
/// and m_abilityCoroutineKeeper.
/// </summary>
public class Ruby : PlayerCharacter
{
  /// <summary>
  /// The waits add up to 0.15 s. SetDodge(0.7f) is called first. At 0.05 s the effect spawns, the
  /// character is hidden, Push gets 35 and dash dust plays. At 0.15 s Push gets 10, land dust plays
  /// and visibility returns. The target parameter is not read.
  /// </summary>
  private IEnumerator DodgeLand(AbilityData abilityData, BaseEntity target)
  {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryEffect != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
    SetDodge(0.7f);

    yield return new WaitForSeconds(0.05f);

    FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, Center(), transform.rotation);
    // The hidden window runs from here until the SetVisibility(true) 0.1 s later; the two calls
    // must stay paired, or the character is left invisible.
    m_characterFX.SetVisibility(false);
    Push(PushState.Forward, 35.0f);
    FXManager.Instance.DashDust(transform, 5.0f);

    yield return new WaitForSeconds(0.1f);
      
    Push(PushState.Forward, 10.0f);
    FXManager.Instance.LandDust(transform);
    m_characterFX.SetVisibility(true);
  }

  /// <summary>
  /// Unlike DodgeLand, Push(45) and ScalePush(45, 5, 0.3) happen before the first wait.
  /// m_gravitySpeed 0.5 and m_gravity 15 are set once and left at those values when the routine
  /// returns.
  /// </summary>
  private IEnumerator DodgeAir(AbilityData abilityData, BaseEntity target)
  {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryEffect != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
    SetDodge(0.5f);
    Push(PushState.Forward, 45.0f);
    ScalePush(45.0f, 5.0f, 0.3f);
    m_gravitySpeed = 0.5f;
    m_gravity = 15.0f;

    yield return new WaitForSeconds(0.05f);

    FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, Center(), transform.rotation);
    // Hidden from 0.05 s to 0.15 s, the same 0.1 s window as DodgeLand.
    m_characterFX.SetVisibility(false);

    yield return new WaitForSeconds(0.1f);

    m_characterFX.SetVisibility(true);
  }

    /// <summary>
    /// The character sound plays at once. Push(20) comes at 0.06 s, and the swipe and CheckHit land
    /// at 0.14 s (0.06 + 0.08). StopPush follows in the same step as the hit.
    /// </summary>
    private IEnumerator LightCombo_00(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        yield return new WaitForSeconds(0.06f);

        // The push starts after the animation has begun crossfading, so the first 0.06 s of the
        // strike has no forward movement from this routine.
        Push(PushState.Forward, 20.0f);

        yield return new WaitForSeconds(0.08f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 25.0f, 0.0f));

        CheckHit(abilityData.PrimaryAttack);
        FXManager.Instance.LandDust(transform);

        StopPush();
    }

    /// <summary>
    /// Same sequence as LightCombo_00 but with no character sound and a 0.05 s second wait, so the
    /// hit lands at 0.11 s. The swipe uses yaw -25 and roll 180 where LightCombo_00 uses yaw 25
    /// with no roll.
    /// </summary>
    private IEnumerator LightCombo_01(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        yield return new WaitForSeconds(0.06f);

        Push(PushState.Forward, 20.0f);

        yield return new WaitForSeconds(0.05f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, -25.0f, 180.0f));

        CheckHit(abilityData.PrimaryAttack);
        FXManager.Instance.LandDust(transform);

        StopPush();
    }

    /// <summary>
    /// Checks PrimaryAttack three times, at 0.1, 0.2 and 0.3 s. The first swipe comes from the body
    /// centre and the next two from the top point. Push(15) starts at once and StopPush is called
    /// between the second and third hits.
    /// </summary>
    private IEnumerator LightCombo_02(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        Push(PushState.Forward, 15.0f);

        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 45.0f, 0.0f));
        CheckHit(abilityData.PrimaryAttack);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0.0f, 25.0f, 0.0f));
        CheckHit(abilityData.PrimaryAttack);

        StopPush();

        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0.0f, 36.0f, 0.0f));
        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// Uses StopAndCrossFadeAirAnimation rather than the ground variant. PrimaryAttack is checked
    /// at 0.15 s and SecondaryAttack at 0.25 s, with Push(-7) between them. At 0.35 s it shakes the
    /// camera, spawns land, dust and DustSmash effects at FrontAndCenter, and finally sets
    /// m_gravity to 20.
    /// </summary>
    private IEnumerator LightCombo_03(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);

        StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        Push(PushState.Forward, 8.0f);

        FXManager.Instance.DashDust(transform, 1.0f);
        // The muzzle effect fires at the start, together with the dash dust, 0.15 s before the
        // first hit.
        ShootFX(m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(0.15f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-20.0f, 0.0f, 90.0f));
        CheckHit(abilityData.PrimaryAttack);
        Push(PushState.Forward, -7.0f);

        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-20.0f, 0.0f, 90.0f));
        // The second swipe repeats the first one's rotation but checks SecondaryAttack, which is
        // why that field is asserted above.
        CheckHit(abilityData.SecondaryAttack);

        StopPush();

        yield return new WaitForSeconds(0.1f);

        // This closing step plays 0.1 s after StopPush, so the camera shake and ground effects
        // follow the last hit instead of landing with it.
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        FXManager.Instance.CreateLandEffect(m_hardpoints.FrontAndCenter.position, 7.0f, 0.0f, transform.rotation);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1.0f);

        Push(PushState.Forward, -4.0f);

        Debug.Assert(m_hardpoints.FrontAndCenter != null);

        DustSmash(m_hardpoints.FrontAndCenter.position);

        m_gravity = 20.0f;
    }

    /// <summary>
    /// Sets m_gravity 15 and m_gravitySpeed 0.1 before any wait. Push(8) comes at 0.05 s, and the
    /// hit with a further Push(4) at 0.175 s. At 0.275 s the routine writes m_gravity 0 and
    /// m_gravitySpeed 1, the same closing pair LightComboAir_01 to _03 write.
    /// </summary>
    private IEnumerator LightComboAir_00(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        m_gravity = 15.0f;
        m_gravitySpeed = 0.1f;

        yield return new WaitForSeconds(0.05f);
        Push(PushState.Forward, 8.0f);
        yield return new WaitForSeconds(0.125f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-35.0f, 25.0f, 30.0f));
        CheckHit(abilityData.PrimaryAttack);
        Push(PushState.Forward, 4.0f);

        yield return new WaitForSeconds(0.1f);

        // The closing write is unconditional, so any gravity values set elsewhere during the last
        // 0.1 s are overwritten here.
        m_gravity = 0.0f;
        m_gravitySpeed = 1.0f;
    }

    /// <summary>
    /// Sets only m_gravitySpeed up front, so m_gravity keeps its earlier value until the hit at
    /// 0.15 s, where it becomes 20 just before the swipe. The closing reset comes 0.1 s later, at
    /// 0.25 s.
    /// </summary>
    private IEnumerator LightComboAir_01(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        m_gravitySpeed = 0.1f;

        Push(PushState.Forward, 8.0f);

        yield return new WaitForSeconds(0.15f);

        Push(PushState.Forward, 4.0f);

        m_gravity = 20.0f;

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0.0f, -25.0f, 200.0f));
        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.1f);

        m_gravity = 0.0f;
        m_gravitySpeed = 1.0f;
    }

    /// <summary>
    /// Same timing as LightComboAir_01, but it plays the character sound, swings at a 60 degree
    /// yaw, and sets m_gravity to 25 after the hit instead of 20 before it.
    /// </summary>
    private IEnumerator LightComboAir_02(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        m_gravitySpeed = 0.1f;

        Push(PushState.Forward, 8.0f);

        yield return new WaitForSeconds(0.15f);

        Push(PushState.Forward, 4.0f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0.0f, 60.0f, 0.0f));
        CheckHit(abilityData.PrimaryAttack);
        m_gravity = 25.0f;

        yield return new WaitForSeconds(0.1f);

        m_gravity = 0.0f;
        m_gravitySpeed = 1.0f;
    }

    /// <summary>
    /// Follows LightComboAir_01 (m_gravity 20, roll 200 swipe) but waits 0.4 s after the hit
    /// instead of 0.1 s, so the closing reset comes at 0.55 s.
    /// </summary>
    private IEnumerator LightComboAir_03(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        m_gravitySpeed = 0.1f;

        Push(PushState.Forward, 8.0f);

        yield return new WaitForSeconds(0.15f);

        Push(PushState.Forward, 4.0f);

        m_gravity = 20.0f;

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0.0f, -30.0f, 200.0f));
        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.4f);

        m_gravity = 0.0f;
        m_gravitySpeed = 1.0f;
    }

  /// <summary>
  /// The looping charge sound is created and registered through AddAbilityEffect first.
  /// ChargeAbility then runs with the Heavy input and the full and max charge times. Its callback
  /// creates the charge effect under MeleeChargePoint, and because that callback may never run,
  /// chargeObject can still be null afterwards; this is why every Destroy of it is guarded.
  /// m_abilityFullyCharged then chooses between the charged strike and the uncharged swing.
  /// </summary>
  private IEnumerator Heavy(AbilityData abilityData, BaseEntity target)
  {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.WindupAnimation != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.ChargeEffectPrefab != null);
    Debug.Assert(abilityData.ChargeCompleteEffectPrefab != null);
    Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
    Debug.Assert(abilityData.LoopSoundEffect != null);
    Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);
    Debug.Assert(abilityData.LoopEndSoundEffect != null);
    Debug.Assert(abilityData.PrimarySoundEffect != null);

    m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    
    AudioSource chargingAudioSource = SoundEffect.Create3DAudioInstance(abilityData.LoopSoundEffect, transform.position, transform);
    AddAbilityEffect(chargingAudioSource);

    StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.1f);

    Transform chargeObject = null;

    // Yielding the Coroutine that StartCoroutine returns suspends Heavy until ChargeAbility
    // finishes, so the lines below see any chargeObject the callback assigned.
    yield return m_abilityCoroutineKeeper.StartCoroutine(ChargeAbility(ApplicationManager.Instance.PlayerInput.Heavy, abilityData.FullChargeTimeSeconds, abilityData.MaxChargeTimeSeconds, delegate()
    {
      chargeObject = Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_hardpoints.MeleeChargePoint);
      AddAbilityEffect(chargeObject.gameObject);
    }));

    m_followLock = true;

    // The loop sound is destroyed before the branch, so it ends as soon as charging ends,
    // whichever strike follows.
    if (chargingAudioSource != null)
    {
      Destroy(chargingAudioSource.gameObject);
    }

    // Charged strike: removes the charge effect and spawns the completion effect unparented at
    // MeleeChargePoint. It then calls Push(20) and turns toward the target, calls StopPush at 0.2
    // s, and lands the heavy swipe with PrimaryAttack at 0.3 s.
    if (m_abilityFullyCharged)
    {
      if (chargeObject != null)
      {
        Destroy(chargeObject.gameObject);
      }

      Util.InstantiatePrefab<Transform>(abilityData.ChargeCompleteEffectPrefab, m_hardpoints.MeleeChargePoint.position, m_hardpoints.MeleeChargePoint.rotation, null);
      m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);

      StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
      Push(PushState.Forward, 20.0f);
      // ReorientPlayer takes target by ref, so it can replace the local target; the rotation it
      // returns is written straight to the transform.
      transform.rotation = ReorientPlayer(abilityData, ref target);

      yield return new WaitForSeconds(0.2f);

      StopPush();

      yield return new WaitForSeconds(0.1f);

      CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-20.0f, 0.0f, 90.0f));
      SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);

      CheckHit(abilityData.PrimaryAttack);
      // The smash dust is placed one unit below MuzzleSecondary along the character's up axis.
      FXManager.Instance.SmashDust((HardPoints.MuzzleSecondary.position - transform.up));
      GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
    }
    else
    {
        // Uncharged strike: plays SecondaryAnimation and waits 0.4 s. It then swipes half a unit
        // above the body centre, calls Push(30) and ScalePush(30, -5, 0.3), reorients, and checks
        // SecondaryAttack.
        StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, 0.15f);

        m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);

        yield return new WaitForSeconds(0.4f);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center) + (transform.up * 0.5f), Quaternion.Euler( 0.0f, -10.0f, -40.0f));
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);

        Push(PushState.Forward, 30.0f);
        ScalePush(30.0f, -5.0f, 0.3f);

        transform.rotation = ReorientPlayer(abilityData, ref target);
        CheckHit(abilityData.SecondaryAttack);
    }

    // Runs after either branch. The guarded Destroy below removes the charge effect that the
    // uncharged branch never cleared.
    FXManager.Instance.LandDust(transform);

    if (chargeObject != null)
    {
      Destroy(chargeObject.gameObject);
    }
  }

  /// <summary>
  /// Calls Push(-5) with ScalePush(-5, 0, 0.25) and waits 0.2 s for the muzzle effect and a small
  /// shake. At 0.25 s it hides the character, calls Push(55) with ScalePush(55, 0, 0.1), and checks
  /// PrimaryAttack in the same step. Land dust, StopPush and visibility follow at 0.35 s.
  /// </summary>
  private IEnumerator HeavyCombo_00(AbilityData abilityData, BaseEntity target)
  {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.SecondaryEffect != null);
    Debug.Assert(abilityData.ChargeEffectPrefab != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

    Util.InstantiatePrefab<Transform>(abilityData.ChargeEffectPrefab, transform.position, transform.rotation, null);

    Push(PushState.Forward, -5.0f);
    ScalePush(-5.0f, 0.0f, 0.25f);
    yield return new WaitForSeconds(0.2f);

    ShootFX(m_hardpoints.MuzzleSecondary);
    GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

    yield return new WaitForSeconds(0.05f);

    m_characterFX.SetVisibility(false);

    FXManager.Instance.DashDust(transform, 1.0f);
    // Both effects are created with a null parent, so they stay where they spawn: one at the body
    // root, one at the front body point.
    Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, m_characterFX.BodyParts.root.position, transform.rotation, null);
    Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, GetBodyPoint(BodyPoint.Front), transform.rotation, null);

    Push(PushState.Forward, 55.0f);
    ScalePush(55.0f, 0.0f, 0.1f);

    CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 350.0f));
    CheckHit(abilityData.PrimaryAttack);
    
    yield return new WaitForSeconds(0.1f);

    FXManager.Instance.LandDust(transform);
    StopPush();
    m_characterFX.SetVisibility(true);
  }

    /// <summary>
    /// Two hits. SecondaryAttack is checked at 0.1 s, during the Push(25) and ScalePush(25, 0,
    /// 0.2). PrimaryAttack is checked at 0.35 s, with an effect three units ahead of the body
    /// centre. The last calls are Push(-10) and ScalePush(-10, 0, 0.2), with no wait after them.
    /// </summary>
    private IEnumerator HeavyCombo_01(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        Util.InstantiatePrefab<Transform>(abilityData.ChargeEffectPrefab, transform.position, transform.rotation, null);

        Push(PushState.Forward, 25.0f);
        ScalePush(25.0f, 0.0f, 0.2f);
        yield return new WaitForSeconds(0.1f);

        CheckHit(abilityData.SecondaryAttack);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.25f);

        // transform.forward is a unit vector, so the effect sits exactly three units in front of
        // the centre point.
        Util.InstantiatePrefab<Transform>(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Center) + (transform.forward * 3.0f), transform.rotation, null);

        CheckHit(abilityData.PrimaryAttack);
        ShootFX(m_hardpoints.MuzzleSecondary);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        FXManager.Instance.LandDust(transform);

        Push(PushState.Forward, -10.0f);
        ScalePush(-10.0f, 0.0f, 0.2f);
    }

    /// <summary>
    /// Runs 0.6 s of waits. PrimaryAttack is checked at 0.05 s and at 0.2 s, StopPush and smash
    /// dust come at 0.25 s, the muzzle effect at 0.575 s, and SecondaryAttack at 0.6 s. The last
    /// step sets m_gravity to 20.
    /// </summary>
    private IEnumerator HeavyCombo_02(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.1f);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        
        // Charge
        Util.InstantiatePrefab<Transform>(abilityData.ChargeEffectPrefab, transform.position, transform.rotation, this.transform);

        // First impact
        Push(PushState.Forward, -10.0f);
        // ScalePush starts from the same -10 passed to Push just above, so the two values must be
        // changed together.
        ScalePush(-10.0f, 5.0f, 0.1f);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.05f);

        // Slide down
        Push(PushState.Forward, 15.0f);
        // ScalePush again starts from the value just passed to Push, 15 here.
        ScalePush(15.0f, 0.0f, 0.2f);
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-50.0f, 0.0f, 90.0f));
        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.15f);

        // Second Slap
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-20.0f, 0.0f, 90.0f));
        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.05f);

        StopPush();
        FXManager.Instance.SmashDust((HardPoints.MuzzleSecondary.position + -transform.up));
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

        // The 0.325 s pause plus the 0.025 s wait below separate the slide from the final shot:
        // 0.25 s + 0.35 s = 0.6 s.
        yield return new WaitForSeconds(0.325f);

        ShootFX(m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(0.025f);

        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        FXManager.Instance.InverseDashDust(transform, 2.0f);
        FXManager.Instance.LandDust(transform);
        Push(PushState.Forward, -5.0f);
        // The closing hit uses SecondaryAttack, which has no assert in this routine.
        CheckHit(abilityData.SecondaryAttack);
        m_gravity = 20.0f;
    }

    /// <summary>
    /// m_inLightAction decides when the single Push(20) starts: at once when it is true, otherwise
    /// only after the 0.33 s wait. didPush records which case ran, so the push is never applied
    /// twice. The swipe and PrimaryAttack land 0.41 s from the start, followed by StopPush.
    /// </summary>
    private IEnumerator HeavyComboFinal(AbilityData abilityData, BaseEntity target)
    {
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.PrimaryAnimation != null);
		Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        Util.InstantiatePrefab<Transform>(abilityData.ChargeEffectPrefab, transform.position, transform.rotation, null);

        bool didPush = false;

        if (m_inLightAction)
        {
            Push(PushState.Forward, 20.0f);
            didPush = true;
        }

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        yield return new WaitForSeconds(0.33f);

        if (!didPush)
        {
            Push(PushState.Forward, 20.0f);
        }

        yield return new WaitForSeconds(0.08f);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, -25.0f, 180.0f));
        CheckHit(abilityData.PrimaryAttack);
        FXManager.Instance.LandDust(transform);

        StopPush();
    }

    /// <summary>
    /// Sets m_gravity 15 and m_gravitySpeed 0.1, checks PrimaryAttack at 0.15 s and SecondaryAttack
    /// at 0.35 s, and after another 0.3 s calls ForceLand instead of writing the gravity fields
    /// back itself.
    /// </summary>
    private IEnumerator HeavyComboAir(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

        m_gravity = 15.0f;
        m_gravitySpeed = 0.1f;

        Push(PushState.Forward, 4.0f);

        yield return new WaitForSeconds(0.15f);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-20.0f, 0.0f, 90.0f));
        CheckHit(abilityData.PrimaryAttack);
        yield return new WaitForSeconds(0.2f);

        // The second swing adds Push(2), half of the opening Push(4).
        Push(PushState.Forward, 2.0f);

        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Top), Quaternion.Euler(25.0f, 0.0f, 90.0f));
        CheckHit(abilityData.SecondaryAttack);
        yield return new WaitForSeconds(0.3f);

        ForceLand();
    }

    /// <summary>
    /// Starts with Push(70) and both dust effects. At 0.05 s it calls Push(4) and checks
    /// PrimaryAttack; it never calls StopPush.
    /// </summary>
    private IEnumerator LightDodgeAttack(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

        Push(PushState.Forward, 70.0f);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1.0f);
        yield return new WaitForSeconds(0.05f);

        Push(PushState.Forward, 4.0f);
        FXManager.Instance.LandDust(transform);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 180.0f));
        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// IsGrounded chooses PrimaryAnimation on the ground or SecondaryAnimation in the air, both
    /// with a 0.1 s fade. Only the air case changes m_gravity (20) and m_gravitySpeed (0.3). At
    /// 0.05 s FireBullet receives the target, and the closing 0.35 s wait keeps the routine running
    /// until 0.4 s.
    /// </summary>
    private IEnumerator BasicRanged(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.SecondaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryAttack.HitInfo != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
        Push(PushState.Forward, -15.0f);

        if (IsGrounded)
        {
            Debug.Assert(abilityData.PrimaryAnimation != null);
            StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
            FXManager.Instance.InverseDashDust(transform, 0.0f);
        }
        else
        {
            Debug.Assert(abilityData.SecondaryAnimation != null);
            StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, 0.1f);
            m_gravity = 20.0f;
            m_gravitySpeed = 0.3f;
        }

        yield return new WaitForSeconds(0.05f);

        // Calls Push(-2) in the same step as the shot, after the opening Push(-15) from the start
        // of the routine.
        Push(PushState.Forward, - 2.0f);

        ShootFX(m_hardpoints.MuzzlePrimary);
        FireBullet(target, abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.35f);
    }

    /// <summary>
    /// Sets m_gravity 5 and m_gravitySpeed 0 before the wind-up. The charge effect is attached
    /// under MuzzlePrimary at 0.05 s. At 0.45 s the routine plays the sound and muzzle effect,
    /// calls ScalePush(-15, -1, 0.3), sets m_gravity 20 and m_gravitySpeed 0.1, then fires through
    /// FireProjectile.
    /// </summary>
    private IEnumerator FinalRanged(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryProjectile != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.ChargeEffectPrefab != null);

        m_gravity = 5.0f; 
        m_gravitySpeed = 0.0f;
 
        StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.1f);
        Push(PushState.Forward, -1.0f);

        yield return new WaitForSeconds(0.05f);

        Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_hardpoints.MuzzlePrimary);

        yield return new WaitForSeconds(0.4f);

        m_characterFX.CharSourceSound(abilityData.PrimarySoundEffect      );
        ShootFX(m_hardpoints.MuzzlePrimary);

        ScalePush(-15.0f, -1.0f, 0.3f);

        m_gravity = 20.0f;
        m_gravitySpeed = 0.1f;

        FireProjectile(target, abilityData.PrimaryProjectile, abilityData.PrimaryEffect);
    }

    /// <summary>
    /// With no target the shot faces transform.forward, using world up as the up hint. The
    /// projectile gets an unparented muzzle flash at MuzzlePrimary with the same rotation, and
    /// SetOwner ties it to this character.
    /// </summary>
    private void FireProjectile(BaseEntity targetEntity, Projectile projectilePrefab, Transform muzzleFlashPrefab)
    {
        Quaternion rotation = Quaternion.LookRotation(transform.forward, Vector3.up);

        if (targetEntity != null)
        {
            // With a target the shot aims at the centre of its collider bounds as seen from the
            // secondary muzzle, where it spawns.
            rotation = Quaternion.LookRotation(targetEntity.GetComponent<Collider>().bounds.center - m_hardpoints.MuzzleSecondary.position);
        }

        // The projectile spawns at the secondary muzzle while the muzzle flash uses the primary
        // muzzle.
        Vector3 origin = m_hardpoints.MuzzleSecondary.position;

        Projectile newProjectile = Util.InstantiatePrefab<Projectile>(projectilePrefab, origin, rotation, null);
        // AddForce with the default ForceMode.Force applies 4000 for a single physics step, so the
        // launch speed depends on the Rigidbody's mass and the fixed timestep.
        newProjectile.GetComponent<Rigidbody>().AddForce(newProjectile.transform.forward * 4000.0f);
        newProjectile.SetOwner(this);

        Util.InstantiatePrefab<Transform>(muzzleFlashPrefab, m_hardpoints.MuzzlePrimary.position, rotation, null);
    }

    /// <summary>
    /// Invincible from the start until RevertToDefaultHitState at the end. A FullChargeTimeSeconds
    /// above zero attaches a charge effect for that long and then gives three swipes; exactly zero
    /// gives one swipe. A negative value skips the charge wait but still takes the three-swipe
    /// branch, because the two tests differ. Example with 0.5: charge from 0.1 to 0.6 s, hits at
    /// 0.7, 0.8 and 0.9 s, revert at 1.0 s. With zero: one hit at 0.2 s, revert at 0.3 s.
    /// </summary>
    private IEnumerator Crescendo(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.WindupAnimation != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.SecondaryEffect != null);
        Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.WindupAnimation);
        Push(PushState.Up, 5.0f);
        ScalePush(5.0f, 1.0f, 0.3f);
        SetCurrentHitState(HitState.Invincible);
        m_gravitySpeed = 0.1f;
        m_gravity = 15.0f;

        yield return new WaitForSeconds(0.1f);

        if (abilityData.FullChargeTimeSeconds > 0.0f)
        {
            Debug.Assert(abilityData.ChargeEffectPrefab != null);

            // The effect follows the first entry of BodyParts.hands, is registered through
            // AddAbilityEffect, and is destroyed once the charge wait ends.
            Transform chargeEffect = Util.InstantiatePrefabAsChild<Transform>(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[0]);
            AddAbilityEffect(chargeEffect.gameObject);

            yield return new WaitForSeconds(abilityData.FullChargeTimeSeconds);

            Destroy(chargeEffect.gameObject);
        }

        FXManager.Instance.DashDust(transform, 1.0f);
        ShootFX(m_hardpoints.MuzzleSecondary);

        StopPush();

        m_gravitySpeed = 0.5f;
        m_gravity = 20.0f;

        // The zero case fades in over 0.05 s, against 0.1 s in the charged case.
        if (abilityData.FullChargeTimeSeconds == 0.0f)
        {
            Debug.Assert(abilityData.PrimaryAttack != null);            

            StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.05f);

            yield return new WaitForSeconds(0.1f);

            CreateSwipe(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f));
            Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f), null);
            CheckHit(abilityData.PrimaryAttack);
        }
        else
        {
            Debug.Assert(abilityData.SecondaryAttack != null);

            StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

            yield return new WaitForSeconds(0.1f);

            CreateSwipe(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f));
            Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f), null);
            CheckHit(abilityData.PrimaryAttack);

            yield return new WaitForSeconds(0.1f);

            CreateSwipe(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f));
            Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f), null);
            CheckHit(abilityData.PrimaryAttack);

            yield return new WaitForSeconds(0.1f);

            CreateSwipe(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f));
            Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 0.0f), null);
            // Only the third swipe uses SecondaryAttack, so it is asserted only in this branch.
            CheckHit(abilityData.SecondaryAttack);
        }

        yield return new WaitForSeconds(0.1f);

        RevertToDefaultHitState();
    }

    /// <summary>
    /// Works only when the target is a GrimmCharacter; a null or different target exits before any
    /// state changes. After AttemptTeamAttack_Coroutine, the move goes on only if the target still
    /// exists and reports this photonView.viewID as the finishing player.
    /// </summary>
    private IEnumerator Reap(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData.PrimaryEffect != null);
        Debug.Assert(abilityData.LoopStartAnimation != null);
        Debug.Assert(abilityData.LoopAnimation != null);
        Debug.Assert(abilityData.LoopEndAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);
        Debug.Assert(abilityData.ChargeEffectPrefab != null);
        Debug.Assert(abilityData.ChargeCompleteEffectPrefab != null);

        GrimmCharacter grimmTarget = target as GrimmCharacter;

        if (grimmTarget == null)
        {            
            yield break;
        }

        SetCurrentHitState(HitState.Invincible);

        // Set before the nested coroutine; each of the three exits after this point (two early
        // breaks and the normal end) sets it back to false.
        IsTeamAttacking = true;
        yield return m_abilityCoroutineKeeper.StartCoroutine(AttemptTeamAttack_Coroutine(abilityData, grimmTarget));

        // GrimmCharacter is a Unity object, so this null test is also true if the target was
        // destroyed while the nested coroutine ran.
        if ((grimmTarget == null) || (grimmTarget.GetTeamAttackFinishPlayerPhotonViewID() != photonView.viewID))
        {
            RevertToDefaultHitState();

            // Stop showing telegraphing
            m_animation.Stop(abilityData.TelegraphAnimation.name);
            
            IsTeamAttacking = false;
            yield break;
        }

        m_teamAttackSetupPlayerPhotonViewID = grimmTarget.GetTeamAttackSetupPlayerPhotonViewID();

        bool reachedTarget = false;

        // reachedTarget starts false, so a warp whose callback never runs counts as a failure.
        yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToTarget(m_playerAbilities.WarpToTarget, grimmTarget, delegate(bool success)
        {
            reachedTarget = success;
        }));

        if (!reachedTarget)
        {
            RevertToDefaultHitState();

            IsTeamAttacking = false;
            yield break;
        }

        m_gravity = 25.0f;
        m_gravitySpeed = 0.3f;

        yield return new WaitForEndOfFrame();
        
        Push(PushState.Forward, 5.0f);
        // A charge time above zero gives loop speed 2 with 5 hits every 0.1 s (0.5 s in all);
        // otherwise speed 1 with 3 hits every 0.2 s (0.6 s).
        m_animation[abilityData.LoopAnimation.name].speed = (abilityData.FullChargeTimeSeconds > 0.0f) ? 2 : 1;
        StopAndCrossFadeAnimation(abilityData.LoopAnimation, 0.1f);

        int hits = (abilityData.FullChargeTimeSeconds > 0.0f) ? 5 : 3;

        // Ends early once the target is destroyed or no longer IsAlive. Each hit calls Damage on
        // the target directly instead of CheckHit.
        while (hits > 0 && (grimmTarget != null && grimmTarget.IsAlive))
        {   Vector3 swipeSpawn = GetBodyPoint(BodyPoint.Top);
            // The swipe starts half a unit to the right of the top body point.
            swipeSpawn += transform.right * 0.5f;
            CreateSwipe(abilityData.PrimaryEffect, swipeSpawn, Quaternion.Euler(-40.0f, 0.0f, 90.0f));
            grimmTarget.Damage(this, abilityData.PrimaryAttack);
            
            yield return new WaitForSeconds((abilityData.FullChargeTimeSeconds > 0.0f) ? 0.1f : 0.2f);
            hits--;
        }
        
        StopAndCrossFadeAnimation(abilityData.LoopEndAnimation, 0.05f);
        
        m_gravitySpeed = 1.0f;

        yield return new WaitForSeconds(0.05f);

        m_gravity = 15.0f;

        Push(PushState.Forward, -15.0f);
        ScalePush(-15.0f, 0.0f, 0.2f);

        SoundEffect.Create3DAudioInstance(abilityData.SecondarySoundEffect, transform.position, transform);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        FXManager.Instance.CreateLandEffect(m_hardpoints.FrontAndCenter.position, 7.0f, 0.0f, transform.rotation);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1.0f);
        
        // The finishing SecondaryAttack lands only if the target survived the loop as an object.
        if (grimmTarget != null)
        {
            grimmTarget.Damage(this, abilityData.SecondaryAttack);
        }

        if (abilityData.TertiaryAttack != null)
        {
            // The centre is the player's position plus the collider transform's position rotated
            // by the player's facing. For example, a collider at (0, 0, 2) with the player turned
            // 90 degrees about Y gives a centre two units along world +X from the player.
            DamageTargetsInRadius(transform.position + transform.rotation * abilityData.TertiaryAttack.Collider.transform.position, abilityData.TertiaryAttack.Collider.radius,
                this, grimmTarget, abilityData.TertiaryAttack);
        }

        Debug.Assert(m_hardpoints.FrontAndCenter != null);

        DustSmash(m_hardpoints.FrontAndCenter.position);

        // Spawn spikes
        if (abilityData.PrimaryProjectile != null)
        {
            Util.InstantiatePrefab<Transform>(abilityData.SecondaryEffect, transform.position - transform.up, Quaternion.Euler(-90.0f, 0.0f, 0.0f), null);

            // Each pillar is yawed a further 90 degrees from the character's facing: a count of 4
            // gives 0, 90, 180 and 270. A count of zero or less spawns no pillars, but the
            // SecondaryEffect above is still created.
            for (int i = 0; i < abilityData.PrimaryProjectileCount; ++i)
            {
                Quaternion pillarRotation = Quaternion.Euler(new Vector3(-90.0f, 90 * i, 0.0f) + transform.eulerAngles);
                Projectile newPillar = Util.InstantiatePrefab<Projectile>(abilityData.PrimaryProjectile, transform.position, pillarRotation, null);
                newPillar.SetOwner(this);
                // Each pillar moves two units against its own up axis after spawning, so the
                // offset follows the pillar's rotation.
                newPillar.transform.position += newPillar.transform.up * -2.0f;
            }
        }

        // Invincibility and IsTeamAttacking last 0.2 s past the finishing effects.
        yield return new WaitForSeconds(0.2f);

        RevertToDefaultHitState();
        IsTeamAttacking = false;
    }

    /// <summary>
    /// Drops to the ground first, then hides the character, spawns the effect at Center() and runs
    /// WarpToPosition_Coroutine, forwarding its success flag to result. Visibility is restored
    /// after the warp whether it succeeded or not.
    /// </summary>
    private IEnumerator WarpToTarget(AbilityData abilityData, BaseEntity target, System.Action<bool> result)
    {
        Debug.Assert(target != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryEffect != null);

        yield return m_abilityCoroutineKeeper.StartCoroutine(DropToGround_Coroutine());

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
        m_characterFX.SetVisibility(false);

        FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, Center(), transform.rotation);
        
        yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToPosition_Coroutine(target, delegate(bool success)
        {
            result(success);
        }));

        m_characterFX.SetVisibility(true);
    }

    /// <summary>
    /// With a target, the character is invincible through the warp and, if it arrives, lands one
    /// PrimaryAttack through Damage. Without a target it runs FailedCounter instead.
    /// </summary>
    private IEnumerator Counter(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack);

        if (target != null)
        {
            SetCurrentHitState(HitState.Invincible);

            bool reachedTarget = false;

            yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToTarget(m_playerAbilities.WarpToTarget, target, delegate(bool success)
            {
                reachedTarget = success;
            }));

            // target is checked again because it may have been destroyed during the warp.
            if (reachedTarget && target != null)
            {
                StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

                FXManager.Instance.LandDust(transform);
                CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0.0f, 0.0f, 180.0f));

                target.Damage(this, abilityData.PrimaryAttack);
            }

            // Runs whether or not the strike happened, so a failed warp does not leave the
            // character invincible.
            RevertToDefaultHitState();
        }
        else
        {
            // Passes null explicitly, matching the assert at the top of FailedCounter.
            yield return m_abilityCoroutineKeeper.StartCoroutine(FailedCounter(m_playerAbilities.FailedCounter, null));
        }
    }

    /// <summary>
    /// Calls OnFailedCounter before the animation starts, then holds for 0.1 s.
    /// </summary>
    private IEnumerator FailedCounter(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(target == null);

        OnFailedCounter();

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
        
        yield return new WaitForSeconds(0.1f);     
    }

    /// <summary>
    /// Only forwards to the base implementation and adds no synchronised state of its own.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
