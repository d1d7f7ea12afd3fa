/// <summary>
/// Implements one playable character's abilities as coroutines that each take an AbilityData and an
/// optional target. Each coroutine sets timing with WaitForSeconds and, at those points, crossfades
/// animations, sets pushes, spawns swipe and dust effects, and applies damage through CheckHit,
/// Damage or DamageTargetsInRadius. Nested steps such as charging, warping and team-attack clone
/// hits run on m_abilityCoroutineKeeper and are awaited with yield return. Follow-up damage from
/// spawned shadow clones runs on this component's own coroutines and is not awaited, so it outlives
/// the ability that spawned it. Several abilities write m_gravity and m_gravitySpeed or the hit
/// state, and these values stay in effect after the coroutine finishes.
/// </summary>
public class Blake : PlayerCharacter
{
	#region Team Attack Clones
	/// <summary>
	/// Serializable, so each entry can be edited in the inspector array below. Each entry holds the
	/// clip that both the character and the spawned clone play, the clone prefab, and the Euler
	/// angles of the swipe spawned for that hit.
	/// </summary>
	[System.Serializable]
	public class TeamAttackShadowClone
	{
		public UnityEngine.AnimationClip AnimationClip = null;
		public UnityEngine.Transform ClonePrefab = null;
		public UnityEngine.Vector3 SwipeEulerAngles = UnityEngine.Vector3.zero;
	}

	/// <summary>
	/// TeamAttack uses entries 0 through PrimaryProjectileCount-2 for its repeated hits and the
	/// last entry for the finishing hit. With a count of 3 and a length of 3, entries 0 and 1 serve
	/// the loop and entry 2 the finisher. The default is an empty array, so it must be filled
	/// before a finisher runs, or index Length-1 becomes -1.
	/// </summary>
	[UnityEngine.SerializeField]
	[UnityEngine.HeaderAttribute("Team Attack Clones")]
	private TeamAttackShadowClone[] m_teamAttackShadowClones = new TeamAttackShadowClone[0];
	#endregion

	#region Dodge
	/// <summary>
	/// Ground dodge. The crossfade starts first, and the dust and forward push of 50 follow 0.05 s
	/// later. Like most pushes in this class, it passes float.MaxValue as the push's third
	/// argument.
	/// </summary>
	private System.Collections.IEnumerator DodgeLand(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);

		SetDodge(0.7f);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

		yield return new UnityEngine.WaitForSeconds(0.05f);

		FXManager.Instance.DashDust(transform, 1f);

