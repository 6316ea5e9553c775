using UnityEngine;

/// <summary>
/// One player's numbers for a single game. Who the player is comes from the controller when the
/// player is added; the counts are taken when the game ends.
/// </summary>
public class PlayerGameStats
{
    public int PlayerIdentity { get; set; }
    public int PlayerOrderInMatch { get; set; }
    public int PlayerOrderInGame { get; set; }
    public Color PlayerColor { get; set; }

    public int GridCount { get; set; }
    public int CoinCount { get; set; }
    /// <summary>
    /// 1 for the leader; players with equal grid counts share a ranking.
    /// </summary>
    public int GameRanking { get; set; } = 1;
    public int KillCount { get; set; }
    public int DeathCount { get; set; }
    public int ItemEatenCount { get; set; }
}
