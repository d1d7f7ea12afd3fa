/*
 * Beowolf enemy behaviour, written as coroutines that run its spawn sequence and each ability over
 * time. Each ability coroutine takes ability data and checks the animations, attacks and sounds it
 * needs before using them. It then steps through animation crossfades, forward or backward pushes,
 * swipe effects and hit checks on fixed timers. Push is always ended by StopPush before the
 * sequence finishes. Immune hit state and the follow lock are set here but never cleared in this
 * class.
 */
using UnityEngine;
using System.Collections;
using Debug = Roost.Debug;

public class Beowolf : GrimmCharacter
{
	/// <summary>
	/// Number of loop passes in Flurry; each pass makes two swipes and two primary hit checks, so
	/// the default of 2 gives four before the finisher.
	/// </summary>
	[SerializeField] private int m_flurryHits = 2;


	protected override IEnumerator Spawn()
	{
		// Hides the character effects, then polls once per frame until grounded, so the spawn
		// animation and landing dust play on touchdown rather than mid-fall.
		Debug.Assert(m_spawnAnimation != null);
		m_characterFX.SetVisibility(false);
		yield return new WaitForSeconds(0.5f);
		while(!IsGrounded)
		{
			yield return new WaitForEndOfFrame();
		}
		m_animation.Play(m_spawnAnimation.name);
		FXManager.Instance.LandDust(transform);
		m_characterFX.SetVisibility(true);
		yield return new WaitForSeconds(0.3f);
		// Fades the spawn animation's weight to zero over 0.2s, 0.3s after it starts.
		m_animation.Blend(m_spawnAnimation.name, 0, 0.2f);
	}


	private IEnumerator Flurry(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.LoopStartAnimation != null);
		Debug.Assert(abilityData.LoopAnimation != null);
		Debug.Assert(abilityData.LoopEndAnimation != null);
		Debug.Assert(abilityData.PrimaryAttack != null);
		Debug.Assert(abilityData.SecondaryAttack != null);
		Debug.Assert(abilityData.PrimarySoundEffect != null);
		Debug.Assert(abilityData.SecondarySoundEffect != null);

		StopAndCrossFadeAnimation(abilityData.LoopStartAnimation, 0.05f);
		// The lunge starts 0.2s before the start clip ends; a 0.5s clip waits 0.3s.
		yield return new WaitForSeconds(abilityData.LoopStartAnimation.length - 0.2f);

		m_canLand = false;
		// The push has no time limit and continues until the StopPush in the first loop pass.
		Push(PushState.Forward, 25f, float.MaxValue);
		FXManager.Instance.LandDust(transform);

