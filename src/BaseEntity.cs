/*
 * Base for networked game entities built on Photon. It registers each entity with GameManager on
 * Start and removes it on OnDestroy. Copies the local client does not control ease toward the
 * position and rotation that the owner streams through OnPhotonSerializeView. Damage runs Hit →
 * Damage, which spawns a hit spark locally and sends Damage_RPC to all clients; that leads to
 * GetHit and ReceiveDamage. The owning client applies the damage to CharacterStats and tracks
 * damage per attacker. On a killing blow it broadcasts Die with the chosen assisters, which sets
 * the dead flag through OnDeath and raises the kill events.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Roost;
using Debug = Roost.Debug;

public class BaseEntity : Photon.MonoBehaviour
{
  /// <summary>
  /// In this class only Invincible blocks damage, through CanBeDamaged. For a GrimmCharacter,
  /// Immune scales damage in ReceiveDamage. Vulnerable and Guarded get no special handling here.
  /// </summary>
  public enum HitState
  {
    Vulnerable,
    Guarded,
    Immune,
    Invincible,
  }
  private const HitState kDefaultHitState = HitState.Vulnerable;
  /// <summary>
  /// Starts at the enum's first value, Vulnerable, until SetCurrentHitState changes it.
  /// RevertToDefaultHitState uses the definition's DefaultHitState, not kDefaultHitState.
  /// </summary>
  private HitState m_hitState;

  // Statline.
  protected CharacterStats m_statsScript;

  protected Collider m_collider;

  // Temporary band-aid to handle vanishing enemies
  private int m_originalLayer;

  /// <summary>
  /// Set only by OnDeath, which Die triggers through SendMessage. CanBeDamaged and the collider-hit
  /// handler rely on it.
  /// </summary>
  protected bool m_isDead;

  // Settings for what kind of enemy I am.
  private EntityDefinition m_entityDefinition;

  // Idk man this name is garbage.
  [SerializeField]
  private float m_baseAggro;

  // Network syncing.
  private Vector3 m_correctPosition = Vector3.zero;
  /// <summary>
  /// Latest pose received from the owner. Start seeds it with the spawn pose, so remote copies
  /// don't drift toward the origin before the first packet arrives.
  /// </summary>
  private Quaternion m_correctRotation = Quaternion.identity;
  private Timer m_teleportFudgeTimer; // We sometimes get weird interruptions after teleporting. This masks those for a second.
  /// <summary>
  /// Makes the first received packet snap the transform instead of easing, so a remote copy doesn't
  /// visibly slide from its spawn point.
  /// </summary>
  private bool m_hasReceivedDataFromPhoton;
  /// <summary>
  /// Health actually lost, summed per attacker. It is filled only on the owning client and read on
  /// a killing blow to pick assisters.
  /// </summary>
  private Dictionary<BaseEntity, float> m_damageReceivedPerEntity = new Dictionary<BaseEntity, float>();

  public delegate void DamageEventDelegate(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo);
  public delegate void KilledEventDelegate(BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo);
  public delegate void CameraActionDelegate();
  public delegate void HitStateChangedDelegate(HitState oldHitState, HitState newHitState);

  public event DamageEventDelegate event_OnHit;
  public event DamageEventDelegate event_OnDamageReceived;
  public event KilledEventDelegate event_OnKilled;
  public event CameraActionDelegate event_OnJarringCameraAction;
  public event HitStateChangedDelegate event_OnHitStateChanged;

  public HitState CurrentHitState { get { return m_hitState; } }
  public CharacterStats Stats { get { return m_statsScript; } }
  public int OriginalLayer { get { return m_originalLayer; } }
  public PhotonView PhotonView { get { return photonView; } }
	/// <summary>
	/// True on the client that owns this PhotonView. Subclasses may override it.
	/// </summary>
	public virtual bool IsControlledLocally { get { return photonView.isMine; } }
  public bool IsDead { get { return m_isDead; } }

  public bool IsAlive { get { return !IsDead; } }

  public Vector3 Center()
  {
    Debug.Assert(m_collider != null);
    return m_collider.bounds.center;
  }

  /// <summary>
  /// A capsule collider reports its own radius. Any other collider uses half the diagonal of its
  /// bounding box; for example, a 2×2×2 box has extents (1,1,1) and gives about 1.73.
  /// </summary>
  public virtual float Radius
  {
    get
    {
      CapsuleCollider capsule = m_collider as CapsuleCollider;
      if (capsule != null)
      {
        return capsule.radius;
      }
      return m_collider.bounds.extents.magnitude;
    }
  }

  public EntityDefinition Definition { get { return m_entityDefinition; } }

  public float Aggro { get { return m_baseAggro; } }

  /// <summary>
  /// Meant to be called once. The asserts flag both a second call and a null definition.
  /// </summary>
  public virtual void Initialize(EntityDefinition entityDefinition)
  {
    Debug.Assert(m_entityDefinition == null);
    Debug.Assert(entityDefinition != null);
    m_entityDefinition = entityDefinition;
  }

  /// <summary>
  /// Caches the required CharacterStats and Collider from the same object. It also records the
  /// layer before anything else can change it.
  /// </summary>
  protected virtual void Awake()
  {
    m_statsScript = GetComponent<CharacterStats>();
    Debug.Assert(m_statsScript != null);
    m_collider = GetComponent<Collider>();
    Debug.Assert(m_collider != null);
    m_originalLayer = gameObject.layer;
  }

  protected virtual void Start()
  {
    GameManager.Instance.Entities.Add(this);
    m_correctPosition = transform.position;
    m_correctRotation = transform.rotation;
  }

  /// <summary>
  /// Only copies not controlled locally ease toward the received pose, and only while no
  /// post-teleport timer is running. A factor of 5·deltaTime at 60 fps closes about 8% of the
  /// remaining gap each frame.
  /// </summary>
  protected virtual void Update()
  {
    if (!IsControlledLocally)
    {
      if (m_teleportFudgeTimer == null || m_teleportFudgeTimer.HasElapsed)
      {
        if (ShouldUpdatePosition())
        {
          transform.position = Vector3.Lerp(transform.position, m_correctPosition, 5.0f * Time.deltaTime);
          transform.rotation = Quaternion.Lerp(transform.rotation, m_correctRotation, 5.0f * Time.deltaTime);
        }
      }
    }
  }

	/// <summary>
	/// Unity calls this when a CharacterController on this object moves into a collider. A living
	/// entity takes damage from any DamageVolume it touches.
	/// </summary>
	protected virtual void OnControllerColliderHit(ControllerColliderHit hit)
	{
    if (!IsDead && hit.gameObject != null)
    {
      DamageVolume damageVolume = hit.gameObject.GetComponent<DamageVolume>();
      if (damageVolume != null)
      {
        damageVolume.DamageEntity(this);
      }
    }
	}

  /// <summary>
  /// The event fires only when the state actually changes, and listeners receive the old and new
  /// values.
  /// </summary>
  protected void SetCurrentHitState(HitState newHitState)
  {
    if (newHitState != m_hitState)
    {
      HitState oldHitState = m_hitState;
      m_hitState = newHitState;
      if (event_OnHitStateChanged != null)
      {
        event_OnHitStateChanged(oldHitState, m_hitState);
      }
    }
  }

  /// <summary>
  /// Requires Initialize to have run first, because Definition must be set.
  /// </summary>
  protected void RevertToDefaultHitState()
  {
    SetCurrentHitState(Definition.DefaultHitState);
  }

  /// <summary>
  /// The base version always uses the attack's own HitInfo and never causes a team attack.
  /// Subclasses override this to pick a different response.
  /// </summary>
  public virtual HitInfo GetAppropriateHitInfo(BaseEntity attacker, Attack attack, out bool causeTeamAttack)
  {
    Debug.Assert(attack != null);
    Debug.Assert(attack.HitInfo != null);
    causeTeamAttack = false;
    return attack.HitInfo;
  }

  // generically useful helper function used by children.
  public virtual float GetTeamAttackProbabilityMultiplier(Attack attack)
  {
    return 0.0f;
  }

  public virtual bool IsHostileTowards(BaseEntity baseEntity)
  {
    return false;
  }

  public bool CanBeDamaged()
  {
    // Checking isdead is necessary for the case where we have multi-attack victims, because
    // subsequent calls might come in from other attackers when the first attacker kills the being.
    return !IsDead && m_hitState != HitState.Invincible;
  }

  /// <summary>
  /// By default, only this entity's main collider can take hits. Overrides can accept other
  /// colliders.
  /// </summary>
  public virtual bool ColliderIsDamagable(Collider hitCollider)
  {
    return (hitCollider != null && hitCollider == m_collider);
  }

  /// <summary>
  /// Hostility is judged from the attacker's side. The base IsHostileTowards returns false, so an
  /// attacker that doesn't override it never damages anything through Hit.
  /// </summary>
  public virtual bool Hit(BaseEntity attacker, Attack attack, Collider hitCollider, Vector3 hitPosition, Quaternion hitRotation)
  {
    Debug.Assert(attacker != null);
    if (attacker.IsHostileTowards(this) && ColliderIsDamagable(hitCollider))
    {
      return Damage(attacker, attack, hitPosition, hitRotation);
    }
    return false;
  }

  public virtual bool Damage(BaseEntity attacker, Attack attack)
  {
    Debug.Assert(attacker != null);
    Debug.Assert(m_collider != null);

    // Uses the point on this entity's bounds closest to the attacker's center as the hit position,
    // and the attacker's rotation as the hit rotation.
    return Damage(attacker, attack, m_collider.ClosestPointOnBounds(attacker.Center()), attacker.transform.rotation);
  }

  public virtual bool Damage(BaseEntity attacker, Attack attack, Vector3 hitPosition, Quaternion hitRotation)
  {
    Debug.Assert(attacker != null);
    Debug.Assert(attack != null);

    // IsAllowedToDealDamage limits which clients start damage. CanBeDamaged rejects dead or
    // Invincible targets before any effect or RPC is sent.
    if (attacker != null && IsAllowedToDealDamage(attacker) && CanBeDamaged())
    {
      bool causeTeamAttack = false;
      HitInfo hitInfo = GetAppropriateHitInfo(attacker, attack, out causeTeamAttack);
      Debug.Assert(hitInfo != null);

      // Attack results won't be the same on all clients, due to differences in priority for spawned effects. Spawn effects
      // locally before passing information to remote clients.
      if (hitInfo.hitSpark != null)
      {
        Util.InstantiatePrefab(hitInfo.hitSpark, hitPosition, hitRotation, null);
      }
      // Sends only view IDs and the HitInfo string ID. Receivers look these up again.
      // PhotonTargets.All includes the sender, so the damage also runs locally through the RPC.
      photonView.RPC("Damage_RPC", PhotonTargets.All, attacker.photonView.viewID, hitInfo.ID, causeTeamAttack);
      return true;
    }
    return false;
  }

  [PunRPC]
  public virtual void Damage_RPC(int attackerViewID, string hitInfoID, bool causeTeamAttack)
  {
    HitInfo hitInfo = GameManager.Instance.GameplayDatabase.HitInfo.Find(hitInfoID);
    if (hitInfo == null)
    {
      UnityEngine.Debug.LogError(string.Format("Couldn't find hitInfoID {0} in HitInfoDatabase.", hitInfoID));
      return;
    }
    PhotonView attackerView = PhotonView.Find(attackerViewID);
    if (attackerView == null)
    {
      return;
    }
    BaseEntity attacker = attackerView.GetComponent<BaseEntity>();
    if (attacker == null)
    {
      return;
    }
    GetHit(attacker, hitInfo, causeTeamAttack);
  }

  protected virtual void GetHit(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
  {
    ReceiveDamage(attacker, hitInfo);
  }

  /// <summary>
  /// A client may start damage when the attacker or the victim is its local player, when it owns
  /// both entities, or for self-damage.
  /// </summary>
  protected bool IsAllowedToDealDamage(BaseEntity attacker)
  {
    return attacker == GameManager.Instance.LocalPlayer || this == GameManager.Instance.LocalPlayer ||
      (photonView.isMine && attacker.photonView.isMine) || attacker == this;
  }

  /// <summary>
  /// Runs on every client that gets the RPC. Listener events and damage adjustments happen
  /// everywhere, but only the owner changes health and decides the kill.
  /// </summary>
  protected bool ReceiveDamage(BaseEntity attacker, HitInfo hitInfo)
  {
    Debug.Assert(attacker != null);

    // Apply Damage Modifiers
    int HitInfoDamageCalc = (int)hitInfo.baseDamage;

    if (GlobalSettings.OneHitKillMode && GameManager.Instance.LocalPlayer == attacker)
    {
      HitInfoDamageCalc = 1000000;
    }

    // Don't notify listeners for zero amounts of damage; could be used to identify the killer otherwise.
    //
    if (HitInfoDamageCalc > 0)
    {
      // OnHit is raised on the attacker's event and OnDamageReceived on this entity's event. Both
      // fire before the Grimm adjustments below, so listeners see the HitInfo rather than the
      // adjusted amount.
      if (attacker.event_OnHit != null)
      {
        attacker.event_OnHit(this, attacker, hitInfo);
      }
      if (event_OnDamageReceived != null)
      {
        event_OnDamageReceived(this, attacker, hitInfo);
      }

      GrimmCharacter grimmChar = this as GrimmCharacter;
      if (grimmChar != null)
      {
        if (grimmChar.CurrentHitState == HitState.Immune)
        {
          // Example: with a multiplier of 0.5, 40 damage becomes 20.
          HitInfoDamageCalc = Mathf.RoundToInt(grimmChar.EnemyDefinition.ImmuneDamageMultiplier * HitInfoDamageCalc);
        }
        // Caps damage from anyone except the team-attack finisher at current health minus 5, never
        // below 0. Health 12.7 floors to 12, giving a cap of 7; health 3 gives a cap of 0.
        if (grimmChar.IsBeingTeamAttacked && attacker.photonView.viewID != grimmChar.GetTeamAttackFinishPlayerPhotonViewID())
        {
          // Allow a max 5 damage if there's team attack but the attacker who hits is not closer to the grimmchild.
          HitInfoDamageCalc = Mathf.Min(HitInfoDamageCalc, Mathf.Max(0, Mathf.FloorToInt(m_statsScript.CurrentHealth) - 5));
        }
      }
    }

    // Observed by the enemy who dies, or is the killing blow.
    if (photonView.isMine)
    {
      // Records the health actually lost rather than the requested amount, so only real damage
      // counts toward assists.
      float prevHealth = m_statsScript.CurrentHealth;
      bool isKillingBlow = m_statsScript.CalculateDamage(HitInfoDamageCalc, hitInfo);
      float damageDone = prevHealth - m_statsScript.CurrentHealth;
      if (damageDone > 0)
      {
        if (!m_damageReceivedPerEntity.ContainsKey(attacker))
        {
          m_damageReceivedPerEntity[attacker] = 0;
        }
        m_damageReceivedPerEntity[attacker] += damageDone;
      }

      if (isKillingBlow)
      {
        // Starts from the killer's own damage. Players who dealt at least that much become
        // assisters, but only those tied at the highest such amount are kept. Example: killer 30,
        // player A 20, player B 40, player C 40 gives B and C. A larger amount from a non-player
        // clears the list without raising the bar.
        float specialAttackerDamage = 0.0f;
        m_damageReceivedPerEntity.TryGetValue(attacker, out specialAttackerDamage);

        List<BaseEntity> assisters = new List<BaseEntity>();
        foreach (KeyValuePair<BaseEntity, float> pair in m_damageReceivedPerEntity)
        {
          if (pair.Key == attacker)
          {
            continue;
          }
          if (pair.Value < specialAttackerDamage)
          {
            continue;
          }
          if (pair.Value > specialAttackerDamage)
          {
            assisters.Clear();
          }

          // Hack for general player priority.
          if (pair.Key != null && pair.Key is PlayerCharacter)
          {
            specialAttackerDamage = pair.Value;
            assisters.Add(pair.Key);
          }
        }

        // Broadcasts the kill by view IDs so every client, including this one, runs Die.
        photonView.RPC("Die", PhotonTargets.All, attacker.photonView.viewID, assisters.Select(assistor => assistor.photonView.viewID).ToArray(), hitInfo.ID);
      }
    }
    return HitInfoDamageCalc > 0;
  }

  [PunRPC]
  public void Die(int attackerViewID, int[] assistorViewIDs, string hitInfoID)
  {
    if (IsDead)
    {
      return;
    }
    gameObject.SendMessage("OnDeath", SendMessageOptions.DontRequireReceiver);

    PhotonView attackerView = PhotonView.Find(attackerViewID);
    BaseEntity attacker = attackerView != null ? attackerView.GetComponent<BaseEntity>() : null;

    List<BaseEntity> assisters = new List<BaseEntity>();
    if (assistorViewIDs != null)
    {
      for (int i = 0; i < assistorViewIDs.Length; ++i)
      {
        PhotonView assistorView = PhotonView.Find(assistorViewIDs[i]);
        BaseEntity assister = assistorView != null ? assistorView.GetComponent<BaseEntity>() : null;
        if (assister != null)
        {
          assisters.Add(assister);
        }
      }
    }

    HitInfo hitInfo = GameManager.Instance.GameplayDatabase.HitInfo.Find(hitInfoID);

    if (event_OnKilled != null)
    {
      event_OnKilled(this, attacker, assisters, hitInfo);
    }
    GameManager.Instance.EntityKilled(this, attacker, assisters, hitInfo);
  }

  protected virtual void OnDeath()
  {
    m_isDead = true;
  }

  protected virtual void OnDestroy()
  {
    GameManager.Instance.Entities.Remove(this);
  }

  // Multiplayer safe.
  public void Teleport(Transform teleportTransform, bool shouldFadeCamera)
  {
    Debug.Assert(teleportTransform != null);
    Debug.Assert(ConnectionManager.Instance.IsServer || IsControlledLocally);
    photonView.RPC("Teleport_RPC", PhotonTargets.All, teleportTransform.position, teleportTransform.rotation, shouldFadeCamera);
  }

  [PunRPC]
  public void Teleport_RPC(Vector3 teleportPosition, Quaternion teleportRotation, bool shouldFadeCamera)
  {
    transform.position = teleportPosition;
    transform.rotation = teleportRotation;
    // The stored pose is now stale, so easing is paused for one second. Otherwise remote copies
    // would be pulled back toward the old location until fresh data arrived.
    m_teleportFudgeTimer = new Timer(1.0f);
    if (IsControlledLocally && shouldFadeCamera)
    {
      // Only the controlling client's screen fades, snapping fully opaque and then fading clear
      // over 0.5 s.
      UIManager.Instance.SetCurtainAlpha(1f);
      UIManager.Instance.FadeCurtainAlpha(0, 0.5f);
    }
  }

  // Scene objects must have the PhotonView attached.
  public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
    // Reads must mirror writes in the same order, position then rotation, or the casts below get
    // the wrong types.
    if (stream.isWriting)
    {
      // Pack and transmit.
      stream.SendNext(transform.position);
      stream.SendNext(transform.rotation);
    }
    else
    {
      m_correctPosition = (Vector3)stream.ReceiveNext();
      m_correctRotation = (Quaternion)stream.ReceiveNext();
      if (!m_hasReceivedDataFromPhoton)
      {
        transform.position = m_correctPosition;
        transform.rotation = m_correctRotation;
        m_hasReceivedDataFromPhoton = true;
      }
    }
  }

  public void NotifyCamera()
  {
    if (event_OnJarringCameraAction != null)
    {
      event_OnJarringCameraAction();
    }
  }

  /// <summary>
  /// Hook that lets subclasses stop remote easing, for example while something else drives the
  /// transform.
  /// </summary>
  protected virtual bool ShouldUpdatePosition()
  {
    return true;
  }
}
