/*
 * Drives a point-offense challenge on each update. While any listed prop is alive, it reports how
 * many remain. Once none remain, it waits until every linked continuous spawner has no living
 * enemies, then completes both the action and the game mode's challenge.
 */
using UnityEngine;

public class GameChallengePointOffense : GameChallenge
{
    // Private
    readonly PointOffenseChallengeAction m_pointOffenseChallengeAction;

    // Public
    public GameChallengePointOffense(GameMode gameMode, PointOffenseChallengeAction pointOffenseChallengeAction)
        : base(gameMode, pointOffenseChallengeAction)
    {
        m_pointOffenseChallengeAction = pointOffenseChallengeAction;
    }

    public override void StartChallenge() { /* Nothing to do */ }

    public override void Update()
    {
        int livingProps = 0;
        for (int i = 0; i < m_pointOffenseChallengeAction.Props.Length; ++i)
        {
            if (m_pointOffenseChallengeAction.Props[i].IsAlive)
            {
                ++livingProps;
            }
        }

        // Update dynamic text
        if (livingProps > 0)
        {
            // With the default noun and one of three props alive, this reads "1 of 3 vats
            // remaining".
            Data.WaveInfo = string.Format("{0} of {1} {2} remaining", livingProps, m_pointOffenseChallengeAction.Props.Length, m_pointOffenseChallengeAction.PropPluralNoun);
        }
        else
        {
            // With no props listed, this branch runs from the first update.
            int totalEntityCount = 0;
            for (int i = 0; i < m_pointOffenseChallengeAction.ContinuousSpawners.Length; ++i)
            {
                totalEntityCount += m_pointOffenseChallengeAction.ContinuousSpawners[i].EntityCount;
            }
            if (totalEntityCount > 0)
            {
                // Replaces the prop count text with the objective to clear the enemies that are
                // still alive.
                Data.WaveInfo = string.Empty;
                Data.Objective = "Eliminate the remaining enemies!";
            }
            else
            {
                m_pointOffenseChallengeAction.Complete();
                GameManager.Instance.Mode.CompleteGameChallenge();
            }
        }
    }

    public override void CleanUp()
    {
        // NOTE: In case we exited the challenge early we need to clear this data
        Data.WaveInfo = string.Empty;
        Data.Objective = string.Empty;

        base.CleanUp();
    }
}
