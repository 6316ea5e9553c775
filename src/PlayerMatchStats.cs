using UnityEngine;

/// <summary>
/// One player's totals over a whole match, built by MatchStatsHandler when the match starts and
/// added to after every game.
/// </summary>
public class PlayerMatchStats
{
    public int PlayerIdentity { get; set; }
    public string PlayerName { get; set; }
    /// <summary>
    /// Index of the player in MatchManager.PlayerSettings when the match started.
    /// </summary>
    public int PlayerOrderInMatch { get; set; }
    /// <summary>
    /// Order in the last game, or -1 when the player sat it out.
    /// </summary>
    public int PlayerOrderInGame { get; set; } = -1;
    public Color PlayerColor { get; set; }
    public Skin PlayerSkin { get; set; }
    /// <summary>
    /// 1-based rank by TotalRoundMatchPoint; tied players share a rank.
    /// </summary>
    public int MatchRanking { get; set; }

    public int TotalGridCount { get; set; }
    public int TotalKillCount { get; set; }
    public int TotalDeathCount { get; set; }
    public int TotalItemEatenCount { get; set; }
    public int TotalCoinCount { get; set; }
    public int TotalRoundMatchPoint { get; set; }
    /// <summary>
    /// TotalRoundMatchPoint before the last game was added.
    /// </summary>
    public int PrevTotalRoundMatchPoint { get; set; }
}
