using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Server-side owner of every enemy; each is either in one engagement or waiting idle in the
/// unallocated set.
/// </summary>
public class EngagementManager
{
    // Private
    List<EntityEngagement> m_engagements = new List<EntityEngagement>();
    HashSet<RWBYAI> m_enemies = new HashSet<RWBYAI>();
    HashSet<RWBYAI> m_unallocatedEnemies = new HashSet<RWBYAI>();

    // Public
    public EngagementManager()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        // Initialize all player engagements
        foreach (PlayerData playerData in GameManager.Instance.GameData.Players)
        {
            Roost.Debug.Assert(playerData != null);
            // Player engagements are made up front and never removed, so each player keeps a slot
            // even before a character exists.
            m_engagements.Add(new PlayerEngagement(playerData, this));
        }
    }

    public void OnAICreated(RWBYAI enemy)
    {
        Roost.Debug.Assert(enemy != null);

        // Track enemy
        m_enemies.Add(enemy);

        // Find new engagement
        ReleaseAI(enemy);
    }

    /// <summary>
    /// Return point for any AI that loses its engagement or target; it must already be tracked and
    /// not already waiting.
    /// </summary>
    void ReleaseAI(RWBYAI ai)
    {
        Roost.Debug.Assert(ai != null);
        Roost.Debug.Assert(m_enemies.Contains(ai));
        Roost.Debug.Assert(!m_unallocatedEnemies.Contains(ai));

        // Ignore dead enemies
        var entity = ai.GetComponent<BaseEntity>();
        Roost.Debug.Assert(entity != null);
        if (entity.IsDead)
        {
            // Dead AIs stop being tracked here instead of being handed back to the idle state.
            m_enemies.Remove(ai);
            return;
        }

        // Track unallocated enemies
        m_unallocatedEnemies.Add(ai);

        // Check if the AI has a current enemy
        BaseEntity enemy = ai.GetAggroTarget();
        if (enemy != null)
        {
            EnemySpotted(ai, enemy);
        }
        else
        {
            // The idle state calls back here (once no longer waiting) or into EnemySpotted, closing
            // the loop until the AI dies.
            ai.SwitchState(new RWBYAI.IdleState(ai, (RWBYAI idleAI) => { m_unallocatedEnemies.Remove(idleAI); ReleaseAI(idleAI); }, EnemySpotted));
        }
    }

    public void Update()
    {
        // Update engagements
        foreach (EntityEngagement engagement in m_engagements)
        {
            Roost.Debug.Assert(engagement != null);
            engagement.Update();
        }

        // Remove engagements no longer needed
        m_engagements.RemoveAll((EntityEngagement engagement) => { return engagement.ShouldCleanUp(); });
    }

    void EnemySpotted(RWBYAI ai, BaseEntity victim)
    {
        Roost.Debug.Assert(ai != null);
        Roost.Debug.Assert(victim != null);
        Roost.Debug.Assert(m_enemies.Contains(ai));
        Roost.Debug.Assert(m_unallocatedEnemies.Contains(ai));

        // Find engagement
        EntityEngagement engagement = m_engagements.FirstOrDefault((EntityEngagement element) => { return element.ValidTarget && element.Target == victim; });

        // Create new engagement if necessary
        if (engagement == null)
        {
            engagement = new EntityEngagement(victim, this);
            m_engagements.Add(engagement);
        }

        // Assign AI
        m_unallocatedEnemies.Remove(ai);
        engagement.AddAggressor(ai);
    }

    /// <summary>
    /// All AIs attacking one target, taking turns so only one swings per timer period.
    /// </summary>
    public class EntityEngagement
    {
        // Private
        public HashSet<RWBYAI> m_aggressors = new HashSet<RWBYAI>();
        Roost.Timer m_attackTimer = new Roost.Timer(0f);
        readonly EngagementManager m_engagementManager;

        // Public
        public bool ValidTarget { get { return Target != null && !Target.IsDead; } }
        public BaseEntity Target { get; protected set; }
        
        public EntityEngagement(BaseEntity entity, EngagementManager engagementManager)
        {
            Roost.Debug.Assert(engagementManager != null);

            // Initialize
            m_engagementManager = engagementManager;
            Target = entity;
        }

        public virtual bool ShouldCleanUp()
        {
            return m_aggressors.Count == 0;
        }

        public virtual void Update()
        {
            if (!ValidTarget)
            {
                return;
            }

            EngagementData data = GameManager.Instance.GameplayDatabase.EngagementData;

            // Check if we should attack
            if (m_attackTimer.HasElapsed)
            {
                // Use the aggressor with the least recent attack time so that they aren't attacking all at once
                RWBYAI validAI = m_aggressors.Where((RWBYAI ai) => { return ai.CanAttack(); }).OrderBy((RWBYAI ai) => { return ai.Engagement.LastAttackTime; }).FirstOrDefault();

                if (validAI != null)
                {
                    // Attack!
                    validAI.Attack(Target);

                    // Set attack time smuggly equal to an amount that works in current aggression
                    data.MeleeHitCurve.preWrapMode = WrapMode.ClampForever;
                    data.MeleeHitCurve.postWrapMode = WrapMode.ClampForever;
                    // The next delay depends on the summed melee score of every aggressor,
                    // including those that can't attack right now.
                    m_attackTimer = new Roost.Timer(data.MeleeHitCurve.Evaluate(m_aggressors.Sum((RWBYAI ai) => { return ai.MeleeScore; })));
                }
            }
        }

        // Internal
        public void AddAggressor(RWBYAI ai)
        {
            Roost.Debug.Assert(ai != null);

            // Add aggressor
            m_aggressors.Add(ai);

            // Attack target
            ai.SwitchState(new RWBYAI.AggressiveState(ai, RemoveAggressor, Target, OnEnemyLost));
        }

        /// <summary>
        /// Losing the target is handled like any other removal; the AI goes back to the manager to
        /// find a new engagement.
        /// </summary>
        void OnEnemyLost(RWBYAI ai)
        {
            RemoveAggressor(ai);
        }

        void RemoveAggressor(RWBYAI ai)
        {
            Roost.Debug.Assert(ai != null);
            Roost.Debug.Assert(m_aggressors.Contains(ai));

            // Remove aggressor
            m_aggressors.Remove(ai);

            // Let the manager find a new engagement
            m_engagementManager.ReleaseAI(ai);
        }
    }

    /// <summary>
    /// Base constructor gets a null target; the character is filled in once the player becomes
    /// valid, and until then updates do nothing.
    /// </summary>
    public class PlayerEngagement : EntityEngagement
    {
        readonly PlayerData m_playerData;

        public PlayerEngagement(PlayerData playerData, EngagementManager engagementManager) : base(null, engagementManager)
        {
            Roost.Debug.Assert(playerData != null);
            m_playerData = playerData;
        }

        public override bool ShouldCleanUp()
        {
            // Don't cleanup player engagements
            return false;
        }

        public override void Update()
        {
            // Update target
            if (Target == null && m_playerData.ValidPlayer)
            {
                Target = m_playerData.GetPlayerCharacter();
            }

            // Run normal update
            base.Update();
        }
    }
}
