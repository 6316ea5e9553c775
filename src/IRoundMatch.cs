using System.Collections.Generic;

/// <summary>
/// A match played over several games until a player's points reach RoundMatchGoal.
/// </summary>
public interface IRoundMatch
{
    int RoundMatchGoal { get; set; }
    /// <summary>
    /// Set after a game when several players share the top total at or above the goal.
    /// </summary>
    bool NeedShowdown { get; }
    List<int> ShowdownPlayerIds { get; }
    /// <summary>
    /// The levels picked for the match; games draw from it.
    /// </summary>
    List<RoundMatchLevelInfo> RoundMatchLevelList { get; set; }
}
