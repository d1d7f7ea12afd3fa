/*
 * Gives one kind of Grimm character its own spawn sequence, five timed ability coroutines and a
 * custom hit reaction. Each ability runs as a fixed timeline: it crossfades to an animation,
 * raises flags such as IsWindingUp, IsCounterable or IsWindingUpUnstoppableAttack for a set window
 * and clears them, then applies hits, swipes, sounds or projectiles. Most of the abilities end by
 * yielding to YieldForAction. Ranged or counter hits put the monster into a timed Vulnerable
 * state, shown by a hit reaction and then a looping clip, while every other hit goes through the
 * inherited reaction.
 */
using Roost;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;

/**Mutant Beowolves are tougher variants with new attacks that tougher, but weaker Grimm share types with. They should appear in some encounters*/
public class MutantBeowolf : GrimmCharacter
{
    /// <summary>
    /// Looped after a ranged or counter hit reaction, for whatever remains of m_vulnerableSeconds.
    /// </summary>
    [SerializeField]
    private AnimationClip m_vulnerableLoop;

    /**Custom Spawn Effect and Dust for Mutant Beowolves*/
    [SerializeField]
    private Transform m_customSpawnEffect;
    /// <summary>
    /// Spawned at the monster's feet using the prefab's own rotation, not the monster's.
    /// </summary>
    [SerializeField]
    private Transform m_spawnDust;

    /**Custom Hit Reactions for Mutant Beowolves*/
    [SerializeField]
    [Header("Mutant Beowolf Specific Hit Reacts")]
    private AnimationClip[] m_RangedHitReactionLand = new AnimationClip[0];
    /// <summary>
    /// Paired with the land array when ChooseCycledHitReactAnimation picks a clip; both arrays must
    /// be non-empty for ranged or counter hits.
    /// </summary>
    [SerializeField]
    private AnimationClip[] m_RangedHitReactionAir = new AnimationClip[0];
    /// <summary>
    /// Total vulnerable time, counted from the hit and including the reaction clip minus 0.1s; for
    /// example 1.5s with a 0.6s clip gives 0.5s of reaction and then 1.0s of loop.
    /// </summary>
    [SerializeField]
    private float m_vulnerableSeconds = 1.5f;

    #region Init/Update/Reset
    /**Setup run cycles*/
    protected override void Awake()
    {
        base.Awake();
        // Runs after base.Awake so inherited setup happens first, and looks up the run clip by
        // name, so that clip must exist in m_animation.
        m_animation[m_baseAnimations.Run.name].speed = 1.5f;
    }
    #endregion
    #region Abilities
    /**Spawns the monster with its custom effects*/
    protected override IEnumerator Spawn()
    {
        Debug.Assert(m_spawnAnimation != null);
        Debug.Assert(m_customSpawnEffect != null);
        Debug.Assert(m_spawnDust != null);

        /**Spawns effect above the monster*/
        Instantiate(m_customSpawnEffect, GetBodyPoint(BodyPoint.Top) + transform.up, transform.rotation);
        // Keeps the body hidden for the first 0.2s while only the effect above it shows.
        m_characterFX.SetVisibility(false);
        yield return new WaitForSeconds(0.2f);
        /**Plays Animation of monster getting pulled from ground*/
        StopAndCrossFadeAnimation(m_spawnAnimation, 0);
        m_characterFX.SetVisibility(true);
        /**Shakes Screen and spawns dust upon animation construction*/
        yield return new WaitForSeconds(0.8f);
        // The whole spawn takes 0.2 + 0.8 + 0.75 = 1.75s, and the shake and dust fall 1.0s in.
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        GameObject.Instantiate(m_spawnDust, transform.position, m_spawnDust.rotation);
        /**Allow time for monster to finish spawn animation*/
        yield return new WaitForSeconds(0.75f);
    }

    /**Monster produces vibrations in their surroundings.*/
    private IEnumerator Roar(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.2f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        yield return new WaitForSeconds(0.45f);
        // The counter window runs from 0.45s to 0.85s after the roar starts.
        IsWindingUp = true;
        IsCounterable = true;
        yield return new WaitForSeconds(0.4f);
        IsWindingUp = false;
        IsCounterable = false;
        yield return YieldForAction(abilityData);
    }
    /**Monster Makes themselves immune shortly before charging up an attack*/
    private IEnumerator ImmuneRoar(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.TelegraphAnimation != null);
        Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Debug.Assert(abilityData.PrimaryEffect != null);

