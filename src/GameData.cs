/*
 * Holds the game state that is shared over Photon: campaign and checkpoint progress, the text and
 * flags that drive objective, payload and timer UI, and a fixed table of per-player slots. Players
 * are found by slot validity, character view ID or Photon player ID. ResetBetweenLevels clears the
 * per-level UI state and each slot. OnPhotonSerializeView writes or reads the shared fields in one
 * fixed order and then passes the same stream to every player slot in index order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GameData
{
    // Constants

    private const int kNumArtifactsForCredits = 30;
    public const int maxSubstations = 8;
	public const int maxPlayers = 4;

    // Public Properties

    public string CampaignID = string.Empty;
    public string LastIncompleteLevelID = string.Empty;
    public int LastCheckpoint;
    public int NumArtifactsThisSession;
    public string MusicTrackID = string.Empty;
    public bool ForcePlayerWalking;
    public string Objective = string.Empty;
	public string WaveInfo = string.Empty;
    public string EnemyCount = string.Empty;
    public bool ShowObjectiveBarUI;
    public float ObjectiveBarHealth;
    public string ObjectiveBarLabel = string.Empty;
    public bool ShowPayloadUI;
    public float PayloadProgress;
    public string PayloadLabel = string.Empty;
    public bool ShowPayloadFuelUI;	
    public bool ShowTimer;
    public string TimerLabel = string.Empty;
    public float NetworkTimerExpireTime;

    /// <summary>
    /// The array reference is readonly, but ResetPlayerData still replaces its elements. The
    /// constructor fills every slot, so the slots are never null.
    /// </summary>
    public readonly PlayerData[] Players = new PlayerData[maxPlayers];

    public int ActivePlayerCount
    {
        get { return Players.Count(player => player.ValidPlayer == true); }
    }

    public IEnumerable<PlayerData> ValidPlayers
    {
        get { return Players.Where(player => player.ValidPlayer == true); }
    }

    public int PlayerCharacterCount
    {
        // Counts slots that have a spawned character. This can differ from ActivePlayerCount,
        // which counts slots marked valid.
        get { return Players.Count(player => player.GetPlayerCharacter() != null); }
    }

    public bool DidUnlockSecretEnding
	{
		get { return NumArtifactsThisSession >= kNumArtifactsForCredits; }
    }

    // Constructor

    public GameData()
    {
        // Each slot gets its own index, so PlayerData.PlayerIndex matches its position in the
        // array. ResetPlayerData depends on this.
        for (int i = 0; i < maxPlayers; ++i)
        {
            Players[i] = new PlayerData(i);
        }
    }

    // Public Methods

    public PlayerData GetFirstUnallocatedPlayerData()
    {
        // Returns null when all four slots are valid.
        return Players.FirstOrDefault(playerData => playerData.ValidPlayer == false);
    }

    /// <summary>
    /// The old object is replaced, not cleared in place. Any caller still holding the old reference
    /// keeps stale data, so callers should use the returned instance.
    /// </summary>
    public PlayerData ResetPlayerData(PlayerData playerData)
    {
        PlayerData newPlayerData = new PlayerData(playerData.PlayerIndex);
        Players[playerData.PlayerIndex] = newPlayerData;
        return newPlayerData;
    }

    public PlayerData GetPlayerData(PlayerCharacter playerCharacter)
    {
        if (playerCharacter == null)
        {
            return null;
        }

        // Matches on the character's photon view ID. If no slot holds that ID, this returns null.
        return Players.FirstOrDefault((player) => { return player.CharacterPhotonViewID == playerCharacter.photonView.viewID; });
    }

    public PlayerData GetPlayerDataFromPhotonPlayer(PhotonPlayer photonPlayer)
    {
        if (photonPlayer == null)
        {
            return null;
        }

        return GetPlayerDataFromPhotonPlayerID(photonPlayer.ID);
    }

    public PlayerData GetPlayerDataFromCharacterPhotonViewID(int characterPhotonViewID)
    {
        return Players.FirstOrDefault((player) => { return player.CharacterPhotonViewID == characterPhotonViewID; });
    }

    public PlayerData GetPlayerDataFromPhotonPlayerID(int photonPlayerID)
    {
        return Players.FirstOrDefault((player) => { return player.PhotonPlayerID == photonPlayerID; });
    }

    /// <summary>
    /// Finds the local machine's slot through PhotonNetwork.player. It returns null if no slot
    /// carries that player's ID.
    /// </summary>
    public PlayerData GetLocalPlayerData()
    {
        return GetPlayerDataFromPhotonPlayer(PhotonNetwork.player);
    }
		
	/// <summary>
	/// Campaign ID, last incomplete level, checkpoint and artifact count are left unchanged, so
	/// they carry over from one level to the next. The objective bar health is reset to full (1),
	/// not to 0.
	/// </summary>
	public void ResetBetweenLevels()
    {
		MusicTrackID = string.Empty;
		ForcePlayerWalking = false;
		Objective = string.Empty;
		WaveInfo = string.Empty;
		EnemyCount = string.Empty;
		ShowObjectiveBarUI = false;
		ObjectiveBarHealth = 1.0f;
		ObjectiveBarLabel = string.Empty;
		ShowPayloadUI = false;
		PayloadProgress = 0;
        PayloadLabel = string.Empty;
        ShowPayloadFuelUI = false;
        ShowTimer = false;
        TimerLabel = string.Empty;
        NetworkTimerExpireTime = 0.0f;
        
        foreach (PlayerData playerData in Players)
        {
            Roost.Debug.Assert(playerData != null);
            playerData.ResetBetweenLevels();
        }
    }

    // IPhotonView Methods

    public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
    {
        // The values are sent in a fixed order, and the reading branch must receive them in
        // exactly the same order and types. Adding a field means adding it at the same position in
        // both branches.
        if( stream.isWriting == true )
        {
            stream.SendNext( CampaignID );
            stream.SendNext( LastIncompleteLevelID );
            stream.SendNext( LastCheckpoint );
			stream.SendNext( NumArtifactsThisSession );
			stream.SendNext( MusicTrackID );
			stream.SendNext( ForcePlayerWalking );
			stream.SendNext( Objective );
			stream.SendNext( WaveInfo );
			stream.SendNext( EnemyCount );
			stream.SendNext( ShowObjectiveBarUI );
			stream.SendNext( ObjectiveBarHealth );
			stream.SendNext( ObjectiveBarLabel );
			stream.SendNext( ShowPayloadUI );
			stream.SendNext( PayloadProgress );
			stream.SendNext( PayloadLabel );
			stream.SendNext( ShowPayloadFuelUI );
            stream.SendNext( ShowTimer );
            stream.SendNext( TimerLabel );
			stream.SendNext( NetworkTimerExpireTime );
        }
        else
        {
            // Each cast must match the type that was sent; for example, LastCheckpoint goes out as
            // an int and must be read back as int.
            this.CampaignID = (string)stream.ReceiveNext();
            this.LastIncompleteLevelID = (string)stream.ReceiveNext();
            this.LastCheckpoint = (int)stream.ReceiveNext();
			this.NumArtifactsThisSession = (int)stream.ReceiveNext();
			this.MusicTrackID = (string)stream.ReceiveNext();
			this.ForcePlayerWalking = (bool)stream.ReceiveNext();
			this.Objective = (string)stream.ReceiveNext();
			this.WaveInfo = (string)stream.ReceiveNext();
			this.EnemyCount = (string)stream.ReceiveNext();
			this.ShowObjectiveBarUI = (bool)stream.ReceiveNext();
			this.ObjectiveBarHealth = (float)stream.ReceiveNext();
			this.ObjectiveBarLabel = (string)stream.ReceiveNext();
			this.ShowPayloadUI = (bool)stream.ReceiveNext();
			this.PayloadProgress = (float)stream.ReceiveNext();
			this.PayloadLabel = (string)stream.ReceiveNext();
			this.ShowPayloadFuelUI = (bool)stream.ReceiveNext();
            this.ShowTimer = (bool)stream.ReceiveNext();
            this.TimerLabel = (string)stream.ReceiveNext();
			this.NetworkTimerExpireTime = (float)stream.ReceiveNext();
        }
        
        // Player slots are serialized after the shared fields and in array order, on both writing
        // and reading, so the two ends keep the same stream position.
        foreach( PlayerData playerData in Players )
        {
            playerData.OnPhotonSerializeView( stream, info );
        }
    }
}