		int flurryCount = 0;
		// If m_flurryHits is zero or less, the loop is skipped and the sequence goes straight to
		// the finisher.
		while (flurryCount < m_flurryHits)
		{
			StopAndCrossFadeAnimation(abilityData.LoopAnimation, 0.1f);
			SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
			yield return new WaitForSeconds(0.05f);

			// Two swipes per pass, rotated 0 and 180 degrees; one pass takes 0.05 + 0.13 + 0.1 =
			// 0.28s.
			CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
			CheckHit(abilityData.PrimaryAttack);
			StopPush();
			yield return new WaitForSeconds(0.13f);

			CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 180));
			CheckHit(abilityData.PrimaryAttack);
			yield return new WaitForSeconds(0.1f);

			flurryCount++;
		}
		m_animation.CrossFade(abilityData.LoopEndAnimation.name, 0.05f);
		yield return new WaitForSeconds(0.1f);

		// Finisher: a stronger 50 push that is stopped after 0.05s, then the single secondary hit
		// check.
		Push(PushState.Forward, 50f, float.MaxValue);
		yield return new WaitForSeconds(0.05f);
		CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
		SoundEffect.Create3DAudioInstance(abilityData.SecondarySoundEffect, transform.position, transform);
		StopPush();
		CheckHit(abilityData.SecondaryAttack);
		FXManager.Instance.LandDust(transform);
	}


	private IEnumerator Warning(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.TelegraphAnimation != null);

		StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.1f);
		// Plays only the telegraph animation and holds for 0.4s.
		yield return new WaitForSeconds(0.4f);
	}


	private IEnumerator Roar(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.TelegraphAnimation != null);
		Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.1f);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		// The counter window starts 0.85s before the telegraph clip ends and lasts 0.75s, closing
		// 0.1s before the end; a 2s clip is counterable from 1.15s to 1.9s.
		yield return new WaitForSeconds(abilityData.TelegraphAnimation.length - 0.85f);
		IsWindingUp = true;
		IsCounterable = true;
		yield return new WaitForSeconds(0.75f);
		IsWindingUp = false;
		IsCounterable = false;
	}

	
	private IEnumerator RoarAlpha(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.TelegraphAnimation != null);
		Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
		StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.1f);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		// Same as Roar but with a shorter window: it opens 0.6s before the clip ends and lasts
		// 0.5s, so with a 2s clip it runs from 1.4s to 1.9s.
		yield return new WaitForSeconds(abilityData.TelegraphAnimation.length - 0.6f);
		IsWindingUp = true;
		IsCounterable = true;
		yield return new WaitForSeconds(0.5f);
		IsWindingUp = false;
		IsCounterable = false;
	}


	private IEnumerator ImmuneRoar(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.TelegraphAnimation != null);
		Debug.Assert(abilityData.PrimaryEffect != null);
		Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

		// Immunity is set before anything else and is not reset in this coroutine.
		SetCurrentHitState(HitState.Immune);
		StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.1f);
		m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
		yield return new WaitForSeconds(0.25f);
		FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, transform.position, transform.rotation);
		// The effect spawns 0.25s in and the whole roar lasts 0.75s.
		yield return new WaitForSeconds(0.5f);
	}


	private IEnumerator Swipe(AbilityData abilityData, BaseEntity target)
	{
		Debug.Assert(abilityData != null);
		Debug.Assert(abilityData.PrimaryAnimation != null);
		Debug.Assert(abilityData.PrimaryAttack != null);
		Debug.Assert(abilityData.PrimarySoundEffect != null);

		// The follow lock is set to true and is not released in this coroutine.
		m_followLock = true;
		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.1f);
		SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
		yield return new WaitForSeconds(0.05f);
		Push(PushState.Forward, 30f, float.MaxValue);
		yield return new WaitForSeconds(0.2f);
		// The hit is checked 0.25s in, after 0.2s of forward push, and then the push stops for a
		// 0.2s recovery.
		CheckHit(abilityData.PrimaryAttack);
		CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
		StopPush();
		yield return new WaitForSeconds(0.2f);
	}


	private IEnumerator Dodge(AbilityData abilityData, BaseEntity target)
	{
		// Unlike the other abilities, abilityData itself is not asserted non-null here.
		Debug.Assert(abilityData.PrimaryAnimation != null);
		Debug.Assert(abilityData.PrimarySoundEffect != null);

		SetCurrentHitState(HitState.Immune);
		
		// A zero fade time switches to the dodge animation instantly.
		StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0);
		SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
		// Negative push values move the character backward: 0.15s at 20, then 0.1s at 7, so the
		// dodge lasts 0.25s.
		Push(PushState.Forward, -20f, float.MaxValue);
		m_characterFX.SetDashTrail();

		FXManager.Instance.LandDust( transform );
		FXManager.Instance.Wave( Center(), 1f );
		FXManager.Instance.DashDust( transform, 5.0f );

		yield return new WaitForSeconds(0.15f);
		Push(PushState.Forward, -7f, float.MaxValue);
		yield return new WaitForSeconds(0.1f);
		StopPush();
	}


	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// Only delegates to the base class, so no Beowolf-specific state is serialized.
		base.OnPhotonSerializeView(stream, info);
	}
}
