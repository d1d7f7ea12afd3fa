using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Enemy runtime shared by every Grimm: the spawn and death sequences, hit reactions (guard,
/// status effects and the team attack stun window), counter windows, abilities started by an AI
/// (UseAbility/QueueAbility, run by name through BaseCharacter), the locomotion animation and the
/// enemy health bar and indicators over its head.
/// </summary>
public abstract class GrimmCharacter : BaseCharacter
{
  /// <summary>
  /// Clips every Grimm plays outside its abilities. Idle and Run must also be clips of the
  /// character's Animation component.
  /// </summary>
  [Serializable]
  public class BaseAnimations
  {
    public AnimationClip Idle;
    public AnimationClip Run;
    public AnimationClip Death;
    public AnimationClip StunnedLoop;
    public AnimationClip[] HitReactionLand = new AnimationClip[0];
    public AnimationClip[] HitReactionAir = new AnimationClip[0];
  }

  private class QueuedAbility
  {
    public AbilityData Ability;
    public BaseEntity Target;
    public Vector3[] TargetPositions;
  }

  // Once a finisher is chosen, the team attack must land within this time.
  private const float kTeamAttackFinishSeconds = 4.0f;
  private const float kTeamAttackFlashSeconds = 0.15f;
  private const float kLocomotionCrossFadeSeconds = 0.2f;
  private const float kMovingSpeedThreshold = 0.5f;
  private const string kOverlayColorProperty = "_OverlayColor";

  [SerializeField]
  [Header("Grimm")]
  protected AnimationClip m_spawnAnimation;

  [SerializeField]
  protected BaseAnimations m_baseAnimations = new BaseAnimations();

  [Tooltip("Landing after being in the air stops any push and raises dust.")]
  [SerializeField]
  protected bool m_canLand = true;

  [Tooltip("Ability used once a knockdown wears off (optional).")]
  [SerializeField]
  private AbilityData m_recoverAbility;

  [Tooltip("Where the health bar and indicators float; the character's own transform if unset.")]
  [SerializeField]
  private Transform m_healthBarTransform;

  [SerializeField]
  private float m_healthBarWidth = 100.0f;

  [Tooltip("How strongly this enemy pulls the player camera towards it.")]
  [SerializeField]
  private float m_extraCameraWeight = 1.0f;

  protected CoroutineKeeper m_getHitCoroutineKeeper;
  protected CoroutineKeeper m_deathCoroutineKeeper;
  protected int m_hitAnimationNumber;

  private bool m_isSpawning;
  private float m_recoveryEndTime;
  private bool m_canLandBeforeAbility;
  private bool m_isCounterable;
  private bool m_isWindingUpUnstoppableAttack;
  private BaseEntity m_lastAttacker;
  private readonly Queue<QueuedAbility> m_abilityQueue = new Queue<QueuedAbility>();

  // Guard: hits while Guarded wear it down by GuardResistance; at zero the hit breaks through.
  private float m_guard;
  private float m_maxGuard;
  private float m_nextGuardRegenTime;

  private HitInfo.StatusEffectState m_statusEffect = HitInfo.StatusEffectState.None;
  private float m_statusEffectEndTime;

  private int m_teamAttackSetupPlayerPhotonViewID = -1;
  private int m_teamAttackFinishPlayerPhotonViewID = -1;
  private float m_teamAttackWindowEndTime;

  private AnimationClip m_locomotionAnimation;
  private Vector3 m_lastPosition;

  private EnemyHealthBar m_healthBar;
  private float m_shownHealthPercentage = -1.0f;
  private WorldWidget m_attackIndicator;
  private WorldWidget m_noCounterIndicator;
  private WorldWidget m_counterIndicator;
  private WorldWidget m_stunnedIndicator;
  private WorldWidget m_teamAttackSetupIndicator;
  private WorldWidget m_teamAttackButtonIndicator;
  private WorldWidget m_teamAttackIndicator;
  private Transform m_stunnedEffect;

  #region Accessors
  public EnemyDefinition EnemyDefinition { get { return Definition as EnemyDefinition; } }
  public float ExtraCameraWeight { get { return m_extraCameraWeight; } }
  public Transform HealthBarTransform { get { return m_healthBarTransform != null ? m_healthBarTransform : transform; } }
  public float PushSpeed { get { return CurrentPushSpeed; } }
  public bool IsSpawning { get { return m_isSpawning; } }

  /// <summary>
  /// A player may counter this enemy now (set by the ability coroutines around a wind-up).
  /// </summary>
  public bool IsCounterable
  {
    get { return m_isCounterable; }
    protected set
    {
      if (value && !m_isCounterable)
      {
        PlayLocalSound(GameManager.Instance.GameplayDatabase.SoundEffectDatabase.OnCounter);
      }
      m_isCounterable = value;
    }
  }

  /// <summary>
  /// Winding up an attack that can be neither countered nor interrupted.
  /// </summary>
  public bool IsWindingUpUnstoppableAttack
  {
    get { return m_isWindingUpUnstoppableAttack; }
    protected set
    {
      if (value && !m_isWindingUpUnstoppableAttack)
      {
        PlayLocalSound(GameManager.Instance.GameplayDatabase.SoundEffectDatabase.OnNonCounterableAttack);
      }
      m_isWindingUpUnstoppableAttack = value;
    }
  }

  public bool IsTeamAttackWindowOpen { get { return m_teamAttackSetupPlayerPhotonViewID >= 0; } }
  public bool IsBeingTeamAttacked { get { return IsTeamAttackWindowOpen && m_teamAttackFinishPlayerPhotonViewID >= 0; } }

  /// <summary>
  /// Held by a status effect (stun, freeze or knockdown) or the team attack stun.
  /// </summary>
  public bool IsStunned { get { return m_statusEffect != HitInfo.StatusEffectState.None || IsTeamAttackWindowOpen; } }

  /// <summary>
  /// Busy: running an ability, spawning, or in the recovery (CooldownSeconds) after an ability.
  /// </summary>
  public override bool InAction { get { return base.InAction || m_isSpawning || Time.time < m_recoveryEndTime; } }

  public int GetTeamAttackSetupPlayerPhotonViewID()
  {
    return m_teamAttackSetupPlayerPhotonViewID;
  }

  public int GetTeamAttackFinishPlayerPhotonViewID()
  {
    return m_teamAttackFinishPlayerPhotonViewID;
  }
  #endregion

  #region Lifetime
  protected override void Awake()
  {
    base.Awake();
    m_getHitCoroutineKeeper = CoroutineKeeper.Create();
    m_deathCoroutineKeeper = CoroutineKeeper.Create();
    m_lastPosition = transform.position;
  }

  public override void Initialize(EntityDefinition entityDefinition)
  {
    base.Initialize(entityDefinition);
    Debug.Assert(EnemyDefinition != null);

    m_maxGuard = m_statsScript.m_stats.maxHealth;
    m_guard = m_maxGuard;
    RevertHitState();
  }

  protected override void Start()
  {
    base.Start();
    m_lastPosition = transform.position;
    StartCoroutine(Spawn_Coroutine());
  }

  protected override void Update()
  {
    base.Update();

    if (IsDead)
    {
      return;
    }

    UpdateGuard();
    UpdateStun();
    if (IsControlledLocally)
    {
      UpdateAbilityQueue();
    }
    UpdateLocomotionAnimation();
    UpdateWorldUI();
  }

  protected override void OnDeath()
  {
    base.OnDeath();

    if (m_getHitCoroutineKeeper != null)
    {
      m_getHitCoroutineKeeper.StopAllCoroutines();
    }
    m_abilityQueue.Clear();
    m_statusEffect = HitInfo.StatusEffectState.None;
    m_teamAttackSetupPlayerPhotonViewID = -1;
    m_teamAttackFinishPlayerPhotonViewID = -1;
    m_isCounterable = false;
    m_isWindingUpUnstoppableAttack = false;
    m_recoveryEndTime = 0.0f;
    m_isSpawning = false;

    if (m_healthBar != null)
    {
      m_healthBar.UpdateHealth(0.0f);
    }
    DestroyWorldUI();

    if (m_deathCoroutineKeeper != null)
    {
      m_deathCoroutineKeeper.StartCoroutine(Death_Coroutine());
    }
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    if (m_getHitCoroutineKeeper != null)
    {
      m_getHitCoroutineKeeper.Release();
      m_getHitCoroutineKeeper = null;
    }
    if (m_deathCoroutineKeeper != null)
    {
      m_deathCoroutineKeeper.Release();
      m_deathCoroutineKeeper = null;
    }
    DestroyWorldUI();
  }

  public override bool IsHostileTowards(BaseEntity baseEntity)
  {
    if (baseEntity == null || baseEntity == this)
    {
      return false;
    }
    if (baseEntity is PlayerCharacter)
    {
      return true;
    }
    Prop prop = baseEntity as Prop;
    return prop != null && prop.PropType == Prop.PropTypeEnum.Objective;
  }

  private void RevertHitState()
  {
    if (Definition != null)
    {
      RevertToDefaultHitState();
    }
    else
    {
      SetCurrentHitState(HitState.Vulnerable);
    }
  }
  #endregion

  #region Spawn and death
  private IEnumerator Spawn_Coroutine()
  {
    m_isSpawning = true;
    SetCurrentHitState(HitState.Invincible);

    yield return StartCoroutine(Spawn());

    m_isSpawning = false;
    m_locomotionAnimation = null;
    if (!IsDead)
    {
      RevertHitState();
    }
  }

  /// <summary>
  /// The spawn sequence; the Grimm is invincible and does nothing else until it ends.
  /// </summary>
  protected virtual IEnumerator Spawn()
  {
    if (m_spawnAnimation != null)
    {
      StopAndCrossFadeAnimation(m_spawnAnimation, 0.1f);
      yield return new WaitForSeconds(m_spawnAnimation.length);
    }
  }

  private IEnumerator Death_Coroutine()
  {
    yield return m_deathCoroutineKeeper.StartCoroutine(DeathSequence_Coroutine());
    Destroy(gameObject);
  }

  /// <summary>
  /// Plays while the Grimm dies; the Grimm is destroyed when it ends.
  /// </summary>
  protected virtual IEnumerator DeathSequence_Coroutine()
  {
    m_characterFX.DeathSound();
    if (m_baseAnimations.Death != null)
    {
      StopAndCrossFadeAnimation(m_baseAnimations.Death, 0.1f);
    }
    m_characterFX.GrimmDeath();
    yield return new WaitForSeconds(m_characterFX.GrimmDeathFadeTime);
  }
  #endregion

  #region Abilities
  /// <summary>
  /// Starts an ability now (owner only; the other clients follow through BaseCharacter). Ignored
  /// while spawning, hit, stunned or dead.
  /// </summary>
  public virtual void UseAbility(AbilityData abilityData, BaseEntity target, Vector3[] targetPositions = null)
  {
    Debug.Assert(abilityData != null);
    if (abilityData == null || !IsControlledLocally || !CanStartAbility())
    {
      return;
    }
    m_recoveryEndTime = 0.0f;
    StartAbility(abilityData, target, targetPositions);
  }

  /// <summary>
  /// Starts an ability as soon as the Grimm is free (owner only).
  /// </summary>
  public virtual void QueueAbility(AbilityData abilityData, BaseEntity target, Vector3[] targetPositions)
  {
    Debug.Assert(abilityData != null);
    if (abilityData == null || !IsControlledLocally || IsDead)
    {
      return;
    }
    QueuedAbility queued = new QueuedAbility();
    queued.Ability = abilityData;
    queued.Target = target;
    queued.TargetPositions = targetPositions;
    m_abilityQueue.Enqueue(queued);
  }

  private bool CanStartAbility()
  {
    return !IsDead && !m_isSpawning && !IsHit && !IsStunned;
  }

  private void UpdateAbilityQueue()
  {
    if (m_abilityQueue.Count == 0 || InAction || !CanStartAbility())
    {
      return;
    }
    QueuedAbility queued = m_abilityQueue.Dequeue();
    StartAbility(queued.Ability, queued.Target, queued.TargetPositions);
  }

  /// <summary>
  /// Waits (inside an ability) until the action animation it started has finished.
  /// </summary>
  protected IEnumerator YieldForAction(AbilityData abilityData)
  {
    Debug.Assert(abilityData != null);
    while (IsPlayingActionAnimation && !IsDead)
    {
      yield return null;
    }
  }

  protected override void OnAbilityStarted(AbilityData abilityData, BaseEntity target)
  {
    base.OnAbilityStarted(abilityData, target);
    m_locomotionAnimation = null;
    m_canLandBeforeAbility = m_canLand;
  }

  protected override void OnAbilityFinished(AbilityData abilityData, bool interrupted)
  {
    base.OnAbilityFinished(abilityData, interrupted);

    IsWindingUp = false;
    m_isCounterable = false;
    m_isWindingUpUnstoppableAttack = false;
    m_canLand = m_canLandBeforeAbility;
    m_locomotionAnimation = null;
    m_recoveryEndTime = interrupted ? 0.0f : Time.time + abilityData.CooldownSeconds;

    // Abilities leave Immune/Vulnerable/Invincible set for their whole chain; it ends here.
    if (!IsDead && !m_isSpawning)
    {
      RevertHitState();
    }
  }

  /// <summary>
  /// Turns to face the target at once.
  /// </summary>
  protected void QuickLock(BaseEntity target)
  {
    if (target != null)
    {
      FaceTowards(target.transform.position, 1.0f);
    }
  }
  #endregion

  #region Hits
  /// <summary>
  /// Critical hit info while vulnerable or stunned, and whether this hit opens the team attack
  /// window (a chance per hit, or always for an attack made for stunned enemies).
  /// </summary>
  public override HitInfo GetAppropriateHitInfo(BaseEntity attacker, Attack attack, out bool causeTeamAttack)
  {
    HitInfo hitInfo = base.GetAppropriateHitInfo(attacker, attack, out causeTeamAttack);

    bool vulnerable = CurrentHitState == HitState.Vulnerable || IsStunned;
    if (vulnerable && attack.CriticalHitInfo != null)
    {
      hitInfo = attack.CriticalHitInfo;
    }

    if (attacker is PlayerCharacter && !IsDead && !IsTeamAttackWindowOpen)
    {
      if (m_statusEffect != HitInfo.StatusEffectState.None && attack.AutomaticTeamAttackOnStunned)
      {
        causeTeamAttack = true;
      }
      else
      {
        float probability = attack.TeamAttackProbability * GetTeamAttackProbabilityMultiplier(attack);
        causeTeamAttack = probability > 0.0f && Random.value < probability;
      }
    }
    return hitInfo;
  }

  /// <summary>
  /// Team attacks can be set up only on a weakened Grimm (health at or below the definition's
  /// TeamAttackHealthPercentage) that is not spawning or already in a team attack.
  /// </summary>
  public override float GetTeamAttackProbabilityMultiplier(Attack attack)
  {
    EnemyDefinition enemyDefinition = EnemyDefinition;
    if (IsDead || m_isSpawning || IsTeamAttackWindowOpen || enemyDefinition == null)
    {
      return 0.0f;
    }
    return Stats.HealthPercentage <= enemyDefinition.TeamAttackHealthPercentage ? 1.0f : 0.0f;
  }

  protected override void OnHitReaction(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
  {
    if (IsDead || m_isSpawning)
    {
      return;
    }
    m_lastAttacker = attacker;

    if (causeTeamAttack && attacker != null && !IsTeamAttackWindowOpen)
    {
      BeginTeamAttackWindow(attacker);
    }
    else if (IsHitAbsorbed(hitInfo))
    {
      // The hit lands but does not interrupt.
      m_characterFX.GuardedHitSound();
      m_characterFX.QuickStutter();
      FXDatabase fxDatabase = GameManager.Instance.GameplayDatabase.FXDatabase;
      if (fxDatabase != null && fxDatabase.BlockHitSpark != null)
      {
        Util.InstantiatePrefab<Transform>(fxDatabase.BlockHitSpark, Center(), transform.rotation, null);
      }
      return;
    }

    InterruptAbility();
    m_abilityQueue.Clear();
    m_recoveryEndTime = 0.0f;

    m_getHitCoroutineKeeper.StopAllCoroutines();
    m_getHitCoroutineKeeper.StartCoroutine(HitReaction_Coroutine(attacker, hitInfo, causeTeamAttack));
  }

  private IEnumerator HitReaction_Coroutine(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
  {
    IsHit = true;
    yield return m_getHitCoroutineKeeper.StartCoroutine(GetHit_Coroutine(attacker, hitInfo, causeTeamAttack));
    EndHitReaction();
  }

  /// <summary>
  /// Whether a hit only stutters the Grimm: during the team attack stun, an unstoppable wind-up or
  /// an uninterruptible ability, while Immune, or while Guarded with guard left (each hit wears
  /// the guard down by GuardResistance; the hit that empties it breaks through and refills it).
  /// A hit with a status effect the enemy is subject to goes through the guard.
  /// </summary>
  private bool IsHitAbsorbed(HitInfo hitInfo)
  {
    if (IsTeamAttackWindowOpen || IsWindingUpUnstoppableAttack || IsCurrentAbilityUninterruptible || CurrentHitState == HitState.Immune)
    {
      return true;
    }
    if (CurrentHitState == HitState.Guarded && EnemyDefinition != null && GetApplicableStatusEffect(hitInfo) == HitInfo.StatusEffectState.None)
    {
      m_guard -= EnemyDefinition.GuardResistance;
      m_nextGuardRegenTime = Time.time + EnemyDefinition.GuardRegenTimeSeconds;
      if (m_guard > 0.0f)
      {
        return true;
      }
      m_guard = m_maxGuard;
    }
    return false;
  }

  private void UpdateGuard()
  {
    EnemyDefinition enemyDefinition = EnemyDefinition;
    if (enemyDefinition == null || m_guard >= m_maxGuard || Time.time < m_nextGuardRegenTime)
    {
      return;
    }
    m_guard = Mathf.Min(m_maxGuard, m_guard + enemyDefinition.GuardRegenAmount);
    m_nextGuardRegenTime = Time.time + enemyDefinition.GuardRegenTimeSeconds;
  }

  /// <summary>
  /// The reaction to a hit that got through (IsHit is set around it): the team attack stun, a
  /// status effect the enemy is subject to, or the standard hit reaction.
  /// </summary>
  protected virtual IEnumerator GetHit_Coroutine(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
  {
    if (IsTeamAttackWindowOpen)
    {
      if (m_baseAnimations.StunnedLoop != null)
      {
        StopAndCrossFadeAnimation(m_baseAnimations.StunnedLoop, 0.1f);
      }
      m_characterFX.HitSound();
      // The window ends in UpdateStun.
      yield break;
    }

    HitInfo.StatusEffectState statusEffect = GetApplicableStatusEffect(hitInfo);
    if (statusEffect != HitInfo.StatusEffectState.None)
    {
      yield return m_getHitCoroutineKeeper.StartCoroutine(StatusEffect_Coroutine(hitInfo, statusEffect));
      yield break;
    }

    yield return m_getHitCoroutineKeeper.StartCoroutine(GetHit_Standard_Coroutine(attacker, hitInfo));
    // A reaction may have left the Grimm Vulnerable for its duration.
    RevertHitState();
  }

  /// <summary>
  /// Flinch: knockback, a cycled hit reaction clip and the hit's stun time.
  /// </summary>
  protected virtual IEnumerator GetHit_Standard_Coroutine(BaseEntity attacker, HitInfo hitInfo)
  {
    Knockback(hitInfo);
    AnimationClip hitAnimation = ChooseCycledHitReactAnimation(m_baseAnimations.HitReactionLand, m_baseAnimations.HitReactionAir, m_hitAnimationNumber++);
    if (hitAnimation != null)
    {
      StopAndCrossFadeAnimation(hitAnimation, 0.05f);
    }
    m_characterFX.HitSound();
    m_characterFX.QuickStutter();
    yield return new WaitForSeconds(hitInfo.hitStunSeconds);
  }

  private HitInfo.StatusEffectState GetApplicableStatusEffect(HitInfo hitInfo)
  {
    EnemyDefinition enemyDefinition = EnemyDefinition;
    if (hitInfo.statusEffect == HitInfo.StatusEffectState.None || enemyDefinition == null)
    {
      return HitInfo.StatusEffectState.None;
    }
    return Array.IndexOf(enemyDefinition.ApplicableStatusEffectStates, hitInfo.statusEffect) >= 0 ? hitInfo.statusEffect : HitInfo.StatusEffectState.None;
  }

  /// <summary>
  /// Stunned: the stunned loop. Frozen: held in a block of ice. Knockdown: knocked back into the
  /// hit reaction, then the recover ability if there is one. Each lasts statusEffectSeconds (at
  /// least the hit's stun time) and ends in UpdateStun.
  /// </summary>
  private IEnumerator StatusEffect_Coroutine(HitInfo hitInfo, HitInfo.StatusEffectState statusEffect)
  {
    m_statusEffect = statusEffect;
    m_statusEffectEndTime = Time.time + Mathf.Max(hitInfo.statusEffectSeconds, hitInfo.hitStunSeconds);
    m_characterFX.HitSound();

    FXDatabase fxDatabase = GameManager.Instance.GameplayDatabase.FXDatabase;
    switch (statusEffect)
    {
      case HitInfo.StatusEffectState.Stunned:
        Knockback(hitInfo);
        if (m_baseAnimations.StunnedLoop != null)
        {
          StopAndCrossFadeAnimation(m_baseAnimations.StunnedLoop, 0.1f);
        }
        break;

      case HitInfo.StatusEffectState.Frozen:
        m_animation.Stop();
        if (fxDatabase != null && fxDatabase.IceBlockHit != null)
        {
          Transform ice = Util.InstantiatePrefab<Transform>(fxDatabase.IceBlockHit, Center(), transform.rotation, transform);
          StartCoroutine(DestroyWhenStatusEnds(ice, fxDatabase.IceBlockBreak));
        }
        break;

      default:
        Knockback(hitInfo);
        AnimationClip hitAnimation = ChooseCycledHitReactAnimation(m_baseAnimations.HitReactionLand, m_baseAnimations.HitReactionAir, m_hitAnimationNumber++);
        if (hitAnimation != null)
        {
          StopAndCrossFadeAnimation(hitAnimation, 0.05f);
        }
        break;
    }
    yield break;
  }

  private IEnumerator DestroyWhenStatusEnds(Transform effect, Transform breakEffect)
  {
    while (m_statusEffect != HitInfo.StatusEffectState.None && !IsDead)
    {
      yield return null;
    }
    if (breakEffect != null && !IsDead)
    {
      Util.InstantiatePrefab<Transform>(breakEffect, Center(), transform.rotation, null);
    }
    if (effect != null)
    {
      Destroy(effect.gameObject);
    }
  }

  /// <summary>
  /// Pushes the Grimm away from its last attacker by the hit's knockback (owner only; the others
  /// follow the synced position).
  /// </summary>
  protected void Knockback(HitInfo hitInfo)
  {
    if (IsControlledLocally)
    {
      ApplyKnockback(m_lastAttacker, hitInfo);
    }
  }

  /// <summary>
  /// The n-th clip (cycling) of the air list while airborne, else of the land list; null if the
  /// list is empty.
  /// </summary>
  protected AnimationClip ChooseCycledHitReactAnimation(AnimationClip[] landAnimations, AnimationClip[] airAnimations, int n)
  {
    AnimationClip[] clips = (!IsGrounded && airAnimations != null && airAnimations.Length > 0) ? airAnimations : landAnimations;
    if (clips == null || clips.Length == 0)
    {
      return null;
    }
    return clips[Mathf.Abs(n) % clips.Length];
  }

  private void EndHitReaction()
  {
    if (IsStunned)
    {
      return;
    }
    IsHit = false;
    ClearActionAnimation();
    m_locomotionAnimation = null;
  }

  /// <summary>
  /// Ends a status effect or the team attack window when its time is up.
  /// </summary>
  private void UpdateStun()
  {
    if (m_statusEffect != HitInfo.StatusEffectState.None && Time.time >= m_statusEffectEndTime)
    {
      bool knockedDown = m_statusEffect == HitInfo.StatusEffectState.Knockdown;
      m_statusEffect = HitInfo.StatusEffectState.None;
      EndHitReaction();
      if (knockedDown && m_recoverAbility != null && IsControlledLocally && !IsStunned)
      {
        UseAbility(m_recoverAbility, m_lastAttacker);
      }
    }

    if (IsTeamAttackWindowOpen && Time.time >= m_teamAttackWindowEndTime)
    {
      m_teamAttackSetupPlayerPhotonViewID = -1;
      m_teamAttackFinishPlayerPhotonViewID = -1;
      EndHitReaction();
    }
  }
  #endregion

  #region Team attack
  /// <summary>
  /// Runs on every client from the same hit: the Grimm is stunned for TeamAttackStunnedTimeSeconds
  /// and the attacker is the setup player.
  /// </summary>
  private void BeginTeamAttackWindow(BaseEntity setupPlayer)
  {
    EnemyDefinition enemyDefinition = EnemyDefinition;
    m_teamAttackSetupPlayerPhotonViewID = setupPlayer.photonView.viewID;
    m_teamAttackFinishPlayerPhotonViewID = -1;
    m_teamAttackWindowEndTime = Time.time + (enemyDefinition != null ? enemyDefinition.TeamAttackStunnedTimeSeconds : 0.0f);

    SoundEffectDatabase sounds = GameManager.Instance.GameplayDatabase.SoundEffectDatabase;
    bool isLocalSetup = GameManager.Instance.LocalPlayer != null && GameManager.Instance.LocalPlayer.photonView.viewID == m_teamAttackSetupPlayerPhotonViewID;
    PlayLocalSound(isLocalSetup ? sounds.OnTeamAttackSetup : sounds.OnTeamAttackOpportunity);

    StartCoroutine(TeamAttackFlash_Coroutine(enemyDefinition != null ? enemyDefinition.TeamAttackFlashColor : Color.white));
  }

  private IEnumerator TeamAttackFlash_Coroutine(Color flashColor)
  {
    Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
    bool lit = false;
    while (IsTeamAttackWindowOpen && !IsDead)
    {
      lit = !lit;
      SetOverlayColor(renderers, lit ? flashColor : Color.clear);
      yield return new WaitForSeconds(kTeamAttackFlashSeconds);
    }
    SetOverlayColor(renderers, Color.clear);
  }

  private void SetOverlayColor(Renderer[] renderers, Color color)
  {
    foreach (Renderer renderer in renderers)
    {
      if (renderer == null)
      {
        continue;
      }
      foreach (Material material in renderer.materials)
      {
        if (material != null && material.HasProperty(kOverlayColorProperty))
        {
          material.SetColor(kOverlayColorProperty, color);
        }
      }
    }
  }

  /// <summary>
  /// Sent by a player's team attack to the server: the first request during the window makes that
  /// player the finisher on every client.
  /// </summary>
  [PunRPC]
  private void RequestTeamAttackFinish_RPC(int playerPhotonViewID)
  {
    if (IsDead || !IsTeamAttackWindowOpen || m_teamAttackFinishPlayerPhotonViewID >= 0)
    {
      return;
    }
    photonView.RPC("SetTeamAttackFinisher_RPC", PhotonTargets.All, m_teamAttackSetupPlayerPhotonViewID, playerPhotonViewID);
  }

  [PunRPC]
  private void SetTeamAttackFinisher_RPC(int setupPlayerPhotonViewID, int finishPlayerPhotonViewID)
  {
    if (IsDead)
    {
      return;
    }
    m_teamAttackSetupPlayerPhotonViewID = setupPlayerPhotonViewID;
    m_teamAttackFinishPlayerPhotonViewID = finishPlayerPhotonViewID;
    m_teamAttackWindowEndTime = Time.time + kTeamAttackFinishSeconds;
    IsHit = true;

    if (ConnectionManager.Instance.IsServer)
    {
      GameData gameData = GameManager.Instance.GameData;
      PlayerData finishPlayer = gameData.GetPlayerDataFromCharacterPhotonViewID(finishPlayerPhotonViewID);
      PlayerData setupPlayer = gameData.GetPlayerDataFromCharacterPhotonViewID(setupPlayerPhotonViewID);
      if (finishPlayer != null)
      {
        GameManager.Instance.CompleteTeamAttack(finishPlayer, setupPlayer != finishPlayer ? setupPlayer : null);
      }
    }
  }
  #endregion

  #region Animation
  public void BlendAnimation(AnimationClip clip, float weight, float fadeSeconds)
  {
    Debug.Assert(clip != null);
    if (clip != null)
    {
      m_animation.Blend(clip.name, weight, fadeSeconds);
    }
  }

  protected override void OnLanded()
  {
    base.OnLanded();
    if (m_canLand && !IsDead && !m_isSpawning)
    {
      StopPush();
      FXManager.Instance.LandDust(transform);
    }
  }

  /// <summary>
  /// Idle or run, from how fast the Grimm moves, whenever nothing else is playing.
  /// </summary>
  private void UpdateLocomotionAnimation()
  {
    Vector3 delta = transform.position - m_lastPosition;
    m_lastPosition = transform.position;
    delta.y = 0.0f;
    float horizontalSpeed = Time.deltaTime > 0.0f ? delta.magnitude / Time.deltaTime : 0.0f;

    if (m_isSpawning || IsHit || IsStunned || base.InAction || IsPlayingActionAnimation || m_animation == null)
    {
      return;
    }

    AnimationClip clip = (horizontalSpeed > kMovingSpeedThreshold && m_baseAnimations.Run != null) ? m_baseAnimations.Run : m_baseAnimations.Idle;
    if (clip != null && clip != m_locomotionAnimation)
    {
      m_locomotionAnimation = clip;
      m_animation.CrossFade(clip.name, kLocomotionCrossFadeSeconds);
    }
  }
  #endregion

  #region World UI
  private void UpdateWorldUI()
  {
    WorldUI worldUI = WorldUI.Instance;
    if (worldUI == null)
    {
      return;
    }

    if (m_healthBar == null && worldUI.EnemyHealthBarPrefab != null)
    {
      m_healthBar = Util.InstantiatePrefabAsChild(worldUI.EnemyHealthBarPrefab, worldUI.EnemyBarTransform != null ? worldUI.EnemyBarTransform : worldUI.transform);
      m_healthBar.Initialize(HealthBarTransform);
      m_healthBar.SetBarWidth(m_healthBarWidth);
      m_shownHealthPercentage = -1.0f;
    }
    if (m_healthBar != null && Stats.HealthPercentage != m_shownHealthPercentage)
    {
      m_shownHealthPercentage = Stats.HealthPercentage;
      m_healthBar.UpdateHealth(m_shownHealthPercentage);
    }

    PlayerCharacter localPlayer = GameManager.Instance.LocalPlayer;
    bool isLocalSetup = localPlayer != null && localPlayer.photonView.viewID == m_teamAttackSetupPlayerPhotonViewID;
    bool awaitingFinisher = IsTeamAttackWindowOpen && !IsBeingTeamAttacked;

    SetIndicator(ref m_attackIndicator, worldUI.EnemyAttackIndicator, IsWindingUp);
    SetIndicator(ref m_noCounterIndicator, worldUI.EnemyAttackIndicatorNoCounter, IsWindingUpUnstoppableAttack);
    SetIndicator(ref m_counterIndicator, worldUI.CounterIndicator, IsCounterable);
    SetIndicator(ref m_stunnedIndicator, worldUI.StunnedIndicator, m_statusEffect != HitInfo.StatusEffectState.None);
    SetIndicator(ref m_teamAttackSetupIndicator, worldUI.TeamAttackSetupIndicator, awaitingFinisher && isLocalSetup);
    SetIndicator(ref m_teamAttackButtonIndicator, worldUI.TeamAttackButtonIndicator, awaitingFinisher && !isLocalSetup);
    SetIndicator(ref m_teamAttackIndicator, worldUI.TeamAttackIndicator, IsBeingTeamAttacked);

    bool showStunnedEffect = IsStunned && worldUI.StunnedIndicatorPrefab != null;
    if (showStunnedEffect && m_stunnedEffect == null)
    {
      m_stunnedEffect = Util.InstantiatePrefab<Transform>(worldUI.StunnedIndicatorPrefab, GetBodyPoint(BodyPoint.Top), transform.rotation, transform);
    }
    else if (!showStunnedEffect && m_stunnedEffect != null)
    {
      Destroy(m_stunnedEffect.gameObject);
      m_stunnedEffect = null;
    }
  }

  private void SetIndicator(ref WorldWidget instance, WorldWidget prefab, bool show)
  {
    if (show && instance == null && prefab != null)
    {
      WorldUI worldUI = WorldUI.Instance;
      instance = Util.InstantiatePrefabAsChild(prefab, worldUI.WorldUITransform != null ? worldUI.WorldUITransform : worldUI.transform);
      instance.Initialize(HealthBarTransform);
    }
    else if (!show && instance != null)
    {
      Destroy(instance.gameObject);
      instance = null;
    }
  }

  private void DestroyWorldUI()
  {
    WorldWidget[] indicators = { m_attackIndicator, m_noCounterIndicator, m_counterIndicator, m_stunnedIndicator, m_teamAttackSetupIndicator, m_teamAttackButtonIndicator, m_teamAttackIndicator };
    foreach (WorldWidget indicator in indicators)
    {
      if (indicator != null)
      {
        Destroy(indicator.gameObject);
      }
    }
    m_attackIndicator = m_noCounterIndicator = m_counterIndicator = m_stunnedIndicator = null;
    m_teamAttackSetupIndicator = m_teamAttackButtonIndicator = m_teamAttackIndicator = null;

    if (m_stunnedEffect != null)
    {
      Destroy(m_stunnedEffect.gameObject);
      m_stunnedEffect = null;
    }
    // The health bar destroys itself once this Grimm is gone; until then it shows the death.
  }

  private void PlayLocalSound(SoundEffect soundEffect)
  {
    if (soundEffect != null)
    {
      SoundEffect.Create3DAudioInstance(soundEffect, transform.position);
    }
  }
  #endregion
}
