/*
 * Drives a player-controlled hero on top of BaseCharacter. In each frame Update records the
 * grounding, reapplies upgrades when the purchased count changes, and closes an expired dodge
 * window. For the local owner it also updates lock-on and turns a buffered button press into an
 * ability through UseInput, ChooseFromChain and TryUseAbility. OnAbilityFinished then sets the
 * combo counters, the recovery timer and the combo window, and the next input reads them, so
 * ability choice and ability completion depend on these shared fields. Revive data travels to
 * other clients through OnPhotonSerializeView, and charge results, respawn and pickup health
 * travel by RPC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using InControl;
using Roost;
using Debug = Roost.Debug;

/// <summary>
/// The input-driven hero. The owner reads the player's buttons, picks the ability for the button
/// and the combo state (PlayerAbilities), chooses a target (lock-on or autotarget) and runs it;
/// every client sees it through BaseCharacter. Also owns the hit reactions, KO and respawn, the
/// revive state, pickups, level up, second wind, the applied character upgrades and the player's
/// world widgets.
/// </summary>
public abstract class PlayerCharacter : BaseCharacter
{
  /// <summary>
  /// These are the keys of m_comboCounters; a finished ability's AbilityData.ComboType picks which
  /// counter advances.
  /// </summary>
  public enum ComboType
  {
    Melee,
    Ranged,
  }

  /// <summary>
  /// The abilities behind the player's buttons. Arrays are combo chains indexed by the combo
  /// counter. A CharacterUpgrade's UpgradedPlayerAbilities replaces every slot it sets.
  /// </summary>
  [Serializable]
  public class PlayerAbilities
  {
    [Header("Attack")]
    public AbilityData[] LightCombo = new AbilityData[0];
    public AbilityData[] LightComboAir = new AbilityData[0];
    [Tooltip("Attack during or right after a dodge.")]
    public AbilityData LightDodgeAttack;

    [Header("Heavy")]
    [Tooltip("Index 0 opens a combo; index n follows n light attacks (the last one repeats).")]
    public AbilityData[] HeavyCombo = new AbilityData[0];
    public AbilityData HeavyAir;

    [Header("Shoot")]
    public AbilityData[] RangedCombo = new AbilityData[0];

    [Header("Counter")]
    public AbilityData Counter;
    public AbilityData FailedCounter;
    [Tooltip("Counter with nothing to counter, if the character has a blast.")]
    public AbilityData Blast;
    public AbilityData BlastAir;
    public AbilityData TeamAttack;
    public AbilityData WarpToTarget;

    [Header("Dodge (Jump while locked on or in the air)")]
    public AbilityData Dodge;
    public AbilityData DodgeAir;

    [Header("Special (Attack and Heavy together)")]
    public AbilityData Special;
    public AbilityData SpecialAir;

    /// <summary>
    /// MemberwiseClone copies every field, and each AbilityData[] field is then replaced by its own
    /// array copy. Editing a chain slot of the clone therefore leaves this instance's arrays alone,
    /// while the AbilityData assets themselves stay shared.
    /// </summary>
    public PlayerAbilities Clone()
    {
      PlayerAbilities clone = (PlayerAbilities)MemberwiseClone();
      // Reflection over the public instance fields means a newly added public chain is copied
      // without changing this method.
      foreach (FieldInfo field in typeof(PlayerAbilities).GetFields())
      {
        AbilityData[] chain = field.GetValue(this) as AbilityData[];
        if (chain != null)
        {
          field.SetValue(clone, chain.Clone());
        }
      }
      return clone;
    }

    /// <summary>
    /// Replaces every slot the upgrade sets (non-null ability, non-empty chain).
    /// </summary>
    public void ApplyUpgrade(PlayerAbilities upgraded)
    {
      if (upgraded == null)
      {
        return;
      }
      foreach (FieldInfo field in typeof(PlayerAbilities).GetFields())
      {
        object value = field.GetValue(upgraded);
        AbilityData[] chain = value as AbilityData[];
        // An empty chain or a null ability in the upgrade means the slot is not set, so the
        // current slot is kept. For example, an upgrade that sets only a two-entry HeavyCombo
        // replaces just HeavyCombo.
        if ((chain != null && chain.Length > 0) || (value is AbilityData && (AbilityData)value != null))
        {
          // Chains are copied so that later edits through this instance do not reach the upgrade
          // asset's array.
          field.SetValue(this, chain != null ? chain.Clone() : value);
        }
      }
    }
  }

  public delegate void NotEnoughAuraDelegate();

  /// <summary>
  /// Besides the pressed button, this value is stored for the running ability and the last finished
  /// one, which drives the dodge attack and the light-action flag.
  /// </summary>
  private enum InputKind
  {
    None,
    Light,
    Heavy,
    Ranged,
    Counter,
    Dodge,
    Special,
  }

  /// <summary>
  /// A press is kept this long while an ability, its recovery or a hit blocks it. A press at t=10.0
  /// is dropped once the time passes 10.5.
  /// </summary>
  private const float kInputBufferSeconds = 0.5f;
  private const float kCounterRange = 10.0f;
  private const float kTeamAttackRange = 15.0f;
  private const float kTeamAttackRequestTimeoutSeconds = 1.0f;
  /// <summary>
  /// The same distance limits choosing a lock-on target and breaks an existing lock.
  /// </summary>
  private const float kLockOnRange = 25.0f;
  private const float kWarpGap = 0.5f;
  private const float kDropToGroundTimeoutSeconds = 2.0f;
  private const float kAirHoverGravitySpeed = 0.1f;
  /// <summary>
  /// The recovery time after a counter that found nothing to counter.
  /// </summary>
  private const float kFailedCounterRecoverySeconds = 0.5f;
  /// <summary>
  /// Seconds of eligible full-stick running before IsSprinting turns true.
  /// </summary>
  private const float kSprintDelaySeconds = 1.5f;
  /// <summary>
  /// Below this horizontal speed the character counts as idle; it is also the margin added to the
  /// walk speed when walk and run animations are chosen.
  /// </summary>
  private const float kMovingSpeedThreshold = 0.5f;
  private const float kLocomotionCrossFadeSeconds = 0.2f;

  [SerializeField]
  protected PlayerAbilities m_playerAbilities = new PlayerAbilities();

  [Header("Movement")]
  [SerializeField]
  private float m_runSpeed = 8.0f;
  [SerializeField]
  private float m_walkSpeed = 3.0f;
  [SerializeField]
  private float m_sprintSpeed = 12.0f;

  [Header("Locomotion and Reactions")]
  [SerializeField]
  private AnimationClip m_idleAnimation;
  [SerializeField]
  private AnimationClip m_runAnimation;
  [SerializeField]
  private AnimationClip m_walkAnimation;
  [SerializeField]
  private AnimationClip m_fallAnimation;
  [SerializeField]
  private AnimationClip[] m_hitReactionLand = new AnimationClip[0];
  [SerializeField]
  private AnimationClip[] m_hitReactionAir = new AnimationClip[0];

  [Header("Shooting")]
  [SerializeField]
  private Transform m_muzzleFlashPrefab;
  [SerializeField]
  private SoundEffect m_shootSound;
  [SerializeField]
  private bool m_ejectShells;
  [SerializeField]
  private float m_bulletRange = 40.0f;

  [Header("World UI")]
  [SerializeField]
  private POITarget m_deadPOI;

  protected bool m_abilityFullyCharged;
  protected bool m_inLightAction;
  protected int m_teamAttackSetupPlayerPhotonViewID = -1;
  /// <summary>
  /// There is one counter per ComboType, and both are set to 0 in Awake so ChooseFromChain's
  /// lookups always find a key.
  /// </summary>
  protected Dictionary<ComboType, int> m_comboCounters = new Dictionary<ComboType, int>();

  /// <summary>
  /// The abilities as authored, cloned in Awake before any upgrade. RefreshUpgrades always starts
  /// from this copy, so upgrades are never applied on top of earlier upgrades.
  /// </summary>
  private PlayerAbilities m_basePlayerAbilities;
  /// <summary>
  /// -1 differs from any non-negative purchase count, so the first Update that has player data
  /// calls RefreshUpgrades.
  /// </summary>
  private int m_appliedUpgradeCount = -1;
  private PlayerScript m_playerScript;

  /// <summary>
  /// This is the latest press waiting to become an ability, and m_bufferedInputTime is when it was
  /// made.
  /// </summary>
  private InputKind m_bufferedInput;
  private float m_bufferedInputTime;
  private InputKind m_currentInputKind;
  private InputKind m_lastInputKind;
  /// <summary>
  /// Recovery after an ability; InAction stays true until it elapses, and null means there is no
  /// recovery.
  /// </summary>
  private Timer m_cooldownTimer;
  /// <summary>
  /// After this time the combo counters reset, and float.MinValue means the window is already
  /// closed.
  /// </summary>
  private float m_comboWindowEndTime = float.MinValue;
  /// <summary>
  /// The end of the dodge invincibility window; float.MinValue means no window is open.
  /// </summary>
  private float m_dodgeEndTime = float.MinValue;

  /// <summary>
  /// The target of the last ability started through TryUseAbility.
  /// </summary>
  private BaseEntity m_target;
  private BaseEntity m_lockTarget;

  // Charge result sent by the owner: 0 none yet, 1 fully charged, -1 released early.
  private int m_remoteChargeResult;

  private Coroutine m_hitReactionCoroutine;
  /// <summary>
  /// This counter advances on each hit, so repeated hits cycle through the reaction clips.
  /// </summary>
  private int m_hitReactionAnimationNumber;

  /// <summary>
  /// This is read by ReadInput, so a jump started this frame is not also taken as an air dodge.
  /// </summary>
  private bool m_wasGroundedAtFrameStart = true;
  private AnimationClip m_locomotionAnimation;
  private Vector3 m_lastPosition;
  private float m_horizontalSpeed;
  /// <summary>
  /// float.MaxValue means not eligible to sprint, and then IsSprinting's comparison is always
  /// false.
  /// </summary>
  private float m_sprintStartTime = float.MaxValue;
  private float m_movementSpeedModifier = 1.0f;

  private WorldWidget m_playerNameplate;
  private WorldWidget m_reviveIndicator;

  public event NotEnoughAuraDelegate event_OnNotEnoughAura;

  #region Accessors
  /// <summary>
  /// The value is looked up from GameData on each access, and the code here treats null as having
  /// no player data.
  /// </summary>
  public PlayerData Data { get { return GameManager.Instance.GameData.GetPlayerData(this); } }
  public PlayableCharacterDefinition PlayableCharacterDefinition { get { return Definition as PlayableCharacterDefinition; } }
  public int PlayerIndex { get { PlayerData data = Data; return data != null ? data.PlayerIndex : PlayerData.InvalidPlayerIndex; } }
  public CharacterFX FX { get { return m_characterFX; } }
  public POITarget DeadPOI { get { return m_deadPOI; } }
  public WorldWidget PlayerNameplate { get { return m_playerNameplate; } }
  public WorldWidget ReviveIndicator { get { return m_reviveIndicator; } }
  public float ReviveProgress { get; set; }
  public int ReviveTargetPhotonViewID { get; set; }
  public float Gravity { get { return m_gravity; } set { m_gravity = value; } }
  public bool InLightAction { get { return m_inLightAction; } }
  /// <summary>
  /// Sprinting begins kSprintDelaySeconds after eligibility starts; eligibility from t=3.0 gives
  /// sprinting from t=4.5.
  /// </summary>
  public bool IsSprinting { get { return m_sprintStartTime <= Time.time - kSprintDelaySeconds; } }
  public bool IsTeamAttacking { get; protected set; }
  public float LastTimeHitEnemy { get; private set; }
  public float WalkSpeed { get { return m_walkSpeed; } }
  public float MovementSpeedModifier { get { return m_movementSpeedModifier; } }
  public BaseEntity LockTarget { get { return m_lockTarget; } }

  public float MovementSpeed
  {
    get
    {
      // Forced walking wins over both sprinting and running.
      if (GameManager.Instance.State != null && GameManager.Instance.State.ForcePlayerWalking())
      {
        return m_walkSpeed;
      }
      return IsSprinting ? m_sprintSpeed : m_runSpeed;
    }
  }

  /// <summary>
  /// The lock-on target, else the last ability target.
  /// </summary>
  public BaseEntity Target
  {
    get
    {
      // A living lock target comes first, then the last living ability target, and otherwise
      // whatever CurrentAbilityTarget returns, without any check.
      if (m_lockTarget != null && m_lockTarget.IsAlive)
      {
        return m_lockTarget;
      }
      if (m_target != null && m_target.IsAlive)
      {
        return m_target;
      }
      return CurrentAbilityTarget;
    }
  }

  public override bool InAction
  {
    // The recovery after an ability counts as being in action, which holds back new input and the
    // locomotion animation until the timer elapses.
    get { return base.InAction || (m_cooldownTimer != null && !m_cooldownTimer.HasElapsed); }
  }
  #endregion

  #region Lifetime
  protected override void Awake()
  {
    base.Awake();

    m_comboCounters[ComboType.Melee] = 0;
    m_comboCounters[ComboType.Ranged] = 0;
    // -1 means this player is reviving nobody.
    ReviveTargetPhotonViewID = -1;
    // The snapshot is taken before any upgrade changes m_playerAbilities.
    m_basePlayerAbilities = m_playerAbilities.Clone();
    m_playerScript = GetComponent<PlayerScript>();
    if (m_deadPOI == null)
    {
      // The fallback searches the children, inactive ones included.
      m_deadPOI = GetComponentInChildren<POITarget>(true);
    }
    Debug.Assert(m_deadPOI != null);
    if (m_deadPOI != null)
    {
      m_deadPOI.Show = false;
    }
    m_lastPosition = transform.position;

    // Every hit this character deals records the time in LastTimeHitEnemy.
    event_OnHit += (victim, attacker, hitInfo) => { LastTimeHitEnemy = Time.time; };

    // Made at once, since the local player's controller reads them from the frame this character
    // is spawned.
    WorldUI worldUI = WorldUI.Instance;
    Debug.Assert(worldUI != null);
    if (worldUI != null)
    {
      if (worldUI.PlayerNameplate != null)
      {
        // Both widgets are parented under the world UI and not under this character, which is why
        // OnDestroy destroys them explicitly.
        m_playerNameplate = Util.InstantiatePrefabAsChild<WorldWidget>(worldUI.PlayerNameplate, worldUI.EnemyBarTransform);
        m_playerNameplate.Initialize(transform);
        m_playerNameplate.gameObject.SetActive(false);
      }
      if (worldUI.ReviveIndicatorPrefab != null)
      {
        m_reviveIndicator = Util.InstantiatePrefabAsChild<WorldWidget>(worldUI.ReviveIndicatorPrefab, worldUI.EnemyBarTransform);
        m_reviveIndicator.Initialize(transform);
        m_reviveIndicator.gameObject.SetActive(false);
      }
    }
    Debug.Assert(m_playerNameplate != null);
    Debug.Assert(m_reviveIndicator != null);
  }

  public override void Initialize(EntityDefinition entityDefinition)
  {
    // Upgrades are rebuilt once the base class has stored the definition, because RefreshUpgrades
    // reads its starting upgrades.
    base.Initialize(entityDefinition);
    RefreshUpgrades();
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    if (m_playerNameplate != null)
    {
      Destroy(m_playerNameplate.gameObject);
    }
    if (m_reviveIndicator != null)
    {
      Destroy(m_reviveIndicator.gameObject);
    }
  }

  protected override void Update()
  {
    // Grounding before this frame's movement, so a jump PlayerScript starts this frame is not
    // also read as an air dodge.
    m_wasGroundedAtFrameStart = IsGrounded;
    base.Update();

    PlayerData data = Data;
    // Upgrades are applied again whenever the purchase count changes; buying one that takes the
    // count from 2 to 3 rebuilds on the next frame.
    if (data != null && data.PurchasedCharacterUpgradeCount != m_appliedUpgradeCount)
    {
      RefreshUpgrades();
    }

    // An expired dodge window is closed once, and resetting the end time makes later frames skip
    // this step. Invincibility is dropped only if it is still set and the character is alive.
    if (Time.time >= m_dodgeEndTime && m_dodgeEndTime > float.MinValue)
    {
      m_dodgeEndTime = float.MinValue;
      if (CurrentHitState == HitState.Invincible && !IsDead)
      {
        RevertToDefaultHitState();
      }
    }

    // The local player's own nameplate is always hidden.
    if (IsControlledLocally && m_playerNameplate != null && m_playerNameplate.gameObject.activeSelf)
    {
      m_playerNameplate.gameObject.SetActive(false);
    }

    // Speed is measured on every client, because the locomotion animation below needs it for
    // remote characters as well.
    UpdateSpeedAndSprint();

    // Only the owner reads input, and only while alive.
    if (IsControlledLocally && IsAlive)
    {
      UpdateLockOn();
      UpdateAbilityInput();
    }

    UpdateLocomotionAnimation();
  }

  public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
    base.OnPhotonSerializeView(stream, info);
    if (stream.isWriting)
    {
      // The write order and the read order must match: the revive target first, then the progress.
      stream.SendNext(ReviveTargetPhotonViewID);
      stream.SendNext(ReviveProgress);
    }
    else
    {
      ReviveTargetPhotonViewID = (int)stream.ReceiveNext();
      ReviveProgress = (float)stream.ReceiveNext();
    }
  }

  public override bool IsHostileTowards(BaseEntity baseEntity)
  {
    if (baseEntity == null || baseEntity == this)
    {
      return false;
    }
    // Grimm are always hostile, and among props only breakable ones are; other players and any
    // other entity are not.
    if (baseEntity is GrimmCharacter)
    {
      return true;
    }
    Prop prop = baseEntity as Prop;
    return prop != null && prop.PropType == Prop.PropTypeEnum.Breakable;
  }
  #endregion

  #region Upgrades
  /// <summary>
  /// Rebuilds stats and abilities from the definition's starting upgrades plus the player's
  /// purchased ones.
  /// </summary>
  private void RefreshUpgrades()
  {
    List<CharacterUpgrade> upgrades = new List<CharacterUpgrade>();
    PlayableCharacterDefinition definition = PlayableCharacterDefinition;
    if (definition != null)
    {
      // Null entries in the definition's starting list are skipped.
      upgrades.AddRange(definition.StartingUpgrades.Where(upgrade => upgrade != null));
    }
    PlayerData data = Data;
    if (data != null)
    {
      // A purchased upgrade that is also a starting one is skipped, so it applies once.
      upgrades.AddRange(data.GetCharacterUpgrades().Where(upgrade => upgrade != null && !upgrades.Contains(upgrade)));
      // Recording the count stops Update from rebuilding again until the next purchase.
      m_appliedUpgradeCount = data.PurchasedCharacterUpgradeCount;
    }

    Stats.ApplyUpgrades(upgrades);

    // The rebuild starts from the base clone every time, so the same list always gives the same
    // result, and later upgrades in the list win slot by slot.
    PlayerAbilities abilities = m_basePlayerAbilities.Clone();
    foreach (CharacterUpgrade upgrade in upgrades)
    {
      abilities.ApplyUpgrade(upgrade.UpgradedPlayerAbilities);
    }
    m_playerAbilities = abilities;
  }
  #endregion

  #region Input and ability choice
  private void UpdateAbilityInput()
  {
    // Without player control any buffered press is dropped, so it cannot fire when control
    // returns.
    if (!GameManager.Instance.AllowPlayerControl)
    {
      m_bufferedInput = InputKind.None;
      return;
    }

    InputKind pressed = ReadInput();
    if (pressed != InputKind.None)
    {
      // A newer press replaces an older buffered one and restarts its timestamp.
      m_bufferedInput = pressed;
      m_bufferedInputTime = Time.time;
    }
    if (m_bufferedInput != InputKind.None && Time.time - m_bufferedInputTime > kInputBufferSeconds)
    {
      m_bufferedInput = InputKind.None;
    }

    // While the character is busy the buffer is kept, which lets a press made during an attack
    // start the next step of the chain as soon as the recovery ends.
    if (InAction || IsHit)
    {
      return;
    }

    // Once the combo window has closed, the next attack starts its chain at index 0.
    if (Time.time > m_comboWindowEndTime)
    {
      ResetComboCounters();
      m_inLightAction = false;
    }

    if (m_bufferedInput != InputKind.None)
    {
      // The buffer is cleared before use, so an ability that fails to start is not retried in
      // every frame.
      InputKind input = m_bufferedInput;
      m_bufferedInput = InputKind.None;
      UseInput(input);
    }
  }

  private InputKind ReadInput()
  {
    var input = ApplicationManager.Instance.PlayerInput;
    // Attack and Heavy together means one of them was just pressed while the other is held. It is
    // checked first so it wins over either single press.
    if ((input.Attack.WasPressed && input.Heavy.IsPressed) || (input.Heavy.WasPressed && input.Attack.IsPressed))
    {
      return InputKind.Special;
    }
    if (input.Attack.WasPressed)
    {
      return InputKind.Light;
    }
    if (input.Heavy.WasPressed)
    {
      return InputKind.Heavy;
    }
    if (input.Shoot.WasPressed)
    {
      return InputKind.Ranged;
    }
    if (input.Counter.WasPressed)
    {
      return InputKind.Counter;
    }
    // On the ground without a lock-on, Jump is PlayerScript's jump.
    if (input.Jump.WasPressed && (m_lockTarget != null || !m_wasGroundedAtFrameStart || InAction))
    {
      return InputKind.Dodge;
    }
    return InputKind.None;
  }

  private void UseInput(InputKind input)
  {
    bool grounded = IsGrounded;
    switch (input)
    {
      case InputKind.Light:
      {
        // An attack inside a dodge window, or the first attack after a dodge ability while that
        // ability's combo window is open, tries the dodge attack. If that attack does not start,
        // the normal light chain runs.
        if (Time.time < m_dodgeEndTime || (m_lastInputKind == InputKind.Dodge && Time.time <= m_comboWindowEndTime))
        {
          if (TryUseAbility(m_playerAbilities.LightDodgeAttack, null, input))
          {
            return;
          }
        }
        TryUseAbility(ChooseFromChain(grounded ? m_playerAbilities.LightCombo : m_playerAbilities.LightComboAir, ComboType.Melee, false), null, input);
        return;
      }
      case InputKind.Heavy:
        // A heavy attack on the ground reads the melee counter, so after two light attacks
        // HeavyCombo[2] is used, or the last entry if the chain is shorter. In the air the single
        // HeavyAir is used.
        TryUseAbility(grounded ? ChooseFromChain(m_playerAbilities.HeavyCombo, ComboType.Melee, true) : m_playerAbilities.HeavyAir, null, input);
        return;
      case InputKind.Ranged:
        TryUseAbility(ChooseFromChain(m_playerAbilities.RangedCombo, ComboType.Ranged, false), null, input);
        return;
      case InputKind.Counter:
        UseCounter();
        return;
      case InputKind.Dodge:
        TryUseAbility(grounded ? m_playerAbilities.Dodge : m_playerAbilities.DodgeAir, null, input);
        return;
      case InputKind.Special:
        // In the air SpecialAir is used if set; otherwise the ground Special is used.
        TryUseAbility((!grounded && m_playerAbilities.SpecialAir != null) ? m_playerAbilities.SpecialAir : m_playerAbilities.Special, null, input);
        return;
    }
  }

  /// <summary>
  /// Picks the chain entry for the combo counter; past the end a light or ranged chain starts
  /// over, a heavy chain repeats its last entry.
  /// </summary>
  private AbilityData ChooseFromChain(AbilityData[] chain, ComboType comboType, bool clampToLast)
  {
    if (chain == null || chain.Length == 0)
    {
      return null;
    }
    int index = m_comboCounters[comboType];
    // With a chain of 3 entries and a counter of 3, a light or ranged chain resets both counters
    // and plays entry 0, while a heavy chain plays entry 2.
    if (index >= chain.Length)
    {
      if (clampToLast)
      {
        index = chain.Length - 1;
      }
      else
      {
        // Both counters reset, not just the one for this chain.
        ResetComboCounters();
        index = 0;
      }
    }
    return chain[index];
  }

  /// <summary>
  /// Counter input: finish a team attack, else counter a winding-up Grimm, else the blast, else
  /// a counter with no target (which fails).
  /// </summary>
  private void UseCounter()
  {
    if (m_playerAbilities.TeamAttack != null)
    {
      // The team attack target is a Grimm that some player has set up (setup id >= 0) and that has
      // no finisher yet (finish id < 0).
      GrimmCharacter teamAttackTarget = FindNearestGrimm(kTeamAttackRange, grimm =>
        grimm.GetTeamAttackSetupPlayerPhotonViewID() >= 0 && grimm.GetTeamAttackFinishPlayerPhotonViewID() < 0);
      if (teamAttackTarget != null && TryUseAbility(m_playerAbilities.TeamAttack, teamAttackTarget, InputKind.Counter))
      {
        return;
      }
    }

    GrimmCharacter counterTarget = FindNearestGrimm(kCounterRange, grimm => grimm.IsCounterable);
    if (counterTarget != null && TryUseAbility(m_playerAbilities.Counter, counterTarget, InputKind.Counter))
    {
      return;
    }

    // BlastAir falls back to Blast when the character is in the air.
    AbilityData blast = IsGrounded ? m_playerAbilities.Blast : (m_playerAbilities.BlastAir ?? m_playerAbilities.Blast);
    if (blast != null)
    {
      TryUseAbility(blast, null, InputKind.Counter);
      return;
    }

    // Target selection is turned off, so Counter starts without a target.
    TryUseAbility(m_playerAbilities.Counter, null, InputKind.Counter, false);
  }

  private GrimmCharacter FindNearestGrimm(float range, Func<GrimmCharacter, bool> predicate)
  {
    GrimmCharacter nearest = null;
    // Starting at range means only Grimm within range can win. Because the comparison is <=, a tie
    // goes to the later entity.
    float nearestDistance = range;
    foreach (BaseEntity entity in GameManager.Instance.Entities)
    {
      GrimmCharacter grimm = entity as GrimmCharacter;
      if (grimm == null || grimm.IsDead || !predicate(grimm))
      {
        continue;
      }
      float distance = Vector3.Distance(transform.position, grimm.transform.position);
      if (distance <= nearestDistance)
      {
        nearest = grimm;
        nearestDistance = distance;
      }
    }
    return nearest;
  }

  /// <summary>
  /// Pays the special cost (or raises event_OnNotEnoughAura), picks and faces the target and
  /// starts the ability. A given target is used as is; otherwise one is selected unless
  /// selectTarget is false.
  /// </summary>
  private bool TryUseAbility(AbilityData abilityData, BaseEntity target, InputKind input, bool selectTarget = true)
  {
    if (abilityData == null)
    {
      return false;
    }
    // The cost is checked before anything else changes, so running short of aura leaves the
    // facing, the target and the recovery as they were.
    if (abilityData.SpecialCost > 0 && Stats.CurrentSpecial < abilityData.SpecialCost)
    {
      if (event_OnNotEnoughAura != null)
      {
        event_OnNotEnoughAura();
      }
      return false;
    }
    if (!HasAbilityCoroutine(abilityData))
    {
      UnityEngine.Debug.LogError(string.Format("{0} has no ability coroutine '{1}'.", GetType().Name, abilityData.CoroutineName));
      return false;
    }

    if (target == null && selectTarget)
    {
      target = SelectAbilityTarget(abilityData);
    }
    if (target != null)
    {
      // The character turns fully to face the target before the ability starts.
      FaceTowards(GetTargetPosition(this, target), 1.0f);
    }
    else if (m_playerScript != null && m_playerScript.IsDirectionIndicated())
    {
      transform.rotation = Quaternion.LookRotation(m_playerScript.GetDesiredDirection());
    }

    // The aura cost is spent only after the ability is known to exist and the facing has been set.
    if (abilityData.SpecialCost > 0)
    {
      Stats.UseSpecial(abilityData.SpecialCost);
      if (UIManager.Instance != null)
      {
        UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.AuraActivated);
      }
    }

    // These fields are read by OnAbilityFinished and ChargeAbility for the ability that starts
    // here.
    m_target = target;
    m_currentInputKind = input;
    m_abilityFullyCharged = false;
    m_cooldownTimer = null;
    // The result is true only if StartAbility returned a non-null value.
    return StartAbility(abilityData, target) != null;
  }

  /// <summary>
  /// The lock-on target if the ability follows it, else the autotarget choice among hostile
  /// living entities that pass the ability's filters.
  /// </summary>
  private BaseEntity SelectAbilityTarget(AbilityData abilityData)
  {
    // The lock target is used only by abilities with FollowLockTarget; other abilities autotarget
    // even while the character is locked on.
    if (m_lockTarget != null && m_lockTarget.IsAlive && abilityData.FollowLockTarget)
    {
      return m_lockTarget;
    }
    if (abilityData.AutotargetData == null)
    {
      return null;
    }

    // ToList builds the filtered candidates once, so SelectTarget receives a fixed list.
    IEnumerable<BaseEntity> candidates = GameManager.Instance.Entities.Where(entity =>
      entity != null && entity.IsAlive && IsHostileTowards(entity) && TargetingFilters.DoesTargetPassFilter(this, entity, abilityData.TargetingFilters)).ToList();
    // The stick direction counts only for the local owner; otherwise the current facing is used.
    bool directionIndicated = IsControlledLocally && m_playerScript != null && m_playerScript.IsDirectionIndicated();
    Vector3 forward = directionIndicated ? m_playerScript.GetDesiredDirection() : transform.forward;
    // The last living target is passed as the previous choice.
    BaseEntity previous = (m_target != null && m_target.IsAlive) ? m_target : null;
    return AutotargetData.SelectTarget(abilityData.AutotargetData, candidates, previous, this, directionIndicated, forward);
  }

  protected override void OnAbilityFinished(AbilityData abilityData, bool interrupted)
  {
    base.OnAbilityFinished(abilityData, interrupted);

    // An interrupted ability cannot undo its own invincibility.
    if (interrupted && !IsDead && CurrentHitState == HitState.Invincible && Time.time >= m_dodgeEndTime)
    {
      RevertToDefaultHitState();
    }

    InputKind input = m_currentInputKind;
    m_currentInputKind = InputKind.None;
    // The finished ability's input kind is remembered in m_lastInputKind, which the dodge attack
    // check in UseInput reads.
    m_lastInputKind = input;
    IsTeamAttacking = false;

    // An interruption always resets both counters; otherwise the ability's flags decide whether
    // the counters reset, advance or stay.
    if (interrupted || abilityData.ResetComboCounter)
    {
      ResetComboCounters();
    }
    else if (abilityData.IncreaseComboCounter)
    {
      // For example, a second light attack that finishes with IncreaseComboCounter moves the Melee
      // counter from 1 to 2.
      m_comboCounters[abilityData.ComboType]++;
    }

    m_inLightAction = !interrupted && input == InputKind.Light;
    // With a cooldown of 0.3 and a wait of 0.4 finishing at t=10, InAction holds until 10.3 and
    // the combo window lasts until 10.7. A press at 10.5 continues the chain, and one at 10.8
    // starts over. Negative values count as 0.
    m_cooldownTimer = interrupted ? null : new Timer(Mathf.Max(0.0f, abilityData.CooldownSeconds));
    m_comboWindowEndTime = interrupted ? float.MinValue : Time.time + Mathf.Max(0.0f, abilityData.CooldownSeconds) + Mathf.Max(0.0f, abilityData.WaitForComboInputSeconds);
  }

  private void ResetComboCounters()
  {
    m_comboCounters[ComboType.Melee] = 0;
    m_comboCounters[ComboType.Ranged] = 0;
  }

  /// <summary>
  /// Cancels the current ability (unless it is uninterruptible) and its recovery.
  /// </summary>
  public void Cancel()
  {
    // An uninterruptible ability keeps running, but its recovery is cleared in every case.
    if (!IsCurrentAbilityUninterruptible)
    {
      InterruptAbility();
    }
    m_cooldownTimer = null;
  }

  /// <summary>
  /// Drops buffered input and the combo, and stops any push.
  /// </summary>
  public void CancelFunctions()
  {
    m_bufferedInput = InputKind.None;
    ResetComboCounters();
    m_inLightAction = false;
    if (!IsCurrentAbilityUninterruptible)
    {
      StopPush();
    }
  }
  #endregion

  #region Lock-on
  private void UpdateLockOn()
  {
    RWBYCamera playerCamera = GameManager.Instance.PlayerCamera;
    // Lock-on input and camera updates apply only to the local player and only when a camera
    // exists.
    bool isLocalPlayer = GameManager.Instance.LocalPlayer == this && playerCamera != null;

    // A lock breaks when its target dies or moves beyond range, and the camera is updated only for
    // the local player.
    if (m_lockTarget != null && (m_lockTarget.IsDead || Vector3.Distance(transform.position, m_lockTarget.transform.position) > kLockOnRange))
    {
      SetLockTarget(null, isLocalPlayer);
    }

    if (!isLocalPlayer || !GameManager.Instance.AllowPlayerControl)
    {
      return;
    }

    var input = ApplicationManager.Instance.PlayerInput;
    // R3 toggles the lock, and it is ignored while L3 is held.
    if (input.R3.WasPressed && !input.L3.IsPressed)
    {
      if (m_lockTarget != null)
      {
        SetLockTarget(null, true);
      }
      else
      {
        BaseEntity best = null;
        float bestScore = float.MaxValue;
        Vector3 viewForward = playerCamera.transform.forward;
        foreach (BaseEntity entity in GameManager.Instance.Entities)
        {
          if (entity == null || entity.IsDead || !(entity is GrimmCharacter))
          {
            continue;
          }
          Vector3 offset = entity.transform.position - transform.position;
          float distance = offset.magnitude;
          if (distance > kLockOnRange)
          {
            continue;
          }
          // Nearer and more in front of the camera is better.
          float score = distance * (2.0f - Vector3.Dot(viewForward, offset.normalized));
          if (score < bestScore)
          {
            best = entity;
            bestScore = score;
          }
        }
        if (best != null)
        {
          SetLockTarget(best, true);
        }
      }
    }
  }

  private void SetLockTarget(BaseEntity lockTarget, bool updateCamera)
  {
    // The camera lock state is set on every call, but the sound plays only when the target
    // actually changes.
    bool changed = m_lockTarget != lockTarget;
    m_lockTarget = lockTarget;
    if (updateCamera && GameManager.Instance.PlayerCamera != null)
    {
      GameManager.Instance.PlayerCamera.SetLockState(lockTarget);
      if (changed && UIManager.Instance != null)
      {
        UIManager.Instance.PlaySoundEffect(lockTarget != null ? UIManager.Instance.UISounds.LockActivated : UIManager.Instance.UISounds.LockDeactivated);
      }
    }
  }
  #endregion

  #region Movement and animation
  private void UpdateSpeedAndSprint()
  {
    // Speed comes from the movement of the position, not from input, so pushes also count;
    // vertical movement is ignored.
    Vector3 delta = transform.position - m_lastPosition;
    delta.y = 0.0f;
    m_lastPosition = transform.position;
    // This guards against a zero deltaTime, such as when the game is paused.
    m_horizontalSpeed = Time.deltaTime > 0.0f ? delta.magnitude / Time.deltaTime : 0.0f;

    bool canSprint = IsControlledLocally && IsAlive && IsGrounded && !InAction && !IsHit && m_lockTarget == null
      && GameManager.Instance.State != null && !GameManager.Instance.State.ForcePlayerWalking()
      && new Vector2(ApplicationManager.Instance.PlayerInput.Move.X, ApplicationManager.Instance.PlayerInput.Move.Y).magnitude > 0.9f;
    if (!canSprint)
    {
      m_sprintStartTime = float.MaxValue;
    }
    else if (m_sprintStartTime == float.MaxValue)
    {
      // The start time is recorded only on the first eligible frame, so IsSprinting counts from
      // when eligibility began.
      m_sprintStartTime = Time.time;
    }
  }

  private void UpdateLocomotionAnimation()
  {
    // The locomotion animation plays only when no hit, action or death owns the animation.
    if (IsDead || IsHit || IsPlayingActionAnimation || InAction || m_animation == null)
    {
      return;
    }

    AnimationClip clip;
    if (!IsGrounded)
    {
      clip = m_fallAnimation;
    }
    else if (m_horizontalSpeed > kMovingSpeedThreshold)
    {
      // With a walk speed of 3 and a threshold of 0.5, a speed of 3.4 plays the walk animation and
      // 3.6 plays the run animation.
      clip = (m_horizontalSpeed <= m_walkSpeed + kMovingSpeedThreshold && m_walkAnimation != null) ? m_walkAnimation : m_runAnimation;
    }
    else
    {
      clip = m_idleAnimation;
    }

    // A crossfade is started only when the clip changes, so the animation is not restarted in
    // every frame.
    if (clip != null && clip != m_locomotionAnimation)
    {
      m_locomotionAnimation = clip;
      m_animation.CrossFade(clip.name, kLocomotionCrossFadeSeconds);
    }
  }

  protected override void OnAbilityStarted(AbilityData abilityData, BaseEntity target)
  {
    base.OnAbilityStarted(abilityData, target);
    // Clearing the clip makes locomotion crossfade again once the ability ends.
    m_locomotionAnimation = null;
    m_sprintStartTime = float.MaxValue;
    // The charge result is reset for each ability, so a result from an earlier charge is not read.
    m_remoteChargeResult = 0;
  }

  /// <summary>
  /// Holds the character in the air for a ranged attack: no rising or falling, slowed gravity.
  /// </summary>
  public void AirHover()
  {
    if (!IsGrounded)
    {
      m_gravity = 0.0f;
      m_gravitySpeed = kAirHoverGravitySpeed;
    }
  }

  /// <summary>
  /// Ends an air move by dropping straight to the ground.
  /// </summary>
  public void ForceLand()
  {
    // Sets the same fall as DropToGround_Coroutine, but without waiting for the landing.
    m_gravitySpeed = 1.0f;
    m_gravity = -kMaxFallSpeed;
  }

  /// <summary>
  /// Opens a dodge window: the character cannot be hit for the given seconds, and Attack inside
  /// it gives the dodge attack.
  /// </summary>
  public void SetDodge(float seconds)
  {
    // Invincibility lasts until Update sees the end time pass, or until OnFailedCounter ends it.
    m_dodgeEndTime = Time.time + seconds;
    SetCurrentHitState(HitState.Invincible);
    FXDatabase fxDatabase = GameManager.Instance.GameplayDatabase.FXDatabase;
    if (fxDatabase != null && fxDatabase.DodgeWave != null)
    {
      Util.InstantiatePrefab<ParticleSystem>(fxDatabase.DodgeWave, transform.position, transform.rotation, null);
    }
  }

  public IEnumerator DropToGround_Coroutine()
  {
    StopPush();
    m_gravitySpeed = 1.0f;
    m_gravity = -kMaxFallSpeed;
    // The timeout ends the wait after 2 seconds even if the character never lands.
    Timer timer = new Timer(kDropToGroundTimeoutSeconds);
    while (!IsGrounded && !timer.HasElapsed)
    {
      yield return null;
    }
  }

  /// <summary>
  /// Warps next to the target on the side facing this character and turns to it; reports
  /// whether the target was still there to reach.
  /// </summary>
  public IEnumerator WarpToPosition_Coroutine(BaseEntity target, Action<bool> result)
  {
    if (target == null || target.IsDead)
    {
      result(false);
      yield break;
    }

    // The coroutine waits one frame and checks the target again, since it may die in between.
    yield return null;

    if (target == null || target.IsDead)
    {
      result(false);
      yield break;
    }

    Vector3 targetPosition = target.transform.position;
    Vector3 direction = transform.position - targetPosition;
    direction.y = 0.0f;
    // When the two positions coincide horizontally, the target's forward direction picks the side.
    if (direction.sqrMagnitude < 0.0001f)
    {
      direction = target.transform.forward;
      direction.y = 0.0f;
    }
    direction.Normalize();

    StopPush();
    m_gravity = 0.0f;
    // With radii of 0.5 and 0.6, the character lands 1.6 from the target's position, at the
    // target's height.
    transform.position = targetPosition + direction * (target.Radius + Radius + kWarpGap);
    FaceTowards(targetPosition, 1.0f);
    result(true);
  }

  public IEnumerator DelayedAction(float seconds, Action action)
  {
    yield return new WaitForSeconds(seconds);
    action();
  }

  /// <summary>
  /// Waits while the input (default: the current ability's charge input) is held, up to
  /// maxChargeSeconds; at fullChargeSeconds the ability is fully charged (m_abilityFullyCharged)
  /// and onFullyCharged runs. Other clients wait for the owner's result.
  /// </summary>
  public IEnumerator ChargeAbility(PlayerAction input, float fullChargeSeconds, float maxChargeSeconds, Action onFullyCharged)
  {
    m_abilityFullyCharged = false;
    if (input == null && CurrentAbility != null)
    {
      // Without an explicit input, the charge type of the current ability picks the button.
      input = AbilityData.GetInputForChargeType(CurrentAbility.ChargeType);
    }

    // Remote clients wait for the owner's ChargeFinished_RPC for up to maxChargeSeconds + 1. An
    // early release (-1) or a timeout leaves the ability not fully charged.
    if (!IsControlledLocally)
    {
      Timer timeout = new Timer(maxChargeSeconds + 1.0f);
      while (m_remoteChargeResult == 0 && !timeout.HasElapsed)
      {
        yield return null;
      }
      if (m_remoteChargeResult > 0)
      {
        m_abilityFullyCharged = true;
        if (onFullyCharged != null)
        {
          onFullyCharged();
        }
      }
      yield break;
    }

    float chargeTime = 0.0f;
    // With a full charge at 0.5 and a maximum of 1.5, a release at 0.7 has already counted as
    // fully charged, while a release at 0.3 has not.
    while (chargeTime < maxChargeSeconds && input != null && input.IsPressed)
    {
      yield return null;
      chargeTime += Time.deltaTime;
      // onFullyCharged runs at most once per charge.
      if (!m_abilityFullyCharged && chargeTime >= fullChargeSeconds)
      {
        m_abilityFullyCharged = true;
        if (onFullyCharged != null)
        {
          onFullyCharged();
        }
      }
    }

    // The result is sent only while in a room, and the other clients store it in
    // m_remoteChargeResult.
    if (PhotonNetwork.inRoom)
    {
      photonView.RPC("ChargeFinished_RPC", PhotonTargets.Others, m_abilityFullyCharged);
    }
  }

  [PunRPC]
  private void ChargeFinished_RPC(bool fullyCharged)
  {
    m_remoteChargeResult = fullyCharged ? 1 : -1;
  }

  /// <summary>
  /// The rotation facing the ability's target; with no (living) target, one is selected first,
  /// and with none at all the facing follows the stick or stays.
  /// </summary>
  public Quaternion ReorientPlayer(AbilityData abilityData, ref BaseEntity target)
  {
    // Only the owner selects a new target when the given one is missing or dead, and the new
    // choice is written back through the ref parameter.
    if ((target == null || target.IsDead) && IsControlledLocally && abilityData != null)
    {
      target = SelectAbilityTarget(abilityData);
    }
    if (target != null)
    {
      // The direction is horizontal; a target at the same spot keeps the current rotation.
      Vector3 direction = GetTargetPosition(this, target) - transform.position;
      direction.y = 0.0f;
      if (direction.sqrMagnitude > 0.0001f)
      {
        return Quaternion.LookRotation(direction);
      }
    }
    else if (IsControlledLocally && m_playerScript != null && m_playerScript.IsDirectionIndicated())
    {
      return Quaternion.LookRotation(m_playerScript.GetDesiredDirection());
    }
    return transform.rotation;
  }
  #endregion

  #region Combat helpers
  public void ShootFX(Transform muzzle)
  {
    Debug.Assert(muzzle != null);
    if (muzzle == null)
    {
      return;
    }
    if (m_muzzleFlashPrefab != null)
    {
      FXManager.Instance.SpawnEffect(m_muzzleFlashPrefab, muzzle.position, muzzle.rotation);
    }
    if (m_shootSound != null)
    {
      SoundEffect.Create3DAudioInstance(m_shootSound, muzzle.position, null);
    }
    if (m_ejectShells)
    {
      m_characterFX.EjectShell(muzzle.position);
    }
  }

  /// <summary>
  /// Hitscan shot: hits the target if there is one, else the first damageable thing straight
  /// ahead within range.
  /// </summary>
  public void FireBullet(BaseEntity target, Attack attack)
  {
    Debug.Assert(attack != null);
    if (attack == null)
    {
      return;
    }
    // A living target is always hit without a raycast, and a non-hostile target takes the shot
    // without being damaged.
    if (target != null && target.IsAlive)
    {
      if (IsHostileTowards(target))
      {
        target.Damage(this, attack);
      }
      return;
    }

    // The muzzle is used when present, otherwise the character's centre.
    Vector3 origin = m_hardpoints.MuzzlePrimary != null ? m_hardpoints.MuzzlePrimary.position : Center();
    RaycastHit[] hits = Physics.RaycastAll(new Ray(origin, transform.forward), m_bulletRange, attack.RangedLayerMask.value);
    // The hits are sorted by distance because RaycastAll returns them in no set order. Self is
    // skipped, and the first other collider ends the shot, whether it belongs to an entity or to
    // the level.
    foreach (RaycastHit hit in hits.OrderBy(h => h.distance))
    {
      if (hit.collider == null)
      {
        continue;
      }
      BaseEntity entity = hit.collider.GetComponentInParent<BaseEntity>();
      if (entity == this)
      {
        continue;
      }
      if (entity != null)
      {
        entity.Hit(this, attack, hit.collider, hit.point, transform.rotation);
      }
      break;
    }
  }

  /// <summary>
  /// The dust spike of a slam at the given position, with a small camera shake.
  /// </summary>
  public void DustSmash(Vector3 position)
  {
    FXDatabase fxDatabase = GameManager.Instance.GameplayDatabase.FXDatabase;
    if (fxDatabase != null && fxDatabase.DustSpike != null)
    {
      // The spike is rotated to point up from the ground.
      Util.InstantiatePrefab<ParticleSystem>(fxDatabase.DustSpike, position, Quaternion.Euler(-90.0f, 0.0f, 0.0f), null);
    }
    FXManager.Instance.SmashDust(position);
  }

  /// <summary>
  /// A counter with nothing to counter: the player is left open for a moment.
  /// </summary>
  public void OnFailedCounter()
  {
    if (GameManager.Instance.GameplayDatabase.SoundEffectDatabase.OnNonCounterableAttack != null)
    {
      SoundEffect.Create3DAudioInstance(GameManager.Instance.GameplayDatabase.SoundEffectDatabase.OnNonCounterableAttack, transform.position, transform);
    }
    // The dodge window and invincibility end, the combo window closes, and a short recovery keeps
    // the player in action.
    m_dodgeEndTime = float.MinValue;
    RevertToDefaultHitState();
    m_comboWindowEndTime = float.MinValue;
    m_cooldownTimer = new Timer(kFailedCounterRecoverySeconds);
  }

  /// <summary>
  /// Asks the Grimm's server to make this player the team attack's finisher, and waits for the
  /// answer (the finisher is then readable on the Grimm).
  /// </summary>
  public IEnumerator AttemptTeamAttack_Coroutine(AbilityData abilityData, GrimmCharacter target)
  {
    if (target == null || target.IsDead)
    {
      yield break;
    }

    if (abilityData != null && abilityData.TelegraphAnimation != null)
    {
      StopAndCrossFadeAnimation(abilityData.TelegraphAnimation);
    }

    // The master client decides who finishes, and this client only waits up to the timeout. The
    // wait ends as soon as any finisher is set, not necessarily this player.
    target.photonView.RPC("RequestTeamAttackFinish_RPC", PhotonTargets.MasterClient, photonView.viewID);

    Timer timer = new Timer(kTeamAttackRequestTimeoutSeconds);
    while (target != null && target.IsAlive && target.GetTeamAttackFinishPlayerPhotonViewID() < 0 && !timer.HasElapsed)
    {
      yield return null;
    }
  }
  #endregion

  #region Hits, death and revive
  protected override void OnHitReaction(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
  {
    // A guarded hit plays only its sound and spark, with no reaction.
    if (CurrentHitState == HitState.Guarded)
    {
      m_characterFX.GuardedHitSound();
      FXDatabase fxDatabase = GameManager.Instance.GameplayDatabase.FXDatabase;
      if (fxDatabase != null && fxDatabase.BlockHitSpark != null)
      {
        Util.InstantiatePrefab<Transform>(fxDatabase.BlockHitSpark, Center(), transform.rotation, null);
      }
      return;
    }

    m_characterFX.HitSound();
    // The hit sound plays even when the reaction is skipped because the character is
    // uninterruptible or invincible.
    if (IsCurrentAbilityUninterruptible || CurrentHitState == HitState.Invincible)
    {
      return;
    }

    // A new hit restarts the reaction, so its stun time counts again from this hit.
    if (m_hitReactionCoroutine != null)
    {
      StopCoroutine(m_hitReactionCoroutine);
    }
    m_hitReactionCoroutine = StartCoroutine(HitReaction_Coroutine(attacker, hitInfo));
  }

  private IEnumerator HitReaction_Coroutine(BaseEntity attacker, HitInfo hitInfo)
  {
    InterruptAbility();
    m_cooldownTimer = null;
    m_bufferedInput = InputKind.None;
    IsHit = true;

    // Knockback is applied only by the owning client.
    if (IsControlledLocally)
    {
      ApplyKnockback(attacker, hitInfo);
    }

    // When there are no air reaction clips, the land clips are used.
    AnimationClip[] reactions = IsGrounded ? m_hitReactionLand : m_hitReactionAir;
    if (reactions == null || reactions.Length == 0)
    {
      reactions = m_hitReactionLand;
    }
    if (reactions != null && reactions.Length > 0)
    {
      // With 3 clips, hits 0, 1, 2 and 3 play clips 0, 1, 2 and 0.
      AnimationClip reaction = reactions[m_hitReactionAnimationNumber++ % reactions.Length];
      if (reaction != null)
      {
        StopAndCrossFadeAnimation(reaction, 0.05f);
      }
    }

    // A status effect lengthens the stun to its duration: a 0.3 s stun with a 2 s freeze waits 2
    // s.
    float stunSeconds = hitInfo.hitStunSeconds;
    if (hitInfo.statusEffect != HitInfo.StatusEffectState.None)
    {
      stunSeconds = Mathf.Max(stunSeconds, hitInfo.statusEffectSeconds);
    }
    yield return new WaitForSeconds(stunSeconds);

    // Clearing the locomotion clip lets movement animation resume right away.
    StopPush();
    IsHit = false;
    ClearActionAnimation();
    m_locomotionAnimation = null;
    m_hitReactionCoroutine = null;
  }

  protected override void OnDeath()
  {
    base.OnDeath();
    // Death ends any hit reaction and clears the combo, recovery, dodge, team attack and revive
    // state.
    if (m_hitReactionCoroutine != null)
    {
      StopCoroutine(m_hitReactionCoroutine);
      m_hitReactionCoroutine = null;
    }
    m_cooldownTimer = null;
    m_bufferedInput = InputKind.None;
    m_dodgeEndTime = float.MinValue;
    ResetComboCounters();
    ClearActionAnimation();
    IsTeamAttacking = false;
    ReviveProgress = 0.0f;
    ReviveTargetPhotonViewID = -1;
    if (m_lockTarget != null)
    {
      // The camera is updated only when this character is the local player.
      SetLockTarget(null, GameManager.Instance.LocalPlayer == this);
    }
  }

  /// <summary>
  /// Brings the KO'd owner back at the given place with full health and aura (revive and
  /// respawn); every client sees it alive again.
  /// </summary>
  public void Respawn(Transform respawnTransform)
  {
    Debug.Assert(respawnTransform != null);
    Debug.Assert(IsControlledLocally);
    // Teleporting is skipped when the respawn transform is this character's own transform.
    if (respawnTransform != transform)
    {
      Teleport(respawnTransform, true);
    }
    // The RPC goes to all clients, this one included, so every client clears the death state.
    photonView.RPC("Respawn_RPC", PhotonTargets.All);
  }

  [PunRPC]
  private void Respawn_RPC()
  {
    // Every client clears the dead flag, but only the owner restores the stats.
    m_isDead = false;
    if (IsControlledLocally)
    {
      Stats.Restore();
    }
    RevertToDefaultHitState();
    IsHit = false;
    StopPush();
    m_gravity = 0.0f;
    m_gravitySpeed = 1.0f;
    ClearActionAnimation();
    m_locomotionAnimation = null;
    if (m_deadPOI != null)
    {
      m_deadPOI.Show = false;
    }
    if (m_reviveIndicator != null)
    {
      m_reviveIndicator.gameObject.SetActive(false);
    }
    if (m_animation != null && m_idleAnimation != null)
    {
      m_animation.CrossFade(m_idleAnimation.name, kLocomotionCrossFadeSeconds);
      m_locomotionAnimation = m_idleAnimation;
    }
  }

  /// <summary>
  /// The aura breaks with second wind ready: it refills at once.
  /// </summary>
  public void SecondWind()
  {
    Stats.RefillShield();
    FXManager.Instance.Wave(transform.position);
    if (UIManager.Instance != null)
    {
      UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.AuraActivated);
    }
  }

  public void LevelUp()
  {
    FXDatabase fxDatabase = GameManager.Instance.GameplayDatabase.FXDatabase;
    if (fxDatabase != null && fxDatabase.LevelUp != null)
    {
      Util.InstantiatePrefab<Transform>(fxDatabase.LevelUp, transform.position, transform.rotation, transform);
    }
  }
  #endregion

  #region Pickups
  public bool CanAcquirePickup(PickupData pickupData)
  {
    if (pickupData == null || IsDead)
    {
      return false;
    }
    // A key can be picked up only when this player holds no key.
    if (pickupData.IsKey)
    {
      PlayerData data = Data;
      return data != null && string.IsNullOrEmpty(data.KeyPickupDataID);
    }
    // A pickup that only heals is refused at full health.
    if (pickupData.Health > 0 && pickupData.Award == null)
    {
      return Stats.HealthPercentage < 1.0f;
    }
    return true;
  }

  /// <summary>
  /// Server side: gives the pickup's health (to the owner), award and key.
  /// </summary>
  public bool AcquirePickup(PickupData pickupData, ActivatableObject[] activatableObjects)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    if (!CanAcquirePickup(pickupData))
    {
      return false;
    }

    PlayerData data = Data;
    if (pickupData.Health > 0)
    {
      // The health goes by RPC to the owning client, where AddHealth_RPC changes the stats.
      photonView.RPC("AddHealth_RPC", photonView.owner, pickupData.Health);
    }
    if (pickupData.Award != null && data != null)
    {
      GameManager.Instance.ApplyAward(data, pickupData.Award, true);
    }
    if (pickupData.IsKey && data != null)
    {
      // The old key data is cleared before the new key is recorded.
      data.ClearKeyData();
      data.KeyPickupDataID = pickupData.ID;
      if (activatableObjects != null)
      {
        // At most MaxActivatableObjectViewIDs objects are recorded, and a null entry leaves its
        // slot unchanged.
        for (int i = 0; i < activatableObjects.Length && i < PlayerData.MaxActivatableObjectViewIDs; ++i)
        {
          if (activatableObjects[i] == null)
          {
            continue;
          }
          data.ActivatableObjectViewIDs[i] = activatableObjects[i].photonView.viewID;
          POITarget poi = activatableObjects[i].GetComponentInChildren<POITarget>(true);
          if (poi != null && pickupData.KeyPOISprite != null)
          {
            poi.SetOverridePOISprite(pickupData.KeyPOISprite);
          }
        }
      }
    }
    return true;
  }

  [PunRPC]
  private void AddHealth_RPC(int amount)
  {
    Stats.AddHealth(amount);
  }
  #endregion
}
