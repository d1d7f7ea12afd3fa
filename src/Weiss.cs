/*
 * Runs a player character's abilities as coroutines. Each ability takes an AbilityData asset and a
 * target and plays out a timed script: it crossfades an animation, calls Push/ScalePush, waits
 * with WaitForSeconds, spawns effects and sounds, and calls CheckHit or Damage. The routines share
 * the m_gravity and m_gravitySpeed fields. Many of them set these fields and leave them set when
 * they finish, so the next ability starts from whatever the last one left. A nested step runs
 * through m_abilityCoroutineKeeper.StartCoroutine and is yielded on, so the caller resumes only
 * after that step completes. BlastAir, Counter and TeamAttack reuse other routines, and the ranged
 * abilities fire through CreateBeam.
 */
using Roost;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// Every ability routine has the shape IEnumerator(AbilityData, BaseEntity). Each one asserts, up
/// front, the AbilityData fields it goes on to read.
/// </summary>
public class Weiss : PlayerCharacter {
  /// <summary>
  /// Spawn transforms for beams. LightRanged indexes this array by the ranged combo counter, and
  /// SpecialRanged indexes it from 0 up to PrimaryProjectileCount - 1. Both indices must stay below
  /// the array length, which is 5 unless resized in the Inspector.
  /// </summary>
  [SerializeField]
  [Header("Weiss")]
  private Transform[] barrageSpawns = new Transform[5];

  /// <summary>
  /// Grounded dodge on a 0.1 s timeline. It calls Push with 25 at once, then at 0.1 s calls Push
  /// again with 20 and spawns PrimaryEffect as a child of BottomPoint.
  /// </summary>
  private IEnumerator DodgeLand(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryEffect != null);