        // Immune is set before the telegraph begins, so the monster is immune for the whole 0.85s
        // unstoppable windup.
        SetCurrentHitState(HitState.Immune);
        StopAndCrossFadeAnimation(abilityData.TelegraphAnimation, 0.1f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        FXManager.Instance.SpawnEffect(abilityData.PrimaryEffect, transform.position, transform.rotation);
        IsWindingUpUnstoppableAttack = true;
        yield return new WaitForSeconds(0.85f);
        IsWindingUpUnstoppableAttack = false;
    }
    /**Monster violently swings its claws*/
    private IEnumerator Frenzy(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.SecondaryAttack != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.200f);
        yield return new WaitForSeconds(0.33f);
        /**Lunges and Swings first time*/
        Push(PushState.Forward);
        // The first two lunges are scaled and throw dash dust; the third lunge below is not.
        ScalePush(60, 0, 80.0f / 1000);
        FXManager.Instance.DashDust(transform);
        yield return new WaitForSeconds(0.05f);
        // TransformDirection turns the local offset into world space, so the swipe follows the
        // monster's facing. The x offset is mirrored to 0.1 on the second swipe.
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center) + transform.TransformDirection(new Vector3(-0.1f, 0.6f, 0.2f)), Quaternion.Euler(356, 67, 210));
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
        CheckHit(abilityData.PrimaryAttack);
        /**Wait 200ms, and lunge once more*/
        yield return new WaitForSeconds(0.2f);
        Push(PushState.Forward);
        ScalePush(60, 0, 80.0f / 1000);
        FXManager.Instance.DashDust(transform);
        yield return new WaitForSeconds(0.05f);
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center) + transform.TransformDirection(new Vector3(0.1f, 0.6f, 0.2f)), Quaternion.Euler(4, 293, 150));
        CheckHit(abilityData.PrimaryAttack);
        /**Wait 280ms Swing big time*/
        yield return new WaitForSeconds(0.28f);
        // The final lunge uses SecondaryAttack, and StopPush after it ends the forward push from
        // all three lunges.
        Push(PushState.Forward);
        yield return new WaitForSeconds(0.05f);
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center) + transform.TransformDirection(new Vector3(-0.5f, 0.3f, 0.0f)), Quaternion.Euler(0, 33, 239));
        CheckHit(abilityData.SecondaryAttack);
        StopPush();
    }
    /**Monster focuses and changes their next swipe to be more powerful and uppercuts target*/
    private IEnumerator Uppercut(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.SecondaryAnimation != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);

        // With forward (0,0,1), a target at (-1,0,0) gives a cross y of -1, so rightHanded is true
        // and PrimaryAnimation plays. A target at (1,0,0) gives +1, which selects
        // SecondaryAnimation. A null target also selects SecondaryAnimation.
        bool rightHanded = (target != null) && (Vector3.Cross(transform.forward, target.transform.position - transform.position).y < 0);
        StopAndCrossFadeAnimation(rightHanded ? abilityData.PrimaryAnimation : abilityData.SecondaryAnimation, 0.1f);

        IsWindingUp = true;
        IsCounterable = true;
        yield return new WaitForSeconds(0.4f);
        IsWindingUp = false;
        IsCounterable = false;
        // The hit window opens only after the counter flags are cleared, so the strike itself
        // cannot be countered.
        Push(PushState.Forward, 5.0f);
        yield return new WaitForSeconds(0.05f);
        CheckHit(abilityData.PrimaryAttack);
        // The swipe rotation follows the same side choice as the animation.
        CreateSwipe(m_baseEffects.HeavySwipeEffect, GetBodyPoint(BodyPoint.Center) + transform.TransformDirection(new Vector3(0.0f, 0.0f, -0.3f)), rightHanded ? Quaternion.Euler(4, 354, 331) : Quaternion.Euler(356, 354, 209));
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
        yield return new WaitForSeconds(0.05f);
        StopPush();
        yield return YieldForAction(abilityData);
    }
    /**Monster stands in place and launches giant crystals from the ground towards player. Blocking is one solution, possibly just dashing in-between crystals as well.*/
    private IEnumerator CrystalSpikes(AbilityData abilityData, BaseEntity target)
    {
        Debug.Assert(abilityData != null);
        Debug.Assert(abilityData.PrimaryAttack != null);
        Debug.Assert(abilityData.PrimaryAnimation != null);
        Debug.Assert(abilityData.PrimaryProjectile != null);
        Debug.Assert(abilityData.PrimarySoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.200f);
        IsWindingUpUnstoppableAttack = true;

        yield return new WaitForSeconds(0.75f);
        IsWindingUpUnstoppableAttack = false;

        CheckHit(abilityData.PrimaryAttack);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position, transform);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        m_followLock = false;

        // The first crystal sits 4.5 units ahead and each next one 1.5 further on, so a count of 4
        // gives 4.5, 6, 7.5 and 9. The direction is captured once, so turning during the loop does
        // not bend the line.
        Vector3 crystalStartPosition = transform.position + transform.forward * 1.5f * 3;
        Vector3 crystalShootDirection = transform.forward;
        Vector3 crystalStartRotation = transform.eulerAngles;
        for (int i = 0; i < abilityData.PrimaryProjectileCount; i++)
        {
            // Each spawn point is dropped onto terrain through the layer mask 1 << TerrainLayer.
            // The int overload of Random.Range excludes its maximum, so the extra yaw is a whole
            // degree from 0 to 179.
            Projectile crystalSpike = Util.InstantiatePrefab<Projectile>(abilityData.PrimaryProjectile, Util.GetClosestVerticalCollisionPoint(crystalStartPosition + crystalShootDirection * 1.5f * i, 1 << GameManager.Instance.Layers.TerrainLayer), Quaternion.Euler(crystalStartRotation + new Vector3(0,Random.Range(0,180),0)));
            crystalSpike.SetOwner(this);
            // The scale is multiplied, so it varies by ±20% around the prefab's own scale.
            crystalSpike.transform.localScale *= Random.Range(0.8f,1.2f);
            // The 0.1s gap makes the line erupt outward one crystal at a time. A count of zero
            // spawns nothing and goes straight to YieldForAction.
            yield return new WaitForSeconds(0.1f);
        }
        yield return YieldForAction(abilityData);
    }
    #endregion
    #region AI and Damage Processing
    /**Mutant Beowolves are hit strangely to tell players when they are vulnerable to big attacks*/
    protected override IEnumerator GetHit_Standard_Coroutine(BaseEntity attacker, HitInfo hitInfo)
    {
        // Only hits that carry the ranged or counter hit stat trigger the vulnerable reaction.
        if (hitInfo.HitStats.Contains(Stat.Database.Stat_Ranged_Hits_Total) || hitInfo.HitStats.Contains(Stat.Database.Stat_Counter_Hits_Total))
        {
            Debug.Assert(m_RangedHitReactionLand.Length > 0);
            Debug.Assert(m_RangedHitReactionAir.Length > 0);
            Debug.Assert(m_vulnerableLoop != null);
            Debug.Assert(m_vulnerableSeconds > 0);

            SetCurrentHitState(HitState.Vulnerable);
            Knockback(hitInfo);
            // The post-increment advances m_hitAnimationNumber, so successive hits cycle through
            // the reaction clips.
            AnimationClip hitAnimation = ChooseCycledHitReactAnimation(m_RangedHitReactionLand, m_RangedHitReactionAir, m_hitAnimationNumber++);
            Debug.Assert(hitAnimation != null);
            StopAndCrossFadeAnimation(hitAnimation, 0.1f);
            m_characterFX.HitSound();
            // Require some time in the Impact State to have a chance to see the animation on harder hits.
            yield return new WaitForSeconds(hitAnimation.length - 0.1f);
            StopAndCrossFadeAnimation(m_vulnerableLoop, 0.1f);
            // Wait for the rest of the vulnerability
            yield return new WaitForSeconds(m_vulnerableSeconds - (hitAnimation.length - 0.1f));
        }
        else
        {
            // Runs the inherited reaction on m_getHitCoroutineKeeper and waits for it to finish
            // before this coroutine ends.
            yield return m_getHitCoroutineKeeper.StartCoroutine(base.GetHit_Standard_Coroutine(attacker, hitInfo));
        }
    }
    #endregion
}
