using System.Collections.Generic;
using UnityEngine;
using Roost;

/// <summary>
/// Data asset describing the effect of one hit: damage, spark, hitchain and special gain, the
/// reaction it causes, the status effect it applies and the profile stats it credits.
/// </summary>
[CreateAssetMenu]
public class HitInfo : DatabaseScriptableObject
{
  public enum StatusEffectState
  {
    None,
    Stunned,
    Frozen,
    Knockdown,
  }

  /// <summary>
  /// How far one hit moves the special meter; see GetProgressTowardsSpecial.
  /// </summary>
  public enum SpecialProgress
  {
    None,
    Small,
    Medium,
    Large,
    Full,
  }

  [Header("Damage")]
  public float baseDamage = 100.0f;
  public Transform hitSpark;

  [Header("Hitchain and Special")]
  public bool countTowardsHitchain = true;
  public int hitchainAmount = 1;
  public SpecialProgress progressTowardsSpecial = SpecialProgress.Small;

  [Header("Reaction")]
  [Tooltip("How long the victim is stunned by the hit reaction.")]
  public float hitStunSeconds = 0.3f;
  [Tooltip("Speed the victim is pushed away from the attacker.")]
  public float knockbackSpeed = 5.0f;
  public float knockbackSeconds = 0.15f;
  [Tooltip("Upward speed given to the victim; 0 leaves it on the ground.")]
  public float knockUpSpeed;

  [Header("Status Effect")]
  public StatusEffectState statusEffect = StatusEffectState.None;
  public float statusEffectSeconds;

  [Header("Stats")]
  public List<Stat> HitStats = new List<Stat>();
  public List<Stat> KillStats = new List<Stat>();

  public static float GetProgressTowardsSpecial(SpecialProgress progress)
  {
    switch (progress)
    {
      case SpecialProgress.Small:
        return 0.02f;
      case SpecialProgress.Medium:
        return 0.05f;
      case SpecialProgress.Large:
        return 0.15f;
      case SpecialProgress.Full:
        return 1.0f;
      default:
        return 0.0f;
    }
  }
}
