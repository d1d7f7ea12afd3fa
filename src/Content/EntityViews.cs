/*
 * Builds the fighter, projectile, pickup and crate prefabs in code from a GameplayDatabase. It
 * writes the results either into the database's ability and enemy entries or into the static
 * Prefabs fields. CreateEntityPrefabs runs one Builder inside an EngineHost prefab scope, and
 * Builder.Build sets the order: projectiles first, then the Beowolf and Ursa ability tweaks, then
 * one prefab per playable character and per enemy, then pickups and crates. Every effect and sound
 * slot reuses one effect and one sound taken from a single ability. Private component fields are
 * filled through GameContent.SetField using their names as strings. Several steps write to the
 * AbilityData and EnemyDefinition entries they look up, so later readers of the database see those
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The fighting views in their plainest working form, built in code: the playable characters' and
/// enemies' prefabs (attached to their definitions), the projectiles of the abilities that fire
/// them, and the pickup, prop and supply crate prefabs (registered with Photon under their names,
/// as PhotonNetwork.Instantiate finds them). Art is blank: clips, effects and sounds come from the
/// content's placeholders.
/// </summary>
public static class EntityViews
{
    /// <summary>
    /// Prefabs a level places or spawns; set by CreateEntityPrefabs.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// These stay null until CreatePickupsAndProps has run inside CreateEntityPrefabs.
        /// </summary>
        public static Pickup HealthPickup;
        public static Pickup KeyPickup;
        public static Pickup ArtifactPickup;
        public static Prop Crate;
        public static Prop SupplyCrate;
        public static Prop SupplyCrateSpecial;
        /// <summary>
        /// Both widgets come from Views.CreateWorldWidget; the two prefabs differ only in name and
        /// label text.
        /// </summary>
        public static WorldWidget InteractWidget;
        public static WorldWidget LockedWidget;
    }

    // Enemies run by PatternAI (bosses); the others use RWBYAI.
    static readonly string[] s_bosses = { "MutantBeowolf", "Deathstalker" };

    // The abilities each regular enemy's RWBYAI attacks with, and the range each keeps.
    static readonly Dictionary<string, string[]> s_aiAbilities = new Dictionary<string, string[]>
    {
        { "Beowolf", new[] { "Roar", "RoarAlpha", "Swipe" } },
        { "Creep", new[] { "Flip", "Dig" } },
        { "BombCreep", new[] { "Flip", "Dig" } },
        { "AndroidMelee", new[] { "Jab", "Combo", "Spin" } },
        { "AndroidRanged", new[] { "FireGrenade", "FireMachineGun", "RocketJump" } },
        { "Boarbatusk", new[] { "Tackle", "Evade" } },
        { "MiniDeathstalker", new[] { "Swipe", "Spin", "Lunge", "Dig" } },
        { "Ursa", new[] { "GroundPound", "SuperPound", "Swipe" } },
    };

    // Abilities that fire a PrimaryProjectile ("Entity_Coroutine"); the ones marked homing fly
    // with an OrbitalFollow.
    static readonly string[] s_projectileAbilities =
    {
        "Ruby_FinalRanged", "Ruby_Reap", "Weiss_LightRanged", "Weiss_SpecialRanged", "Weiss_HeavyCombo_00", "Weiss_HeavyCombo_02",
        "Blake_SpecialRanged", "Blake_TeamAttack", "Yang_SpecialRanged", "Yang_Quake", "Yang_TeamAttack",
        "AndroidRanged_FireGrenade", "AndroidRanged_FireMachineGun", "Deathstalker_ShootAcid", "Deathstalker_Dig",
        "MutantBeowolf_CrystalSpikes", "Ursa_GroundPound", "Ursa_SuperPound",
    };
    /// <summary>
    /// This list is checked only inside the loop over s_projectileAbilities, so an ID here takes
    /// effect only if it is also listed there.
    /// </summary>
    static readonly string[] s_homingProjectileAbilities = { "Weiss_LightRanged", "Weiss_SpecialRanged", "Weiss_HeavyCombo_00", "Weiss_HeavyCombo_02", "Yang_SpecialRanged" };

    /// <summary>
    /// Every object the builder creates is made inside EngineHost.PrefabScope, which is disposed
    /// when Build returns or throws.
    /// </summary>
    public static void CreateEntityPrefabs(GameplayDatabase database)
    {
        using (EngineHost.PrefabScope())
        {
            new Builder(database).Build();
        }
    }

    /// <summary>
    /// Holds the database and the shared placeholder effect, sound and shell for one run; each
    /// Create method draws on these fields.
    /// </summary>
    private class Builder
    {
        readonly GameplayDatabase m_database;
        /// <summary>
        /// One effect Transform reused for every trail, swipe, burst, spark and muzzle-flash slot
        /// below.
        /// </summary>
        readonly Transform m_effect;
        readonly SoundEffect m_sound;
        readonly Rigidbody m_shell;

        /// <summary>
        /// Ruby_LightCombo_00 must exist in AbilityDataDatabase; otherwise Find's result is
        /// dereferenced at once and construction fails before anything is built.
        /// </summary>
        public Builder(GameplayDatabase database)
        {
            m_database = database;
            AbilityData anyAbility = database.AbilityDataDatabase.Find("Ruby_LightCombo_00");
            m_effect = anyAbility.PrimaryEffect;
            m_sound = anyAbility.PrimarySoundEffect;

            GameObject shell = new GameObject("GunShell");
            // The shell object and a one-second time are passed to RemoveAfter, just as each
            // projectile gets two seconds.
            GameContent.RemoveAfter(shell, 1.0f);
            m_shell = shell.AddComponent<Rigidbody>();
        }

        /// <summary>
        /// Order matters here. Projectiles capture each ability's PrimaryAttack before
        /// CreateEnemy's boss patterns swap that attack. For example, the
        /// MutantBeowolf_CrystalSpikes projectile keeps the original attack while the ability
        /// itself ends up with the boss copy. Pickups are made before crates so the spawners can
        /// point at them.
        /// </summary>
        public void Build()
        {
            CreateProjectiles();
            CreateEnemyAbilityChains();
            foreach (string id in GameContent.PlayableCharacterIDs)
            {
                GameContent.SetEntityPrefab(m_database, id, CreatePlayerCharacter(id));
            }
            foreach (string id in GameContent.EnemyIDs)
            {
                GameContent.SetEntityPrefab(m_database, id, CreateEnemy(id));
            }
            CreatePickupsAndProps();
        }

        /// <summary>
        /// Looks an ability up by owner and coroutine name, such as ("Beowolf", "Swipe"). A miss
        /// logs an assertion naming "Beowolf_Swipe" but still returns null, so the caller fails
        /// later.
        /// </summary>
        AbilityData Ability(string entityID, string coroutineName)
        {
            AbilityData ability = GameContent.GetAbility(m_database, entityID, coroutineName);
            Debug.Assert(ability != null, entityID + "_" + coroutineName);
            return ability;
        }

        /// <summary>
        /// Clips default to half a second; callers pass longer lengths for idles, deaths, stuns and
        /// telegraphs.
        /// </summary>
        static AnimationClip Clip(string name, float lengthSeconds = 0.5f)
        {
            return EngineHost.CreateClip(name, lengthSeconds);
        }

        // Projectiles

        /// <summary>
        /// A trigger sphere that a force or an OrbitalFollow moves, hitting with its ability's
        /// primary attack (which carries the layers it may hit), and gone after a few seconds.
        /// </summary>
        void CreateProjectiles()
        {
            // Each listed ID must resolve in AbilityDataDatabase, because the result is
            // dereferenced with no check.
            foreach (string abilityID in s_projectileAbilities)
            {
                AbilityData ability = m_database.AbilityDataDatabase.Find(abilityID);
                GameObject root = new GameObject(abilityID + "_Projectile");
                SphereCollider sphere = root.AddComponent<SphereCollider>();
                sphere.radius = 0.5f;
                sphere.isTrigger = true;
                // Launch forces of a few thousand give it some tens of metres per second.
                Rigidbody body = root.AddComponent<Rigidbody>();
                // Without gravity the sphere keeps a straight path unless an OrbitalFollow steers
                // it.
                body.useGravity = false;
                body.mass = 4.0f;
                Projectile projectile = root.AddComponent<Projectile>();
                // The field is named by a string, so renaming m_attack on Projectile would not be
                // caught by the compiler.
                GameContent.SetField(projectile, "m_attack", ability.PrimaryAttack);
                if (s_homingProjectileAbilities.Contains(abilityID))
                {
                    root.AddComponent<OrbitalFollow>();
                }
                GameContent.RemoveAfter(root, 2.0f);
                // The same Projectile serves as both primary and secondary, so either slot fires
                // an identical sphere.
                ability.PrimaryProjectile = projectile;
                ability.SecondaryProjectile = projectile;
            }
        }

        /// <summary>
        /// The Beowolf's roars are the counterable wind-ups of its attacks: each opens the counter
        /// window near the end of its telegraph, then its attack follows as a sub ability. The
        /// Ursa fights guarded: a few hits break its guard before one staggers it.
        /// </summary>
        void CreateEnemyAbilityChains()
        {
            AbilityData roar = Ability("Beowolf", "Roar");
            // Roar gets a 1.2 s telegraph and RoarAlpha a 1.0 s one, longer than the default
            // half-second clip.
            roar.TelegraphAnimation = Clip(roar.ID + "_Telegraph", 1.2f);
            roar.SubAbilities = new[] { Ability("Beowolf", "Swipe") };
            AbilityData roarAlpha = Ability("Beowolf", "RoarAlpha");
            roarAlpha.TelegraphAnimation = Clip(roarAlpha.ID + "_Telegraph", 1.0f);
            // Flurry is not in the Beowolf's RWBYAI list, so it is reached only as the follow-up
            // of RoarAlpha.
            roarAlpha.SubAbilities = new[] { Ability("Beowolf", "Flurry") };
            // This sets the default on the shared Ursa definition, not on the prefab.
            m_database.Enemies.Find("Ursa").DefaultHitState = BaseEntity.HitState.Guarded;
        }

        // Characters

        /// <summary>
        /// The parts every fighter shares: the root on its layer with its PhotonView, a
        /// CharacterController standing on the pivot, the statline, an Animation holding the idle
        /// clip (also the "Idle" state), and CharacterFX with a body root and two hands.
        /// </summary>
        GameObject CreateFighter(string id, string layer, float radius, float height, int maxHealth, AnimationClip idle)
        {
            GameObject root = new GameObject(id);
            // The named layer must exist in the project, because NameToLayer gives -1 for an
            // unknown name.
            root.layer = LayerMask.NameToLayer(layer);
            root.AddComponent<PhotonView>();

            CharacterController controller = root.AddComponent<CharacterController>();
            controller.radius = radius;
            controller.height = height;
            // Raising the centre by half the height puts the capsule's bottom on the pivot. For
            // height 2 the centre is at y 1 and the capsule spans y 0 to 2.
            controller.center = new Vector3(0.0f, height * 0.5f, 0.0f);

            CharacterStats stats = root.AddComponent<CharacterStats>();
            stats.m_stats.maxHealth = maxHealth;
            // Fighters start at full health: current equals maximum.
            stats.m_stats.curHealth = maxHealth;

            Animation animation = root.AddComponent<Animation>();
            animation.clip = idle;
            // The idle clip is both the default clip and a named "Idle" state; CreateEnemy adds a
            // "Run" state in the same way.
            animation.AddClip(idle, "Idle");

            Transform model = Views.NewPoint("Model", root.transform, Vector3.zero);
            CharacterFX.Body body = new CharacterFX.Body();
            body.root = model;
            body.bodyStutter = model.gameObject.AddComponent<BodyStutter>();
            // Hands sit at 60% of the height, 0.4 m to each side and 0.3 m forward; for height 2
            // that is y 1.2.
            body.hands = new[] { Views.NewPoint("HandL", model, new Vector3(-0.4f, height * 0.6f, 0.3f)), Views.NewPoint("HandR", model, new Vector3(0.4f, height * 0.6f, 0.3f)) };
            body.feet = new[] { Views.NewPoint("FootL", model, new Vector3(-0.2f, 0.0f, 0.0f)), Views.NewPoint("FootR", model, new Vector3(0.2f, 0.0f, 0.0f)) };

            CharacterFX fx = root.AddComponent<CharacterFX>();
            GameContent.SetField(fx, "m_animation", animation);
            GameContent.SetField(fx, "m_bodyParts", body);
            GameContent.SetField(fx, "m_dashTrail", m_effect);
            // The dash trail is parented to the two foot points made just above.
            GameContent.SetField(fx, "m_dashTrailParents", body.feet);
            GameContent.SetField(fx, "m_gunShellPrefab", m_shell);
            CharacterFX.Sounds sounds = new CharacterFX.Sounds();
            // Death, hit and guarded-hit sounds all play the one shared sound.
            sounds.Death = m_sound;
            sounds.Hit = m_sound;
            sounds.GuardedHit = m_sound;
            GameContent.SetField(fx, "m_sounds", sounds);
            return root;
        }

        /// <summary>
        /// The named points the abilities use, around a character of the given height.
        /// </summary>
        static BaseCharacter.Hardpoints CreateHardpoints(Transform root, float height, float radius)
        {
            BaseCharacter.Hardpoints hardpoints = new BaseCharacter.Hardpoints();
            hardpoints.MuzzlePrimary = Views.NewPoint("MuzzlePrimary", root, new Vector3(0.3f, height * 0.6f, radius + 0.2f));
            hardpoints.MuzzleSecondary = Views.NewPoint("MuzzleSecondary", root, new Vector3(-0.3f, height * 0.6f, radius + 0.2f));
            hardpoints.FrontAndCenter = Views.NewPoint("FrontAndCenter", root, new Vector3(0.0f, height * 0.5f, radius));
            hardpoints.BackAndCenter = Views.NewPoint("BackAndCenter", root, new Vector3(0.0f, height * 0.5f, -radius));
            hardpoints.BottomPoint = Views.NewPoint("BottomPoint", root, Vector3.zero);
            hardpoints.MeleeChargePoint = Views.NewPoint("MeleeChargePoint", root, new Vector3(0.3f, height * 0.6f, radius));
            hardpoints.CameraRoot = Views.NewPoint("CameraRoot", root, new Vector3(0.0f, height * 0.75f, 0.0f));
            hardpoints.rootBone = Views.NewPoint("RootBone", root, new Vector3(0.0f, height * 0.5f, 0.0f));
            return hardpoints;
        }

        /// <summary>
        /// Each call returns a new BaseEffects whose three swipe slots and heavy swipe all hold the
        /// shared effect.
        /// </summary>
        BaseCharacter.BaseEffects CreateBaseEffects()
        {
            BaseCharacter.BaseEffects effects = new BaseCharacter.BaseEffects();
            effects.SwipeEffects = new[] { m_effect, m_effect, m_effect };
            effects.HeavySwipeEffect = m_effect;
            return effects;
        }

        PlayerCharacter CreatePlayerCharacter(string id)
        {
            AnimationClip idle = Clip(id + "_Idle", 2.0f);
            // Every player uses the "Character" layer, a 0.5 m by 2 m capsule, 2000 health and,
            // below, a 1000 shield.
            GameObject root = CreateFighter(id, "Character", 0.5f, 2.0f, 2000, idle);
            CharacterStats stats = root.GetComponent<CharacterStats>();
            stats.m_stats.maxShield = 1000;
            stats.m_stats.curShield = 1000;
            Animation animation = root.GetComponent<Animation>();

            // The component type is found by the character ID itself, so a class with exactly that
            // name must exist and derive from PlayerCharacter. Type.GetType with a bare name
            // searches only the calling assembly and mscorlib.
            PlayerCharacter character = (PlayerCharacter)root.AddComponent(Type.GetType(id));
            GameContent.SetField(character, "m_animation", animation);
            GameContent.SetField(character, "m_hardpoints", CreateHardpoints(root.transform, 2.0f, 0.5f));
            GameContent.SetField(character, "m_baseEffects", CreateBaseEffects());
            GameContent.SetField(character, "m_playerAbilities", GameContent.CreatePlayerAbilities(m_database, id));
            GameContent.SetField(character, "m_idleAnimation", idle);
            GameContent.SetField(character, "m_runAnimation", Clip(id + "_Run"));
            GameContent.SetField(character, "m_walkAnimation", Clip(id + "_Walk"));
            GameContent.SetField(character, "m_fallAnimation", Clip(id + "_Fall"));
            // Two ground hit reactions and one air hit reaction, each 0.3 s long.
            GameContent.SetField(character, "m_hitReactionLand", new[] { Clip(id + "_HitLand0", 0.3f), Clip(id + "_HitLand1", 0.3f) });
            GameContent.SetField(character, "m_hitReactionAir", new[] { Clip(id + "_HitAir0", 0.3f) });
            GameContent.SetField(character, "m_muzzleFlashPrefab", m_effect);
            GameContent.SetField(character, "m_shootSound", m_sound);

            // The marker teammates see over this character while it is KO'd.
            POITarget deadPOI = Views.NewPoint("DeadPOI", root.transform, new Vector3(0.0f, 2.5f, 0.0f)).gameObject.AddComponent<POITarget>();
            // The marker tracks its own transform, so it follows the character it is parented to.
            GameContent.SetField(deadPOI, "m_targetTransform", deadPOI.transform);
            GameContent.SetField(deadPOI, "m_label", "倒地");

            PlayerScript playerScript = root.AddComponent<PlayerScript>();
            GameContent.SetField(playerScript, "m_animation", animation);
            GameContent.SetField(playerScript, "m_jumpAnimation", Clip(id + "_Jump"));
            GameContent.SetField(playerScript, "m_koFallAnimation", Clip(id + "_KO", 1.0f));
            // A straight line from (0,0) to (1,1), so input passes through unchanged; 0.5 stays
            // 0.5.
            GameContent.SetField(playerScript, "m_inputCurve", new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f)));

            if (id == "Weiss")
            {
                Transform[] barrageSpawns = new Transform[5];
                for (int i = 0; i < barrageSpawns.Length; ++i)
                {
                    // x runs from -2 to 2 as i goes from 0 to 4, giving a row of five points one
                    // metre apart, 2.5 m up and 0.5 m behind the character.
                    barrageSpawns[i] = Views.NewPoint("BarrageSpawn" + i, root.transform, new Vector3(i - 2.0f, 2.5f, -0.5f));
                }
                GameContent.SetField(character, "barrageSpawns", barrageSpawns);
            }
            else if (id == "Blake")
            {
                // One clone per team attack hit: PrimaryProjectileCount - 1 hits, then the closing one.
                Blake.TeamAttackShadowClone[] clones = new Blake.TeamAttackShadowClone[Ability(id, "TeamAttack").PrimaryProjectileCount];
                for (int i = 0; i < clones.Length; ++i)
                {
                    clones[i] = new Blake.TeamAttackShadowClone();
                    clones[i].AnimationClip = Clip(id + "_TeamAttackClone" + i, 0.3f);
                    clones[i].ClonePrefab = m_effect;
                    // Clones are turned 45 degrees apart: clone 0 faces 0, clone 1 faces 45, clone
                    // 2 faces 90, and so on.
                    clones[i].SwipeEulerAngles = new Vector3(0.0f, i * 45.0f, 0.0f);
                }
                GameContent.SetField(character, "m_teamAttackShadowClones", clones);
            }
            return character;
        }

        GrimmCharacter CreateEnemy(string id)
        {
            // The three large enemies get a 1 m by 3 m capsule instead of 0.5 m by 2 m, which in
            // turn moves their hardpoints, health bar and AI distances.
            bool large = id == "Ursa" || id == "MutantBeowolf" || id == "Deathstalker";
            float radius = large ? 1.0f : 0.5f;
            float height = large ? 3.0f : 2.0f;
            EnemyDefinition definition = m_database.Enemies.Find(id);
            // Health doubles with each step of Difficulty taken as an int: 0 gives 1200, 1 gives
            // 2400, 2 gives 4800. The Deathstalker has a fixed 8000.
            int maxHealth = id == "Deathstalker" ? 8000 : 1200 << (int)definition.Difficulty;

            AnimationClip idle = Clip(id + "_Idle", 2.0f);
            GameObject root = CreateFighter(id, "Enemy", radius, height, maxHealth, idle);
            Animation animation = root.GetComponent<Animation>();

            // As with players, a class with exactly the enemy's ID as its name must exist, here
            // deriving from GrimmCharacter.
            GrimmCharacter grimm = (GrimmCharacter)root.AddComponent(Type.GetType(id));
            GameContent.SetField(grimm, "m_animation", animation);
            GameContent.SetField(grimm, "m_hardpoints", CreateHardpoints(root.transform, height, radius));
            GameContent.SetField(grimm, "m_baseEffects", CreateBaseEffects());
            GameContent.SetField(grimm, "m_spawnAnimation", Clip(id + "_Spawn", 0.5f));
            GrimmCharacter.BaseAnimations animations = new GrimmCharacter.BaseAnimations();
            animations.Idle = idle;
            animations.Run = Clip(id + "_Run");
            animations.Death = Clip(id + "_Death", 1.0f);
            animations.StunnedLoop = Clip(id + "_Stunned", 1.0f);
            animations.HitReactionLand = new[] { Clip(id + "_HitLand0", 0.3f), Clip(id + "_HitLand1", 0.3f) };
            animations.HitReactionAir = new[] { Clip(id + "_HitAir0", 0.3f) };
            // Of the base animations, only Run is added to the Animation as a named state here.
            animation.AddClip(animations.Run, "Run");
            GameContent.SetField(grimm, "m_baseAnimations", animations);
            // The health bar anchor sits half a metre above the capsule top, for example at y 3.5
            // for a 3 m enemy.
            GameContent.SetField(grimm, "m_healthBarTransform", Views.NewPoint("HealthBar", root.transform, new Vector3(0.0f, height + 0.5f, 0.0f)));
            // This reaches the CharacterFX that CreateFighter added and sets its fade to half a
            // second.
            GameContent.SetField(root.GetComponent<CharacterFX>(), "m_grimmDeathFadeTime", 0.5f);

            string[] abilities;
            // m_recoverAbility is set only for enemies whose coroutine list includes Recover;
            // others leave it unset.
            if (GameContent.AbilityCoroutines[id].Contains("Recover"))
            {
                GameContent.SetField(grimm, "m_recoverAbility", Ability(id, "Recover"));
            }
            // Runs before the AI setup, so the Deathstalker's Invincible default is already set
            // when its pattern is built.
            SetEnemyParts(id, grimm, root.transform, height, radius);

            // Bosses get a PatternAI and listed enemies an RWBYAI; an ID in neither list gets no
            // AI component from this method.
            if (s_bosses.Contains(id))
            {
                GameContent.SetField(root.AddComponent<PatternAI>(), "m_patternBehaviors", CreatePattern(id));
            }
            else if (s_aiAbilities.TryGetValue(id, out abilities))
            {
                RWBYAI ai = root.AddComponent<RWBYAI>();
                bool ranged = id == "AndroidRanged";
                GameContent.SetField(ai, "m_abilities", abilities.Select(name => Ability(id, name)).ToArray());
                // Ranged androids engage from 8 m. Melee enemies engage at radius + 1.5, which is
                // 2 m for a small enemy and 2.5 m for the Ursa.
                GameContent.SetField(ai, "m_engageDistance", ranged ? 8.0f : radius + 1.5f);
                GameContent.SetField(ai, "m_moveSpeed", 4.0f);
                GameContent.SetField(ai, "m_sightRange", 15.0f);
                GameContent.SetField(ai, "m_meleeScore", ranged ? 0.5f : 1.0f);
                foreach (string name in abilities)
                {
                    ((AIAbilityData)Ability(id, name)).MaxDistance = ranged ? 15.0f : radius + 3.0f;
                }
            }
            return grimm;
        }

        /// <summary>
        /// Class-specific parts: the androids' digitized meshes and bursts, the creeps' and boars'
        /// extra abilities, the mutant's spawn effects and reactions, the deathstalkers' stingers.
        /// </summary>
        void SetEnemyParts(string id, GrimmCharacter grimm, Transform root, float height, float radius)
        {
            switch (id)
            {
                case "AndroidMelee":
                case "AndroidRanged":
                    // An empty child with a bare MeshRenderer is the only digitized mesh.
                    GameContent.SetField(grimm, "m_digitizedMeshes", new Renderer[] { Views.NewPoint("Digitized", root, Vector3.zero).gameObject.AddComponent<MeshRenderer>() });
                    GameContent.SetField(grimm, "m_deathBurstEffect", m_effect);
                    GameContent.SetField(grimm, "m_spawnBurstEffect", m_effect);
                    if (id == "AndroidRanged")
                    {
                        GameContent.SetField(grimm, "m_rocketJumpAbility", Ability(id, "RocketJump"));
                        // Builds a one-bit mask from the layer index; if Terrain were layer 8 the
                        // mask would be 1 << 8 = 256.
                        GameContent.SetField(grimm, "m_jumpRaycastMask", (LayerMask)(1 << LayerMask.NameToLayer("Terrain")));
                    }
                    break;
                case "BombCreep":
                    GameContent.SetField(grimm, "m_explodeAbility", Ability(id, "Explode"));
                    break;
                case "Boarbatusk":
                    GameContent.SetField(grimm, "m_spinAbilityData", Ability(id, "Spin"));
                    break;
                case "MutantBeowolf":
                    GameContent.SetField(grimm, "m_vulnerableLoop", Clip(id + "_Vulnerable", 1.0f));
                    GameContent.SetField(grimm, "m_customSpawnEffect", m_effect);
                    GameContent.SetField(grimm, "m_spawnDust", m_effect);
                    GameContent.SetField(grimm, "m_RangedHitReactionLand", new[] { Clip(id + "_RangedHitLand", 0.3f) });
                    GameContent.SetField(grimm, "m_RangedHitReactionAir", new[] { Clip(id + "_RangedHitAir", 0.3f) });
                    break;
                case "MiniDeathstalker":
                case "Deathstalker":
                    // The stinger (in front, where a lunge sticks it) is the first hittable collider;
                    // the Deathstalker can be hit only there, and only while it is stuck.
                    Transform stinger = Views.NewPoint("Stinger", root, new Vector3(0.0f, height * 0.5f, radius + 1.0f));
                    SphereCollider stingerCollider = stinger.gameObject.AddComponent<SphereCollider>();
                    stingerCollider.radius = 1.0f;
                    stingerCollider.isTrigger = true;
                    // Listed stinger first, then the body's CharacterController; the
                    // MiniDeathstalker keeps both.
                    GameContent.SetField(grimm, "m_hittableColliders", new Collider[] { stingerCollider, root.GetComponent<CharacterController>() });
                    if (id == "MiniDeathstalker")
                    {
                        GameContent.SetField(grimm, "m_stinger", stinger);
                        // The MiniDeathstalker stops here. Only the Deathstalker continues,
                        // replacing the collider list just set and adding its dig, rocks and
                        // minion parts.
                        break;
                    }
                    GameContent.SetField(grimm, "m_hittableColliders", new Collider[] { stingerCollider });
                    GameContent.SetField(grimm, "m_stuckRecoverAbility", Ability(id, "StuckRecover"));
                    GameContent.SetField(grimm, "m_digAbility", Ability(id, "Dig"));
                    GameContent.SetField(grimm, "m_tailEffectsParent", Views.NewPoint("TailEffects", stinger, Vector3.zero));
                    GameObject rocks = Views.NewPoint("StingerRocks", root, new Vector3(0.0f, 0.0f, 2.0f)).gameObject;
                    // The rocks start inactive, 2 m in front of the root.
                    rocks.SetActive(false);
                    GameContent.SetField(grimm, "m_stingerRocks", rocks);
                    GameContent.SetField(grimm, "m_stingerHitSpark", m_effect);
                    GameContent.SetField(grimm, "m_knockbackVolume", Views.NewPoint("KnockbackVolume", root, Vector3.zero));
                    GameContent.SetField(grimm, "m_minionSpawnEncounter", CreateMinionEncounter());
                    // This writes to the shared definition, as the Ursa's Guarded default does.
                    m_database.Enemies.Find(id).DefaultHitState = BaseEntity.HitState.Invincible;
                    break;
            }
        }

        /// <summary>
        /// The Deathstalker's minion wave: an encounter it clones and activates with the
        /// SpawnMinions ability's encounter set.
        /// </summary>
        DynamicEncounter CreateMinionEncounter()
        {
            // Returns an empty DynamicEncounter on a new object; nothing else is set on it here.
            return new GameObject("MinionEncounter").AddComponent<DynamicEncounter>();
        }

        /// <summary>
        /// A boss's pattern: one behaviour for its whole health, chains of its attacks.
        /// </summary>
        PatternAI.PatternBehavior[] CreatePattern(string id)
        {
            // Builds one chain with the given cooldown, resolving each name through Ability, so
            // every name must exist for that boss.
            Func<float, string[], PatternAI.AbilityChain> chain = (cooldown, names) =>
            {
                PatternAI.AbilityChain abilityChain = new PatternAI.AbilityChain();
                abilityChain.AbilityCooldown = cooldown;
                abilityChain.Abilities = names.Select(name => Ability(id, name)).ToArray();
                return abilityChain;
            };

            PatternAI.PatternBehavior behavior = new PatternAI.PatternBehavior();
            behavior.FallbackTime = 3.0f;
            // With a minimum of 0% health this one behaviour covers the boss's whole health, and
            // the transition chain stays empty.
            behavior.MinHealthPercentage = 0.0f;
            behavior.PatternTransitionChain = new PatternAI.AbilityChain();
            if (id == "Deathstalker")
            {
                behavior.ResetChainAbility = Ability(id, "Dig");
                behavior.AttackChains = new[] { chain(1.5f, new[] { "Swipe", "Lunge" }), chain(1.5f, new[] { "Smash", "ShootAcid", "Spin" }) };
            }
            else
            {
                behavior.ResetChainAbility = Ability(id, "Roar");
                behavior.AttackChains = new[] { chain(1.5f, new[] { "Uppercut", "Frenzy" }), chain(1.5f, new[] { "CrystalSpikes", "ImmuneRoar" }) };
            }

            // Melee links reach a few metres, with a hit shape the boss's size; the ranged ones
            // reach the whole arena.
            foreach (PatternAI.AbilityChain abilityChain in behavior.AttackChains)
            {
                // Only the chained attacks change here; the reset ability, Dig or Roar, keeps its
                // own range and attack. ShootAcid and CrystalSpikes get 20 m and the rest 5 m.
                foreach (AbilityData ability in abilityChain.Abilities)
                {
                    bool ranged = ability.CoroutineName == "ShootAcid" || ability.CoroutineName == "CrystalSpikes";
                    ability.TargetingFilters.MaxRange = ranged ? 20.0f : 5.0f;
                    // Overwrites the shared ability's attack, so any later reader of PrimaryAttack
                    // gets the boss copy, while projectiles built earlier keep the original.
                    ability.PrimaryAttack = BossAttack(ability.PrimaryAttack);
                }
            }
            return new[] { behavior };
        }

        static Attack BossAttack(Attack attack)
        {
            // Each call makes a separate unparented sphere object with a 3 m radius at (0, 1, 2),
            // so no two abilities share a shape.
            SphereCollider shape = new GameObject("BossAttackShape").AddComponent<SphereCollider>();
            shape.transform.position = new Vector3(0.0f, 1.0f, 2.0f);
            shape.radius = 3.0f;
            shape.isTrigger = true;
            // Only the name, HitInfo, CriticalHitInfo and RangedLayerMask come from the original,
            // and its collider is replaced by the new sphere.
            Attack bossAttack = ScriptableObject.CreateInstance<Attack>();
            bossAttack.name = "Boss" + attack.name;
            bossAttack.Collider = shape;
            bossAttack.HitInfo = attack.HitInfo;
            bossAttack.CriticalHitInfo = attack.CriticalHitInfo;
            bossAttack.RangedLayerMask = attack.RangedLayerMask;
            return bossAttack;
        }

        // Pickups and props

        void CreatePickupsAndProps()
        {
            Prefabs.HealthPickup = CreatePickup("HealthPickup", "Pickup_Health");
            Prefabs.KeyPickup = CreatePickup("KeyPickup", "Pickup_Key");
            Prefabs.ArtifactPickup = CreatePickup("ArtifactPickup", "Pickup_Artifact");
            // Plain crates and supply crates have 100 health; the special crate has 200.
            Prefabs.Crate = CreateProp("Crate", 100);
            Prefabs.SupplyCrate = CreateProp("SupplyCrate", 100);
            Prefabs.SupplyCrateSpecial = CreateProp("SupplyCrateSpecial", 200);
            // The supply crate drops health pickups and the special crate drops artifacts; the
            // plain crate gets no spawner.
            AddPickupSpawner(Prefabs.SupplyCrate, Prefabs.HealthPickup);
            AddPickupSpawner(Prefabs.SupplyCrateSpecial, Prefabs.ArtifactPickup);
            Prefabs.InteractWidget = Views.CreateWorldWidget("InteractWidget", "按 E 打开");
            Prefabs.LockedWidget = Views.CreateWorldWidget("LockedWidget", "需要钥匙");
        }

        Pickup CreatePickup(string name, string pickupDataID)
        {
            GameObject root = new GameObject(name);
            root.AddComponent<PhotonView>();
            // The collider has a 1 m radius, and the visual is an empty point half a metre up.
            root.AddComponent<SphereCollider>().radius = 1.0f;
            Pickup pickup = root.AddComponent<Pickup>();
            GameContent.SetField(pickup, "m_visual", Views.NewPoint("Visual", root.transform, new Vector3(0.0f, 0.5f, 0.0f)).gameObject);
            GameContent.SetField(pickup, "m_acquiredEffect", m_effect);
            // The pickup data ID must exist in PickupDataDatabase; it is passed on without a
            // check.
            GameContent.SetField(pickup, "m_pickupData", m_database.PickupDataDatabase.Find(pickupDataID));
            // Registered only after every component is added, so the registered object already
            // carries its whole setup.
            PhotonHost.RegisterPrefab(root);
            return pickup;
        }

        /// <summary>
        /// A breakable box: intact and broken models, a small award for breaking it.
        /// </summary>
        Prop CreateProp(string name, int maxHealth)
        {
            GameObject root = new GameObject(name);
            root.AddComponent<PhotonView>();
            BoxCollider box = root.AddComponent<BoxCollider>();
            // A one-metre cube raised by half its size, so it spans y 0 to 1 and rests on the
            // pivot.
            box.center = new Vector3(0.0f, 0.5f, 0.0f);
            box.size = Vector3.one;
            CharacterStats stats = root.AddComponent<CharacterStats>();
            stats.m_stats.maxHealth = maxHealth;
            stats.m_stats.curHealth = maxHealth;
            Prop prop = root.AddComponent<Prop>();
            // Both intact and broken states are empty child points at the root.
            GameContent.SetField(prop, "m_livingGameObject", Views.NewPoint("Intact", root.transform, Vector3.zero).gameObject);
            GameContent.SetField(prop, "m_deadGameObject", Views.NewPoint("Broken", root.transform, Vector3.zero).gameObject);
            GameContent.SetField(prop, "m_hitSpark", m_effect);
            GameContent.SetField(prop, "m_propType", Prop.PropTypeEnum.Breakable);
            // Every crate gives the same Award_PropDestroyed award when broken.
            GameContent.SetField(prop, "m_awardDefinition", m_database.AwardDefinitionDatabase.Find("Award_PropDestroyed"));
            PhotonHost.RegisterPrefab(root);
            return prop;
        }

        static void AddPickupSpawner(Prop prop, Pickup pickup)
        {
            // Adds the spawner to a crate that is already registered with Photon, so the
            // registered object gets it too.
            EntityPickupSpawner spawner = prop.gameObject.AddComponent<EntityPickupSpawner>();
            GameContent.SetField(spawner, "m_pickupPrefab", pickup);
        }
    }
}
