/*
 * Keeps one entity's health, aura (shield) and special meter. Awake saves the prefab statline as a
 * base and fills the current values. Update recharges the aura once a quiet spell has passed since
 * the last damage. CalculateDamage sends damage to the aura first and only then to health,
 * recording the hit time that Update waits on. ApplyUpgrades rebuilds the statline from the saved
 * base, and SerializeState syncs the changing values over Photon in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Health, regenerating aura (shield) and special meter of one entity, plus damage resolution.
/// The statline on the prefab holds the base values; character upgrades are applied on top of it.
/// </summary>
public class CharacterStats : MonoBehaviour
{
  /// <summary>
  /// One entity's numbers. The upgrade-driven fields mirror CharacterUpgrade's.
  /// </summary>
  [Serializable]
  public class Statline
  {
    [Header("Health")]
    public int maxHealth = 1000;
    public int curHealth = 1000;

    [Header("Aura")]
    [Tooltip("0 gives no aura: damage goes straight to health.")]
    public int maxShield;
    /// <summary>
    /// A float, so Update can add fractional recharge each frame.
    /// </summary>
    public float curShield;
    public int ShieldBarIndex;
    [Tooltip("Seconds after the last hit before the aura starts to recharge.")]
    public float shieldDepletedTimeSeconds = 5.0f;
    [Tooltip("Seconds an empty aura takes to recharge fully.")]
    public float shieldRechargeTimeSeconds = 2.0f;

    [Header("Special")]
    public int maxSpecial = 1;
    public int curSpecial;
    public int hitsPerSpecialAward = 12;
    public float specialProgressForHitStreak = 1.0f;
    [Range(0.0f, 1.0f)]
    public float bonusSpecialOnKillChance;

    [Header("Hitchain")]
    public float hitchainResetSeconds = 6.0f;
    public int hitchainResilaince;

    [Header("Revive")]
    public float TotalReviveTimeSeconds = PlayerController.TotalReviveTimeSeconds;

    [Header("Second Wind")]
    public bool hasSecondWind;
    public float secondWindCooldownSeconds = 30.0f;
    [Range(0.0f, 1.0f)]
    public float secondWindSpecialPercentage = 1.0f;

    [Header("Team Attack")]
    public bool hasHeavyTeamAttackProbabilityUpgrade;

    /// <summary>
    /// MemberwiseClone makes a shallow copy, but every Statline field is a value type, so the copy
    /// shares nothing with the source.
    /// </summary>
    public Statline Clone()
    {
      return (Statline)MemberwiseClone();
    }
  }

  public delegate void StatEventDelegate();

  public event StatEventDelegate event_shieldDepleted;
  public event StatEventDelegate event_shieldRechargeBegin;
  public event StatEventDelegate event_shieldRechargeComplete;

  public Statline m_stats = new Statline();

  /// <summary>
  /// Snapshot taken before any upgrade. ApplyUpgrades always starts from it, so calling
  /// ApplyUpgrades again does not add upgrades on top of earlier ones.
  /// </summary>
  private Statline m_baseStats;
  /// <summary>
  /// float.MinValue means an entity that has never been hit is not held back by the recharge delay.
  /// </summary>
  private float m_lastDamageTime = float.MinValue;
  /// <summary>
  /// Set only when a hit empties the aura. It is cleared by a full recharge or by RefillShield.
  /// </summary>
  private bool m_shieldDepleted;
  private bool m_shieldRecharging;

  public float CurrentHealth { get { return m_stats.curHealth; } }
  /// <summary>
  /// A zero maxHealth gives 0 instead of dividing by zero.
  /// </summary>
  public float HealthPercentage { get { return m_stats.maxHealth > 0 ? Mathf.Clamp01((float)m_stats.curHealth / m_stats.maxHealth) : 0.0f; } }
  public float ShieldPercentage { get { return m_stats.maxShield > 0 ? Mathf.Clamp01(m_stats.curShield / m_stats.maxShield) : 0.0f; } }
  public bool ShieldDepleted { get { return m_shieldDepleted; } }
  public bool ShieldRecharging { get { return m_shieldRecharging; } }
  public int CurrentSpecial { get { return m_stats.curSpecial; } }
  public int MaxSpecial { get { return m_stats.maxSpecial; } }

  private void Awake()
  {
    // Cloned before the current values are overwritten, so the base keeps the prefab's numbers
    // exactly.
    m_baseStats = m_stats.Clone();
    m_stats.curHealth = m_stats.maxHealth;
    m_stats.curShield = m_stats.maxShield;
    m_stats.curSpecial = Mathf.Clamp(m_stats.curSpecial, 0, m_stats.maxSpecial);
  }

  private void Update()
  {
    // Nothing to recharge when there is no aura, the entity is dead, or the aura is already full.
    if (m_stats.maxShield <= 0 || m_stats.curHealth <= 0 || m_stats.curShield >= m_stats.maxShield)
    {
      return;
    }
    // Recharge waits out the delay after the last hit. For example, a hit at t=10 with a 5-second
    // delay lets recharge start at t=15.
    if (Time.time - m_lastDamageTime < m_stats.shieldDepletedTimeSeconds)
    {
      return;
    }

    // The begin event fires once per recharge run. Because CalculateDamage clears the flag, a hit
    // that interrupts recharging lets the next run fire the event again.
    if (!m_shieldRecharging)
    {
      m_shieldRecharging = true;
      if (event_shieldRechargeBegin != null)
      {
        event_shieldRechargeBegin();
      }
    }

    // The rate is chosen so that an empty aura refills in shieldRechargeTimeSeconds. For example,
    // maxShield 100 over 2 seconds gives 50 per second, about 0.83 per frame at 60 fps. A
    // non-positive time refills the aura in a single frame, because Mathf.Min caps the result.
    float rechargePerSecond = m_stats.shieldRechargeTimeSeconds > 0.0f ? m_stats.maxShield / m_stats.shieldRechargeTimeSeconds : float.MaxValue;
    m_stats.curShield = Mathf.Min(m_stats.maxShield, m_stats.curShield + rechargePerSecond * Time.deltaTime);
    if (m_stats.curShield >= m_stats.maxShield)
    {
      m_shieldRecharging = false;
      m_shieldDepleted = false;
      if (event_shieldRechargeComplete != null)
      {
        event_shieldRechargeComplete();
      }
    }
  }

  /// <summary>
  /// Applies damage: the aura takes it while it holds (the hit that breaks it does not reach
  /// health), then health. Returns true for the killing blow.
  /// </summary>
  public bool CalculateDamage(int damage, HitInfo hitInfo)
  {
    // Non-positive damage and hits on an entity already at zero health do nothing. This means only
    // one hit is ever reported as the killing blow.
    if (damage <= 0 || m_stats.curHealth <= 0)
    {
      return false;
    }

    // Every landed hit restarts the recharge delay, even one the aura fully absorbs.
    m_lastDamageTime = Time.time;
    m_shieldRecharging = false;

    if (m_stats.maxShield > 0 && m_stats.curShield > 0.0f)
    {
      // Damage beyond the aura is dropped, not carried over. For example, aura 30 and damage 100
      // leaves aura 0 and health unchanged, fires the depleted event, and returns false.
      m_stats.curShield = Mathf.Max(0.0f, m_stats.curShield - damage);
      if (m_stats.curShield <= 0.0f)
      {
        m_shieldDepleted = true;
        if (event_shieldDepleted != null)
        {
          event_shieldDepleted();
        }
      }
      return false;
    }

    // Health stops at zero. For example, health 50 and damage 80 gives 0, and the method returns
    // true.
    m_stats.curHealth = Mathf.Max(0, m_stats.curHealth - damage);
    return m_stats.curHealth <= 0;
  }

  public void AddHealth(int amount)
  {
    // A negative amount lowers health down to zero. It does not go through CalculateDamage, so no
    // killing blow is reported.
    m_stats.curHealth = Mathf.Clamp(m_stats.curHealth + amount, 0, m_stats.maxHealth);
  }

  public void AddSpecial(int amount)
  {
    m_stats.curSpecial = Mathf.Clamp(m_stats.curSpecial + amount, 0, m_stats.maxSpecial);
  }

  /// <summary>
  /// Spends special if there is enough; returns whether it was spent.
  /// </summary>
  public bool UseSpecial(int amount)
  {
    // When there is not enough special, the meter is left untouched.
    if (m_stats.curSpecial < amount)
    {
      return false;
    }
    m_stats.curSpecial -= amount;
    return true;
  }

  /// <summary>
  /// Refills the aura at once (second wind).
  /// </summary>
  public void RefillShield()
  {
    // Raises none of the aura events and leaves the recharge delay timer as it is.
    m_stats.curShield = m_stats.maxShield;
    m_shieldDepleted = false;
    m_shieldRecharging = false;
  }

  /// <summary>
  /// Brings a dead entity back with full health and aura.
  /// </summary>
  public void Restore()
  {
    m_stats.curHealth = m_stats.maxHealth;
    // Clears the last hit time so a revived entity's aura can recharge at once.
    m_lastDamageTime = float.MinValue;
    RefillShield();
  }

  /// <summary>
  /// Rebuilds the statline from the prefab's base values plus the given upgrades, keeping the
  /// current health, aura and special.
  /// </summary>
  public void ApplyUpgrades(IEnumerable<CharacterUpgrade> upgrades)
  {
    // Covers a call made before Awake has taken the snapshot.
    if (m_baseStats == null)
    {
      m_baseStats = m_stats.Clone();
    }
    Statline current = m_stats;
    Statline stats = m_baseStats.Clone();
    foreach (CharacterUpgrade upgrade in upgrades)
    {
      if (upgrade == null)
      {
        continue;
      }
      stats.maxHealth += upgrade.ExtraHealth;
      stats.maxSpecial += upgrade.ExtraSpecial;
      if (upgrade.IsShieldRechargeUpgrade)
      {
        // Flagged upgrades replace values, so a later upgrade in the sequence overrides an earlier
        // one of the same kind. ExtraHealth and ExtraSpecial add up instead.
        stats.shieldDepletedTimeSeconds = upgrade.ShieldDepletedTimeSeconds;
        stats.shieldRechargeTimeSeconds = upgrade.ShieldRechargeTimeSeconds;
      }
      if (upgrade.IsMaxShieldUpgrade)
      {
        stats.maxShield = upgrade.MaxShield;
        stats.ShieldBarIndex = upgrade.ShieldBarIndex;
      }
      if (upgrade.IsHitsPerSpecialUpgrade)
      {
        stats.hitsPerSpecialAward = upgrade.HitsPerSpecial;
      }
      if (upgrade.IsSpecialProgressForHitStreakUpgrade)
      {
        stats.specialProgressForHitStreak = upgrade.SpecialProgressForHitStreak;
      }
      if (upgrade.IsHitchainResilianceUpgrade)
      {
        stats.hitchainResilaince = upgrade.HitchainResiliance;
        stats.hitchainResetSeconds = upgrade.HitchainResetSeconds;
      }
      if (upgrade.IsReviveTimeUpgrade)
      {
        stats.TotalReviveTimeSeconds = upgrade.TotalReviveTimeSeconds;
      }
      if (upgrade.IsSecondWindUpgrade)
      {
        stats.hasSecondWind = true;
        stats.secondWindSpecialPercentage = upgrade.SecondWindSpecialPercentage;
        stats.secondWindCooldownSeconds = upgrade.SecondWindCooldownSeconds;
      }
      if (upgrade.IsHeavyTeamAttackProbabilityUpgrade)
      {
        stats.hasHeavyTeamAttackProbabilityUpgrade = true;
      }
    }

    // Compares the new maxShield with the old one, so an upgrade that grants or enlarges the aura
    // fills it completely.
    bool gainedShield = stats.maxShield > current.maxShield;
    // Health rises only by the growth in maxHealth. For example, 600/1000 with a new max of 1200
    // gives 800/1200. A lower max just clamps, so 600 with a max of 500 becomes 500.
    stats.curHealth = Mathf.Clamp(current.curHealth + Mathf.Max(0, stats.maxHealth - current.maxHealth), 0, stats.maxHealth);
    stats.curShield = gainedShield ? stats.maxShield : Mathf.Min(current.curShield, stats.maxShield);
    stats.curSpecial = Mathf.Clamp(current.curSpecial, 0, stats.maxSpecial);
    // Replaces the object itself. Anyone holding the old Statline, which is reachable through the
    // public field, keeps seeing the old numbers.
    m_stats = stats;
  }

  /// <summary>
  /// Sends or receives the changing values; called from the owning entity's
  /// OnPhotonSerializeView.
  /// </summary>
  public void SerializeState(PhotonStream stream)
  {
    // Both sides must use the same order and types: curShield is a float, the counts are ints and
    // the flags are bools. The casts when reading depend on this.
    if (stream.isWriting)
    {
      stream.SendNext(m_stats.curHealth);
      stream.SendNext(m_stats.maxHealth);
      stream.SendNext(m_stats.curShield);
      stream.SendNext(m_stats.maxShield);
      stream.SendNext(m_stats.curSpecial);
      stream.SendNext(m_stats.maxSpecial);
      stream.SendNext(m_shieldDepleted);
      stream.SendNext(m_shieldRecharging);
    }
    else
    {
      // Remote copies overwrite their values directly, so no aura events fire on them.
      m_stats.curHealth = (int)stream.ReceiveNext();
      m_stats.maxHealth = (int)stream.ReceiveNext();
      m_stats.curShield = (float)stream.ReceiveNext();
      m_stats.maxShield = (int)stream.ReceiveNext();
      m_stats.curSpecial = (int)stream.ReceiveNext();
      m_stats.maxSpecial = (int)stream.ReceiveNext();
      m_shieldDepleted = (bool)stream.ReceiveNext();
      m_shieldRecharging = (bool)stream.ReceiveNext();
    }
  }
}
