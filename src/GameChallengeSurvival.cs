/*
 * Defines a GameChallenge subtype whose constructor passes the game mode and action unchanged to
 * the base class.
 */
using UnityEngine;

public class GameChallengeSurvival : GameChallenge {
	public GameChallengeSurvival(GameMode gameMode, GameChallengeAction action) : base(gameMode, action) {
		
	}
	
    public override void StartChallenge() {
        
    }

    public override void Update() {
		
	}
}
