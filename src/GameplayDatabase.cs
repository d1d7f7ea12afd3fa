/*
 * Central asset that references every gameplay database and definition asset. Initialize gathers
 * playable character and enemy definitions into one set, and GetEntityDefinitionByID searches it,
 * so Initialize must run before any lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

[CreateAssetMenu]
public class GameplayDatabase : ScriptableObject
{
    #region Engagement Data
    public EngagementData EngagementData;
    #endregion

    #region Characters
    public PlayableCharacterDatabase PlayableCharacters; 
    public EnemyDatabase Enemies; //include sub databases
    public CharacterMessageDatabase CharacterMessages;
    public AlertMessageDatabase AlertMessages;
    public HitInfoDatabase HitInfo;
    #endregion

    #region Audio
    public MusicDatabase MusicDatabase;
    public SoundEffectDatabase SoundEffectDatabase;
    #endregion

    #region Player Progression
    public CharacterUpgradeDatabase CharacterUpgradeDatabase;
    public ProgressionCurve DefaultProgressionCurve;
    #endregion

    #region GameplayObjects
    public AbilityDataDatabase AbilityDataDatabase;
    public PickupDataDatabase PickupDataDatabase;
    #endregion

    #region Scene flow
    public LevelDefinitionDatabase LevelDefinitionDatabase;
    public CampaignDefinitionDatabase CampaignDefinitionDatabase;
    #endregion

    #region Camera
    public CameraShakeDefinitionDatabase CameraShakeDefinitionDatabase;
    #endregion

    #region Users/Profiles
    public AwardDefinitionDatabase AwardDefinitionDatabase;
    public AchievementDatabase AchievementDatabase;
    public StatDatabase StatDatabase;
    public InputBindingDatabase InputBindingDatabase;
    public EnemyEncounterSetDatabase EnemyEncounterSetDatabase;
    #endregion


    #region FX
    public FXDatabase FXDatabase;
    #endregion
    

    #region Private Members
    /// <summary>
    /// Not serialized, so the set starts empty after each load and Initialize rebuilds it.
    /// </summary>
    [NonSerialized]
    private HashSet<EntityDefinition> m_entityDefinitions = new HashSet<EntityDefinition>();
    #endregion

    public void Initialize()
    {
        // A set that already holds entries means Initialize has run, so repeat calls do nothing.
        if (m_entityDefinitions.Any())
        {
            return;
        }

        foreach (PlayableCharacterDefinition playableCharacterDefinition in PlayableCharacters.GetData())
        {
            m_entityDefinitions.Add(playableCharacterDefinition);
        }

        foreach (EnemyDefinition enemyDefinition in Enemies.GetData())
        {
            m_entityDefinitions.Add(enemyDefinition);
        }

        // Fails when both databases gave no definitions.
        Debug.Assert(m_entityDefinitions.Any());
    }

    public EntityDefinition GetEntityDefinitionByID(string id)
    {
        Debug.Assert(m_entityDefinitions.Any());

        // Linear scan of the set: returns null when no ID matches, and with duplicate IDs which
        // entry wins depends on the set's order.
        return m_entityDefinitions.FirstOrDefault((EntityDefinition entry) =>
        {
            return entry.ID == id;
        });
    }


}
