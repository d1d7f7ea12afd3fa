/*
 * Drives a boss enemy's ability coroutines: a burrowing spawn, lunge, swipe, spin, smash, acid
 * spray, underground dig and minion summon. It also runs a stuck-and-vulnerable cycle built around
 * the stinger, HittableColliders[0]. Lunge plants the stinger and enables its collider. It sets
 * the Vulnerable hit state and resets m_remainingVulnerableTime and m_damageWhileVulnerable.
 * GetHit_Coroutine then plays hit reactions until that timer runs out, or breaks out early once
 * OnDamageReceived has summed more than the threshold. Either path, or Lunge's own timeout, ends
 * in StuckRecover, which hides the stinger again and restores the default hit state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Deathstalker : HitboxGrimm
{
    [Header("Deathstalker")]
    [SerializeField] private AbilityData m_stuckRecoverAbility;
    [Tooltip("When the deathstalker takes this much damage, they will break out of their vulnerable state.")]
    [SerializeField] private int m_damageWhileVulnerableThreshold = 500;
    [SerializeField] private AbilityData m_digAbility;
    [SerializeField] private DynamicEncounter m_minionSpawnEncounter;
    /// <summary>
    /// Length of the stuck window: Lunge waits this long before recovering and also loads it into
    /// m_remainingVulnerableTime.
    /// </summary>
    [SerializeField] private float m_maxVulnerableTimeSeconds = 4f;
    [SerializeField] private Transform m_tailEffectsParent;
    /// <summary>
    /// Rock dressing around the planted stinger; Lunge switches it on, StuckRecover and OnDeath
    /// switch it off, and its position anchors the rock burst effects.
    /// </summary>
    [SerializeField] private GameObject m_stingerRocks;
    /// <summary>
    /// Spark prefab spawned near the tail on every hit that does not break the stun.
    /// </summary>
    [SerializeField] private Transform m_stingerHitSpark;
    /// <summary>
    /// Moved to the phased layer together with the body while digging, and back to the enemy layer
    /// when Dig finishes.
    /// </summary>
    [SerializeField] private Transform m_knockbackVolume;
    /// <summary>
    /// Counts down every frame in Update with no clamp, so it goes negative after the window
    /// passes. Lunge resets it to m_maxVulnerableTimeSeconds, and so does a hit that arrives while
    /// Invincible.
    /// </summary>
    private float m_remainingVulnerableTime;
    /// <summary>
    /// Sum of base damage from every damage event; only Lunge and StuckRecover clear it, so hits
    /// taken outside a stuck window also add to it.
    /// </summary>
    private float m_damageWhileVulnerable;

    protected override void Awake()
    {
        base.Awake();
        // Feeds m_damageWhileVulnerable, which GetHit_Coroutine checks against the break-out
        // threshold.
        event_OnDamageReceived += OnDamageReceived;
        HittableColliders[0].enabled = false; //stinger gets disabled on spawn, is the only not-vulnerable hitbox you can hit on the deathstalker (besides maybe tail, but tail can't really take damage anyway)
    }

    protected override void Update()
    {
        base.Update(); //important!

        // No lower bound: once the window has expired the value is negative, and the
        // WaitForSeconds in GetHit_Coroutine then ends almost at once.
        m_remainingVulnerableTime -= Time.deltaTime;
    }

    /// <summary>
    /// Plays the dig ability's emerge animation with two dust bursts and a medium, then large,
    /// camera shake, then switches to the spawn animation. The waits add up to 0.05 + 0.4 + 0.2 +
    /// 0.9 = 1.55 seconds.
    /// </summary>
    protected override IEnumerator Spawn()
    {
        Roost.Debug.Assert(m_spawnAnimation != null);

        Roost.Debug.Assert(m_digAbility != null);
        Roost.Debug.Assert(m_digAbility.SecondaryAnimation != null);
        Roost.Debug.Assert(m_digAbility.PrimaryEffect != null);
        
        StopAndCrossFadeAnimation(m_digAbility.SecondaryAnimation, 0.2f);
        yield return new WaitForSeconds(0.05f);
        Roost.Util.InstantiatePrefab(m_digAbility.PrimaryEffect, transform.position, Quaternion.Euler(-90f, 0f, 0f));
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        yield return new WaitForSeconds(0.40f);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
        Roost.Util.InstantiatePrefab(m_digAbility.PrimaryEffect, transform.position, Quaternion.Euler(-90f, 0f, 0f));
        yield return new WaitForSeconds(0.2f);
        StopAndCrossFadeAnimation(m_spawnAnimation, 0.2f);
        yield return new WaitForSeconds(.9f);
    }
    
    /// <summary>
    /// Strikes with the stinger after a 0.78 second wind-up, then stays planted and vulnerable for
    /// m_maxVulnerableTimeSeconds before running StuckRecover.
    /// </summary>
    IEnumerator Lunge(AbilityData abilityData, BaseEntity target)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.LoopStartAnimation != null);
        Roost.Debug.Assert(abilityData.LoopAnimation != null);
        Roost.Debug.Assert(abilityData.LoopEndAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryAttack != null);
        Roost.Debug.Assert(abilityData.PrimarySoundEffect != null);
        Roost.Debug.Assert(abilityData.SecondarySoundEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Roost.Debug.Assert(m_stingerRocks != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        yield return new WaitForSeconds(.7f);

        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, HittableColliders[0].transform.position);
        yield return new WaitForSeconds(.08f);
        
        m_followLock = false;
        SoundEffect.Create3DAudioInstance(abilityData.SecondarySoundEffect, HittableColliders[0].transform.position);
        // From this point the stinger collider is on and both vulnerable counters start fresh;
        // GetHit_Coroutine reads them for as long as the deathstalker stays planted.
        CheckHit(abilityData.PrimaryAttack);
        SetCurrentHitState(HitState.Vulnerable);
        HittableColliders[0].enabled = true;
        StopAndCrossFadeAnimation(abilityData.LoopAnimation, 0.2f);
        m_remainingVulnerableTime = m_maxVulnerableTimeSeconds;
        m_damageWhileVulnerable = 0f;
        // Impact effect placed 5 units above the root along its up axis and aligned with the
        // stinger.
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.position + transform.up * 5f, HittableColliders[0].transform.rotation);
        Roost.Util.InstantiatePrefab(abilityData.SecondaryEffect, m_stingerRocks.transform.position, Quaternion.Euler(-90f, 0f, 0f));
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
        m_stingerRocks.SetActive(true);

        //End Ability on timeout
        yield return new WaitForSeconds(m_maxVulnerableTimeSeconds);
        // Runs on the ability keeper; GetHit_Coroutine can start its own StuckRecover on the
        // get-hit keeper within the same window.
        yield return m_abilityCoroutineKeeper.StartCoroutine(StuckRecover(m_stuckRecoverAbility, false));
    }

    /// <summary>
    /// Two hit checks 0.25 seconds apart, each with a slash effect parented to the body at local x
    /// of +0.93 and then -0.93, 2.1 units up.
    /// </summary>
    IEnumerator Swipe(AbilityData abilityData, BaseEntity target)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryAttack != null);
        Roost.Debug.Assert(abilityData.PrimaryEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        yield return new WaitForSeconds(.7f);
        CheckHit(abilityData.PrimaryAttack);
        // The fixed angles are added to the current Euler angles, so each slash effect turns with
        // the deathstalker's facing.
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.TransformPoint(0.93f, 2.1f, 0), Quaternion.Euler(transform.eulerAngles + new Vector3(0f, 52.94f, 213.24f)), transform);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        yield return new WaitForSeconds(.25f);
        CheckHit(abilityData.PrimaryAttack);
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.TransformPoint(-0.93f, 2.1f, 0), Quaternion.Euler(transform.eulerAngles + new Vector3(0f, 284.2f, 335.94f)), transform);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
    }


    /// <summary>
    /// Holds the wind-up animation for the ability's FullChargeTimeSeconds, then fires one hit
    /// check 0.15 seconds into the spin, with both effects at Center().
    /// </summary>
    IEnumerator Spin(AbilityData abilityData, BaseEntity target)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.WindupAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryAttack != null);
        Roost.Debug.Assert(abilityData.PrimaryEffect != null);
        Roost.Debug.Assert(abilityData.SecondaryEffect != null);
        Roost.Debug.Assert(abilityData.PrimarySoundEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.WindupAnimation, 0.2f);

        yield return new WaitForSeconds(abilityData.FullChargeTimeSeconds);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        yield return new WaitForSeconds(0.15f);
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, Center(), transform.rotation);
        Roost.Util.InstantiatePrefab(abilityData.SecondaryEffect, Center(), Quaternion.Euler(-90f, 0f, 0f));
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, Center(), transform);
        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// Single ground slam: one hit check, effect, sounds and large shake 0.6 seconds after the
    /// animation starts.
    /// </summary>
    IEnumerator Smash(AbilityData abilityData, BaseEntity target)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryAttack != null);
        Roost.Debug.Assert(abilityData.PrimaryEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Roost.Debug.Assert(abilityData.PrimarySoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        yield return new WaitForSeconds(.6f);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, transform.position);
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.position, transform.rotation);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
        CheckHit(abilityData.PrimaryAttack);
    }

    /// <summary>
    /// Fires PrimaryProjectileCount acid projectiles at once from just ahead of the stinger, spread
    /// by one of three patterns chosen at random.
    /// </summary>
    IEnumerator ShootAcid(AbilityData abilityData, BaseEntity target)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryProjectile != null);
        Roost.Debug.Assert(abilityData.PrimaryEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryProjectileCount > 0);
        Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Roost.Debug.Assert(abilityData.PrimarySoundEffect != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        yield return new WaitForSeconds(0.23f);

        // Muzzle point 1.5 units in front of the stinger; all projectiles, the spit effect and the
        // sound start here.
        Vector3 shootPosition = HittableColliders[0].transform.position + HittableColliders[0].transform.forward * 1.5f;
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, shootPosition, HittableColliders[0].transform.rotation, transform);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, shootPosition);

        // Each entry builds a fresh firing rule. The outer delegate creates counters that the
        // inner one captures, so a new volley never inherits an earlier volley's wave state. The
        // returned action expects iterations 0, 1, 2 and so on, in order.
        System.Func<System.Action<int, Rigidbody>>[] shootConstructors =
        {
            delegate () //delegation is only for namespace pollution, not really required
            {   			
	            Roost.Debug.Assert(abilityData.PrimaryProjectileCount > 3); //don't crash the game if maintiners change projectile counts
                int projectilesInWave = Mathf.CeilToInt(abilityData.PrimaryProjectileCount / 3f); //first wave gets a third of the projectiles
                // This picks the shot index at which the wave size drops by one: the start of the
                // third wave, or none (the total) when the first-wave size divides the total.
                int iterationsAtStartingOffset = abilityData.PrimaryProjectileCount % projectilesInWave == 0 ? abilityData.PrimaryProjectileCount : 2 * projectilesInWave; //if the number of projectiles in the first wave doesnt divide the total evenly, make the last wave an exception
                // Centres the wave on the stinger's forward axis: with 3 shots the offset is -7.5,
                // and shots go to -7.5, 0 and +7.5 degrees.
                float startingAngleOffset = -7.5f * (projectilesInWave - 1) / 2;
                int wave = 0; //used for velocity calculation
                int waveIndex = 0; //used for angle calculation
			
                return delegate (int iteration, Rigidbody acidRigidbody)
                {
                    // Example with 8 projectiles: the wave size is 3 and 8 % 3 = 2, so at
                    // iteration 6 the size drops to 2 and the offset becomes -3.75. Shots 0–2 and
                    // 3–5 go to -7.5, 0 and 7.5 degrees, and shots 6–7 to -3.75 and 3.75.
                    if (iteration == iterationsAtStartingOffset) //the last wave hits a special case as it divides uneavenly sometimes
                    {
                        projectilesInWave--;
                        startingAngleOffset = -7.5f * (projectilesInWave - 1) / 2;
                    }
				
                    // Rotates the stinger's forward about its up axis so the fan follows the
                    // stinger; the force rises by 500 per wave, giving 1000, 1500, 2000.
                    acidRigidbody.AddForce((Quaternion.AngleAxis(startingAngleOffset + 7.5f * waveIndex, HittableColliders[0].transform.up) * HittableColliders[0].transform.forward).normalized * (500 * wave + 1000));
				
                    waveIndex++;
				
                    if (waveIndex == projectilesInWave) //if we've fired an entire wave, move to the next wave
                    {
                        waveIndex = 0;
                        wave++;
                    }
                };
            },
            delegate ()
            {
                // Ring pattern with shots evenly spaced around the stinger's up axis; 8
                // projectiles come out 45 degrees apart, all with force 1500.
                float circularAngleOffset = 360f / abilityData.PrimaryProjectileCount;
			
                return delegate (int iteration, Rigidbody acidRigidbody)
                {
                    acidRigidbody.AddForce((Quaternion.AngleAxis(iteration * circularAngleOffset, HittableColliders[0].transform.up) * HittableColliders[0].transform.forward).normalized * 1500);
                };
            },
            delegate ()
            {
                return delegate (int iteration, Rigidbody acidRigidbody)
                { //same spread, constant power
                    // Each shot picks its own yaw within ±22.5 degrees and its own force between
                    // 1000 and 2500.
                    acidRigidbody.AddForce((Quaternion.AngleAxis(Random.Range(-22.5f, 22.5f), HittableColliders[0].transform.up) * HittableColliders[0].transform.forward).normalized * Random.Range(1000f, 2500f));
                };
            }
        };

        // Integer Random.Range excludes the upper bound, so each of the three patterns is equally
        // likely.
        System.Action<int, Rigidbody> Shoot = shootConstructors[Random.Range(0, shootConstructors.Length)].Invoke();
        for (int i = 0; i < abilityData.PrimaryProjectileCount; ++i)
        {
            Projectile acid = Roost.Util.InstantiatePrefab<Projectile>(abilityData.PrimaryProjectile, shootPosition, Quaternion.identity);
            acid.SetOwner(this);

            Rigidbody acidRigidbody = acid.GetComponent<Rigidbody>();
            Roost.Debug.Assert(acidRigidbody != null);

            Shoot.Invoke(i, acidRigidbody);
        }

        // The ability keeps running for 0.85 seconds after the volley.
        yield return new WaitForSeconds(0.85f);
    }

    /// <summary>
    /// Burrows, travels to each point in movePositions in order, then emerges with a hit.
    /// movePositions needs at least one entry, because the first is read before any loop.
    /// </summary>
    IEnumerator Dig(AbilityData abilityData, BaseEntity target, Vector3[] movePositions)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.SecondaryAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryAttack != null);
        Roost.Debug.Assert(abilityData.PrimaryEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryProjectile != null);
        Roost.Debug.Assert(abilityData.LoopStartSoundEffect != null);
        Roost.Debug.Assert(abilityData.LoopEndSoundEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryCharacterSoundEffect != null);
        Roost.Debug.Assert(m_knockbackVolume != null);

        Vector3 startPosition = transform.position;

        Quaternion targetRotation = Quaternion.LookRotation(movePositions[0] - startPosition);
        Quaternion startRotation = transform.rotation;
        Roost.Timer turnTimer = new Roost.Timer(0.2f);

        //look in the direction of the first target
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        // Turns toward the first point over 0.2 seconds, applying only the yaw of the slerp so the
        // body stays upright when the target is higher or lower.
        while (!turnTimer.HasElapsed)
        {
            Quaternion slerpRotation = Quaternion.Slerp(startRotation, targetRotation, turnTimer.Progress01);

            transform.eulerAngles = new Vector3(0f, slerpRotation.eulerAngles.y, 0f);

            yield return new WaitForEndOfFrame();
        }
        // Snaps to the exact final yaw, since the timer can elapse before the slerp reaches
        // progress 1.
        transform.eulerAngles = new Vector3(0f, targetRotation.eulerAngles.y, 0f);

        //start the dig!
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.position, Quaternion.Euler(-90f, 0f, 0f));
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        SoundEffect.Create3DAudioInstance(abilityData.LoopStartSoundEffect, transform.position);
        m_characterFX.CharSourceSound(abilityData.PrimaryCharacterSoundEffect);
        yield return new WaitForSeconds(0.25f);

        //setup for moving
        AudioSource loopingSoundAudioSource = SoundEffect.Create3DAudioInstance(abilityData.LoopSoundEffect, transform.position, transform);
        // The looping dig sound is parented to the deathstalker, so it travels with the burrow.
        AddAbilityEffect(loopingSoundAudioSource);
        // While underground, the model and tail effects are hidden and both the body and the
        // knockback volume sit on the phased layer; Dig restores all four near its end.
        m_characterFX.SetVisibility(false);
        m_tailEffectsParent.gameObject.SetActive(false);
        gameObject.layer = GameManager.Instance.Layers.PhasedLayer;
        m_knockbackVolume.gameObject.layer = GameManager.Instance.Layers.PhasedLayer;

        //move to the first target
        yield return m_abilityCoroutineKeeper.StartCoroutine(DigToPosition(abilityData, startPosition, movePositions[0]));

        //move to each other target
        for (int i = 1; i < movePositions.Length; ++i)
        {
            // One second pause between legs; startPosition is refreshed so each leg measures its
            // own travelled distance.
            yield return new WaitForSeconds(1f);
            startPosition = transform.position;
            yield return m_abilityCoroutineKeeper.StartCoroutine(DigToPosition(abilityData, startPosition, movePositions[i]));
        }

        //stop digging
        if (loopingSoundAudioSource != null) Destroy(loopingSoundAudioSource.gameObject);

        yield return new WaitForSeconds(0.25f);

        SoundEffect.Create3DAudioInstance(abilityData.LoopEndSoundEffect, transform.position, transform);
        // startPosition now holds the start of the last leg, so the deathstalker emerges facing
        // back along its final path; with a single point, that is where the dig began.
        Quaternion finalRotation = Quaternion.LookRotation(startPosition - transform.position);
        transform.eulerAngles = new Vector3(0f, finalRotation.eulerAngles.y, 0f);
        StopAndCrossFadeAnimation(abilityData.SecondaryAnimation, 0.2f);

        m_characterFX.SetVisibility(true);
        m_tailEffectsParent.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.05f);

        //end of dig attack
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.position, transform.rotation);
        // The emerge hit happens 0.05 seconds after the model becomes visible again.
        CheckHit(abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.4f);

        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
        Roost.Util.InstantiatePrefab(abilityData.PrimaryEffect, transform.position, Quaternion.Euler(-90f, 0f, 0f));

        yield return new WaitForSeconds(0.2f);

        // The layers switch back only after the last 0.2 second wait, so the deathstalker stays
        // phased through all the emergence effects.
        gameObject.layer = GameManager.Instance.Layers.EnemyLayer;
        m_knockbackVolume.gameObject.layer = GameManager.Instance.Layers.EnemyLayer;
    }

    /// <summary>
    /// After a ground hit at 0.6 seconds, points the shared spawn encounter at this ability's
    /// encounter, then clones and activates it.
    /// </summary>
    IEnumerator SpawnMinions(AbilityData abilityData, BaseEntity target)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryEncounter != null);
        Roost.Debug.Assert(m_minionSpawnEncounter != null);
        Roost.Debug.Assert(abilityData.PrimaryAttack != null);

        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        yield return new WaitForSeconds(0.6f);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
        CheckHit(abilityData.PrimaryAttack);

        m_minionSpawnEncounter.PrimaryEncounter = abilityData.PrimaryEncounter;
        m_minionSpawnEncounter.CloneAndActivate();
    }

    /// <summary>
    /// Pushes forward toward one point, dropping rock projectiles along the way, and then snaps
    /// exactly onto the point.
    /// </summary>
    IEnumerator DigToPosition(AbilityData abilityData, Vector3 startPosition, Vector3 targetPosition)
    {
        Quaternion targetRotation = Quaternion.LookRotation(targetPosition - transform.position);
        transform.eulerAngles = new Vector3(0f, targetRotation.eulerAngles.y, 0f);

        //move to target
        Push(PushState.Forward, 40f, float.MaxValue);
        Roost.Timer moveTimer = new Roost.Timer(5f);
        Vector3 lastRockPosition = startPosition;
        // The leg ends after 5 seconds, within 1 unit of the target, or once the distance from the
        // start reaches the leg's length. For a 12 unit leg, a push that overshoots stops as soon
        // as it is 12 units from the start.
        while (!moveTimer.HasElapsed && Vector3.Distance(transform.position, targetPosition) > 1f && Vector3.Distance(transform.position, startPosition) < Vector3.Distance(targetPosition, startPosition))
        {
            //move rocks along the dig path!
            if (transform.position == startPosition || Vector3.Distance(transform.position, lastRockPosition) >= 4f)
            {
                Projectile rockProjectile = Roost.Util.InstantiatePrefab<Projectile>(abilityData.PrimaryProjectile, transform.position, Quaternion.Euler(new Vector3(-90f, Random.Range(0, 360), 0f)));
                rockProjectile.SetOwner(this);
                FXManager.Instance.SmashDust(transform);
                lastRockPosition = transform.position;
            }

            //prevent decceleration
            if (PushSpeed < 20f)
            {
                Push(PushState.Forward, 40f, float.MaxValue);
            }

            yield return new WaitForEndOfFrame();
        }

        //stop digging
        StopPush();
        // Snaps onto the target whichever condition ended the loop, including the 5 second
        // timeout.
        transform.position = targetPosition;
    }

    /// <summary>
    /// Ends a stuck window: turns the stinger unhittable, pops it out with a radius hit around it,
    /// then clears the damage counter and returns to the default hit state after 1.35 seconds of
    /// waits.
    /// </summary>
    IEnumerator StuckRecover(AbilityData abilityData, bool initiatedByDamageThreshold)
    {
        Roost.Debug.Assert(abilityData != null);
        Roost.Debug.Assert(abilityData.PrimaryAnimation != null);
        Roost.Debug.Assert(abilityData.PrimaryEffect != null);
        Roost.Debug.Assert(abilityData.PrimaryAttack != null);
        Roost.Debug.Assert(abilityData.PrimarySoundEffect != null);
        Roost.Debug.Assert(m_stingerRocks != null);
        
        // Goes Invincible and disables the stinger collider first, so no further hits land during
        // the pop-out animation.
        SetCurrentHitState(HitState.Invincible);
        HittableColliders[0].enabled = false;

        //create smash dust at tail if triggered from damage threshold
        if (initiatedByDamageThreshold)
        {
            // The tail burst marks only a break-out forced by damage, not a timeout.
            Roost.Util.InstantiatePrefabAsChild(abilityData.PrimaryEffect, m_tailEffectsParent);
        }

        //pop out of the stinger
        StopAndCrossFadeAnimation(abilityData.PrimaryAnimation, 0.2f);
        yield return new WaitForSeconds(.6f);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        Roost.Util.InstantiatePrefab(abilityData.SecondaryEffect, m_stingerRocks.transform.position, Quaternion.Euler(-90f, 0f, 0f));
        m_stingerRocks.SetActive(false);
        SoundEffect.Create3DAudioInstance(abilityData.PrimarySoundEffect, HittableColliders[0].transform.position);
        
        //smash the ground around the stinger for big damage
        BaseCharacter.DamageTargetsInRadius(HittableColliders[0].transform.position, abilityData.PrimaryAttack.Collider.radius, this, null, abilityData.PrimaryAttack);

        yield return new WaitForSeconds(0.75f);

        // Cleared so that the next stuck window starts counting from zero.
        m_damageWhileVulnerable = 0f;
        RevertToDefaultHitState();
    }

    /// <summary>
    /// Hit handling during a stuck window: either breaks out through StuckRecover or plays a hit
    /// reaction and stays stunned until the vulnerable timer runs out.
    /// </summary>
    protected override IEnumerator GetHit_Coroutine(BaseEntity attacker, HitInfo hitInfo, bool causeTeamAttack)
    {
        // A hit that lands while Invincible restarts the full vulnerable window.
        if (CurrentHitState == HitState.Invincible) //entering a damage window
        {
            SetCurrentHitState(HitState.Vulnerable);
            m_remainingVulnerableTime = m_maxVulnerableTimeSeconds;
        }

        // With a threshold of 500, 520 accumulated damage breaks out with the tail burst, while
        // 500 exactly takes the hit-reaction branch.
        if (m_damageWhileVulnerable > m_damageWhileVulnerableThreshold) //break out of the stun
        {
            yield return m_getHitCoroutineKeeper.StartCoroutine(StuckRecover(m_stuckRecoverAbility, true));
        }
        else //play hit reaction
        {
            m_characterFX.HitSound(false);
            StopAndCrossFadeAnimation(m_baseAnimations.HitReactionLand[0], 0.05f);
            Roost.Util.InstantiatePrefab(m_stingerHitSpark, m_tailEffectsParent.position + transform.up, m_tailEffectsParent.rotation);
            // Example: a hit 1 second into a 4 second window with a 0.6 second reaction waits 0.5
            // seconds. The timer then reads about 2.5, so recovery comes near the same 4 second
            // mark Lunge uses.
            yield return new WaitForSeconds(m_baseAnimations.HitReactionLand[0].length - 0.1f);
            StopAndCrossFadeAnimation(m_baseAnimations.StunnedLoop, 0.2f);

            yield return new WaitForSeconds(m_remainingVulnerableTime);
            yield return m_getHitCoroutineKeeper.StartCoroutine(StuckRecover(m_stuckRecoverAbility, false));
        }
    }

    /// <summary>
    /// Adds the base damage of every damage event, whatever the current hit state.
    /// </summary>
    void OnDamageReceived(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        m_damageWhileVulnerable += hitInfo.baseDamage;
    }

    /// <summary>
    /// Always answers with the attack's own HitInfo and never causes a team attack, whoever the
    /// attacker is.
    /// </summary>
    public override HitInfo GetAppropriateHitInfo(BaseEntity attacker, Attack attack, out bool causeTeamAttack)
    {
        Roost.Debug.Assert(attack != null);
        Roost.Debug.Assert(attack.HitInfo != null);
        causeTeamAttack = false;

        return attack.HitInfo;
    }

    /// <summary>
    /// Hides the tail effects and stinger rocks, skipping any that are unassigned, before the base
    /// death handling.
    /// </summary>
    protected override void OnDeath()
    {
        if (m_tailEffectsParent != null) m_tailEffectsParent.gameObject.SetActive(false);
        if (m_stingerRocks != null) m_stingerRocks.SetActive(false);
        base.OnDeath();
    }

    /// <summary>
    /// Only forwards to the base class; this class adds no state of its own to the stream.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
