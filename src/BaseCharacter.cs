using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

/// <summary>
/// Shared runtime of every fighting character, player or Grimm: kinematic movement (push, scaled
/// push, gravity and grounding), animation cross-fades, body points and hardpoints, swipe effects,
/// hit checks and area damage, and abilities. An ability is a private
/// IEnumerator X(AbilityData, BaseEntity[, Vector3[]]) on the concrete class, named by
/// AbilityData.CoroutineName, found by reflection and run on m_abilityCoroutineKeeper.
/// </summary>
public abstract class BaseCharacter : BaseEntity
{
  public enum BodyPoint
  {
    Center,
    Top,
    Front,
    Bottom,
  }

  public enum PushState
  {
    Forward,
    Up,
    Right,
  }

  public delegate void ActivatedAbilityDelegate(AbilityData ability, BaseEntity target, BaseEntity user);

  /// <summary>
  /// Named points on the character's model, filled in on the prefab.
  /// </summary>
  [Serializable]
  public class Hardpoints
  {
    public Transform MuzzlePrimary;
    public Transform MuzzleSecondary;
    public Transform FrontAndCenter;
    public Transform BackAndCenter;
    public Transform BottomPoint;
    public Transform MeleeChargePoint;
    public Transform CameraRoot;
    public Transform rootBone;
  }

  /// <summary>
  /// Swipe trail prefabs shared by a character's melee abilities.
  /// </summary>
  [Serializable]
  public class BaseEffects
  {
    public Transform[] SwipeEffects = new Transform[0];
    public Transform HeavySwipeEffect;
  }

  protected const float kDefaultPushSpeed = 60.0f;
  protected const float kDefaultCrossFadeSeconds = 0.1f;
  protected const float kGravityAcceleration = 90.0f;
  protected const float kMaxFallSpeed = 60.0f;
  private const float kGroundProbeHeight = 0.5f;
  private const float kGroundSnapDistance = 0.2f;
  private const float kFollowLockTurnSpeed = 15.0f;
  private const int kIdleLoopsBeforeAltIdle = 3;
  private const string kIdleAltAnimationName = "Idle Alt";

  [SerializeField]
  protected Animation m_animation;

  [SerializeField]
  protected Hardpoints m_hardpoints = new Hardpoints();

  [SerializeField]
  protected BaseEffects m_baseEffects = new BaseEffects();

  protected CharacterFX m_characterFX;
  protected CharacterController m_characterController;
  protected CoroutineKeeper m_abilityCoroutineKeeper;

  // Vertical speed, positive upwards. A jump sets it to the jump speed.
  protected float m_gravity;
  // Time scale of the vertical motion: 1 falls normally, 0 hangs in the air.
  protected float m_gravitySpeed = 1.0f;
  // While set, the character keeps turning towards the current ability's target.
  protected bool m_followLock;

  private bool m_isGrounded = true;

  private bool m_isPushing;
  private PushState m_pushState;
  private float m_pushSpeed;
  private float m_pushEndTime;
  private bool m_isScalingPush;
  private float m_scalePushStart;
  private float m_scalePushTarget;
  private float m_scalePushStartTime;
  private float m_scalePushDuration;

  private AnimationClip m_actionAnimation;
  private float m_actionAnimationEndTime;
  private int m_idleLoops;

  private AbilityData m_currentAbility;
  private BaseEntity m_currentAbilityTarget;
  private int m_abilityRunID;
  private readonly List<UnityEngine.Object> m_abilityEffects = new List<UnityEngine.Object>();
  private readonly List<Action> m_abilityCleanupActions = new List<Action>();

  private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_abilityMethods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

  public event ActivatedAbilityDelegate event_OnAbilityActivated;

  #region Accessors
  public Hardpoints HardPoints { get { return m_hardpoints; } }
  public bool IsGrounded { get { return m_isGrounded; } }
  public bool IsWindingUp { get; protected set; }
  public bool IsHit { get; protected set; }