		Push(PushState.Forward, 50f, float.MaxValue);
		ScalePush(50f, 5f, 0.15f);
	}

	/// <summary>
	/// Air dodge. Every step runs on the first iteration because the only yield is yield break,
	/// which ends the iterator without pausing. The gravity values set here stay in effect after
	/// the coroutine ends, until another ability or other code changes them.
	/// </summary>
	private System.Collections.IEnumerator DodgeAir(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);

		SetDodge(0.5f);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

		Push(PushState.Forward, 30f, float.MaxValue);
		ScalePush(30f, 5f, 0.4f);
		m_gravitySpeed = 0.5f;
		m_gravity = 15f;
		yield break;
	}
	#endregion

	#region Light
	/// <summary>
	/// The push of 7 is raised to 30 after 0.05 s. The swipe and hit land at 0.15 s from the start,
	/// preceded by a push of -5.
	/// </summary>
	private System.Collections.IEnumerator LightDodgeAttack(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
		Push(PushState.Forward, 7f, float.MaxValue);
		FXManager.Instance.LandDust(transform);

		yield return new UnityEngine.WaitForSeconds(0.05f);
		Push(PushState.Forward, 30f, float.MaxValue);

		FXManager.Instance.DashDust(transform, 1f);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		// SwipeEffects is indexed 0 to 2 across this class (LightComboAir_03 and _04 use index 2),
		// so it needs at least three entries.
		CreateSwipe(m_baseEffects.SwipeEffects[1],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(0f, 270f, 165f)
		);
		Push(PushState.Forward, -5f, float.MaxValue);
		CheckHit(abilityData.PrimaryAttack);
	}

	/// <summary>
	/// First ground combo step. It crossfades over 0.15 s, applies one hit 0.1 s in, and then sets
	/// a push of -3.
	/// </summary>
	private System.Collections.IEnumerator LightCombo_00(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);

		Push(PushState.Forward, 30f, float.MaxValue);
		FXManager.Instance.DashDust(transform, 1f);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.4f),
			UnityEngine.Quaternion.Euler(0f, 100f, -10f)
		);
		CheckHit(abilityData.PrimaryAttack);
		Push(PushState.Forward, -3f, float.MaxValue);
	}

	/// <summary>
	/// The hit lands 0.1 s in and is followed by a lunge of 25, which drops to 5 after another 0.1
	/// s.
	/// </summary>
	private System.Collections.IEnumerator LightCombo_01(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
		Push(PushState.Forward, 3f, float.MaxValue);
		FXManager.Instance.DashDust(transform, 1f);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f), 
			UnityEngine.Quaternion.Euler(0f, 345f, 170f)
		);
		CheckHit(abilityData.PrimaryAttack);
		Push(PushState.Forward, 25f, float.MaxValue);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		Push(PushState.Forward, 5f, float.MaxValue);
	}

	/// <summary>
	/// Three hits 0.07 s apart, at 0.1 s, 0.17 s and 0.24 s. They share one swipe rotation but rise
	/// to 0.2, 0.5 and 0.7 above the body centre. CheckHit receives the same PrimaryAttack each
	/// time, so that attack is applied three times.
	/// </summary>
	private System.Collections.IEnumerator LightCombo_02(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
		Push(PushState.Forward, 3f, float.MaxValue);
		FXManager.Instance.DashDust(transform, 1f);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		CreateSwipe(m_baseEffects.SwipeEffects[1],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.2f),
			UnityEngine.Quaternion.Euler(355f, 285f, 0f)
		);
		CheckHit(abilityData.PrimaryAttack);
		Push(PushState.Forward, 15f, float.MaxValue);
		FXManager.Instance.LandDust(transform);

		yield return new UnityEngine.WaitForSeconds(0.07f);

		CreateSwipe(m_baseEffects.SwipeEffects[1],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(355f, 285f, 0f)
		);
		CheckHit(abilityData.PrimaryAttack);
		FXManager.Instance.LandDust(transform);

		yield return new UnityEngine.WaitForSeconds(0.07f);

		CreateSwipe(m_baseEffects.SwipeEffects[1], 
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.7f), 
			UnityEngine.Quaternion.Euler(355f, 285f, 0f)
		);
		CheckHit(abilityData.PrimaryAttack);
		Push(PushState.Forward, 5f, float.MaxValue);
		FXManager.Instance.LandDust(transform);
	}

	/// <summary>
	/// Finishing ground step. It uses the air crossfade and, 0.1 s in, raises m_gravity to 20
	/// before two crossed swipes at the same point. Both swipes share a single CheckHit.
	/// </summary>
	private System.Collections.IEnumerator LightCombo_03(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.100f);
		Push(PushState.Forward, 15f, float.MaxValue);
		FXManager.Instance.LandDust(transform);
		FXManager.Instance.DashDust(transform, 1f);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		// Set before the swipes and never restored here, so it persists after the combo.
		m_gravity = 20f;
		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(60f, 60f, 330f)
		);
		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(70f, 315f, 230f)
		);
		CheckHit(abilityData.PrimaryAttack);
		Push(PushState.Forward, -5f, float.MaxValue);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		Push(PushState.Forward, 5f, float.MaxValue);
	}

	/// <summary>
	/// Air combo step. Gravity 17 and gravity speed 0.1 are set before the animation starts, and
	/// the hit comes 0.13 s later. Steps _01, _03 and _04 share these values and this timing and
	/// differ only in swipe rotation and effect index.
	/// </summary>
	private System.Collections.IEnumerator LightComboAir_00(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		m_gravity = 17f;
		m_gravitySpeed = 0.1f;

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
		FXManager.Instance.DashDust(transform, 1f);
		Push(PushState.Forward, 15f, float.MaxValue);

		yield return new UnityEngine.WaitForSeconds(0.13f);

		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(10f, 355f, 330f)
		);
		Push(PushState.Forward, 5f, float.MaxValue);
		CheckHit(abilityData.PrimaryAttack);
	}

	/// <summary>
	/// Same as LightComboAir_00 except for the swipe rotation.
	/// </summary>
	private System.Collections.IEnumerator LightComboAir_01(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		m_gravity = 17f;
		m_gravitySpeed = 0.1f;

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
		FXManager.Instance.DashDust(transform, 1f);
		Push(PushState.Forward, 15f, float.MaxValue);

		yield return new UnityEngine.WaitForSeconds(0.13f);

		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(15f, 20f, 165f)
		);
		Push(PushState.Forward, 5f, float.MaxValue);
		CheckHit(abilityData.PrimaryAttack);
	}

	/// <summary>
	/// Differs from the other air steps: it uses gravity 20, a 0.1 s windup and a trailing push
	/// that falls from 15 to 5 after another 0.1 s.
	/// </summary>
	private System.Collections.IEnumerator LightComboAir_02(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		m_gravity = 20f;
		m_gravitySpeed = 0.1f;

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
		Push(PushState.Forward, 5f, float.MaxValue);
		FXManager.Instance.DashDust(transform, 1f);		

		yield return new UnityEngine.WaitForSeconds(0.100f);

		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(75f, 50f, 330f)
		);
		Push(PushState.Forward, 15f, float.MaxValue);
		CheckHit(abilityData.PrimaryAttack);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		Push(PushState.Forward, 5f, float.MaxValue);
	}

	/// <summary>
	/// Same timing as LightComboAir_00, but it uses the third swipe effect.
	/// </summary>
	private System.Collections.IEnumerator LightComboAir_03(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		m_gravity = 17f;
		m_gravitySpeed = 0.1f;

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
		FXManager.Instance.DashDust(transform, 1f);
		Push(PushState.Forward, 15f, float.MaxValue);
		yield return new UnityEngine.WaitForSeconds(0.13f);

		CreateSwipe(m_baseEffects.SwipeEffects[2],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(15f, 20f, -20f)
		);
		Push(PushState.Forward, 5f, float.MaxValue);
		CheckHit(abilityData.PrimaryAttack);
	}

	/// <summary>
	/// Same as LightComboAir_03 except for the swipe rotation.
	/// </summary>
	private System.Collections.IEnumerator LightComboAir_04(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		m_gravity = 17f;
		m_gravitySpeed = 0.1f;

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
		FXManager.Instance.DashDust(transform, 1f);
		Push(PushState.Forward, 15f, float.MaxValue);
		yield return new UnityEngine.WaitForSeconds(0.13f);

		CreateSwipe(m_baseEffects.SwipeEffects[2],
			GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
			UnityEngine.Quaternion.Euler(0f, 0f, 90f)
		);
		Push(PushState.Forward, 5f, float.MaxValue);
		CheckHit(abilityData.PrimaryAttack);
	}
	#endregion

	#region Heavy
	/// <summary>
	/// Charged heavy attack. The windup animation, voice line and looping charge sound start first,
	/// then the coroutine waits on ChargeAbility, driven by the Heavy input and the full and max
	/// charge times. Once charging returns, the charge particles and loop sound are ended and
	/// m_abilityFullyCharged picks the branch: a lunge with a double heavy swipe, or a short push
	/// with a projected effect and SecondaryAttack.
	/// </summary>
	private System.Collections.IEnumerator Heavy(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.WindupAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.SecondaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);
		Roost.Debug.Assert(abilityData.SecondaryAttack != null);
		Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		Roost.Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		Roost.Debug.Assert(abilityData.LoopSoundEffect != null);
		Roost.Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);
		Roost.Debug.Assert(abilityData.LoopEndSoundEffect != null);
		Roost.Debug.Assert(abilityData.PrimarySoundEffect != null);

		StopAndCrossFadeAnimation(abilityData.WindupAnimation);

		// Stays null until the ChargeAbility callback runs. The lambda captures this local, so an
		// assignment made inside it is visible after the yield. If the callback never runs, the
		// variable stays null, which the later null check allows for.
		UnityEngine.ParticleSystem chargeEffect = null;

		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		// The audio instance is parented to this transform and registered with AddAbilityEffect.
		// It is destroyed by hand after charging ends.
		UnityEngine.AudioSource chargingAudioSource = SoundEffect.Create3DAudioInstance(abilityData.LoopSoundEffect, transform.position, transform);		
		AddAbilityEffect(chargingAudioSource);

		// The heavy coroutine is suspended here until ChargeAbility, run on the keeper, completes.
		yield return m_abilityCoroutineKeeper.StartCoroutine(ChargeAbility(
			ApplicationManager.Instance.PlayerInput.Heavy, 
			abilityData.FullChargeTimeSeconds, 
			abilityData.MaxChargeTimeSeconds, 
			() =>
			{
				// Spawned under the root bone so the particles move with the body. The
				// ParticleSystem is taken from the spawned transform, and the assert expects the
				// prefab to carry one at its root.
				chargeEffect = Roost.Util.InstantiatePrefab<UnityEngine.Transform>(
					abilityData.PrimaryEffect, 
					m_characterFX.BodyParts.root.position,
					transform.rotation,
					m_characterFX.BodyParts.root
				).GetComponent<UnityEngine.ParticleSystem>();

				Roost.Debug.Assert(chargeEffect != null);
				AddAbilityEffect(chargeEffect.gameObject);
			}
		));

		// Set when charging ends and not reset anywhere in this method.
		m_followLock = true;

		if (chargeEffect != null)
		{
			// Stop, rather than Destroy, ends emission but leaves the object registered through
			// AddAbilityEffect.
			chargeEffect.Stop();
		}

		if (chargingAudioSource != null)
		{
			// Destroys the audio source's whole GameObject, not only the component.
			Destroy(chargingAudioSource.gameObject);
		}

		FXManager.Instance.DashDust(transform, 1f);

		if (m_abilityFullyCharged)
		{
			// target is passed by ref, so ReorientPlayer may replace it. The new rotation is
			// applied before the lunge and swipes, so they use the new facing.
			transform.rotation = ReorientPlayer(abilityData, ref target);

			m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
			// Unlike the charging loop, this end sound is not registered with AddAbilityEffect.
			SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);

			StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);
			Push(PushState.Forward, 50f, float.MaxValue);
			ScalePush(50f, 1f, 0.3f);

			yield return new UnityEngine.WaitForSeconds(0.100f);

			CreateSwipe(m_baseEffects.HeavySwipeEffect, 
				GetBodyPoint(BaseCharacter.BodyPoint.Center), 
				UnityEngine.Quaternion.Euler(0f, 30f, 190f)
			);
			CreateSwipe(m_baseEffects.HeavySwipeEffect,
				GetBodyPoint(BaseCharacter.BodyPoint.Center),
				UnityEngine.Quaternion.Euler(0f, 330f, 350f)
			);
			CheckHit(abilityData.PrimaryAttack);

			yield return new UnityEngine.WaitForSeconds(0.150f);
		}
		else
		{
			// Uncharged branch. The effect spawns 3.5 units ahead of the body centre with no
			// parent, so it stays in place while the character moves.
			Roost.Util.InstantiatePrefab<UnityEngine.Transform>(abilityData.SecondaryEffect,
				GetBodyPoint(BaseCharacter.BodyPoint.Center) + (transform.forward * 3.5f),
				transform.rotation,
				null
			);
			// The only push in this class with a finite third argument (0.1) instead of
			// float.MaxValue.
			Push(PushState.Forward, 30f, 0.1f);
			m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
			StopAndCrossFadeAnimation(abilityData.SecondaryAnimation);
			// Set after the crossfade, so the secondary clip plays from 0.5 s in
			// (AnimationState.time is in seconds) instead of from its start.
			m_animation[abilityData.SecondaryAnimation.name].time = 0.5f;

			yield return new UnityEngine.WaitForSeconds(0.050f);

			CheckHit(abilityData.SecondaryAttack);
			SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
		}
	}

	/// <summary>
	/// Heavy opener. It steps back with -2.5 and spawns a mirrored shadow clone that plays the same
	/// clip. After 0.2 s it sets a lunge of 100, and after another 0.1 s it spawns two swipes,
	/// applies the hit and shakes the camera, 0.3 s in total.
	/// </summary>
	private System.Collections.IEnumerator HeavyCombo_00(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);
		Roost.Debug.Assert(abilityData.PrimaryEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.050f);

		FXManager.Instance.LandDust(transform);

		Push(PushState.Forward, -2.5f, float.MaxValue);
		ScalePush(-2.5f, 0f, 0.3f);

		UnityEngine.Transform clone = CreateShadowClone(abilityData.PrimaryEffect, abilityData.PrimaryAnimation);
		// SetParent keeps the clone's world pose by default. Because the clone was spawned at the
		// character's position and rotation, it starts aligned and then moves with the character.
		clone.SetParent(transform);
		// Negating only the x scale mirrors the clone sideways and keeps its height and depth.
		clone.localScale = new UnityEngine.Vector3(-clone.localScale.x, clone.localScale.y, clone.localScale.z);

		yield return new UnityEngine.WaitForSeconds(0.200f);

		Push(PushState.Forward, 100f, float.MaxValue);
		ScalePush(100f, 0f, 0.075f);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		FXManager.Instance.InverseDashDust(transform, 1f);

		// Computed once, so both crossed swipes share the point 0.3 below the body centre.
		UnityEngine.Vector3 swipePoint = GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * -0.3f);
		CreateSwipe(m_baseEffects.HeavySwipeEffect, swipePoint, UnityEngine.Quaternion.Euler(356f, 35f, 14f));
		CreateSwipe(m_baseEffects.HeavySwipeEffect, swipePoint, UnityEngine.Quaternion.Euler(4f, 325f, 166f));

		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		
		FXManager.Instance.LandDust(transform);
		CheckHit(abilityData.PrimaryAttack);
		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
	}

	/// <summary>
	/// Two heavy hits 0.2 s apart. The first faces forward, with a swipe and effect ahead and a
	/// push of 20. The second swipes at yaw 225, spawns the effect again and pushes -20. Each hit
	/// shakes the camera.
	/// </summary>
	private System.Collections.IEnumerator HeavyCombo_01(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);
		Roost.Debug.Assert(abilityData.PrimaryEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

		yield return new UnityEngine.WaitForSeconds(0.1f);

		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		// Reorientation happens after the 0.1 s wait, so the effect, swipe and hit that follow use
		// the new facing.
		transform.rotation = ReorientPlayer(abilityData, ref target);

		FXManager.Instance.DashDust(transform, 1f);
		// Spawned 3 units ahead of the body centre with no parent. The second spawn below reads
		// transform.forward again at that moment.
		Roost.Util.InstantiatePrefab<UnityEngine.Transform>(abilityData.PrimaryEffect, GetBodyPoint(BaseCharacter.BodyPoint.Center) + (transform.forward * 3f), transform.rotation, null);

		CreateSwipe(m_baseEffects.HeavySwipeEffect, 
			GetBodyPoint(BaseCharacter.BodyPoint.Front) + (transform.forward * 1f),
			UnityEngine.Quaternion.Euler(0f, 25f, 0f)
		);
		CheckHit(abilityData.PrimaryAttack);
		Push(PushState.Forward, 20f, float.MaxValue);
		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

		yield return new UnityEngine.WaitForSeconds(0.2f);

		m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);

		FXManager.Instance.InverseDashDust(transform, 1f);
		CreateSwipe(m_baseEffects.HeavySwipeEffect, 
			GetBodyPoint(BaseCharacter.BodyPoint.Center),
			UnityEngine.Quaternion.Euler(0f, 225f, 0f)
		);
		Roost.Util.InstantiatePrefab<UnityEngine.Transform>(abilityData.PrimaryEffect, GetBodyPoint(BaseCharacter.BodyPoint.Center) + (transform.forward * 3f), transform.rotation, null);

		CheckHit(abilityData.PrimaryAttack);
		Push(PushState.Forward, -20f, float.MaxValue);
		ScalePush(-20f, 0f, 0.15f);
		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
	}

	/// <summary>
	/// After a 0.35 s windup, the character hops back with -20 under gravity 25 and gravity speed
	/// 0.5 and leaves a shadow clone at its position. The clone's explosion is started but not
	/// awaited, so this ability ends immediately and the explosion still fires 0.6 s later.
	/// </summary>
	private System.Collections.IEnumerator HeavyCombo_02(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.WindupAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.SecondaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

		StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.1f);


		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		yield return new UnityEngine.WaitForSeconds(0.35f);

		StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.2f);
		Push(PushState.Forward, -20f, float.MaxValue);
		ScalePush(-20f, -1f, 0.3f);
		FXManager.Instance.LandDust(transform);

		m_gravity = 25f;
		m_gravitySpeed = 0.5f;
		// The clone plays SecondaryAnimation while the character plays PrimaryAnimation.
		UnityEngine.Transform clone = CreateShadowClone(abilityData.PrimaryEffect, abilityData.SecondaryAnimation);

		// Runs on this component rather than on the keeper and is not yielded on.
		StartCoroutine(CloneExplosion(abilityData, clone));
	}

	/// <summary>
	/// Delayed clone blast. At 0.6 s a swipe appears just ahead of the clone, using the character's
	/// current facing plus a 90 degree roll. At 0.65 s targets within PrimaryAttack's collider
	/// radius are damaged, 2 units in front of the clone. SecondaryEffect spawns there with its
	/// prefab's own rotation, and the camera shakes.
	/// </summary>
	private System.Collections.IEnumerator CloneExplosion(AbilityData abilityData, UnityEngine.Transform clone)
	{
		yield return new UnityEngine.WaitForSeconds(0.6f);

		// A destroyed Unity object compares equal to null, so this ends the blast if the clone has
		// been removed during the wait.
		if (clone == null)
		{
			yield break;
		}

		Roost.Util.InstantiatePrefab<UnityEngine.Transform>
		(
			m_baseEffects.HeavySwipeEffect, 
			clone.position + (transform.forward * 0.5f), 
			UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0f, 0f, 90f) + transform.eulerAngles)
		);

		yield return new UnityEngine.WaitForSeconds(0.05f);

		// Checked again because the clone can be destroyed during the 0.05 s wait.
		if (clone != null)
		{
			UnityEngine.Vector3 explosionPosition = clone.position + (clone.forward * 2);
			// Passes null where TeamAttack passes its Grimm target.
			BaseCharacter.DamageTargetsInRadius(explosionPosition, abilityData.PrimaryAttack.Collider.radius, this, null, abilityData.PrimaryAttack);

			Roost.Util.InstantiatePrefab<UnityEngine.Transform>(
				abilityData.SecondaryEffect,
				explosionPosition, 
				abilityData.SecondaryEffect.transform.rotation
			);
			GameManager.Instance.PlayerCamera.Shake(explosionPosition, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
		}
	}

	/// <summary>
	/// Air heavy with three hits, at 0.05 s and 0.15 s with SecondaryAttack and at 0.3 s with
	/// PrimaryAttack and the heavy swipe. All swipes spawn at the root bone's current position.
	/// m_gravity starts at 45 and ends at 25.
	/// </summary>
	private System.Collections.IEnumerator HeavyComboAir(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);	
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);
		Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

		m_gravity = 45f;
		m_gravitySpeed = 0.25f;

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);

		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

		yield return new UnityEngine.WaitForSeconds(0.050f);

		m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);

		// m_gravity holds -5 through both waits (0.25 s) and is set back to 25 only after the
		// final hit.
		m_gravity = -5f;

		CreateSwipe(m_baseEffects.SwipeEffects[1], HardPoints.rootBone.position, UnityEngine.Quaternion.Euler(-50f, 0f, 90f));
		CheckHit(abilityData.SecondaryAttack);

		yield return new UnityEngine.WaitForSeconds(0.100f);

		CreateSwipe(m_baseEffects.SwipeEffects[1], HardPoints.rootBone.position, UnityEngine.Quaternion.Euler(-30f, 0f, 90f));
		CheckHit(abilityData.SecondaryAttack);

		yield return new UnityEngine.WaitForSeconds(0.150f);

		CreateSwipe(m_baseEffects.HeavySwipeEffect, HardPoints.rootBone.position, UnityEngine.Quaternion.Euler(30f, 0f, 90f));
		CheckHit(abilityData.PrimaryAttack);

		m_gravity = 25f;
	}
	#endregion

	/// <summary>
	/// With a target, the character becomes invincible, warps, and, if the warp succeeded and the
	/// target still exists, plays the follow-up, swipes and damages the target directly without
	/// CheckHit. Landing dust and hit-state reversion follow every warp, successful or not. With no
	/// target, it runs FailedCounter using m_playerAbilities.FailedCounter instead of the given
	/// data.
	/// </summary>
	private System.Collections.IEnumerator Counter(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.SecondaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.050f);

		if (target != null)
		{
			SetCurrentHitState(HitState.Invincible);

			bool reachedTarget = false;

			// reachedTarget changes only when WarpToTarget's callback fires. If the callback never
			// fires, the counter skips the hit.
			yield return m_abilityCoroutineKeeper.StartCoroutine(
				WarpToTarget(m_playerAbilities.WarpToTarget, target, (bool success) => reachedTarget = success)
			);
				
			// target is rechecked because it may have been destroyed during the warp.
			if (reachedTarget && target != null)
			{
				StopAndCrossFadeAnimation(abilityData.SecondaryAnimation);
				CreateSwipe(m_baseEffects.SwipeEffects[1],
					GetBodyPoint(BaseCharacter.BodyPoint.Center) + (UnityEngine.Vector3.up * 0.5f),
					UnityEngine.Quaternion.Euler(0f, 270f, 165f));
				Push(PushState.Forward, -5f, float.MaxValue);

				target.Damage(this, abilityData.PrimaryAttack);
			}

			FXManager.Instance.LandDust(transform);
			RevertToDefaultHitState();
		}
		else
		{
			yield return m_abilityCoroutineKeeper.StartCoroutine(FailedCounter(m_playerAbilities.FailedCounter, null));
		}
	}

	/// <summary>
	/// Calls OnFailedCounter before the animation, then holds for 0.1 s.
	/// </summary>
	private System.Collections.IEnumerator FailedCounter(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);

		OnFailedCounter();
		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation);

		yield return new UnityEngine.WaitForSeconds(0.100f);
	}

	/// <summary>
	/// Multiplayer team attack. The character is made invincible and flagged as team attacking
	/// while AttemptTeamAttack_Coroutine runs. Only the player whose photon view ID matches the
	/// target's finish-player ID goes on to warp and deal the clone hits. Every exit path reverts
	/// the hit state and clears IsTeamAttacking.
	/// </summary>
	private System.Collections.IEnumerator TeamAttack(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);
		Roost.Debug.Assert(abilityData.SecondaryAttack != null);
		Roost.Debug.Assert(abilityData.PrimarySoundEffect != null);
		Roost.Debug.Assert(abilityData.SecondarySoundEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		Roost.Debug.Assert(abilityData.SecondaryCharacterSoundEffect != null);


		// The as cast yields null for a null target or one that is not a GrimmCharacter.
		// AttemptTeamAttack_Coroutine still receives it, and the check after it exits.
		GrimmCharacter grimmTarget = target as GrimmCharacter;		

		SetCurrentHitState(HitState.Invincible);
		IsTeamAttacking = true;

		yield return m_abilityCoroutineKeeper.StartCoroutine(AttemptTeamAttack_Coroutine(abilityData, grimmTarget));

		// If we dont have a valid grimm target, or the last team attacker isn't me
		if (grimmTarget == null || grimmTarget.GetTeamAttackFinishPlayerPhotonViewID() != photonView.viewID)
		{
			RevertToDefaultHitState();
			// TelegraphAnimation is not asserted above, but its name is read here, so it must be
			// set for this exit.
			m_animation.Stop(abilityData.TelegraphAnimation.name);
			IsTeamAttacking = false;
			yield break;
		}

		// Stored only on the finishing player's path, and not read in this class.
		m_teamAttackSetupPlayerPhotonViewID = grimmTarget.GetTeamAttackSetupPlayerPhotonViewID();

		bool reachedTarget = false;
		yield return m_abilityCoroutineKeeper.StartCoroutine(
			WarpToTarget(m_playerAbilities.WarpToTarget, grimmTarget, (bool success) => reachedTarget = success)
		);

		if (!reachedTarget)
		{
			RevertToDefaultHitState();
			IsTeamAttacking = false;
			yield break;
		}

		Push(PushState.Forward, 10f, float.MaxValue);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);

		// The loop runs PrimaryProjectileCount - 1 times. A count of 5 gives four clone hits using
		// entries 0 to 3. Each takes 0.05 s inside the clone coroutine plus a 0.175 s gap, 0.225 s
		// per hit. A count of 1 or less skips the loop.
		for (int i = 0; i < abilityData.PrimaryProjectileCount - 1; ++i)
		{
			// Ends the loop once the target is destroyed or IsDead. The finisher is then skipped
			// by its IsAlive check.
			if (grimmTarget == null || grimmTarget.IsDead)
			{
				// there are no more hits to be done, so exit early
				break;
			}

			Roost.Debug.Assert(m_teamAttackShadowClones.Length > i);
			yield return m_abilityCoroutineKeeper.StartCoroutine(CreateTeamAttackShadowClone(m_teamAttackShadowClones[i]));

			SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);

			// Rechecked because the clone coroutine waits 0.05 s, during which the target can be
			// destroyed.
			if (grimmTarget != null)
			{
				grimmTarget.Damage(this, abilityData.PrimaryAttack);
			}

			// TertiaryAttack is optional. When set, it adds a radius hit around the body centre
			// using its collider radius and passes grimmTarget to DamageTargetsInRadius.
			if (abilityData.TertiaryAttack != null)
			{
				BaseCharacter.DamageTargetsInRadius(GetBodyPoint(BaseCharacter.BodyPoint.Center), abilityData.TertiaryAttack.Collider.radius, this, grimmTarget, abilityData.TertiaryAttack);
			}

			yield return new UnityEngine.WaitForSeconds(0.175f);
		}

		// The finisher uses the last clone entry and SecondaryAttack and runs only while the
		// target still exists and IsAlive.
		if (grimmTarget != null && grimmTarget.IsAlive)
		{
			m_characterFX.CharSourceSound(abilityData.SecondaryCharacterSoundEffect);
			yield return m_abilityCoroutineKeeper.StartCoroutine(CreateTeamAttackShadowClone(m_teamAttackShadowClones[m_teamAttackShadowClones.Length - 1]));

			if (grimmTarget != null)
			{
				grimmTarget.Damage(this, abilityData.SecondaryAttack);
			}

			if (abilityData.TertiaryAttack != null)
			{
				BaseCharacter.DamageTargetsInRadius(GetBodyPoint(BaseCharacter.BodyPoint.Center), abilityData.TertiaryAttack.Collider.radius, this, grimmTarget, abilityData.TertiaryAttack);
			}
		}

		// Recovery runs even when the loop ended early or the finisher was skipped.
		yield return new UnityEngine.WaitForSeconds(0.050f);

		SoundEffect.Create3DAudioInstance(abilityData.SecondarySoundEffect, transform.position, transform);

		StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.150f);
		Push(PushState.Forward, -5f, float.MaxValue);
		m_gravity = 20f;

		RevertToDefaultHitState();
		IsTeamAttacking = false;
	}

	#region Team Attack Shadow Clones
	/// <summary>
	/// Plays one team-attack hit's visuals. The character snaps to the entry's clip (0 s
	/// crossfade), and a clone spawns at the character's pose playing the same clip. After 0.05 s a
	/// heavy swipe appears at the entry's Euler angles. The clone's transform is discarded, so it
	/// is neither parented nor tracked.
	/// </summary>
	private System.Collections.IEnumerator CreateTeamAttackShadowClone(TeamAttackShadowClone shadowClone)
	{
		Roost.Debug.Assert(shadowClone != null);
		Roost.Debug.Assert(shadowClone.AnimationClip != null);
		Roost.Debug.Assert(shadowClone.ClonePrefab != null);

		StopAndCrossFadeAnimation(shadowClone.AnimationClip, 0.000f);
		CreateShadowClone(shadowClone.ClonePrefab, shadowClone.AnimationClip);

		yield return new UnityEngine.WaitForSeconds(0.050f);

		CreateSwipe(m_baseEffects.HeavySwipeEffect,
			GetBodyPoint(BaseCharacter.BodyPoint.Center),
			UnityEngine.Quaternion.Euler(shadowClone.SwipeEulerAngles)
		);

		FXManager.Instance.DashDust(transform, 1f);
	}
	#endregion

	#region Range
	/// <summary>
	/// Quick shot. The grounded or airborne clip is chosen from IsGrounded at the start. After
	/// 0.025 s a recoil push of -20 is set, and the muzzle effect and bullet fire at the target,
	/// which may be null.
	/// </summary>
	private System.Collections.IEnumerator LightRanged(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.SecondaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		UnityEngine.AnimationClip shootAnimationToPlay = IsGrounded ? abilityData.PrimaryAnimation : abilityData.SecondaryAnimation;
		StopAndCrossFadeAnimation(shootAnimationToPlay, 0.1f);

		yield return new UnityEngine.WaitForSeconds(0.025f);

		// IsGrounded is read again after the wait, so the gravity change can disagree with the
		// clip chosen earlier if the grounded state changed in between.
		if (!IsGrounded)
		{
			m_gravity = 5f;
			m_gravitySpeed = 0.3f;
		}

		Push(PushState.Forward, -20f, float.MaxValue);
		ScalePush(-20f, 0f, 0.15f);

		ShootFX(m_hardpoints.MuzzlePrimary);
		FireBullet(target, abilityData.PrimaryAttack);

		FXManager.Instance.InverseDashDust(transform, 1f);
	}

	/// <summary>
	/// Beam volley. The character hovers and shows a charge effect on the first hand, then after
	/// 0.25 s fires PrimaryProjectileCount beams spread sideways. Beams aim at the target's centre
	/// if there is one, otherwise along the character's facing.
	/// </summary>
	private System.Collections.IEnumerator SpecialRanged(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.SecondaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryProjectile != null);
		Roost.Debug.Assert(abilityData.ChargeEffectPrefab != null);

		StopAndCrossFadeAnimation((IsGrounded ? abilityData.PrimaryAnimation : abilityData.SecondaryAnimation), 0.150f);

		// Flips the sign of both pushes. Grounded gives -5 then +15, airborne gives +5 then -15.
		int pushOffset = (IsGrounded ? 1 : -1);
		Push(PushState.Forward, pushOffset * -5f, float.MaxValue);

		AirHover();
		// hands[0] must exist on the character's body parts.
		Roost.Util.InstantiatePrefabAsChild<UnityEngine.Transform>(abilityData.ChargeEffectPrefab, m_characterFX.BodyParts.hands[0]);

		yield return new UnityEngine.WaitForSeconds(0.250f);

		Roost.Util.InstantiatePrefab<UnityEngine.Transform>(
			abilityData.PrimaryEffect, 
			GetBodyPoint(BaseCharacter.BodyPoint.Front) + (transform.forward * 2f), 
			transform.rotation
		);
	
		// Centres the row of beams spaced 1.5 apart. A count of 3 gives an offset of -1.5 along
		// right, and beam i sits at -1.5 + 1.5i, so at -1.5, 0 and 1.5. A count of 4 puts beams at
		// -2.25, -0.75, 0.75 and 2.25. A count of 1 puts the single beam at 0.
		UnityEngine.Vector3 beamStartOffset = (transform.right * -1.5f) * ((abilityData.PrimaryProjectileCount - 1) / 2f);

		// A 90 degree roll about z leaves the forward axis unchanged, so beams still travel along
		// the aim direction. Adding to eulerAngles works here because beamRotation is a local
		// struct variable.
		UnityEngine.Quaternion beamRotation = UnityEngine.Quaternion.Euler(transform.eulerAngles + new UnityEngine.Vector3(0, 0, 90f));
		if (target != null)
		{
			beamRotation = UnityEngine.Quaternion.LookRotation(target.Center() - GetBodyPoint(BaseCharacter.BodyPoint.Center));
			beamRotation.eulerAngles += new UnityEngine.Vector3(0, 0, 90f);
		}

		for (int i = 0; i < abilityData.PrimaryProjectileCount; ++i)
		{
			Projectile beam = Roost.Util.InstantiatePrefab<Projectile>(
				abilityData.PrimaryProjectile,
				GetBodyPoint(BaseCharacter.BodyPoint.Front) + (transform.forward * 2f) + beamStartOffset + (transform.right * i * 1.5f),
				beamRotation
			);

			beam.SetOwner(this);
			// AddForce with the default ForceMode.Force applies 3000 along each beam's forward.
			// The beam's Rigidbody must be on the projectile's root object.
			beam.GetComponent<UnityEngine.Rigidbody>().AddForce(beam.transform.forward * 3000f);
		}

		Push(PushState.Forward, pushOffset * 15f, float.MaxValue);
		ScalePush(pushOffset * 15f, 0f, 0.15f);		
	}
	#endregion

	#region Dust Clone Abilities

	/// <summary>
	/// Evasive clone attack. The character is invincible for 0.2 s and hops back with -25 under
	/// gravity 25 and gravity speed 0.5, leaving a spinning shadow clone. The clone's three damage
	/// rounds run on a separate coroutine that is not awaited, so they can outlast the
	/// invincibility.
	/// </summary>
	private System.Collections.IEnumerator DustCloneSpin(AbilityData abilityData, BaseEntity target)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryEffect != null);
		Roost.Debug.Assert(abilityData.SecondaryEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		SetCurrentHitState(HitState.Invincible);

		FXManager.Instance.LandDust(transform);

		StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.050f);
		Push(PushState.Forward, -25f, float.MaxValue);
		ScalePush(-25f, -1f, 0.3f);

		m_gravity = 25f;
		m_gravitySpeed = 0.5f;

		FXManager.Instance.Wave(Center());
		FXManager.Instance.InverseDashDust(transform, 1f);
		m_characterFX.SetDashTrail();

		// SecondaryAnimation is not asserted, but CreateShadowClone reads its name.
		UnityEngine.Transform clone = CreateShadowClone(abilityData.PrimaryEffect, abilityData.SecondaryAnimation);
		StartCoroutine(CloneSpinDamage(clone, abilityData));

		yield return new UnityEngine.WaitForSeconds(0.2f);

		RevertToDefaultHitState();
	}

	/// <summary>
	/// Three damage rounds. Each one yields on DelayedAction with 0.1 and, if the clone still
	/// exists, spawns SecondaryEffect 1.5 along the clone's up, parented to it. It then damages
	/// targets within PrimaryAttack's collider radius around that effect.
	/// </summary>
	private System.Collections.IEnumerator CloneSpinDamage(UnityEngine.Transform clone, AbilityData abilityData)
	{
		Roost.Debug.Assert(clone != null);
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.SecondaryEffect != null);
		Roost.Debug.Assert(abilityData.PrimaryAttack != null);

		int hits = 3;
		while (hits > 0)
		{
			yield return StartCoroutine(DelayedAction(0.1f, () =>
			{
				// The clone can be destroyed between rounds. Once it is gone, the remaining rounds
				// do nothing.
				if (clone != null)
				{
					UnityEngine.Transform explosionTransform = Roost.Util.InstantiatePrefab<UnityEngine.Transform>(
						abilityData.SecondaryEffect, 
						clone.position + (clone.up * 1.5f), 
						clone.rotation, 
						clone
					);

					BaseCharacter.DamageTargetsInRadius(explosionTransform.position, abilityData.PrimaryAttack.Collider.radius, this, null, abilityData.PrimaryAttack);
				}
			}));
			hits--;
		}
	}

	/// <summary>
	/// Grounded variant, awaited on the keeper.
	/// </summary>
	private System.Collections.IEnumerator DustCloneGroundExplosion(AbilityData abilityData, BaseEntity target)
	{
		yield return m_abilityCoroutineKeeper.StartCoroutine(DustCloneExplosion(abilityData, target, grounded:true));
	}

	/// <summary>
	/// Airborne variant, which differs only in explosion height.
	/// </summary>
	private System.Collections.IEnumerator DustCloneAirExplosion(AbilityData abilityData, BaseEntity target)
	{
		yield return m_abilityCoroutineKeeper.StartCoroutine(DustCloneExplosion(abilityData, target, grounded:false));
	}

	/// <summary>
	/// Shares DustCloneSpin's opening (invincibility, hop back and effects) but fires a single
	/// explosion 0.85 s after the clone spawns. That is well after invincibility ends at 0.2 s,
	/// because the DelayedAction is started on this component and not awaited.
	/// </summary>
	private System.Collections.IEnumerator DustCloneExplosion(AbilityData abilityData, BaseEntity target, bool grounded)
	{
		Roost.Debug.Assert(abilityData != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
		Roost.Debug.Assert(abilityData.PrimaryEffect != null);

		SetCurrentHitState(HitState.Invincible);

		FXManager.Instance.LandDust(transform);

		StopAndCrossFadeAirAnimation(abilityData.PrimaryAnimation, 0.050f);
		Push(PushState.Forward, -25f, float.MaxValue);
		ScalePush(-25f, -1f, 0.3f);
		
		m_gravity = 25f;
		m_gravitySpeed = 0.5f;

		FXManager.Instance.Wave(Center());
		FXManager.Instance.InverseDashDust(transform, 1f);
		m_characterFX.SetDashTrail();
		
		UnityEngine.Transform clone = CreateShadowClone(abilityData.PrimaryEffect, abilityData.SecondaryAnimation);
		this.StartCoroutine(DelayedAction(0.85f, () =>
		{
			if (clone != null)
			{
				// Raised 0.22 along the clone's up when grounded and 0.77 when airborne. Rotated
				// 90 degrees on x relative to the clone and parented to it.
				UnityEngine.Transform explosion = Roost.Util.InstantiatePrefab<UnityEngine.Transform>(
					abilityData.SecondaryEffect,
					clone.position + (clone.up * (grounded ? 0.22f : 0.77f)),
					UnityEngine.Quaternion.Euler(clone.rotation.eulerAngles + new UnityEngine.Vector3(90f, 0f, 0f)),
					clone
				);
				
				BaseCharacter.DamageTargetsInRadius(explosion.position, abilityData.PrimaryAttack.Collider.radius, this, null, abilityData.PrimaryAttack);
			}
		}));

		yield return new UnityEngine.WaitForSeconds(0.2f);

		RevertToDefaultHitState();
	}

	/// <summary>
	/// Spawns the clone prefab at the character's current position and rotation with no parent and
	/// plays the clip by name on the first Animation found in the clone's children. That Animation
	/// must already contain the clip. Callers receive the transform to parent, mirror or track.
	/// </summary>
	private UnityEngine.Transform CreateShadowClone(UnityEngine.Transform clonePrefab, UnityEngine.AnimationClip animationClip)
	{
		Roost.Debug.Assert(clonePrefab != null);

		UnityEngine.Transform clone = Roost.Util.InstantiatePrefab<UnityEngine.Transform>(clonePrefab, transform.position, transform.rotation);
		UnityEngine.Animation cloneAnimation = clone.GetComponentInChildren<UnityEngine.Animation>();

		Roost.Debug.Assert(cloneAnimation != null);
		Roost.Debug.Assert(cloneAnimation[animationClip.name] != null);

		cloneAnimation.Play(animationClip.name);
		return clone;
	}
	#endregion

	/// <summary>
	/// Shared by Counter and TeamAttack with m_playerAbilities.WarpToTarget as the data. It first
	/// drops to the ground, then plays the warp animation and dust, then forwards
	/// WarpToPosition_Coroutine's success flag to result.
	/// </summary>
	private System.Collections.IEnumerator WarpToTarget(AbilityData abilityData, BaseEntity target, System.Action<bool> result)
	{
		Roost.Debug.Assert(target != null);
		Roost.Debug.Assert(abilityData.PrimaryAnimation != null);

		yield return m_abilityCoroutineKeeper.StartCoroutine(DropToGround_Coroutine());

		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.050f);
		FXManager.Instance.DashDust(transform, 1f);

		yield return m_abilityCoroutineKeeper.StartCoroutine(WarpToPosition_Coroutine(target, (bool success) => result.Invoke(success)));
	}
}
