/*
 * Plays a footstep sound at m_footsteps when Step is called, choosing between the run and walk
 * clip by their current blend weight. Nothing plays when a required reference is missing, when
 * neither clip has a state, when the character is not grounded, or when the chosen clip's weight
 * is zero.
 */
using UnityEngine;

public class StepAnimationEventHandler : MonoBehaviour
{
    [SerializeField]
    private BaseCharacter m_character;
    [SerializeField]
    private SoundEffect m_footstepSound;
    [SerializeField]
    private Animation m_animation;
    [SerializeField]
    private AnimationClip m_run;
    [SerializeField]
    private AnimationClip m_walk;
    [SerializeField]
    private Transform m_footsteps;

    public void Step()
    {
        if (m_footsteps == null || m_character == null || m_animation == null)
        {
            return;
        }

        AnimationState runAnimState = null;
        AnimationState walkAnimState = null;
        if (m_run != null)
        {
            runAnimState = m_animation[m_run.name];
        }
        if (m_walk != null)
        {
            walkAnimState = m_animation[m_walk.name];
        }
        if (runAnimState == null && walkAnimState == null)
        {
            return;
        }

        // Run wins ties, so equal weights of 0.5 play the run state. The else branch covers every
        // remaining case, because a null run state at that point means the walk state exists.
        if (runAnimState != null && (walkAnimState == null || runAnimState.weight >= walkAnimState.weight))
        {
            PlayFootstepForAnimationState(runAnimState);
        }
        else if (walkAnimState != null && (runAnimState == null || runAnimState.weight < walkAnimState.weight))
        {
            PlayFootstepForAnimationState(walkAnimState);
        }
    }

    private void PlayFootstepForAnimationState(AnimationState animationState)
    {
        if (animationState == null)
        {
            return;
        }

        if (m_character.IsGrounded && animationState.weight > 0f)
        {
            SoundEffect.Create3DAudioInstance(m_footstepSound, m_footsteps.position, m_footsteps);
        }
    }
}