  /// <summary>
  /// True while an ability runs; subclasses add recovery windows.
  /// </summary>
  public virtual bool InAction { get { return m_currentAbility != null; } }

  public AbilityData CurrentAbility { get { return m_currentAbility; } }
  public BaseEntity CurrentAbilityTarget { get { return m_currentAbilityTarget; } }
  public bool IsCurrentAbilityUninterruptible { get { return m_currentAbility != null && m_currentAbility.IsUninterruptible; } }
  public float CurrentPushSpeed { get { return m_isPushing ? m_pushSpeed : 0.0f; } }
  #endregion

  protected override void Awake()
  {
    base.Awake();

    m_characterFX = GetComponent<CharacterFX>();
    Debug.Assert(m_characterFX != null);
    m_characterController = GetComponent<CharacterController>();
    if (m_animation == null)
    {
      m_animation = GetComponentInChildren<Animation>();
    }
    Debug.Assert(m_animation != null);

    m_abilityCoroutineKeeper = CoroutineKeeper.Create();
  }

  protected override void Update()
  {
    base.Update();

    if (IsControlledLocally)
    {
      UpdateMovement();
    }
    else
    {
      float groundHeight;
      SetGrounded(m_gravity <= 0.0f && FindGround(transform.position + Vector3.up * kGroundProbeHeight, kGroundProbeHeight + kGroundSnapDistance, out groundHeight));
    }

    if (m_followLock && m_currentAbilityTarget != null && m_currentAbilityTarget.IsAlive)
    {
      FaceTowards(GetTargetPosition(this, m_currentAbilityTarget), kFollowLockTurnSpeed * Time.deltaTime);
    }
  }

  protected override void OnDeath()
  {
    base.OnDeath();
    InterruptAbility();
    StopPush();
    IsHit = false;
    IsWindingUp = false;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    if (m_abilityCoroutineKeeper != null)
    {
      m_abilityCoroutineKeeper.Release();
      m_abilityCoroutineKeeper = null;
    }
  }

