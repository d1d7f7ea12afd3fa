/*
 * Abstract base for game states: by default each state blocks player and entity control and
 * ignores the game events it is sent, so subclasses override only what they handle. Initialize
 * unlocks and shows the cursor and creates the coroutine keeper that OnEndState releases, so a
 * state must be initialized before it is ended. States are identified across serialization by a
 * hash of their type name, and CreateFromSerializationTypeID turns that number back into a fresh
 * instance of one of six known states.
 */
using System;
using UnityEngine;
using Roost;

public abstract class GameState
{
    /// <summary>
    /// Null until GameState_Initialize runs; OnEndState calls Release on it without a check.
    /// </summary>
    protected CoroutineKeeper m_coroutineKeeper;

    public abstract void Update();
    public virtual bool AllowPlayerControl() { return false; }
    public virtual bool ForcePlayerWalking() { return GameManager.Instance.GameData.ForcePlayerWalking; }
    public virtual bool AllowEntityControl() { return false; }
    public virtual CharacterMessageDefinition CurrentlyPlayingCharacterMessage { get { return null; } }
    /// <summary>
    /// Overrides that do not call base must call GameState_Initialize themselves, or the cursor
    /// stays as before and OnEndState finds no coroutine keeper.
    /// </summary>
    public virtual void Initialize( GameState previousGameState ) { GameState_Initialize( previousGameState ); }
    protected void GameState_Initialize( GameState previousGameState )
    {
        Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
        m_coroutineKeeper = CoroutineKeeper.Create();
    }
    
    public virtual void ShowTitleMessage( string title, string subtitle ) { }
    public virtual void PlaySoundEffect( SoundEffect soundEffect ) { }
    public virtual void ShowCharacterMessage( CharacterMessageDefinition characterMessageDefinition, bool interrupt, bool optional, int speakingPlayerPhotonID = -1/* we don't always know who it's from */ ) { }
    public virtual void ShowTopAlertMessage( AlertMessage alertMessage ) { }
    public virtual void OnEndOfWave( int waveNumber, bool finalWave ) { }
    public virtual void LevelUp( int numLevels ) { }
    public virtual void SoloAttack() { }
    public virtual void ApplyAward( AwardDefinition awardDefinition, bool isPrimaryRecipient ) { }
    public virtual void UnlockAchievement( Achievement achievement ) { }
    public virtual bool RegisterCutscene( CutsceneAction.CutsceneInfo cutsceneInfo ) { return false; }
    public virtual bool CharacterMessageQueueContains( CharacterMessageDefinition characterMessageDefinition ) { return false; }

    /// <summary>
    /// Releases the keeper created during initialization; overrides should call base to keep that
    /// pairing.
    /// </summary>
    public virtual void OnEndState( GameState nextGameState ) { m_coroutineKeeper.Release(); }

    /// <summary>
    /// Builds the scoreboard widget under the overlay transform, wraps it in a controller and
    /// initializes the controller before returning both through the out parameters.
    /// </summary>
    protected void CreateScoreboard( out Scoreboard scoreboard, out ScoreboardController scoreboardController )
    {
        scoreboard = UIManager.Instance.CreateWidget<Scoreboard>( UIManager.Instance.PanelPrefabs.Scoreboard, UIManager.Instance.ScoreboardOverlayTransform );
        scoreboardController = new ScoreboardController( scoreboard );
        scoreboardController.Initialize();
    }

    public int GetTypeID() { return GetSerializationTypeID( GetType() ); }
    public virtual bool RequireConnectedAndReady() { return false; }
    /// <summary>
    /// The ID is the hash code of the type's name string, so the same type yields the same ID as
    /// long as that string hashes the same.
    /// </summary>
    public static int GetSerializationTypeID( Type type ) { Roost.Debug.Assert( type != null ); return type.ToString().GetHashCode(); }
    /// <summary>
    /// Tests the ID against each known state type in turn; an ID that matches none of them fails
    /// the assert and null is returned.
    /// </summary>
    public static GameState CreateFromSerializationTypeID( int stateTypeID )
    {
        GameState newState = null;
        if ( GetSerializationTypeID( typeof( GameState_GameOver ) ) == stateTypeID )
        {
            newState = new GameState_GameOver();
        }
        else if ( GetSerializationTypeID( typeof( GameState_Load ) ) == stateTypeID )
        {
            newState = new GameState_Load();
        }
        else if ( GetSerializationTypeID( typeof( GameState_Main ) ) == stateTypeID )
        {
            newState = new GameState_Main();
        }
        else if ( GetSerializationTypeID( typeof( GameState_HostMigration ) ) == stateTypeID )
        {
            newState = new GameState_HostMigration();
        }
        else if ( GetSerializationTypeID( typeof( GameState_LevelIntro ) ) == stateTypeID )
        {
            newState = new GameState_LevelIntro();
        }
        else if ( GetSerializationTypeID( typeof( GameState_EndOfGameCredits ) ) == stateTypeID )
        {
            newState = new GameState_EndOfGameCredits();
        }
        else
        {
            Roost.Debug.Assert( false );
        }

        return newState;
    }
}
