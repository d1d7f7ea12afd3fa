using System;
using System.Collections.Generic;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// AI of a regular Grimm, run on the server. The EngagementManager puts it in a state: idle
/// (looking for an enemy to report) or aggressive (closing in on one target and reporting its
/// loss). It attacks only when its engagement grants it a turn, with an ability picked from its
/// list by the AIAbilityData conditions.
/// </summary>
public class RWBYAI : BaseCharacterController<GrimmCharacter>
{
  /// <summary>
  /// A state of the AI. After it has handed the AI back through a callback, it does nothing more.
  /// </summary>
  public abstract class AIState
  {
    protected readonly RWBYAI m_ai;
    protected readonly Action<RWBYAI> m_onRelease;

    public bool IsFinished { get; private set; }

    protected AIState(RWBYAI ai, Action<RWBYAI> onRelease)
    {
      Debug.Assert(ai != null);
      m_ai = ai;
      m_onRelease = onRelease;
    }

    public virtual void Enter()
    {
    }

    public virtual void Exit()
    {
      IsFinished = true;
    }

    public abstract void Update();

    protected void Finish(Action<RWBYAI> callback)
    {
      IsFinished = true;
      if (callback != null)
      {
        callback(m_ai);
      }
    }

    /// <summary>
    /// Hands the AI back to whoever gave it this state.
    /// </summary>
    public void Release()
    {
      if (!IsFinished)
      {
        Finish(m_onRelease);
      }
    }
  }

  /// <summary>
  /// Stands still and reports the first enemy it finds; releases the AI when it dies.
  /// </summary>
  public class IdleState : AIState
  {
    readonly Action<RWBYAI, BaseEntity> m_onEnemySpotted;

    public IdleState(RWBYAI ai, Action<RWBYAI> onRelease, Action<RWBYAI, BaseEntity> onEnemySpotted) : base(ai, onRelease)
    {
      m_onEnemySpotted = onEnemySpotted;
    }

    public override void Update()
    {
      if (m_ai.m_base.IsDead)
      {
        Release();
        return;
      }
      if (!m_ai.CanThink())
      {
        return;
      }

      BaseEntity enemy = m_ai.GetAggroTarget();
      if (enemy != null)
      {
        ReportEnemy(enemy);
      }
    }

    void ReportEnemy(BaseEntity enemy)
    {
      Exit();
      if (m_onEnemySpotted != null)
      {
        m_onEnemySpotted(m_ai, enemy);
      }
    }
  }

  /// <summary>
  /// Closes in on the target and waits for its turn to attack; reports the target lost when it
  /// dies or stops being an enemy, and releases the AI when it dies itself.
  /// </summary>
  public class AggressiveState : AIState
  {
    readonly Action<RWBYAI> m_onEnemyLost;

    public BaseEntity Target { get; private set; }

    public AggressiveState(RWBYAI ai, Action<RWBYAI> onRelease, BaseEntity target, Action<RWBYAI> onEnemyLost) : base(ai, onRelease)
    {
      Target = target;
      m_onEnemyLost = onEnemyLost;
    }

    public override void Enter()
    {
      m_ai.m_isPassive = false;
      m_ai.m_engagement.Target = Target;
    }

    public override void Exit()
    {
      base.Exit();
      if (m_ai.m_engagement.Target == Target)
      {
        m_ai.m_engagement.Target = null;
      }
    }

    public override void Update()
    {
      if (m_ai.m_base.IsDead)
      {
        Release();
        return;
      }
      if (Target == null || Target.IsDead || !m_ai.m_base.IsHostileTowards(Target))
      {
        Finish(m_onEnemyLost);
        return;
      }
      if (m_ai.CanThink())
      {
        m_ai.Pursue(Target);
      }
    }
  }

  /// <summary>
  /// This AI's part in the engagement on its target.
  /// </summary>
  public class EngagementInfo
  {
    public BaseEntity Target;
    public float LastAttackTime;
  }

  [SerializeField]
  [Tooltip("Abilities this Grimm attacks with; AIAbilityData entries are used only when their conditions hold.")]
  private AbilityData[] m_abilities = new AbilityData[0];

  [SerializeField]
  private float m_moveSpeed = 5.0f;

  [SerializeField]
  private float m_turnSpeed = 8.0f;

