/*
 * Keeps one player's lobby, progression and in-round state and mirrors it between peers through
 * Photon. OnPhotonSerializeView writes every replicated field in a fixed order, reads them back in
 * that same order, then hands the stream to the two TransientData instances. Display name and
 * prestige level are not stored here but read on demand from the PhotonPlayer whose ID matches
 * PhotonPlayerID. Purchased upgrades live in a fixed array of MaxCharacterUpgrades ID slots, where
 * an empty string marks a free slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PlayerData
{
	/// <summary>
	/// Per-round counters. The copy constructor also copies DidPlayerDeliverFuel, which
	/// OnPhotonSerializeView does not send, so that flag stays local to each peer.
	/// </summary>
	public class TransientData
	{
		public TransientData()
		{
		}

		public TransientData( TransientData other )
		{
			Initialized = other.Initialized;

			DidPlayerDeliverFuel = other.DidPlayerDeliverFuel;

			Kills = other.Kills;
			Assists = other.Assists;
			PersonalScore = other.PersonalScore;
			TeamworkScore = other.TeamworkScore;
			Deaths = other.Deaths;
			Artifacts = other.Artifacts;
		}

		/// <summary>
		/// Reading must mirror writing exactly: the six counters, then Initialized, each cast back
		/// to the type that was sent.
		/// </summary>
		public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
		{
			if( stream.isWriting )
			{
				stream.SendNext( Kills );
				stream.SendNext( Assists );
				stream.SendNext( PersonalScore );
				stream.SendNext( TeamworkScore );
				stream.SendNext( Deaths );
				stream.SendNext( Artifacts );

				stream.SendNext( Initialized );
			}
			else
			{
				Kills = (int)stream.ReceiveNext();
				Assists = (int)stream.ReceiveNext();
				PersonalScore = (int)stream.ReceiveNext();
				TeamworkScore = (int)stream.ReceiveNext();
				Deaths = (int)stream.ReceiveNext();
				Artifacts = (int)stream.ReceiveNext();

				Initialized = (bool)stream.ReceiveNext();
			}
		}

		public bool Initialized;

		// Tracked in-round
		public int Kills;
		public int Assists;
		public int PersonalScore;
		public int TeamworkScore;
		public int Deaths;

		public int Artifacts;

		public bool DidPlayerDeliverFuel;
	}

	public const string kDisplayNameKey = "PlayerName";
	public const string kPrestigeLevelKey = "PrestigeLevel";

	/// <summary>
	/// Fixes both the length of PurchasedCharacterUpgrades and the number of slots sent over the
	/// network, so every peer must agree on it.
	/// </summary>
	public const int MaxCharacterUpgrades = 16;

	// Set the value to something likely to be outside the range of valid Photon player IDs.
	public const int InvalidPlayerIndex = -1;

	/// <summary>
	/// Length of ActivatableObjectViewIDs; unused slots hold InvalidPlayerIndex after ClearKeyData.
	/// </summary>
	public const int MaxActivatableObjectViewIDs = 4;

	// Time window used by the enemy kill queue to group kills into a multi-kill.
	public const float EnemyMultiKillTimeSeconds = 5.0f;


	/// <summary>
	/// PlayerIndex never changes after this; PhotonPlayerID stays InvalidPlayerIndex until
	/// assigned.
	/// </summary>
	public PlayerData( int playerIndex )
	{
		PlayerIndex = playerIndex;
	}

	/// <summary>
	/// Looked up on every read; the empty string is passed as the fallback, and no lookup happens
	/// when no PhotonPlayer matches.
	/// </summary>
	public string DisplayName
	{
		get
		{
			string displayName = string.Empty;
			PhotonPlayer photonPlayer = GetPhotonPlayer();
			if( photonPlayer != null )
			{
				displayName = Roost.Config.Find<string>( photonPlayer.customProperties, kDisplayNameKey, displayName );
			}

			return displayName;
		}
	}

	public int PrestigeLevel
	{
		get
		{
			int prestigeLevel = 0;
			PhotonPlayer photonPlayer = GetPhotonPlayer();
			if( photonPlayer != null )
			{
				prestigeLevel = Roost.Config.Find<int>( photonPlayer.customProperties, kPrestigeLevelKey, prestigeLevel );
			}

			return prestigeLevel;
		}
	}

	/// <summary>
	/// Sum of the two transient scores, for example 120 personal plus 30 teamwork gives 150; 0 if
	/// Transient is null.
	/// </summary>
	public int TotalScore
	{
		get
		{
			return Transient != null ? Transient.PersonalScore + Transient.TeamworkScore : 0;
		}
	}

	/// <summary>
	/// Resets the per-level state such as readiness, per-level gameplay flags, fuel and key data.
	/// </summary>
	public void ResetBetweenLevels()
	{
		// Experience, SkillPoints, purchased upgrades and the transient stats are left untouched,
		// so progression carries across levels.
		LoadedAndReady = false;
		WasSentToCharacterSelection = false;
		CharacterDefinitionChoiceConfirmed = false;
		DidPlayerGetDamagedThisLevel = false;
		DidPlayerUseMeleeThisLevel = false;
		DidPlayerUseRangedThisLevel = false;
		WaveMVPsThisEncounter = 0;
		FlawlessWavesThisEncounter = 0;
		CharacterPhotonViewID = -1;
		FuelCount = 0;
		VotedToSkipCredits = false;
		ClearKeyData();

	}

	/// <summary>
	/// Both fixed arrays are always sent in full, four view IDs and sixteen upgrade slots, whatever
	/// the count says, so the stream length is constant.
	/// </summary>
	public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		Roost.Debug.Assert( Transient != null );
		Roost.Debug.Assert( StoredTransient != null );

		if( stream.isWriting )
		{
			stream.SendNext( PhotonPlayerID );
			stream.SendNext( ValidPlayer );
			stream.SendNext( LoadedAndReady );
			stream.SendNext( WasSentToCharacterSelection );
			stream.SendNext( CharacterDefinitionID );
			stream.SendNext( CharacterDefinitionChoiceConfirmed );
			stream.SendNext( CharacterPhotonViewID );
			stream.SendNext( FuelCount );
			stream.SendNext( VotedToSkipCredits );

			stream.SendNext( KeyPickupDataID );
			for( int i = 0; i < MaxActivatableObjectViewIDs; ++i )
			{
				stream.SendNext( ActivatableObjectViewIDs[i] );
			}

			stream.SendNext( Experience );
			stream.SendNext( SkillPoints );

			// The count precedes the slots, and the receiver restores both unchanged rather than
			// recounting.
			stream.SendNext( PurchasedCharacterUpgradeCount );
			for( int i = 0; i < MaxCharacterUpgrades; ++i )
			{
				stream.SendNext( PurchasedCharacterUpgrades[i] );
			}
		}
		else
		{
			PhotonPlayerID = (int)stream.ReceiveNext();
			ValidPlayer = (bool)stream.ReceiveNext();
			LoadedAndReady = (bool)stream.ReceiveNext();
			WasSentToCharacterSelection = (bool)stream.ReceiveNext();
			CharacterDefinitionID = (string)stream.ReceiveNext();
			CharacterDefinitionChoiceConfirmed = (bool)stream.ReceiveNext();
			CharacterPhotonViewID = (int)stream.ReceiveNext();
			FuelCount = (int)stream.ReceiveNext();
			VotedToSkipCredits = (bool)stream.ReceiveNext();

			KeyPickupDataID = (string)stream.ReceiveNext();
			for( int i = 0; i < MaxActivatableObjectViewIDs; ++i )
			{
				ActivatableObjectViewIDs[i] = (int)stream.ReceiveNext();
			}

            Experience = (int)stream.ReceiveNext();
            SkillPoints = (int)stream.ReceiveNext();

            PurchasedCharacterUpgradeCount = (int)stream.ReceiveNext();
			for( int i = 0; i < MaxCharacterUpgrades; ++i )
			{
				PurchasedCharacterUpgrades[i] = (string)stream.ReceiveNext();
			}
		}

		// Nested data follows this object's fields; Transient must come before StoredTransient on
		// both sides.
		Transient.OnPhotonSerializeView( stream, info );
		StoredTransient.OnPhotonSerializeView( stream, info );
	}

	/// <summary>
	/// Looks the character up only while the view ID is non-negative and nothing is cached yet;
	/// later calls return the cached component.
	/// </summary>
	public PlayerCharacter GetPlayerCharacter()
	{
		if( CharacterPhotonViewID > -1 && m_localPlayerCharacter == null )
		{
			m_localPlayerCharacter = Roost.Util.GetComponentFromPhotonViewID<PlayerCharacter>( CharacterPhotonViewID );
		}

		return m_localPlayerCharacter;
	}

    /// <summary>
    /// Linear search of the current room's players; returns null when none has PhotonPlayerID.
    /// </summary>
    public PhotonPlayer GetPhotonPlayer()
    {
        return PhotonNetwork.playerList.FirstOrDefault( photonPlayer => photonPlayer.ID == PhotonPlayerID );
    }

	/// <summary>
	/// Clears first, so this player's own key slots are fully replaced by the other player's.
	/// </summary>
	public void CopyKeyData( PlayerData otherPlayer )
	{
		Roost.Debug.Assert( otherPlayer != null );
		ClearKeyData();

		KeyPickupDataID = otherPlayer.KeyPickupDataID;
		for( int i = 0; i < MaxActivatableObjectViewIDs; ++i )
		{
			ActivatableObjectViewIDs[i] = otherPlayer.ActivatableObjectViewIDs[i];
		}
	}

	/// <summary>
	/// A key slot holding InvalidPlayerIndex means empty.
	/// </summary>
	public void ClearKeyData()
	{
		Roost.Debug.Assert( ActivatableObjectViewIDs.Length == MaxActivatableObjectViewIDs );

		KeyPickupDataID = string.Empty;
		for( int i = 0; i < MaxActivatableObjectViewIDs; ++i )
		{
			ActivatableObjectViewIDs[i] = InvalidPlayerIndex;
		}
	}

	/// <summary>
	/// Empty strings are what AddCharacterUpgrade treats as free slots.
	/// </summary>
	public void ClearCharacterUpgrades()
	{
		for( int i = 0; i < MaxCharacterUpgrades; ++i )
		{
			PurchasedCharacterUpgrades[i] = string.Empty;
		}
		PurchasedCharacterUpgradeCount = 0;
	}

	/// <summary>
	/// Empty or unknown IDs are skipped, so this yields only upgrades the database resolves.
	/// </summary>
	public IEnumerable<CharacterUpgrade> GetCharacterUpgrades()
	{
		for( int i = 0; i < MaxCharacterUpgrades; ++i )
		{
			CharacterUpgrade upgrade = ApplicationManager.Instance.GameplayDatabase.CharacterUpgradeDatabase.Find( PurchasedCharacterUpgrades[i] );
			if( upgrade != null )
			{
				yield return upgrade;
			}
		}
	}

	/// <summary>
	/// Does nothing if the ID is already stored or points fall short; e.g. 3 points and a cost of 2
	/// leave 1 point.
	/// </summary>
	public void AddCharacterUpgrade( CharacterUpgrade characterUpgrade )
	{
		Roost.Debug.Assert( characterUpgrade != null );

		// If the player already has the upgrade, no need to buy again.
		if( PurchasedCharacterUpgrades.Contains( characterUpgrade.ID ) )
		{
			return;
		}


		// Determine if the player can afford the upgrade.
		if( SkillPoints < characterUpgrade.SkillPointCost )
		{
			return;
		}

		SkillPoints = Mathf.Max( SkillPoints - characterUpgrade.SkillPointCost, 0 );


		// Add the new upgrade.
		int currentNumberOfUpgrades = PurchasedCharacterUpgradeCount;
		// Fills the first free slot: with slots 0 and 1 used, the ID goes into slot 2 and the
		// count becomes 3.
		for( int i = 0; i < MaxCharacterUpgrades; ++i )
		{
			if( string.IsNullOrEmpty( PurchasedCharacterUpgrades[i] ) )
			{
				PurchasedCharacterUpgrades[i] = characterUpgrade.ID;
				PurchasedCharacterUpgradeCount = i + 1;
				break;
			}
		}
		// The count only rises when a free slot was found, so this catches a full array.
		if( currentNumberOfUpgrades >= PurchasedCharacterUpgradeCount )
		{
			Debug.LogError( string.Format( "Something went wrong when attempting to add character upgrade '{0}'", characterUpgrade.Name ) );
		}
	}


	// Index of this PlayerData object
	public readonly int PlayerIndex;

	// ID of the corresponding PhotonPlayer
	public int PhotonPlayerID = InvalidPlayerIndex;

	// Character selection
	public bool ValidPlayer;
	public bool LoadedAndReady;
	public bool WasSentToCharacterSelection;

	// PlayableCharacterDefinition of the character this player has chosen
	public string CharacterDefinitionID = string.Empty;

	// Whether this player has confirmed their character choice
	public bool CharacterDefinitionChoiceConfirmed;

	// Photon view ID of the PlayerCharacter
	public int CharacterPhotonViewID = InvalidPlayerIndex;

	// Whether the player has voted to skip the credits screen
	public bool VotedToSkipCredits;

	// Progression
	public int Experience;
	public int SkillPoints;

	// Array of unlocked character upgrade IDs
	public string[] PurchasedCharacterUpgrades = new string[MaxCharacterUpgrades];
	/// <summary>
	/// Set to one past the slot most recently filled by AddCharacterUpgrade.
	/// </summary>
	public int PurchasedCharacterUpgradeCount = 0;

	// Fuel
	public int FuelCount;

	// Key
	public string KeyPickupDataID = string.Empty;
	/// <summary>
	/// Holds zeros until ClearKeyData sets every slot to InvalidPlayerIndex.
	/// </summary>
	public int[] ActivatableObjectViewIDs = new int[MaxActivatableObjectViewIDs];

	// Instances of the stats that track things over the course of a single round
	public TransientData StoredTransient = new TransientData();
	/// <summary>
	/// Both instances are replicated; ResetBetweenLevels resets neither.
	/// </summary>
	public TransientData Transient = new TransientData();

	// Gameplay
	public bool DidPlayerGetDamagedThisLevel;
	public bool DidPlayerUseMeleeThisLevel;
	public bool DidPlayerUseRangedThisLevel;

	// Recent kills by this player, used for multi-kill tracking
	public EnemyKillQueue EnemyKillQueue = new EnemyKillQueue( EnemyMultiKillTimeSeconds );

	/// <summary>
	/// Reset to 0 by ResetBetweenLevels, as is FlawlessWavesThisEncounter.
	/// </summary>
	public int WaveMVPsThisEncounter;

	public int FlawlessWavesThisEncounter;

	/// <summary>
	/// Neither replicated nor reset by ResetBetweenLevels.
	/// </summary>
	public int CurrentLevelScore;


	// Cached character looked up from CharacterPhotonViewID
	PlayerCharacter m_localPlayerCharacter;
}