    // The dodge state is set before any movement, so it is already in place when the first push
    // starts.
    SetDodge(0.8f);
    m_characterFX.SetDashTrail();
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    Push(PushState.Forward, 25f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);
    Push(PushState.Forward, 20f, float.MaxValue);
    Util.InstantiatePrefabAsChild(abilityData.PrimaryEffect, m_hardpoints.BottomPoint);
  }

  /// <summary>
  /// Airborne dodge that does all its work in the first step, with no waits. Push is called with
  /// 45, then ScalePush with start 45, end 5 and 0.35 seconds. The gravity values are changed and
  /// left in place for whatever runs next.
  /// </summary>
  private IEnumerator DodgeAir(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);

    SetDodge(0.5f);
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    m_characterFX.SetDashTrail();

    Push(PushState.Forward, 45f, float.MaxValue);
    ScalePush(45f, 5f, 0.35f);

    m_gravitySpeed = 0.5f;
    m_gravity = 15f;

    // Only this yield makes the method an iterator, so it can run as a coroutine like the other
    // abilities.
    yield break;
  }

  /// <summary>
  /// First light hit, running 0.25 s in total. At 0 the push is 15. At 0.1 s the push drops to 7,
  /// and a swipe 0.7 up is followed by a hit check. At 0.15 s a second swipe 0.5 up gets a second
  /// hit check. At 0.25 s dust spawns and the push stops.
  /// </summary>
  private IEnumerator LightCombo_00(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 15f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);

    Push(PushState.Forward, 7f, float.MaxValue);
    // SwipeEffects must hold at least one entry. Every swipe in this file uses index 0.
    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.7f, 0f), Quaternion.Euler(0f, 0f, 160f));
    CheckHit(abilityData.PrimaryAttack);

    yield return new WaitForSeconds(0.05f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(0f, 0f, 160f));
    CheckHit(abilityData.PrimaryAttack);

    yield return new WaitForSeconds(0.1f);
    FXManager.Instance.LandDust(transform);
    // The push is stopped explicitly here. LightCombo_01 through _05 end with their last push
    // still set.
    StopPush();
  }

  /// <summary>
  /// Single-hit combo step. The push of 15 drops to 5 at 0.05 s, together with a swipe rolled -45
  /// degrees and one hit check.
  /// </summary>
  private IEnumerator LightCombo_01(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 15f, float.MaxValue);
    yield return new WaitForSeconds(0.05f);
    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(0f, 0f, -45f));
    Push(PushState.Forward, 5f, float.MaxValue);

    CheckHit(abilityData.PrimaryAttack);
    FXManager.Instance.LandDust(transform);
  }

  /// <summary>
  /// Two-swipe step. At 0.1 s the first swipe and a hit check happen. At 0.15 s the second swipe
  /// appears, and its hit check follows at 0.2 s, 0.05 s after that swipe.
  /// </summary>
  private IEnumerator LightCombo_04(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 20f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);



    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(0f, 0f, 155f));
    Push(PushState.Forward, 2.5f, float.MaxValue);
    CheckHit(abilityData.PrimaryAttack);
    yield return new WaitForSeconds(0.05f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.7f, 0f), Quaternion.Euler(0f, 0f, 175f));
    yield return new WaitForSeconds(0.05f);

    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Last ground combo step. After 0.1 s it swipes and pushes back with -3, passing 0.5 as the
  /// third argument. Every other Push in this file passes float.MaxValue there.
  /// </summary>
  private IEnumerator LightCombo_05(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

    Push(PushState.Forward, 15f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.3f, 0f), Quaternion.Euler(20f, 5f, -15f));

    Push(PushState.Forward, -3f, .5f);
    FXManager.Instance.LandDust(transform);
    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Air combo step. It sets m_gravity 17 and m_gravitySpeed 0.05, pushes 10, then at 0.1 s pushes
  /// 3, swipes and checks a hit. Steps _00 to _03 differ only in the swipe rotation: _00 and _02
  /// share one angle and _01 and _03 share the other, so successive swipes alternate.
  /// </summary>
  private IEnumerator LightComboAir_00(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    // These gravity values are not restored when the step ends. They stay in effect until another
    // routine writes them.
    m_gravity = 17f;
    m_gravitySpeed = 0.05f;
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 10f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(5f, 30f, -10f));
    Push(PushState.Forward, 3f, float.MaxValue);
    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Same script as LightComboAir_00, with the swipe rotated Euler(3, 340, 190).
  /// </summary>
  private IEnumerator LightComboAir_01(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    m_gravity = 17f;
    m_gravitySpeed = 0.05f;
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 10f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(3f, 340f, 190f));
    Push(PushState.Forward, 3f, float.MaxValue);
    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Identical to LightComboAir_00, including its swipe rotation.
  /// </summary>
  private IEnumerator LightComboAir_02(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    m_gravity = 17f;
    m_gravitySpeed = 0.05f;
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 10f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(5f, 30f, -10f));
    Push(PushState.Forward, 3f, float.MaxValue);
    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Identical to LightComboAir_01, including its swipe rotation.
  /// </summary>
  private IEnumerator LightComboAir_03(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    m_gravity = 17f;
    m_gravitySpeed = 0.05f;
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 10f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(3f, 340f, 190f));
    Push(PushState.Forward, 3f, float.MaxValue);
    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Air combo finisher. It uses a stronger opening push of 25 and sets m_gravitySpeed 0.1 at the
  /// start. m_gravity is set to 10 only after the swipe, just before the hit check.
  /// </summary>
  private IEnumerator LightComboAir_04(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    m_gravitySpeed = 0.1f;

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    FXManager.Instance.DashDust(transform);

    Push(PushState.Forward, 25f, float.MaxValue);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(5f, 30f, -20f));
    Push(PushState.Forward, 5f, float.MaxValue);
    m_gravity = 10f;
    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Chargeable heavy attack. It plays the windup with a looping charge sound while ChargeAbility
  /// runs against the Heavy input. When that returns, it cleans up the charge visuals and audio. It
  /// then branches on m_abilityFullyCharged: a full charge gives a lunge and glyph that use
  /// PrimaryAttack, and an early release gives a shorter dash that uses SecondaryAttack.
  /// </summary>
  private IEnumerator Heavy(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.WindupAnimation != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.SecondaryAnimation != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.SecondaryEffect != null);
    Debug.Assert(abilityData.TertiaryEffect != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.SecondaryAttack != null);
    Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
    Debug.Assert(abilityData.LoopSoundEffect != null);
    Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);
    Debug.Assert(abilityData.LoopEndSoundEffect != null);
    Debug.Assert(abilityData.PrimarySoundEffect != null);

    m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    // The loop sound is registered with AddAbilityEffect, and it is also destroyed explicitly once
    // charging ends.
    AudioSource chargingAudioSource = SoundEffect.Create3DAudioInstance(abilityData.LoopSoundEffect, transform.position, transform);
    AddAbilityEffect(chargingAudioSource);

    StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.1f);
    // This stays null unless ChargeAbility invokes the callback, so the Stop call below is
    // guarded.
    ParticleSystem chargeEffect = null;

    // The call passes the Heavy input, the full-charge and max-charge times, and a callback that
    // spawns PrimaryEffect on hands[1]. Yielding on the keeper's coroutine means nothing below
    // runs until charging is over.
    yield return m_abilityCoroutineKeeper.StartCoroutine(ChargeAbility(ApplicationManager.Instance.PlayerInput.Heavy, abilityData.FullChargeTimeSeconds, abilityData.MaxChargeTimeSeconds, () => {
      chargeEffect = Util.InstantiatePrefabAsChild(abilityData.PrimaryEffect, m_characterFX.BodyParts.hands[1]).GetComponent<ParticleSystem>();
      Debug.Assert(chargeEffect != null);

      AddAbilityEffect(chargeEffect.gameObject);
    }));

    // Nothing in this method sets this back to false.
    m_followLock = true;

    if (chargeEffect != null) {
      chargeEffect.Stop();
    }

    if (chargingAudioSource != null) {
      Destroy(chargingAudioSource.gameObject);
    }

    // m_abilityFullyCharged is read only after ChargeAbility has finished.
    if (m_abilityFullyCharged) {
      StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
      m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
      // ReorientPlayer takes target by ref, so target may refer to a different entity after this
      // call.
      transform.rotation = ReorientPlayer(abilityData, ref target);
      yield return new WaitForSeconds(0.08f);

      // Lunge: a push of 50 lasts 0.05 s and is then stopped, so the burst covers a short
      // distance.
      Push(PushState.Forward, 50f, float.MaxValue);
      yield return new WaitForSeconds(0.05f);

      StopPush();

      GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

      // The glyph is placed half a unit ahead of FrontAndCenter. For example, with FrontAndCenter
      // at (0,1,2) and the character facing +Z, the glyph lands at (0,1,2.5).
      Vector3 glyphSpawnPoint = m_hardpoints.FrontAndCenter.position + (transform.forward * 0.5f);

      FXManager.Instance.DashDust(m_hardpoints.FrontAndCenter);
      Util.InstantiatePrefab(abilityData.SecondaryEffect, glyphSpawnPoint, transform.rotation);

      SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);
      CheckHit(abilityData.PrimaryAttack);
    }
    else {
      // Early release. After 0.15 s it pushes 30 and calls ScalePush with 30, 0 and 0.2.
      // TertiaryEffect is parented to the character one unit beyond the Front point, and the hit
      // uses SecondaryAttack.
      StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, 0.1f);
      m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
      yield return new WaitForSeconds(0.15f);

      FXManager.Instance.DashDust(transform);
      Push(PushState.Forward, 30f, float.MaxValue);
      ScalePush(30f, 0f, 0.2f);
      Util.InstantiatePrefab(abilityData.TertiaryEffect, GetBodyPoint(BodyPoint.Front) + transform.forward, transform.rotation, transform);
      SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
      CheckHit(abilityData.SecondaryAttack);
    }
  }

  /// <summary>
  /// Air heavy. It holds the character with m_gravitySpeed 0 for 0.3 s while an effect charges at
  /// MeleeChargePoint. It then releases the effect, spawns SecondaryEffect there, and recoils
  /// backward with -25 easing toward -5 over 0.2 s under stronger gravity.
  /// </summary>
  private IEnumerator HeavyComboAir(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.SecondaryEffect != null);
    Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    Transform chargeEffect = Util.InstantiatePrefabAsChild(abilityData.PrimaryEffect, m_hardpoints.MeleeChargePoint);
    ParticleSystem chargeEffectParticles= chargeEffect.GetComponent<ParticleSystem>();

    Debug.Assert(chargeEffectParticles != null);
    AddAbilityEffect(chargeEffect);

    m_gravity = 15f;
    m_gravitySpeed = 0.0f;

    yield return new WaitForSeconds(0.3f);

    if (chargeEffect != null) {
      // Detaching the charge effect keeps it where it was while the character recoils away.
      chargeEffect.SetParent(null);
    }

    if (chargeEffectParticles != null) {
      chargeEffectParticles.Stop();
    }

    // The burst spawns at the detached effect's position and rotation, so it appears where the
    // charge was.
    Util.InstantiatePrefab(abilityData.SecondaryEffect, chargeEffect.position, chargeEffect.rotation);
    Push(PushState.Forward, -25f, float.MaxValue);
    ScalePush(-25f, -5f, 0.2f);

    m_gravity = 25f;
    m_gravitySpeed = 0.5f;

    m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    CheckHit(abilityData.PrimaryAttack);
  }

  /// <summary>
  /// Ground heavy combo. Dust and a push of 25 (scaled toward 1 over 0.3 s) start at 0.
  /// TertiaryEffect spawns at 0.1 s, and the camera shakes at 0.35 s. Then one effect and one hit
  /// check follow per PrimaryProjectileCount, 0.05 s apart. For example, a count of 4 hits at 0.35,
  /// 0.40, 0.45 and 0.50 s. A count of 0 or less skips the loop.
  /// </summary>
  private IEnumerator HeavyCombo_00(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
    m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    Util.InstantiatePrefabAsChild(abilityData.SecondaryEffect, m_hardpoints.BottomPoint);
    Push(PushState.Forward, 25f, float.MaxValue);
    ScalePush(25f, 1f, 0.3f);
    FXManager.Instance.LandDust(transform);

    yield return new WaitForSeconds(0.1f);
    Util.InstantiatePrefab(abilityData.TertiaryEffect, transform.position, Quaternion.Euler(-90f, 0f, 0f));

    yield return new WaitForSeconds(0.25f);
    GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

    for (int i = 0; i < abilityData.PrimaryProjectileCount; ++i) {
      // The random offset of ±0.5 is applied in world X and Y, not along the character's axes.
      // Each effect is pitched 15 degrees down from the character's rotation.
      Util.InstantiatePrefab(abilityData.PrimaryEffect, GetBodyPoint(BodyPoint.Front) + (transform.forward * 1.5f) + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.5f, 0.5f), 0), Quaternion.Euler(transform.eulerAngles + new Vector3(15f, 0f, 0f)), transform);
      CheckHit(abilityData.PrimaryAttack);
      yield return new WaitForSeconds(0.05f);
    }
  }

  /// <summary>
  /// Launcher. PrimaryEffect charges on hands[1] for 0.53 s, then the hit check runs and ground
  /// effects spawn at BottomPoint. Push is called Up with 35 and scaled to 1 over 0.15 s, with
  /// gravity zeroed.
  /// </summary>
  private IEnumerator HeavyCombo_01(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.SecondaryEffect != null);
    Debug.Assert(abilityData.TertiaryEffect != null);
    Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

    StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.1f);

    ParticleSystem chargeEffectParticles = Util.InstantiatePrefabAsChild(abilityData.PrimaryEffect, m_characterFX.BodyParts.hands[1]).GetComponent<ParticleSystem>();
    Debug.Assert(chargeEffectParticles != null);
    AddAbilityEffect(chargeEffectParticles.gameObject);
    yield return new WaitForSeconds(0.53f);

    chargeEffectParticles.Stop();
    CheckHit(abilityData.PrimaryAttack);

    m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    Util.InstantiatePrefab(abilityData.SecondaryEffect, m_hardpoints.BottomPoint.position, Quaternion.Euler(transform.eulerAngles + new Vector3(-90f, 0f, 0f)));
    Util.InstantiatePrefab(abilityData.TertiaryEffect, m_hardpoints.BottomPoint.position, transform.rotation);
    GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
    Push(PushState.Up, 35f, float.MaxValue);
    ScalePush(35f, 1f, 0.15f);
    // Gravity is left at zero so that following air abilities start from a hover. Whatever runs
    // next must set it again.
    m_gravity = 0f;
    m_gravitySpeed = 0f;
  }

  /// <summary>
  /// Ice spikes. After a 0.25 s charge, PrimaryProjectileCount spikes are spawned in a straight
  /// line ahead, 0.05 s apart, each snapped down to terrain.
  /// </summary>
  private IEnumerator HeavyCombo_02(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.PrimaryProjectile != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.BottomPoint.position, Quaternion.Euler(transform.eulerAngles + new Vector3(-90f, 0f, 0f)));
    ParticleSystem chargeEffectParticles = Util.InstantiatePrefabAsChild(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[1]).GetComponent<ParticleSystem>();

    Debug.Assert(chargeEffectParticles != null);
    AddAbilityEffect(chargeEffectParticles.gameObject);

    yield return new WaitForSeconds(0.25f);

    if (chargeEffectParticles != null) {
      chargeEffectParticles.Stop();
    }

    m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

    // The origin is fixed two units ahead, and the origin, direction and rotation are all captured
    // once. The line therefore stays put even if the character moves during the loop.
    Vector3 spikeOrigin = transform.position + (transform.forward * 1f * 2f);
    Vector3 spikeDirection = transform.forward;
    Vector3 spikeRotation = transform.eulerAngles;

    for (int i = 0; i < abilityData.PrimaryProjectileCount; ++i) {
      // Spike i sits i units past the origin, dropped onto terrain using the mask 1 <<
      // TerrainLayer (layer 8 gives 256). With a count of 3, spikes land 2, 3 and 4 units ahead.
      // The integer Random.Range excludes 180, so the extra yaw is 0 to 179 degrees.
      Projectile iceSpike = Util.InstantiatePrefab(abilityData.PrimaryProjectile, Util.GetClosestVerticalCollisionPoint(spikeOrigin + spikeDirection * 1f * i, 1 << GameManager.Instance.Layers.TerrainLayer), Quaternion.Euler(spikeRotation + new Vector3(0f, UnityEngine.Random.Range(0, 180), 0f)));
      iceSpike.SetOwner(this);
      // Each spike keeps its prefab scale multiplied by a random factor between 0.8 and 1.2.
      iceSpike.transform.localScale *= UnityEngine.Random.Range(0.8f, 1.2f);

      yield return new WaitForSeconds(0.05f);
    }
  }

  /// <summary>
  /// Backward blast that serves both ground and air. Only when airborne does it set gravity 15 with
  /// speed 0 first. At 0.1 s it pushes -13, spawns the blast at FrontAndCenter and checks a hit,
  /// then at 0.2 s eases the push to -5.
  /// </summary>
  private IEnumerator BlastLand(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.PrimaryEffect != null);

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
    FXManager.Instance.LandDust(transform);

    if (!IsGrounded) {
      m_gravity = 15f;
      m_gravitySpeed = 0f;
    }

    yield return new WaitForSeconds(0.1f);

    Push(PushState.Forward, -13f, float.MaxValue);
    Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.FrontAndCenter.position, m_hardpoints.FrontAndCenter.rotation);
    FXManager.Instance.InverseDashDust(transform);
    CheckHit(abilityData.PrimaryAttack);

    yield return new WaitForSeconds(0.1f);
    Push(PushState.Forward, -5f, float.MaxValue);
  }

  private IEnumerator BlastAir(AbilityData abilityData, BaseEntity target) {
    // The airborne case is handled inside BlastLand through IsGrounded, so the air version only
    // waits on it.
    yield return m_abilityCoroutineKeeper.StartCoroutine(BlastLand(abilityData, target));
  }

  /// <summary>
  /// Two dash-and-swipe cycles. The push is 7 at 0 and 15 at 0.05 s. At 0.15 s it swipes, hits and
  /// pushes 7. At 0.2 s it pushes 15 again. At 0.3 s comes the second swipe and hit, and at 0.4 s
  /// the push stops.
  /// </summary>
  private IEnumerator LightDodgeAttack(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

    Push(PushState.Forward, 7f, float.MaxValue);
    FXManager.Instance.LandDust(transform);

    yield return new WaitForSeconds(0.05f);

    Push(PushState.Forward, 15f, float.MaxValue);
    FXManager.Instance.DashDust(transform);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 3f, 170f));
    Push(PushState.Forward, 7f, float.MaxValue);
    CheckHit(abilityData.PrimaryAttack);

    yield return new WaitForSeconds(0.05f);

    Push(PushState.Forward, 15f, float.MaxValue);
    FXManager.Instance.DashDust(transform);
    yield return new WaitForSeconds(0.1f);

    CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(355f, 40f, 10f));
    Push(PushState.Forward, 7f, float.MaxValue);
    FXManager.Instance.LandDust(transform);

    CheckHit(abilityData.PrimaryAttack);

    yield return new WaitForSeconds(0.1f);
    StopPush();
  }

  private IEnumerator LightRanged(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.SecondaryAnimation != null);
    Debug.Assert(abilityData.PrimaryProjectile != null);
    Debug.Assert(abilityData.PrimaryEffect != null);

    AirHover();
    // AirHover runs first, and then the animation is chosen by IsGrounded: PrimaryAnimation on the
    // ground, SecondaryAnimation in the air.
    StopAndCrossFadeAnimation(IsGrounded ? abilityData.PrimaryAnimation : abilityData.SecondaryAnimation, 0.1f);
    // Sidestep direction comes from the ranged combo counter: a counter of 1 gives +5 to the
    // right, and any other value gives -5.
    int pushDirection = (m_comboCounters[ComboType.Ranged] == 1 ? 1 : -1);
    Push(PushState.Right, 5 * pushDirection, float.MaxValue);
    ScalePush(5 * pushDirection, 0f, 0.1f);
    FXManager.Instance.InverseDashDust(transform);
    FXManager.Instance.LandDust(transform);

    yield return new WaitForSeconds(0.1f);

    // The beam spawns from the barrageSpawns entry matching the combo counter. It aims at the
    // Target property rather than the target parameter.
    CreateBeam(barrageSpawns[m_comboCounters[ComboType.Ranged]], abilityData.PrimaryProjectile, Target);
    Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.FrontAndCenter.position, m_hardpoints.FrontAndCenter.rotation);
  }

  /// <summary>
  /// Charged barrage. A glyph at FrontAndCenter charges for 0.25 s. The character then recoils with
  /// -10 easing to 0, the glyph is destroyed, and PrimaryProjectileCount beams fire in the same
  /// frame from barrageSpawns[0] onward.
  /// </summary>
  private IEnumerator SpecialRanged(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.SecondaryAnimation != null);
    Debug.Assert(abilityData.PrimaryProjectile != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.SecondaryEffect != null);

    StopAndCrossFadeAnimation(IsGrounded ? abilityData.PrimaryAnimation : abilityData.SecondaryAnimation, 0.075f);
    Transform chargeGlyph = Util.InstantiatePrefabAsChild(abilityData.PrimaryEffect, m_hardpoints.FrontAndCenter);
    // The glyph is registered with AddAbilityEffect, and it is also destroyed explicitly once the
    // barrage fires.
    AddAbilityEffect(chargeGlyph.gameObject);
    AirHover();
    FXManager.Instance.LandDust(transform);

    yield return new WaitForSeconds(0.25f);

    // AirHover is called again after the wait, before the recoil push.
    AirHover();
    Push(PushState.Forward, -10f, float.MaxValue);
    ScalePush(-10f, 0f, 0.15f);
    FXManager.Instance.InverseDashDust(transform, 1f);
    FXManager.Instance.LandDust(transform);
    Util.InstantiatePrefab(abilityData.SecondaryEffect, m_hardpoints.FrontAndCenter.position, m_hardpoints.FrontAndCenter.rotation);

    if (chargeGlyph != null) {
      Destroy(chargeGlyph.gameObject);
    }

    for (int i = 0; i < abilityData.PrimaryProjectileCount; ++i) {
      CreateBeam(barrageSpawns[i], abilityData.PrimaryProjectile, Target);
    }
  }

  /// <summary>
  /// Team finisher that only works on a GrimmCharacter. It makes the character invincible and runs
  /// AttemptTeamAttack_Coroutine. It continues only if the target names this player's photonView as
  /// the finishing player, then warps in. On arrival it switches to PhasedLayer, deals a chain of
  /// damage, and restores PlayerLayer.
  /// </summary>
  private IEnumerator TeamAttack(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.SecondaryAnimation != null);
    Debug.Assert(abilityData.WindupAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);
    Debug.Assert(abilityData.SecondaryAttack != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.PrimarySoundEffect != null);
    Debug.Assert(abilityData.SecondarySoundEffect != null);

    GrimmCharacter grimmTarget = (target as GrimmCharacter);

    // Any target that is not a GrimmCharacter ends the ability before any state changes, so no
    // cleanup is needed on this path.
    if (grimmTarget == null) {
      yield break;
    }

    SetCurrentHitState(BaseEntity.HitState.Invincible);
    IsTeamAttacking = true;
    yield return m_abilityCoroutineKeeper.StartCoroutine(AttemptTeamAttack_Coroutine(abilityData, grimmTarget));

    // Unity's overloaded == makes a destroyed target compare equal to null. Either a destroyed
    // target or another player finishing undoes the invincibility and the IsTeamAttacking flag.
    if (grimmTarget == null || grimmTarget.GetTeamAttackFinishPlayerPhotonViewID() != photonView.viewID) {
      RevertToDefaultHitState();
      m_animation.Stop(abilityData.TelegraphAnimation.name);
      IsTeamAttacking = false;
      yield break;
    }

    // The setup player's view ID is stored only after this player is confirmed as the finisher.
    m_teamAttackSetupPlayerPhotonViewID = grimmTarget.GetTeamAttackSetupPlayerPhotonViewID();

    bool reachedTarget = false;
    yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToTarget(m_playerAbilities.WarpToTarget, grimmTarget, (bool success) => {
      reachedTarget = success;
    }));

    // This branch runs on a timeline. Damage and a swipe at 0. The primary animation at 0.1 s. A
    // swipe, damage and gravity 40 at 0.2 s. A third swipe at 0.25 s. At 0.45 s, zero gravity and
    // an upward push of 7 fading over 1 s. Particles stop at 0.65 s, and gravity goes to -30.
    // Final damage and effects at 0.8 s. The layer is restored at 1.3 s.
    if (reachedTarget && grimmTarget != null) {
      gameObject.layer = GameManager.Instance.Layers.PhasedLayer;
      grimmTarget.Damage(this, abilityData.SecondaryAttack);

      StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.05f);
      // Setting time to 0.13 starts the windup clip 0.13 seconds in, skipping its opening.
      m_animation[abilityData.WindupAnimation.name].time = 0.13f;
      CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(-5f, -20f, -5f));

      yield return new WaitForSeconds(0.1f);

      StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);

      yield return new WaitForSeconds(0.1f);

      CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(0f, 0f, 155f));

      m_gravitySpeed = 0.5f;
      m_gravity = 40f;

      if (grimmTarget != null) {
        grimmTarget.Damage(this, abilityData.SecondaryAttack);
      }

      yield return new WaitForSeconds(0.05f);

      CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.7f, 0f), Quaternion.Euler(0f, 0f, 175f));

      yield return new WaitForSeconds(0.2f);
      m_gravitySpeed = 0f;
      m_gravity = 0f;
      Push(PushState.Up, 7f, float.MaxValue);
      ScalePush(7f, 0f, 1.0f);
      SoundEffect.Create3DAudioInstance(abilityData.SecondarySoundEffect, transform.position, transform);

      StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, 0.1f);
      Transform chargeEffect = Util.InstantiatePrefab(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[0].position, transform.rotation, m_characterFX.BodyParts.hands[0]);
      AddAbilityEffect(chargeEffect.gameObject);

      yield return new WaitForSeconds(0.2f);

      if (chargeEffect != null) {
        foreach (ParticleSystem chargeParticles in chargeEffect.GetComponentsInChildren<ParticleSystem>()) {
          chargeParticles.Stop();
        }
      }
      // m_gravity is set negative here, with a speed of 1, before the final strike.
      m_gravity = -30f;
      m_gravitySpeed = 1f;

      yield return new WaitForSeconds(0.15f);

      if (grimmTarget != null) {
        grimmTarget.Damage(this, abilityData.PrimaryAttack);
      }

      Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.position + transform.forward, transform.rotation);
      GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
      SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);

      // The area hit is optional. Its centre is the character position plus the collider
      // transform's position rotated by the character's rotation. For example, facing +X with the
      // collider at (0,0,2), the offset becomes (2,0,0).
      if (abilityData.TertiaryAttack != null) {
        DamageTargetsInRadius(transform.position + transform.rotation * abilityData.TertiaryAttack.Collider.transform.position,
                              abilityData.TertiaryAttack.Collider.radius,
                              this,
                              grimmTarget,
                              abilityData.TertiaryAttack);
      }

      yield return new WaitForSeconds(0.5f);
      gameObject.layer = GameManager.Instance.Layers.PlayerLayer;
    }

    // Reached whether or not the warp succeeded, so the hit state and the flag are reset on both
    // outcomes.
    RevertToDefaultHitState();
    IsTeamAttacking = false;
  }

  /// <summary>
  /// With a target, the character goes invincible, warps in and, if it arrives, strikes with
  /// PrimaryAttack. With no target, it plays FailedCounter using m_playerAbilities.FailedCounter
  /// data instead of this ability's data.
  /// </summary>
  private IEnumerator Counter(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.TelegraphAnimation != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    if (target != null) {
      SetCurrentHitState(BaseEntity.HitState.Invincible);

      bool reachedTarget = false;
      yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToTarget(m_playerAbilities.WarpToTarget, target, (bool success) => {
        reachedTarget = success;
      }));

      if (target != null && reachedTarget) {
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
        // Starts the strike clip 0.13 seconds in, the same skip TeamAttack uses.
        m_animation[abilityData.PrimaryAnimation.name].time = 0.13f;
        target.Damage(this, abilityData.PrimaryAttack);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new Vector3(0f, 0.5f, 0f), Quaternion.Euler(-5f, -20f, -5f));
      }

      // Only the target branch sets invincibility, so only that branch reverts it.
      RevertToDefaultHitState();
    } else {
      yield return m_abilityCoroutineKeeper.StartCoroutine(FailedCounter(m_playerAbilities.FailedCounter, target));
    }
  }

  /// <summary>
  /// Calls OnFailedCounter, then plays the failure animation and holds for 0.1 s.
  /// </summary>
  private IEnumerator FailedCounter(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);

    OnFailedCounter();
    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
    yield return new WaitForSeconds(0.1f);
  }

  /// <summary>
  /// Area burst. It makes the character invincible, stops any push and holds position with
  /// m_gravitySpeed 0. An optional charge phase runs when FullChargeTimeSeconds is above zero.
  /// After that the release animation plays, and 0.25 s later the burst spawns at Center() and
  /// checks PrimaryAttack.
  /// </summary>
  private IEnumerator Nova(AbilityData abilityData, BaseEntity target) {
    Debug.Assert(abilityData != null);
    Debug.Assert(abilityData.PrimaryEffect != null);
    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryAttack != null);

    SetCurrentHitState(BaseEntity.HitState.Invincible);
    StopPush();
    m_gravitySpeed = 0f;
    m_gravity = 10f;

    // WindupAnimation and ChargeEffectPrefab are needed only for the charge phase, so they are
    // asserted here and not at the top.
    if (abilityData.FullChargeTimeSeconds > 0) {
      Debug.Assert(abilityData.WindupAnimation != null);
      Debug.Assert(abilityData.ChargeEffectPrefab != null);

      StopAndCrossFadeAirAnimation(abilityData.WindupAnimation, 0.2f);
      ParticleSystem novaChargeEffect = Util.InstantiatePrefab(abilityData.ChargeEffectPrefab, Center(), transform.rotation, transform).GetComponent<ParticleSystem>();

      Debug.Assert(novaChargeEffect != null);
      AddAbilityEffect(novaChargeEffect.gameObject);
      Timer chargeTimer = new Timer(abilityData.FullChargeTimeSeconds);

      // During the charge, SecondaryAttack, if present, is checked once per 0.1 s wait until
      // chargeTimer reports elapsed.
      while (!chargeTimer.HasElapsed) {
        if (abilityData.SecondaryAttack != null) {
          CheckHit(abilityData.SecondaryAttack);
        }

        yield return new WaitForSeconds(0.1f);
      }

      novaChargeEffect.Stop();
    }

    StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.2f);
    yield return new WaitForSeconds(0.25f);
    Util.InstantiatePrefab(abilityData.PrimaryEffect, Center(), transform.rotation, transform);
    CheckHit(abilityData.PrimaryAttack);
    RevertToDefaultHitState();
  }

  /// <summary>
  /// Shared warp used by TeamAttack and Counter. It waits for DropToGround_Coroutine, plays the
  /// warp animation with an effect behind the character, then waits for WarpToPosition_Coroutine.
  /// Iterators cannot return values or take out parameters, so success is passed back through the
  /// result callback.
  /// </summary>
  private IEnumerator WarpToTarget(AbilityData abilityData, BaseEntity target, System.Action<bool> result) {
    Debug.Assert(target != null);

    Debug.Assert(abilityData.PrimaryAnimation != null);
    Debug.Assert(abilityData.PrimaryEffect != null);

    yield return m_abilityCoroutineKeeper.StartCoroutine(DropToGround_Coroutine());

    StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.05f);
    Util.InstantiatePrefab(abilityData.PrimaryEffect, m_hardpoints.BackAndCenter.position, m_hardpoints.BackAndCenter.rotation);
    FXManager.Instance.DashDust(transform);

    yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToPosition_Coroutine(target, (bool success) => {
      result(success);
    }));
  }

  /// <summary>
  /// Spawns a beam at the spawn point's position and rotation and sets this character as its owner.
  /// The prefab needs an OrbitalFollow component. A target is given to it only when beamTarget is
  /// non-null; otherwise the follow component keeps whatever target it already has.
  /// </summary>
  private void CreateBeam(Transform beamSpawnPoint, Projectile beamToSpawn, BaseEntity beamTarget) {
    Projectile beamProjectile = Util.InstantiatePrefab(beamToSpawn, beamSpawnPoint.position, beamSpawnPoint.rotation);
    beamProjectile.SetOwner(this);
    var orbitalFollow = beamProjectile.GetComponent<OrbitalFollow>();
    Debug.Assert(orbitalFollow != null);

    if (beamTarget != null) {
      orbitalFollow.SetTarget(beamTarget);
    }
  }
}