  [SerializeField]
  [Tooltip("Distance the Grimm keeps from its target while waiting for its turn.")]
  private float m_engageDistance = 3.0f;

  [SerializeField]
  [Tooltip("Distance kept from other Grimm while closing in.")]
  private float m_separationDistance = 2.0f;

  [SerializeField]
  [Tooltip("While idle (BecomeIdle), enemies are noticed only within this distance, or when they hit it.")]
  private float m_sightRange = 15.0f;

  [SerializeField]
  [Tooltip("What this Grimm adds to its engagement's melee score while close to the target.")]
  private float m_meleeScore = 1.0f;

  private AIState m_state;
  private readonly EngagementInfo m_engagement = new EngagementInfo();
  private bool m_isPassive;
  private BaseEntity m_lastAttacker;
  private CharacterController m_characterController;

  private int m_abilityUseCount;
  private readonly Dictionary<AbilityData, int> m_lastAbilityUse = new Dictionary<AbilityData, int>();

  public EngagementInfo Engagement { get { return m_engagement; } }

  /// <summary>
  /// This AI's weight in its engagement's attack rate: its melee score while close to its target.
  /// </summary>
  public float MeleeScore
  {
    get
    {
      AggressiveState aggressive = m_state as AggressiveState;
      if (aggressive == null || aggressive.IsFinished || aggressive.Target == null || m_base.IsDead)
      {
        return 0.0f;
      }
      return Vector3.Distance(transform.position, aggressive.Target.transform.position) <= m_engageDistance + 1.0f ? m_meleeScore : 0.0f;
    }
  }

  protected override void Awake()
  {
    base.Awake();
    m_characterController = GetComponent<CharacterController>();
    m_base.event_OnDamageReceived += OnDamageReceived;
  }

  private void OnDestroy()
  {
    if (m_base != null)
    {
      m_base.event_OnDamageReceived -= OnDamageReceived;
    }
  }

  private void Update()
  {
    if (m_state != null && !m_state.IsFinished && m_base.IsControlledLocally)
    {
      m_state.Update();
    }
  }

  public void SwitchState(AIState newState)
  {
    Debug.Assert(newState != null);
    AIState oldState = m_state;
    m_state = newState;
    if (oldState != null && !oldState.IsFinished)
    {
      oldState.Exit();
    }
    newState.Enter();
  }

  /// <summary>
  /// Waits for an enemy to come within sight (or to hit it) instead of seeking one out.
  /// </summary>
  public void BecomeIdle()
  {
    m_isPassive = true;
    m_lastAttacker = null;
    if (m_state is AggressiveState && !m_state.IsFinished)
    {
      m_state.Release();
    }
  }

  /// <summary>
  /// The enemy to go after: the one that last hit it, else the nearest hostile living entity
  /// (nearness divided by 1 + its Aggro); while idle only within sight range.
  /// </summary>
  public BaseEntity GetAggroTarget()
  {
    if (m_lastAttacker != null && m_lastAttacker.IsAlive && m_base.IsHostileTowards(m_lastAttacker))
    {
      return m_lastAttacker;
    }

    BaseEntity best = null;
    float bestScore = float.MaxValue;
    foreach (BaseEntity entity in GameManager.Instance.Entities)
    {
      if (entity == null || entity.IsDead || !m_base.IsHostileTowards(entity))
      {
        continue;
      }
      float distance = Vector3.Distance(transform.position, entity.transform.position);
      if (m_isPassive && distance > m_sightRange)
      {
        continue;
      }
      float score = distance / (1.0f + Mathf.Max(0.0f, entity.Aggro));
      if (score < bestScore)
      {
        best = entity;
        bestScore = score;
      }
    }
    return best;
  }

  /// <summary>
  /// Free to attack its target now: aggressive, not busy, and with an ability that fits.
  /// </summary>
  public bool CanAttack()
  {
    AggressiveState aggressive = m_state as AggressiveState;
    return aggressive != null && !aggressive.IsFinished && CanThink() && CanAct() && HasUsableAbility(aggressive.Target);
  }

