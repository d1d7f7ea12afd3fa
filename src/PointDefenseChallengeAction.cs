using UnityEngine;
using Roost;

/// <summary>
/// Like wave attack but with different victory conditions.
/// </summary>
public class PointDefenseChallengeAction : WaveChallengeAction
{
   /// <summary>
   /// Prefab to spawn as our primary point.
   /// </summary>
   public Prop PrimaryPointEntityPrefab;
   /// <summary>
   /// Guarded primary point label.
   /// </summary>
   public string PointLabel = "麦古芬装置";
   /// <summary>
   /// Prefab to spawn as our secondary point.
   /// </summary>
   public Prop SecondaryPointEntityPrefab;
   /// <summary>
   /// Where we spawn the primary point.
   /// </summary>
   public Transform GeneratorSpawnPoint;
   /// <summary>
   /// Where we spawn the secondary point.
   /// </summary>
   public Transform[] SubstationSpawnPoints = new Transform[0];
   /// <summary>
   /// Message when one substation is left.
   /// </summary>
   public CharacterMessageDefinition OneSubstationLeftMessage;
   /// <summary>
   /// Message when all substations are done.
   /// </summary>
   public CharacterMessageDefinition AllSubstationsDestroyedMessage;
   /// <summary>
   /// Message when the generator is low on health.
   /// </summary>
   public CharacterMessageDefinition GeneratorLowHealthMessage;
   /// <summary>
   /// Low health threshold for generator.
   /// </summary>
   public float GeneratorLowHealthThreshold = 0.3f;
   /// <summary>
   /// Message when a substation is low on health.
   /// </summary>
   public CharacterMessageDefinition SubstationLowHealthMessage;
   /// <summary>
   /// Low health threshold for substations.
   /// </summary>
   public float SubstationLowHealthThreshold = 0.5f;

   /// <summary>
   /// Alert message when generator is under attack.
   /// </summary>
   public AlertMessage GeneratorUnderAttackAlert;
   /// <summary>
   /// Alert message when substations are under attack.
   /// </summary>
   public AlertMessage SubstationUnderAttackAlert;

   /// <summary>
   /// Award for flawless completion of wave 1.
   /// </summary>
   public AwardDefinition Award_FlawlessWave;

   /// <summary>
   /// See base for details.
   /// </summary>
   protected override GameChallenge ConstructGameChallenge()
   {
      // Unlike the payload action, this does not assert it runs on the server before building the
      // challenge.
      return new GameChallengePointDefense(GameManager.Instance.Mode, this);
   }
}
