/*
 * Ability coroutines for the Ursa character: a spawn landing, two ground slams, a forward swipe
 * and a recovery slam. Each ability first asserts the AbilityData fields it reads, then sets
 * IsWindingUpUnstoppableAttack, cross-fades the ability animation and plays the character voice.
 * After a fixed wait it spawns effects, shakes the camera and applies PrimaryAttack through Damage
 * or CheckHit. SuperPound hands its pillar waves to StartGroundPillars as a separate coroutine, so
 * the waves keep spawning after SuperPound has finished.
 */
using Roost;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = Roost.Debug;

public class Ursa : GrimmCharacter
{
	/// <summary>
	/// Shows the spawn animation at once with a zero fade. The dust spike, shake and land dust come
	/// 0.7 s in, and the animation blends out 1.5 s after that, 2.2 s from the start.
	/// </summary>
	protected override IEnumerator Spawn()
	{
		StopAndCrossFadeAnimation(m_spawnAnimation, 0f);
		yield return new WaitForSeconds(0.7f);
		Util.InstantiatePrefab<ParticleSystem>(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, base.transform.position, Quaternion.Euler(-90f, 0f, 0f), null);
		GameManager.Instance.PlayerCamera.Shake(base.transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
		FXManager.Instance.LandDust(base.transform);
		yield return new WaitForSeconds(1.5f);
		BlendAnimation(m_spawnAnimation, 0f, 0.15f);
	}

	private IEnumerator GroundPound(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.PrimaryAnimation != null);
		Debug.Assert(abilityData.PrimaryEffect != null);
		Debug.Assert(abilityData.PrimaryProjectile != null);
		Debug.Assert(abilityData.PrimaryAttack != null);
		Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		Debug.Assert(abilityData.PrimarySoundEffect != null);
		IsWindingUpUnstoppableAttack = true;
		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		yield return new WaitForSeconds(0.8f);
		// The target position is read after the 0.8 s wind-up, so the pillar lands where the
		// target is at that moment. With no target it lands 6 units ahead of the character, then 1
		// unit lower.
		Vector3 targetPosition = target == null ? (base.transform.position + base.transform.forward * 6f) : target.transform.position;
		targetPosition.y -= 1f;
		m_followLock = false;
		IsWindingUpUnstoppableAttack = false;
		FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, base.transform.position, abilityData.PrimaryEffect.rotation);
		GameManager.Instance.PlayerCamera.Shake(base.transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
		SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, base.transform.position, base.transform);
		yield return new WaitForSeconds(0.25f);
		// The pillar appears 0.25 s after the slam effect, 1.05 s after the ability starts.
		Projectile newGroundPillar = Util.InstantiatePrefab(abilityData.PrimaryProjectile, targetPosition, abilityData.PrimaryProjectile.transform.rotation, null);
		newGroundPillar.SetOwner(this);
		GameManager.Instance.PlayerCamera.Shake(targetPosition, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
		Damage(this, abilityData.PrimaryAttack);
	}

	private IEnumerator SuperPound(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.PrimaryAnimation != null);
		Debug.Assert(abilityData.PrimaryEffect != null);
		Debug.Assert(abilityData.PrimaryProjectile != null);
		Debug.Assert(abilityData.PrimaryAttack != null);
		Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		Debug.Assert(abilityData.PrimarySoundEffect != null);
		IsWindingUpUnstoppableAttack = true;
		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		yield return new WaitForSeconds(0.8f);
		IsWindingUpUnstoppableAttack = false;
		FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, base.transform.position, abilityData.PrimaryEffect.rotation);
		GameManager.Instance.PlayerCamera.Shake(base.transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
		SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, base.transform.position, base.transform);
		// Runs as its own coroutine rather than being yielded on: its six waves take about 2.1 s,
		// far longer than the 0.25 s left in SuperPound.
		StartCoroutine(StartGroundPillars(abilityData.PrimaryProjectile));
		yield return new WaitForSeconds(0.25f);
		Damage(this, abilityData.PrimaryAttack);
	}

	private IEnumerator StartGroundPillars(Projectile groundPillar)
	{
		// Every direction is unit length because the diagonals are normalized, so pillars are
		// spaced equally along each ray. There is no pure left or right ray, so neighbouring rays
		// are 45 or 90 degrees apart.
		Vector3[] directions = new Vector3[6]
		{
			Vector3.forward,
			(Vector3.left + Vector3.forward).normalized,
			(Vector3.left + Vector3.back).normalized,
			Vector3.back,
			(Vector3.right + Vector3.back).normalized,
			(Vector3.right + Vector3.forward).normalized
		};
		for (int i = 0; i < 6; i++)
		{
			foreach (Vector3 direction in directions)
			{
				// Distance from the character is 3 + 2i, so wave 0 sits 3 units out and wave 5
				// sits 13 units out. World axes are used, not the character's facing, so the
				// pattern never rotates with the character.
				Vector3 pillarPosition = base.transform.position + direction * i * 2f + direction * 3f;
				pillarPosition.y -= 1f;
				Projectile newGroundPillar = Util.InstantiatePrefab(groundPillar, pillarPosition, groundPillar.transform.rotation, null);
				newGroundPillar.SetOwner(this);
			}
			// The wait also follows the last wave. That gives 36 pillars over about 2.1 s.
			yield return new WaitForSeconds(0.35f);
		}
	}

	private IEnumerator Swipe(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.PrimaryAnimation != null);
		Debug.Assert(abilityData.PrimaryAttack != null);
		Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		Debug.Assert(abilityData.PrimarySoundEffect != null);
		IsWindingUpUnstoppableAttack = true;
		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		yield return new WaitForSeconds(0.45f);
		IsWindingUpUnstoppableAttack = false;
		// The last argument is float.MaxValue, so the push is paired with the StopPush call 0.15 s
		// later.
		Push(PushState.Forward, 15f, float.MaxValue);
		FXManager.Instance.LandDust(base.transform);
		CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 340f, 20f));
		// The hit is checked once, right when the lunge and swipe effect begin, not over the whole
		// push.
		CheckHit(abilityData.PrimaryAttack);
		SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, base.transform.position, base.transform);
		yield return new WaitForSeconds(0.15f);
		StopPush();
	}

	private IEnumerator Recover(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.PrimaryAttack != null);
		Debug.Assert(abilityData.PrimaryAnimation != null);
		Debug.Assert(abilityData.PrimaryEffect != null);
		Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		Debug.Assert(abilityData.PrimarySoundEffect != null);
		// The character becomes Immune before the animation starts and stays so for the whole
		// coroutine.
		SetCurrentHitState(HitState.Immune);
		IsWindingUpUnstoppableAttack = true;
		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.15f);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		// Unlike the other abilities, the unstoppable flag is cleared before the first yield, so
		// it is never true across a wait here.
		IsWindingUpUnstoppableAttack = false;
		yield return new WaitForSeconds(1f);
		FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, base.transform.position, base.transform.rotation);
		GameManager.Instance.PlayerCamera.Shake(base.transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
		CheckHit(abilityData.PrimaryAttack);
		SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, base.transform.position, base.transform);
		// The trailing wait keeps the coroutine running for 1.5 s in total, so anything yielding
		// on it waits out the recovery.
		yield return new WaitForSeconds(0.5f);
	}

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
	}
}
