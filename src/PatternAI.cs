using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;


/**
 * An entity controller that can be used to create a pattern for an entity to follow
 */
public class PatternAI : BaseCharacterController<GrimmCharacter>
{
    [SerializeField]
    private PatternBehavior[] m_patternBehaviors = new PatternBehavior[0];


    [SerializeField]
    private float m_turnSpeed = 7.0f;
    public float TurnSpeed
    {
        get
        {
            return m_turnSpeed;
        }
    }

    [SerializeField]
    private float m_detectionConeDegrees = 45.0f;

    [SerializeField]
    private float m_moveCastRadius = 4.0f;


    // Cached
    private PatternBehavior          m_equippedBehavior;
    private AbilityChain             m_equippedAbilityChain;
    private Timer                    m_abilityTimer;
    private Timer                    m_fallbackTimer;
    private int                      m_chainCounter;
    private Transform[]              m_movePoints = new Transform[0];
    private Queue<Vector3>           m_moveCache  = new Queue<Vector3>();


    // Runtime
    private BaseEntity m_target;
    private bool m_abilityInitiated;
    private bool m_inPatternTransition;
    


    // Lifetime
    protected override void Awake()
    {
        base.Awake();

        // Select which pattern to use
        m_equippedBehavior = (from patternBehavior in m_patternBehaviors where patternBehavior.MinHealthPercentage < m_base.Stats.HealthPercentage orderby patternBehavior.MinHealthPercentage descending select patternBehavior).FirstOrDefault();
        Debug.Assert(m_equippedBehavior != null);

        // Select which ability chain from the pattern to use
        m_equippedAbilityChain = m_equippedBehavior.AttackChains[ Random.Range( 0, m_equippedBehavior.AttackChains.Length ) ];
        Debug.Assert(m_equippedAbilityChain != null);

        m_chainCounter    = 0;
        // Set true so the first Update creates the cooldown and fallback timers before
        // m_abilityTimer is read.
        m_abilityInitiated = true;
    }


