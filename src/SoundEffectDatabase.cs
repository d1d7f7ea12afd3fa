/*
 * Asset listing SoundEffect entries through ObjectDatabase, plus a default 3D AudioSource and
 * named cues for counter and team-attack prompts.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/SoundEffectDatabase")]
public class SoundEffectDatabase : ObjectDatabase<SoundEffect>
{
    public AudioSource Default3DAudioSource;

    [Tooltip("Plays when you first have the opportunity to counter an enemy attack.")]
    public SoundEffect OnCounter;

    [Tooltip("Plays when an attack indicator for a non-counterable attack first appears.")]
    public SoundEffect OnNonCounterableAttack;

    [Tooltip("Plays when you first create a team attack opportunity.")]
    public SoundEffect OnTeamAttackSetup;

    [Tooltip("Plays when you have the ability to perform a team attack.")]
    public SoundEffect OnTeamAttackOpportunity;
}