  /// <summary>
  /// Position and rotation (BaseEntity), then the stats the owner computes.
  /// </summary>
  public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
    base.OnPhotonSerializeView(stream, info);
    m_statsScript.SerializeState(stream);
  }

  #region Body points
  public Vector3 GetBodyPoint(BodyPoint bodyPoint)
  {
    Vector3 center = Center();
    Bounds bounds = m_collider.bounds;
    switch (bodyPoint)
    {
      case BodyPoint.Top:
        return center + transform.up * (bounds.extents.y * 0.75f);
      case BodyPoint.Front:
        return center + transform.forward * Radius;
      case BodyPoint.Bottom:
        return m_hardpoints.BottomPoint != null ? m_hardpoints.BottomPoint.position : transform.position;
      default:
        return center;
    }
  }

  /// <summary>
  /// Where an attacker should aim at a target: the nearest hittable part of a hitbox Grimm, or the
  /// centre of anything else.
  /// </summary>
  public static Vector3 GetTargetPosition(BaseEntity attacker, BaseEntity target)
  {
    Debug.Assert(attacker != null);
    Debug.Assert(target != null);

    HitboxGrimm hitboxGrimm = target as HitboxGrimm;
    if (hitboxGrimm != null)
    {
      Transform closest = hitboxGrimm.GetClosestTargetTransform(attacker.transform.position);
      if (closest != null)
      {
        return closest.position;
      }
    }
    return target.Center();
  }

  protected void FaceTowards(Vector3 position, float t)
  {
    Vector3 direction = position - transform.position;
    direction.y = 0.0f;
    if (direction.sqrMagnitude > 0.0001f)
    {
      transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), Mathf.Clamp01(t));
    }
  }
  #endregion

  #region Movement
  /// <summary>
  /// Moves the character along a direction every frame at speed, for duration seconds or until
  /// StopPush (the default) or the end of the ability.
  /// </summary>
  public void Push(PushState state, float speed = kDefaultPushSpeed, float duration = float.MaxValue)
  {
    m_isPushing = true;
    m_isScalingPush = false;
    m_pushState = state;
    m_pushSpeed = speed;
    m_pushEndTime = duration >= float.MaxValue ? float.MaxValue : Time.time + duration;
  }

  /// <summary>
  /// Eases the push speed from start (default: the current push speed) to target over overTime
  /// seconds; the push then keeps the target speed.
  /// </summary>
  public void ScalePush(float start = float.NaN, float target = 0.0f, float overTime = 0.0f)
  {
    if (!m_isPushing)
    {
      Push(m_pushState, float.IsNaN(start) ? target : start);
    }
    m_scalePushStart = float.IsNaN(start) ? m_pushSpeed : start;
    m_scalePushTarget = target;
    m_scalePushStartTime = Time.time;
    m_scalePushDuration = overTime;
    m_isScalingPush = overTime > 0.0f;
    m_pushSpeed = m_isScalingPush ? m_scalePushStart : target;
  }

  public void StopPush()
  {
    m_isPushing = false;
    m_isScalingPush = false;
    m_pushSpeed = 0.0f;
  }

  protected Vector3 GetPushDirection(PushState state)
  {
    switch (state)
    {
      case PushState.Up:
        return Vector3.up;
      case PushState.Right:
        return transform.right;
      default:
        return transform.forward;
    }
  }

  /// <summary>
  /// Applies push and gravity through the CharacterController and works out grounding. Runs on
  /// the owner only; other clients follow the synced position.
  /// </summary>
  protected virtual void UpdateMovement()
  {
    float deltaTime = Time.deltaTime;
    Vector3 motion = Vector3.zero;

    if (m_isPushing)
    {
      if (Time.time >= m_pushEndTime)
      {
        StopPush();
      }
      else
      {
        if (m_isScalingPush)
        {
          float t = Mathf.Clamp01((Time.time - m_scalePushStartTime) / m_scalePushDuration);
          m_pushSpeed = Mathf.Lerp(m_scalePushStart, m_scalePushTarget, t);
          m_isScalingPush = t < 1.0f;
        }
        motion += GetPushDirection(m_pushState) * (m_pushSpeed * deltaTime);
      }
    }

    float verticalTime = deltaTime * m_gravitySpeed;
    m_gravity = Mathf.Max(m_gravity - kGravityAcceleration * verticalTime, -kMaxFallSpeed);
    motion.y += m_gravity * verticalTime;

    bool grounded = false;
    Vector3 position = transform.position;
    if (m_gravity <= 0.0f)
    {
      float groundHeight;
      float probeDistance = kGroundProbeHeight + Mathf.Max(0.0f, -motion.y) + kGroundSnapDistance;
      if (FindGround(position + Vector3.up * kGroundProbeHeight, probeDistance, out groundHeight)
        && position.y + motion.y <= groundHeight + kGroundSnapDistance)
      {
        motion.y = groundHeight - position.y;
        m_gravity = 0.0f;
        grounded = true;
      }
    }

    MoveBy(motion);
    SetGrounded(grounded);
  }

  protected void MoveBy(Vector3 motion)
  {
    if (m_characterController != null && m_characterController.enabled)
    {
      m_characterController.Move(motion);
    }
    else
    {
      transform.position += motion;
    }
  }

  /// <summary>
  /// Nearest solid (non-trigger) collider straight below origin within distance, ignoring
  /// characters' own colliders.
  /// </summary>
  protected bool FindGround(Vector3 origin, float distance, out float groundHeight)
  {
    groundHeight = 0.0f;
    bool found = false;
    float bestDistance = float.MaxValue;
    RaycastHit[] hits = Physics.RaycastAll(new Ray(origin, Vector3.down), distance, GetGroundLayerMask());
    foreach (RaycastHit hit in hits)
    {
      if (hit.collider == null || hit.collider.isTrigger || hit.collider.GetComponentInParent<BaseCharacter>() != null)
      {
        continue;
      }
      if (hit.distance < bestDistance)
      {
        bestDistance = hit.distance;
        groundHeight = hit.point.y;
        found = true;
      }
    }
    return found;
  }

  protected virtual int GetGroundLayerMask()
  {
    int mask = ~0;
    foreach (int layer in new int[] { GameManager.Instance.Layers.PlayerLayer, GameManager.Instance.Layers.EnemyLayer, GameManager.Instance.Layers.PhasedLayer })
    {
      if (layer >= 0)
      {
        mask &= ~(1 << layer);
      }
    }
    return mask;
  }

  private void SetGrounded(bool grounded)
  {
    bool wasGrounded = m_isGrounded;
    m_isGrounded = grounded;
    if (grounded && !wasGrounded)
    {
      OnLanded();
    }
  }

  /// <summary>
  /// Called on the frame the character touches the ground after being in the air.
  /// </summary>
  protected virtual void OnLanded()
  {
  }
  #endregion

  #region Animation
  public void StopAndCrossFadeAnimation(AnimationClip clip, float fadeTime = kDefaultCrossFadeSeconds)
  {
    PlayActionAnimation(clip, fadeTime);
  }

  /// <summary>
  /// Plays an airborne action clip; the character keeps its air pose afterwards.
  /// </summary>
  public void StopAndCrossFadeAirAnimation(AnimationClip clip, float fadeTime = kDefaultCrossFadeSeconds)
  {
    PlayActionAnimation(clip, fadeTime);
  }

  /// <summary>
  /// Plays a grounded action clip.
  /// </summary>
  public void StopAndCrossFadeGroundAnimation(AnimationClip clip, float fadeTime = kDefaultCrossFadeSeconds)
  {
    PlayActionAnimation(clip, fadeTime);
  }

  private void PlayActionAnimation(AnimationClip clip, float fadeTime)
  {
    Debug.Assert(clip != null);
    Debug.Assert(m_animation != null);
    if (clip == null || m_animation == null)
    {
      return;
    }

    m_animation.Stop(clip.name);
    m_animation.CrossFade(clip.name, fadeTime);
    m_actionAnimation = clip;
    AnimationState state = m_animation[clip.name];
    float speed = (state != null && state.speed > 0.0f) ? state.speed : 1.0f;
    m_actionAnimationEndTime = Time.time + clip.length / speed;
  }

  /// <summary>
  /// True while the last action clip started by a StopAndCrossFade call is still playing.
  /// </summary>
  protected bool IsPlayingActionAnimation { get { return m_actionAnimation != null && Time.time < m_actionAnimationEndTime; } }

  protected void ClearActionAnimation()
  {
    m_actionAnimation = null;
  }

  /// <summary>
  /// Animation event added by CharacterFX at the end of each idle loop: every few idle loops the
  /// alternative idle plays once.
  /// </summary>
  private void AddIdleTimer()
  {
    if (InAction || !IsGrounded || IsDead)
    {
      m_idleLoops = 0;
      return;
    }
    if (++m_idleLoops >= kIdleLoopsBeforeAltIdle && m_animation[kIdleAltAnimationName] != null)
    {
      m_idleLoops = 0;
      m_animation.CrossFade(kIdleAltAnimationName, 0.2f);
    }
  }
  #endregion

  #region Effects
  /// <summary>
  /// Spawns a swipe trail as a child of the character; rotation is relative to the character's
  /// facing.
  /// </summary>
  public Transform CreateSwipe(Transform prefab, Vector3 position, Quaternion rotation)
  {
    Debug.Assert(prefab != null);
    if (prefab == null)
    {
      return null;
    }
    return Util.InstantiatePrefab<Transform>(prefab, position, transform.rotation * rotation, transform);
  }

  /// <summary>
  /// Registers an effect (GameObject or any of its components) to destroy when the current
  /// ability ends or is interrupted.
  /// </summary>
  public void AddAbilityEffect(UnityEngine.Object effect)
  {
    if (effect != null)
    {
      m_abilityEffects.Add(effect);
    }
  }

  /// <summary>
  /// Registers an action to run when the current ability ends or is interrupted.
  /// </summary>
  public void AddAbilityCleanupAction(Action cleanupAction)
  {
    Debug.Assert(cleanupAction != null);
    if (cleanupAction != null)
    {
      m_abilityCleanupActions.Add(cleanupAction);
    }
  }
  #endregion

  #region Hits
  /// <summary>
  /// World centre of an attack's sphere: the collider's position is an offset in the character's
  /// local frame.
  /// </summary>
  protected Vector3 GetAttackCenter(Attack attack)
  {
    return transform.position + transform.rotation * attack.Collider.transform.position;
  }

  /// <summary>
  /// Hits every hostile entity whose damageable collider overlaps the attack's sphere, once each
  /// (a dead character's too, as a death explosion). Returns whether anything was hit.
  /// </summary>
  public bool CheckHit(Attack attack)
  {
    Debug.Assert(attack != null);
    Debug.Assert(attack != null && attack.Collider != null);
    if (attack == null || attack.Collider == null)
    {
      return false;
    }

    Vector3 center = GetAttackCenter(attack);
    bool hitSomething = false;
    HashSet<BaseEntity> hitEntities = new HashSet<BaseEntity>();
    foreach (Collider hitCollider in Physics.OverlapSphere(center, attack.Collider.radius))
    {
      if (hitCollider == null)
      {
        continue;
      }
      BaseEntity entity = hitCollider.GetComponentInParent<BaseEntity>();
      if (entity == null || entity == this || hitEntities.Contains(entity) || !IsHostileTowards(entity))
      {
        continue;
      }
      if (entity.Hit(this, attack, hitCollider, hitCollider.ClosestPointOnBounds(center), transform.rotation))
      {
        hitEntities.Add(entity);
        hitSomething = true;
      }
    }
    return hitSomething;
  }

  /// <summary>
  /// Area damage: damages every entity within radius of center that the attacker is hostile
  /// towards, except the attacker and excluded (an entity already hit directly).
  /// </summary>
  public static void DamageTargetsInRadius(Vector3 center, float radius, BaseCharacter attacker, BaseEntity excluded, Attack attack)
  {
    Debug.Assert(attack != null);
    if (attacker == null || attack == null)
    {
      return;
    }

    HashSet<BaseEntity> damaged = new HashSet<BaseEntity>();
    foreach (Collider hitCollider in Physics.OverlapSphere(center, radius))
    {
      if (hitCollider == null)
      {
        continue;
      }
      BaseEntity entity = hitCollider.GetComponentInParent<BaseEntity>();
      if (entity == null || entity == attacker || entity == excluded || damaged.Contains(entity) || !attacker.IsHostileTowards(entity))
      {
        continue;
      }
      damaged.Add(entity);
      entity.Damage(attacker, attack);
    }
  }

  /// <summary>
  /// Damage arrives here on every client; the hit reaction follows while the character lives.
  /// </summary>
  protected override void GetHit(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
  {
    bool tookDamage = ReceiveDamage(attacker, hitInfo);
    if (tookDamage && IsAlive && !IsDead)
    {
      OnHitReaction(attacker, hitInfo, causeTeamAttack);
    }
  }

  /// <summary>
  /// Reaction to a damaging hit on a living character: nothing here; players and Grimm override.
  /// </summary>
  protected virtual void OnHitReaction(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
  {
  }

  /// <summary>
  /// Pushes the character away from the attacker and up, by the hit's knockback values.
  /// </summary>
  protected void ApplyKnockback(BaseEntity attacker, HitInfo hitInfo)
  {
    Debug.Assert(hitInfo != null);
    if (hitInfo == null)
    {
      return;
    }
    if (attacker != null && hitInfo.knockbackSpeed != 0.0f)
    {
      FaceTowards(attacker.transform.position, 1.0f);
      Push(PushState.Forward, -hitInfo.knockbackSpeed, hitInfo.knockbackSeconds);
      ScalePush(-hitInfo.knockbackSpeed, 0.0f, hitInfo.knockbackSeconds);
    }
    if (hitInfo.knockUpSpeed > 0.0f)
    {
      m_gravity = hitInfo.knockUpSpeed;
      m_gravitySpeed = 1.0f;
    }
  }
  #endregion

  #region Abilities
  /// <summary>
  /// Starts an ability on this client: ends the current one, raises event_OnAbilityActivated and
  /// runs the coroutine named by abilityData.CoroutineName (then its SubAbilities in turn) on
  /// m_abilityCoroutineKeeper. With broadcast set, the owner also starts it on the other clients.
  /// Returns the running coroutine (yield it to wait for the ability), or null if the coroutine
  /// does not exist.
  /// </summary>
  protected Coroutine StartAbility(AbilityData abilityData, BaseEntity target, Vector3[] targetPositions = null, bool broadcast = true)
  {
    Debug.Assert(abilityData != null);
    if (abilityData == null || m_abilityCoroutineKeeper == null)
    {
      return null;
    }

    IEnumerator routine = CreateAbilityRoutine(abilityData, target, targetPositions);
    if (routine == null)
    {
      return null;
    }

    InterruptAbility();

    int runID = ++m_abilityRunID;
    m_currentAbility = abilityData;
    m_currentAbilityTarget = target;
    m_followLock = false;
    m_gravitySpeed = 1.0f;

    if (broadcast && IsControlledLocally && PhotonNetwork.inRoom)
    {
      photonView.RPC("StartAbility_RPC", PhotonTargets.Others, abilityData.ID, target != null ? target.photonView.viewID : -1, targetPositions ?? new Vector3[0]);
    }

    OnAbilityStarted(abilityData, target);
    RaiseAbilityActivated(abilityData, target);

    return m_abilityCoroutineKeeper.StartCoroutine(RunAbility_Coroutine(routine, abilityData, target, targetPositions, runID));
  }

  [PunRPC]
  protected void StartAbility_RPC(string abilityID, int targetViewID, Vector3[] targetPositions)
  {
    AbilityData abilityData = GameManager.Instance.GameplayDatabase.AbilityDataDatabase.Find(abilityID);
    if (abilityData == null)
    {
      UnityEngine.Debug.LogError(string.Format("Couldn't find ability {0} in AbilityDataDatabase.", abilityID));
      return;
    }
    BaseEntity target = targetViewID >= 0 ? Util.GetComponentFromPhotonViewID<BaseEntity>(targetViewID) : null;
    StartAbility(abilityData, target, (targetPositions != null && targetPositions.Length > 0) ? targetPositions : null, false);
  }

  private IEnumerator RunAbility_Coroutine(IEnumerator routine, AbilityData abilityData, BaseEntity target, Vector3[] targetPositions, int runID)
  {
    yield return m_abilityCoroutineKeeper.StartCoroutine(routine);

    foreach (AbilityData subAbility in abilityData.SubAbilities)
    {
      if (subAbility == null || runID != m_abilityRunID || IsDead)
      {
        continue;
      }
      IEnumerator subRoutine = CreateAbilityRoutine(subAbility, target, targetPositions);
      if (subRoutine == null)
      {
        continue;
      }
      m_currentAbility = subAbility;
      RaiseAbilityActivated(subAbility, target);
      yield return m_abilityCoroutineKeeper.StartCoroutine(subRoutine);
    }

    if (runID == m_abilityRunID)
    {
      EndAbility(abilityData, false);
    }
  }

  /// <summary>
  /// Builds the coroutine named by abilityData.CoroutineName on this character's class, or null
  /// (with an error) if there is none.
  /// </summary>
  protected IEnumerator CreateAbilityRoutine(AbilityData abilityData, BaseEntity target, Vector3[] targetPositions)
  {
    MethodInfo method = FindAbilityMethod(GetType(), abilityData.CoroutineName);
    if (method == null)
    {
      UnityEngine.Debug.LogError(string.Format("{0} has no ability coroutine '{1}' (ability {2}).", GetType().Name, abilityData.CoroutineName, abilityData.ID));
      return null;
    }
    object[] arguments = method.GetParameters().Length == 3
      ? new object[] { abilityData, target, targetPositions }
      : new object[] { abilityData, target };
    return (IEnumerator)method.Invoke(this, arguments);
  }

  public bool HasAbilityCoroutine(AbilityData abilityData)
  {
    return abilityData != null && FindAbilityMethod(GetType(), abilityData.CoroutineName) != null;
  }

  private static MethodInfo FindAbilityMethod(Type type, string name)
  {
    if (string.IsNullOrEmpty(name))
    {
      return null;
    }

    Dictionary<string, MethodInfo> methods;
    lock (s_abilityMethods)
    {
      if (!s_abilityMethods.TryGetValue(type, out methods))
      {
        methods = new Dictionary<string, MethodInfo>();
        s_abilityMethods[type] = methods;
      }
      MethodInfo cached;
      if (methods.TryGetValue(name, out cached))
      {
        return cached;
      }

      MethodInfo found = null;
      for (Type t = type; t != null && found == null && t != typeof(BaseEntity); t = t.BaseType)
      {
        foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (method.Name != name || method.ReturnType != typeof(IEnumerator))
          {
            continue;
          }
          ParameterInfo[] parameters = method.GetParameters();
          bool matches = parameters.Length >= 2 && parameters.Length <= 3
            && parameters[0].ParameterType == typeof(AbilityData)
            && parameters[1].ParameterType == typeof(BaseEntity)
            && (parameters.Length == 2 || parameters[2].ParameterType == typeof(Vector3[]));
          if (matches)
          {
            found = method;
            break;
          }
        }
      }
      methods[name] = found;
      return found;
    }
  }

  /// <summary>
  /// Stops the current ability at once, destroying its effects and running its cleanup actions.
  /// </summary>
  public void InterruptAbility()
  {
    if (m_currentAbility == null)
    {
      return;
    }
    ++m_abilityRunID;
    AbilityData ability = m_currentAbility;
    if (m_abilityCoroutineKeeper != null)
    {
      m_abilityCoroutineKeeper.StopAllCoroutines();
    }
    EndAbility(ability, true);
  }

  private void EndAbility(AbilityData ability, bool interrupted)
  {
    m_currentAbility = null;
    m_followLock = false;
    m_gravitySpeed = 1.0f;
    StopPush();

    foreach (UnityEngine.Object effect in m_abilityEffects)
    {
      if (effect == null)
      {
        continue;
      }
      Component component = effect as Component;
      GameObject effectObject = component != null ? component.gameObject : effect as GameObject;
      if (effectObject != null)
      {
        Destroy(effectObject);
      }
      else
      {
        Destroy(effect);
      }
    }
    m_abilityEffects.Clear();

    List<Action> cleanupActions = new List<Action>(m_abilityCleanupActions);
    m_abilityCleanupActions.Clear();
    foreach (Action cleanupAction in cleanupActions)
    {
      cleanupAction();
    }

    OnAbilityFinished(ability, interrupted);
    m_currentAbilityTarget = null;
  }

  protected void RaiseAbilityActivated(AbilityData abilityData, BaseEntity target)
  {
    if (event_OnAbilityActivated != null)
    {
      event_OnAbilityActivated(abilityData, target, this);
    }
  }

  /// <summary>
  /// Called when an ability starts, before its coroutine's first step.
  /// </summary>
  protected virtual void OnAbilityStarted(AbilityData abilityData, BaseEntity target)
  {
  }

  /// <summary>
  /// Called when an ability (and its sub abilities) ends or is interrupted.
  /// </summary>
  protected virtual void OnAbilityFinished(AbilityData abilityData, bool interrupted)
  {
  }
  #endregion
}
