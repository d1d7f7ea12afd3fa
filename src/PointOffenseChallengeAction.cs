/*
 * Holds the props, their plural display noun and the spawners for a point-offense challenge, and
 * builds the matching challenge.
 */
using UnityEngine;

public class PointOffenseChallengeAction : GameChallengeAction
{
    // Public
    public string PropPluralNoun = "vats";
    public Prop[] Props = new Prop[0];
    public ContinuousSpawner[] ContinuousSpawners = new ContinuousSpawner[0];

    protected override GameChallenge ConstructGameChallenge()
    {
        return new GameChallengePointOffense(GameManager.Instance.Mode, this);
    }
}
