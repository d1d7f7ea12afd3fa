/*
 * Asset, created from the Databases menu, holding the effect prefabs and particle systems for
 * hits, level-up and dust.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/FXDatabase")]
public class FXDatabase : ScriptableObject
{
    public Transform BlockHitSpark;
    public Transform IceBlockHit;
    public Transform IceBlockBreak;
    
    public Transform LevelUp;

    public ParticleSystem DustSpike;
    public ParticleSystem DustWave;
    public ParticleSystem DodgeWave;
}