    // Update
    private void Update()
    {
        if ( GameManager.Instance.AllowEntityControl && m_base.IsControlledLocally && !m_base.IsDead && !m_base.IsHit && !m_base.InAction)
        {
            // When an ability is initiated by this AI, create the cooldown timers
            if ( m_abilityInitiated )
            {
                Debug.Assert(m_equippedBehavior != null);
                Debug.Assert(m_equippedAbilityChain != null);

                // Timers restart after every ability this AI uses, so the cooldown runs from the
                // last use.
                m_abilityTimer = new Timer(m_equippedAbilityChain.AbilityCooldown);
                m_fallbackTimer = new Timer(m_equippedBehavior.FallbackTime);

                // No longer waiting to initiate an ability
                m_abilityInitiated = false;
            }

            

            // Select which ability chain from which pattern to use at random
            if (m_base.Stats.HealthPercentage < m_equippedBehavior.MinHealthPercentage && !m_inPatternTransition )
            {
                // The lookup repeats the Awake query, so the pattern with the highest threshold
                // still below current health wins. If no threshold is below current health the
                // result is null.
                m_equippedBehavior = (from patternBehavior in m_patternBehaviors where patternBehavior.MinHealthPercentage < m_base.Stats.HealthPercentage orderby patternBehavior.MinHealthPercentage descending select patternBehavior).FirstOrDefault();
                Debug.Assert(m_equippedBehavior != null);

                // Initiate pattern transition if the new pattern has a transition chain
                if (m_equippedBehavior.PatternTransitionChain.Abilities.Length > 0)
                {
                    m_equippedAbilityChain = m_equippedBehavior.PatternTransitionChain;
                    m_inPatternTransition = true;
                }

                // Select which ability chain to use if not in a pattern transition
                if ( !m_inPatternTransition )
                {
                    m_equippedAbilityChain = m_equippedBehavior.AttackChains[Random.Range(0, m_equippedBehavior.AttackChains.Length)];
                    Debug.Assert(m_equippedAbilityChain != null);
                }

                m_chainCounter    = 0;
                m_fallbackTimer   = new Timer(m_equippedBehavior.FallbackTime);
                m_abilityTimer    = new Timer(m_equippedAbilityChain.AbilityCooldown);
            }

            //
            // Targeting
            //
            m_target = ( from target in GameManager.Instance.Entities where m_base.IsHostileTowards ( target ) orderby Vector3.Distance ( transform.position, target.transform.position ) select target ).FirstOrDefault();
            if (m_target != null)
            {
                // Always turn towards the target
                Quaternion lookRotation = Quaternion.LookRotation(m_target.transform.position - transform.position);
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * m_turnSpeed);

                // Slerping toward a target above or below tilts the boss, so only yaw is kept.
                transform.eulerAngles = new Vector3( 0, transform.eulerAngles.y, 0); // Lock x and z axis
            }


            //
            // Chain instantiation
            //
            if (m_abilityTimer.HasElapsed)
            {
                // Reset the chain counter if the player has passed through the chain without being attacked
                if (m_chainCounter >= m_equippedAbilityChain.Abilities.Length)
                {
                    ResetAbilityChain();
                }

                // ResetAbilityChain may have just used the reset ability and set
                // m_abilityInitiated, in which case this frame skips attacking.
                if ( !m_abilityInitiated )
                {
                    // Attack if there is a target in front of the enemy or if there is no target but in a pattern transition, to do the pattern transitions move.
                    if ( m_inPatternTransition || ( m_target != null && Vector3.Angle ( m_base.transform.forward, m_target.transform.position - m_base.transform.position ) < m_detectionConeDegrees * 0.5f && TargetingFilters.DoesTargetPassFilter ( m_base, m_target, m_equippedAbilityChain.Abilities[m_chainCounter].TargetingFilters ) ) )
                    {
                        UseAbility(m_equippedAbilityChain.Abilities[m_chainCounter]);

                        ++m_chainCounter;
                    }
                    else if (m_fallbackTimer.HasElapsed)
                    {
                        // If the player got away too far, reset the chain
                        ResetAbilityChain();
                    }
                }
            }
        }
    }

    
    // Actions
    private void UseAbility(AbilityData abilityData)
    {
        Debug.Assert(abilityData != null);

        m_abilityInitiated = true;
        
        // Teleports don't use a target position, so derive the selectable move points
        PatternMoveAbilityData moveAbilityData = abilityData as PatternMoveAbilityData;
        if (moveAbilityData != null)
        {
            m_base.UseAbility(abilityData, null, GetNextMovePositions(moveAbilityData.NumberOfMoves));
        }
        else
        {
            m_base.UseAbility(abilityData, m_target, null);
        }
    }

    private void ResetAbilityChain()
    {
        // Reset the chain ( player escaped )
        m_equippedAbilityChain = m_equippedBehavior.AttackChains[Random.Range(0, m_equippedBehavior.AttackChains.Length)];
        Debug.Assert(m_equippedAbilityChain != null);
        
        m_chainCounter = 0;

        if (m_equippedBehavior.ResetChainAbility != null && !m_inPatternTransition)
        {
            UseAbility(m_equippedBehavior.ResetChainAbility);
        }

        // The transition flag clears only when the transition chain finishes or is abandoned.
        // Until then the pattern check above stays suppressed and no reset ability is used.
        m_inPatternTransition = false;
    }







    // Set the move points
    public void SetMovePoints(Transform[] challengeMovePoints)
    {
        // Move points may only be set once, and the list must be non-empty or the nearest-point
        // lookup below would dereference null.
        Debug.Assert(m_movePoints.Length == 0);
        Debug.Assert(challengeMovePoints.Length > 0);

        m_movePoints = challengeMovePoints;

        // This will be the first teleport point derived, want to avoid it when instantiating the position to reach in the first teleport
        m_moveCache.Enqueue( ( from movePoint in m_movePoints orderby Vector3.Distance( transform.position, movePoint.position ) select movePoint ).FirstOrDefault().position  );
    }

    private Vector3[] GetNextMovePositions(int numberOfMoves)
    {
        Debug.Assert(m_movePoints != null);

        Vector3[] nextMovePositions = new Vector3[numberOfMoves];


        // For the first teleport move, a cast is made towards every selectable position to derive the positions with the most players along the way.
        int mostSurroundingEntities = 0;
        // Points held in the cache are excluded, so a teleport never lands on the last two
        // positions used, nor on the starting point enqueued by SetMovePoints.
        List<Transform> potentialMovePoints = (from movePoint in m_movePoints where ! m_moveCache.Contains( movePoint.position ) select movePoint).ToList();
        List<Transform> potentialPoints = new List<Transform>();


        foreach ( Transform potentialPoint in potentialMovePoints)
        {
            // The count is of player-layer colliders swept along the whole path to the point, not
            // around the point itself. A point three players stand between beats one with a single
            // player in the way.
            int entitiesNear = Physics.SphereCastAll(new Ray(transform.position, potentialPoint.position - transform.position), m_moveCastRadius, (potentialPoint.position - transform.position).magnitude, (1 << GameManager.Instance.Layers.PlayerLayer)).Length;

            // This keeps the points with the most players along the
            // path. Starting at zero means paths that hit no players all tie and are all kept.
            if (entitiesNear > mostSurroundingEntities)
            {
                potentialPoints.Clear();
                mostSurroundingEntities = entitiesNear;
                potentialPoints.Add(potentialPoint);
            }

            else if (entitiesNear == mostSurroundingEntities)
            {
                potentialPoints.Add(potentialPoint);
            }
        }

        System.Action<int, List<Transform>> setPoint = (index, selectablePoints) => 
        {
            Debug.Assert(selectablePoints.Count > 0);

            Transform point = selectablePoints[Random.Range(0, selectablePoints.Count)];

            nextMovePositions[index] = point.position;
            m_moveCache.Enqueue(nextMovePositions[index]);
            // Removing the chosen point from the shared list stops later moves in the same call
            // from reusing it. This needs at least numberOfMoves points outside the cache, or the
            // assert above fails.
            potentialMovePoints.Remove(point);
        };


        // Only the first move is weighted by players along the path; the remaining moves draw
        // uniformly from the other uncached points.
        setPoint(0, potentialPoints);

        for (int i = 1; i < numberOfMoves; ++i)
        {
            setPoint(i, potentialMovePoints);
        }

        // Cache the last 2 points
        while (m_moveCache.Count > 2)
        {
            m_moveCache.Dequeue();
        }

        return nextMovePositions;
    }


    // Behavior that is used in the Pattern, comprised of ability chains that it is associated with.
    [System.Serializable]
    public class PatternBehavior
    {
        public float FallbackTime; // Time agro has been lost to reset back to the first ability.

        [Range(0.0f, 1.0f)]
        public float MinHealthPercentage = 1.0f; // Entity that has health above this should use the associated ability chains.

        public AbilityData ResetChainAbility;
        public AbilityChain PatternTransitionChain; // Chain preformed when transitioning from a higher percentage pattern

        public AbilityChain[] AttackChains = new AbilityChain[0];
    }

    // Chain of abilities used in an order in the Pattern Behavior
    [System.Serializable]
    public class AbilityChain
    {
        public float AbilityCooldown; // Time between using different abilities
        
        public AbilityData[] Abilities = new AbilityData[0];
    }
}
