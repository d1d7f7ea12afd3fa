/*
 * Holds the design-time settings for one ability as a Unity asset: combo behaviour, timing
 * windows, attacks, projectiles, animations, effects, sounds, charging, targeting and nested
 * sub-abilities. Nearly all of it is plain serialized data that other code reads. The one method
 * turns a charge type into the player input action that drives that charge. It reads the input
 * actions from the application manager's PlayerInput.
 */
using UnityEngine;
using Roost;
using InControl;
using System;
using Debug = Roost.Debug;

/// <summary>
/// CreateAssetMenu lets designers create new instances from Unity's Assets &gt; Create menu, so
/// each ability is a separate asset file.
/// </summary>
[CreateAssetMenu]
public class AbilityData : DatabaseScriptableObject
{
  /// <summary>
  /// None means the ability has no charge input, and GetInputForChargeType returns null for it.
  /// Each other value maps to exactly one input action.
  /// </summary>
  public enum ChargeTypeEnum
  {
    None,
    Light,
    Heavy,
    Blast,
    Jump,
    Ranged,
  }

  /// <summary>
  /// Serializable makes Unity store and edit this nested class inside the asset. The ReactionInfo
  /// field creates one up front, so a fresh instance never holds a null reference here.
  /// </summary>
  [Serializable]
  public class ReactionData
  {
    public bool LightAttack;
    public bool HeavyAttack;
    public bool Dodge;
    public bool Counter;
    public int Index;
  }

  /// <summary>
  /// Combo settings run in order after the ability ends: first the CooldownSeconds window, then the
  /// WaitForComboInputSeconds window for the next input.
  /// </summary>
  public PlayerCharacter.ComboType ComboType;
  public bool IncreaseComboCounter;
  [Tooltip("A window of time after the ability in which nothing happens.")]
  public float CooldownSeconds;
  [Tooltip("A window of time after the cooldown the player has to hit a button to perform a combo.")]
  public float WaitForComboInputSeconds;
  public AutotargetData AutotargetData;

  [Header("Attacks")]
  public Attack PrimaryAttack;
  public Attack SecondaryAttack;
  public Attack TertiaryAttack;
  [Header("Projectiles")]
  public Projectile PrimaryProjectile;
  public Projectile SecondaryProjectile;

  [Header("Basic Animations")]
  public AnimationClip TelegraphAnimation;
  public AnimationClip WindupAnimation;
  public AnimationClip PrimaryAnimation;
  public AnimationClip SecondaryAnimation;

  [Header("Looping Animation")]
  public AnimationClip LoopStartAnimation;
  public AnimationClip LoopAnimation;
  public AnimationClip LoopEndAnimation;

  [Header("Effects")]
  public Transform PrimaryEffect;
  public Transform SecondaryEffect;
  public Transform TertiaryEffect;

  [Header("Encounters")]
  public EnemyEncounterSet PrimaryEncounter;

  [Tooltip("A sound effect played by the ability coroutine.")]
  public SoundEffect PrimarySoundEffect;
  [Tooltip("A sound effect played by the ability coroutine.")]
  public SoundEffect SecondarySoundEffect;

  [Tooltip("A character source sound played by the ability coroutine.")]
  public SoundEffect PrimaryCharacterSoundEffect;
  [Tooltip("A character source sound played by the ability coroutine.")]
  public SoundEffect SecondaryCharacterSoundEffect;

  [Header("Looping Sound")]
  public SoundEffect LoopStartSoundEffect;
  public SoundEffect LoopSoundEffect;
  public SoundEffect LoopEndSoundEffect;

  [Header("Charging")]
  public ChargeTypeEnum ChargeType;
  public Transform ChargeEffectPrefab;
  public Transform ChargeCompleteEffectPrefab;

  [Header("Is Uninterruptible")]
  public bool IsUninterruptible;

  [Header("Team Attack")]
  public bool IsTeamAttack;
  public ReactionData ReactionInfo = new ReactionData();


  public string AbilityName = string.Empty;
  public string CoroutineName = string.Empty;
  /// <summary>
  /// Defaults of 1 for cost and projectile counts, and true for ResetComboCounter and
  /// FollowLockTarget, apply to newly created assets until a designer changes them.
  /// </summary>
  public int SpecialCost = 1;
  public bool ResetComboCounter = true;

  [Header("Targeting")]
  public TargetingFilters TargetingFilters = new TargetingFilters();
  public bool FollowLockTarget = true;
  public int PrimaryProjectileCount = 1;
  public int SecondaryProjectileCount = 1;

  [Header("Sound")]
  [Tooltip("This sound effect is ALWAYS played (if hooked up).")]
  public SoundEffect[] DefaultSoundEffects = {};  

  /// <summary>
  /// The assert only logs an error and pauses the editor; it does not stop execution. If
  /// ApplicationManager.Instance is missing, the mapped cases would then throw when they read
  /// PlayerInput. Example: Blast returns the Counter action, not a dedicated blast input.
  /// </summary>
  public static PlayerAction GetInputForChargeType(ChargeTypeEnum chargeType)
  {
    Debug.Assert(ApplicationManager.Instance != null);
    switch (chargeType)
    {
      case ChargeTypeEnum.Light:
        return ApplicationManager.Instance.PlayerInput.Attack;
      case ChargeTypeEnum.Heavy:
        return ApplicationManager.Instance.PlayerInput.Heavy;
      case ChargeTypeEnum.Blast:
        return ApplicationManager.Instance.PlayerInput.Counter;
      case ChargeTypeEnum.Jump:
        return ApplicationManager.Instance.PlayerInput.Jump;
      case ChargeTypeEnum.Ranged:
        return ApplicationManager.Instance.PlayerInput.Shoot;
      // Covers None and any value not listed above. Callers must handle a null result.
      default:
        return null;
    }
  }

  /// <summary>
  /// The defaults keep full charge (1 s) below the maximum (2 s). Nothing in this class enforces
  /// that order once designers edit the values.
  /// </summary>
  public float FullChargeTimeSeconds = 1.0f;
  public float MaxChargeTimeSeconds = 2.0f;

  [Header("Sub Abilities")]
  [Tooltip("Mostly useful for chaining enemy abilities together")]
  public AbilityData[] SubAbilities = {};
}
