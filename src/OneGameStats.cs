using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The numbers of one game, created when the game starts. Players are added as they are created,
/// in their order in the game, and their final counts are taken at game over.
/// </summary>
public class OneGameStats
{
    private List<PlayerGameStats> m_PlayerStats = new List<PlayerGameStats>();
    /// <summary>
    /// The controller behind each entry of m_PlayerStats, at the same index.
    /// </summary>
    private List<PlayerController> m_Players = new List<PlayerController>();

    /// <summary>
    /// In the order the players were added.
    /// </summary>
    public ReadOnlyCollection<PlayerGameStats> PlayerStats { get { return m_PlayerStats.AsReadOnly(); } }

    /// <summary>
    /// The largest grid count at game over; 0 before then or with no players.
    /// </summary>
    public int HighestScore { get; private set; }

    public void AddNewPlayerGameStats(PlayerController playerController)
    {
        var stats = new PlayerGameStats();
        stats.PlayerIdentity = playerController.Identity;
        stats.PlayerOrderInMatch = playerController.OrderInMatch;
        stats.PlayerOrderInGame = playerController.OrderInGame;
        stats.PlayerColor = playerController.PlayerColor;

        // Nothing else keeps count of eaten items, so they are counted as they happen.
        playerController.OnPlayerEatItemCallback += (item) => { stats.ItemEatenCount++; };

        m_PlayerStats.Add(stats);
        m_Players.Add(playerController);
    }

    /// <summary>
    /// Takes every player's final counts; called at game over, before the match reads them.
    /// </summary>
    public void CalculateEndGameStats()
    {
        HighestScore = 0;
        for (int i = 0; i < m_Players.Count; i++)
        {
            PlayerController playerController = m_Players[i];
            PlayerGameStats stats = m_PlayerStats[i];

            stats.GridCount = playerController.GridCount;
            stats.CoinCount = playerController.CoinCount;
            stats.GameRanking = playerController.GameRanking;

            // Kills and deaths are counted by the holder on the player object, if it has one.
            var holder = playerController.GetComponent<InGamePlayerStatsHolder>();
            if (holder != null)
            {
                stats.KillCount = holder.KillCount;
                stats.DeathCount = holder.DeathCount;
            }

            if (stats.GridCount > HighestScore)
            {
                HighestScore = stats.GridCount;
            }
        }
    }
}
