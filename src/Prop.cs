/*
 * Damageable scene prop, either an objective or breakable, that switches from a living to a dead
 * child object when killed and syncs that state over Photon. Damage, when the attacker may deal
 * damage and the prop can be damaged, spawns a spark and sends Damage_RPC to all clients. GetHit
 * applies hits through ReceiveDamage. On death the collider is disabled, the visuals are refreshed
 * and an optional TriggeredAction is activated.
 */
using Roost;
using System.Collections.Generic;
using UnityEngine;
using Debug = Roost.Debug;

public class Prop : BaseEntity
{
	public enum PropTypeEnum
	{
		Objective,
		Breakable
	}

	[SerializeField]
	private GameObject m_livingGameObject;

	[SerializeField]
	private GameObject m_deadGameObject;

	[SerializeField]
	private TriggeredAction m_nextAction;

	[SerializeField]
	private Transform m_hitSpark;

	[SerializeField]
	private PropTypeEnum m_propType;

	[SerializeField]
	private AwardDefinition m_awardDefinition;

	[SerializeField]
	private Attack m_attack;

	private bool m_isLivingObjectAlive;
	private bool m_isDeadObjectAlive;
	private bool m_isColliderEnabled = true;

	public PropTypeEnum PropType
	{
		get
		{
			return m_propType;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Kill rewards run only on the locally controlled instance, and only when a player
		// character made the kill, so other clients do not repeat the award or the area damage.
		event_OnKilled += delegate (BaseEntity victim, BaseEntity attacker, List<BaseEntity> assisters, HitInfo hitInfo)
		{
			if (IsControlledLocally)
			{
                var playerCharacter = attacker as PlayerCharacter;
                if (playerCharacter != null)
                {
                    if (m_awardDefinition != null)
                    {
                        GameManager.Instance.ApplyAward(playerCharacter.Data, m_awardDefinition, true);
                    }

					if (m_attack != null)
					{
						// Uses the attack collider's radius as the blast radius and credits the
						// damage to the killing player.
						BaseCharacter.DamageTargetsInRadius(this.transform.position, m_attack.Collider.radius, playerCharacter, null, m_attack);
					}
				}
			}
		};
		UpdateLifeState();
	}

	public override bool Damage(BaseEntity attacker, Attack attack, Vector3 hitPosition, Quaternion hitRotation)
	{
		Debug.Assert(attacker != null);
		Debug.Assert(attack != null);
		Debug.Assert(attack.HitInfo != null);
		if (IsAllowedToDealDamage(attacker) && CanBeDamaged())
		{
			if (m_hitSpark != null)
			{
				// Here the spark appears at the exact hit point; GetHit skips the local player's
				// hits so that player does not see a second spark.
				Util.InstantiatePrefab<Transform>(m_hitSpark, hitPosition, this.transform.rotation);
			}

			photonView.RPC("Damage_RPC", PhotonTargets.All, attacker.photonView.viewID, attack.HitInfo.ID, false);

			return true;
		}

		return false;
	}

	protected override void GetHit(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
	{
		if (!ReceiveDamage(attacker, hitInfo))
		{
			return;
		}

		// Only breakable props that the local player destroys add to the profile's destroyed-props
		// stat.
		if (m_propType == PropTypeEnum.Breakable && attacker == GameManager.Instance.LocalPlayer)
		{
			ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Total_Props_Destroyed);
		}

		if (m_hitSpark != null && m_collider != null && attacker != GameManager.Instance.LocalPlayer)
		{
			Util.InstantiatePrefab<Transform>(m_hitSpark, m_collider.ClosestPointOnBounds(attacker.transform.position), attacker.transform.rotation);
		}
	}

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
		if (stream.isWriting)
		{
			// The write order must match the reads below: collider, then living, then dead.
			stream.SendNext(m_isColliderEnabled);
			stream.SendNext(m_isLivingObjectAlive);
			stream.SendNext(m_isDeadObjectAlive);
		}
		else
		{
			m_isColliderEnabled = (bool)stream.ReceiveNext();
			m_isLivingObjectAlive = (bool)stream.ReceiveNext();
			m_isDeadObjectAlive = (bool)stream.ReceiveNext();

			if (m_collider != null)
			{
				m_collider.enabled = m_isColliderEnabled;
			}

			if (m_livingGameObject != null)
			{
				m_livingGameObject.SetActive(m_isLivingObjectAlive);
			}

			if (m_deadGameObject != null)
			{
				m_deadGameObject.SetActive(m_isDeadObjectAlive);
			}
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();

		Debug.Assert(m_collider != null);
		m_collider.enabled = false;
		m_isColliderEnabled = false;
		UpdateLifeState();

		if (m_nextAction != null)
		{
			m_nextAction.Activate();
		}
	}

	/// <summary>
	/// IsDead drives both children. The flags are set only for children that exist, so a flag stays
	/// false when its child is missing.
	/// </summary>
	private void UpdateLifeState()
	{
		if (m_livingGameObject != null)
		{
			m_livingGameObject.SetActive(!IsDead);
			m_isLivingObjectAlive = !IsDead;
		}
		if (m_deadGameObject != null)
		{
			m_deadGameObject.SetActive(IsDead);
			m_isDeadObjectAlive = IsDead;
		}
	}
}