  /// <summary>
  /// Uses one of the abilities that fit (picked at random) on the target.
  /// </summary>
  public void Attack(BaseEntity target)
  {
    Debug.Assert(target != null);
    List<AbilityData> usable = GetUsableAbilities(target);
    if (usable.Count == 0)
    {
      return;
    }

    AbilityData ability = usable[Random.Range(0, usable.Count)];
    m_engagement.LastAttackTime = Time.time;
    m_lastAbilityUse[ability] = m_abilityUseCount++;
    FaceTowards(target, 1.0f);
    m_base.UseAbility(ability, target);
  }

  private void OnDamageReceived(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
  {
    if (attacker != null && attacker != m_base && m_base.IsHostileTowards(attacker))
    {
      m_isPassive = false;
      m_lastAttacker = attacker;
    }
  }

  private bool CanThink()
  {
    return GameManager.Instance.State != null && GameManager.Instance.AllowEntityControl;
  }

  private bool CanAct()
  {
    return !m_base.IsDead && !m_base.IsSpawning && !m_base.IsHit && !m_base.IsStunned && !m_base.InAction;
  }

  private bool HasUsableAbility(BaseEntity target)
  {
    foreach (AbilityData ability in m_abilities)
    {
      if (IsAbilityUsable(ability, target))
      {
        return true;
      }
    }
    return false;
  }

  private List<AbilityData> GetUsableAbilities(BaseEntity target)
  {
    List<AbilityData> usable = new List<AbilityData>();
    foreach (AbilityData ability in m_abilities)
    {
      if (IsAbilityUsable(ability, target))
      {
        usable.Add(ability);
      }
    }
    return usable;
  }

  /// <summary>
  /// The ability's targeting filters, and for AIAbilityData: single use, the number of other
  /// abilities used since its last use, distance to the target and own health percent (0-100).
  /// </summary>
  private bool IsAbilityUsable(AbilityData ability, BaseEntity target)
  {
    if (ability == null || target == null || !TargetingFilters.DoesTargetPassFilter(m_base, target, ability.TargetingFilters))
    {
      return false;
    }

    AIAbilityData aiAbility = ability as AIAbilityData;
    if (aiAbility == null)
    {
      return true;
    }

    int lastUse;
    if (m_lastAbilityUse.TryGetValue(ability, out lastUse))
    {
      if (aiAbility.SingleUse || m_abilityUseCount - lastUse - 1 < aiAbility.AbilityCountInterval)
      {
        return false;
      }
    }

    float distance = Vector3.Distance(transform.position, target.transform.position);
    if (distance < aiAbility.MinDistance || distance > aiAbility.MaxDistance)
    {
      return false;
    }

    float healthPercent = m_base.Stats.HealthPercentage * 100.0f;
    return healthPercent >= aiAbility.MinHealthPercent && healthPercent <= aiAbility.MaxHealthPercent;
  }

  /// <summary>
  /// Turns to the target and walks up to the engage distance, keeping apart from other Grimm.
  /// </summary>
  private void Pursue(BaseEntity target)
  {
    if (!CanAct())
    {
      return;
    }

    FaceTowards(target, m_turnSpeed * Time.deltaTime);

    Vector3 toTarget = target.transform.position - transform.position;
    toTarget.y = 0.0f;
    Vector3 move = Vector3.zero;
    if (toTarget.magnitude > m_engageDistance)
    {
      move = toTarget.normalized;
    }

    foreach (BaseEntity entity in GameManager.Instance.Entities)
    {
      if (entity == null || entity == m_base || entity.IsDead || !(entity is GrimmCharacter))
      {
        continue;
      }
      Vector3 away = transform.position - entity.transform.position;
      away.y = 0.0f;
      float distance = away.magnitude;
      if (distance > 0.001f && distance < m_separationDistance)
      {
        move += away / distance * (1.0f - distance / m_separationDistance);
      }
    }

    if (move.sqrMagnitude > 0.0001f)
    {
      Vector3 motion = Vector3.ClampMagnitude(move, 1.0f) * m_moveSpeed * Time.deltaTime;
      if (m_characterController != null && m_characterController.enabled)
      {
        m_characterController.Move(motion);
      }
      else
      {
        transform.position += motion;
      }
    }
  }

  private void FaceTowards(BaseEntity target, float t)
  {
    Vector3 direction = target.transform.position - transform.position;
    direction.y = 0.0f;
    if (direction.sqrMagnitude > 0.0001f)
    {
      transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), Mathf.Clamp01(t));
    }
  }
}
