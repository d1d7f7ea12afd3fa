using UnityEngine;

/// <summary>
/// An AI ability that moves the user through several of the pattern's move points (PatternAI picks
/// them and passes them as the ability's target positions).
/// </summary>
[CreateAssetMenu(fileName = "PatternMoveAbilityData", menuName = "AbilityData/Pattern Move AbilityData")]
public class PatternMoveAbilityData : AIAbilityData
{
    public int NumberOfMoves = 1;
}
