/*
 * Keeps per-game and whole-match player statistics in a ScriptableObject that listens to a
 * MatchManager. After HandleOnMatchManagerRegistered subscribes it, every match that is set gets
 * this handler assigned, and every match start rebuilds one PlayerMatchStats per player setting.
 * At the end of each battle game, the current OneGameStats are added into the match totals and
 * match rankings are recomputed. HandleOnOneGameInitialCallback must create CurrGameStats before
 * HandleOnPlayerInit adds players to it. RoundMatchLevelInfo pairs a level id with the used flag
 * that round matches rotate on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "MatchStatsHandler", menuName = "GlobalHandler/MatchStatsHandler")]
public class MatchStatsHandler : ScriptableObject
{
   
    [SerializeField]
    private List<int> m_RewardPoint;

    private List<PlayerMatchStats> m_PlayerMatchStats = new List<PlayerMatchStats>();
    public ReadOnlyCollection<int> RewardPoint { get { return m_RewardPoint.AsReadOnly(); } }
    public ReadOnlyCollection<PlayerMatchStats> PlayerMatchStats { get { return m_PlayerMatchStats.AsReadOnly(); } }
    public OneGameStats CurrGameStats { get; private set; }

    public PlayerMatchStats GetPlayerMatchStatWithId(int identity)
    {
        // A linear scan by identity; returns null when that id has no stats.
        foreach (var item in PlayerMatchStats)
        {
            if (item.PlayerIdentity == identity)
            {
                return item;
            }
        }
        return null;
    }



    public void HandleOnMatchManagerRegistered(MatchManager matchManager)
    {
        matchManager.OnSetMatch += handleOnSetMatch;
        matchManager.OnMatchStarted += handleOnMatchStarted;
        matchManager.OnPreOneGameOver += handlOnPreOneGameOver;
    }

    public void HandleOnOneGameInitialCallback()
    {
        CurrGameStats = new OneGameStats();
    }

    public void HandleOnPlayerInit(PlayerController playerController)
    {
        CurrGameStats.AddNewPlayerGameStats(playerController);
    }

    private void handleOnSetMatch(MatchBase match)
    {
        match.MatchStatsHandler = this;
    }

    private void handleOnMatchStarted(MatchManager.MatchStartedEventArgs args)
    {
       
        var playerSettings = args.PlayerSettings;

        var matchManagerIds = playerSettings.Select(x => x.Identity).ToList();

        var names = playerSettings.Select(x => x.Name).ToList();
        var colors = playerSettings.Select(x => x.ColorId).ToList();
        var skins = playerSettings.Select(x => x.SkinId).ToList();

        // Earlier match stats are dropped, so totals start again from zero at each match start.
        m_PlayerMatchStats.Clear();
        for (int i = 0; i < playerSettings.Count; i++)
        {
            var stat = new PlayerMatchStats();
            stat.PlayerIdentity = matchManagerIds[i];
            stat.PlayerName = names[i];
            // PlayerOrderInMatch is the list index, which the game-over handler relies on to look
            // up each player's match stats.
            stat.PlayerOrderInMatch = i;
            stat.PlayerColor = GameConstant.GetColorByIndex(colors[i]);
            stat.PlayerSkin = GameCollectables.GetSkin(skins[i]).SkinObject;
            m_PlayerMatchStats.Add(stat);
        }
    }


    private void handlOnPreOneGameOver(MatchManager.PreOneGameOverEventArgs args)
    {
        // Only games reported as Battle update the match totals.
        if (args.MatchType != MatchManager.MatchTypes.Battle) return;
        CurrGameStats.CalculateEndGameStats();

        foreach (var stats in PlayerMatchStats)
        {
            // Players absent from this game keep PlayerOrderInGame at -1; each previous total is
            // saved before new points are added.
            stats.PlayerOrderInGame = -1;
            stats.PrevTotalRoundMatchPoint = stats.TotalRoundMatchPoint;
        }

        foreach (var item in CurrGameStats.PlayerStats)
        {
            var playerStats = PlayerMatchStats[item.PlayerOrderInMatch];
            playerStats.PlayerOrderInGame = item.PlayerOrderInGame;
            playerStats.TotalGridCount += item.GridCount;
            playerStats.TotalKillCount += item.KillCount;
            playerStats.TotalDeathCount += item.DeathCount;
            playerStats.TotalItemEatenCount += item.ItemEatenCount;
            playerStats.TotalCoinCount += item.CoinCount;
            // Ranking 1 takes RewardPoint[0]: with rewards 5, 3, 1, second place adds 3.
            playerStats.TotalRoundMatchPoint += RewardPoint[item.GameRanking - 1];
        }


        var list = new List<PlayerMatchStats>(PlayerMatchStats);
        // Ordering by the negated total gives highest points first; OrderBy is stable, so tied
        // players keep their match order.
        var sortedStatsAll = list.OrderBy(stat => -stat.TotalRoundMatchPoint).ToList();


        var currRank = -1;
        for (int i = 0; i < sortedStatsAll.Count; i++)
        {
            {
                var curr = sortedStatsAll[i];
                // Equal totals share the previous player's ranking, and others take their 1-based
                // position, so totals 10, 10, 7 give rankings 1, 1, 3.
                if (curr.TotalRoundMatchPoint == currRank)
                {
                    curr.MatchRanking = sortedStatsAll[i - 1].MatchRanking;
                }
                else
                {
                    curr.MatchRanking = i + 1;
                }
                currRank = curr.TotalRoundMatchPoint;
            }


        }
        
    }

    [ContextMenu("Clean CurrGameStats and PlayerMatchStats")]
    private void cleanCurrGaneStatsAndPlayerMatchStats()
    {
        // An editor context-menu action that clears both the game and the match statistics.
        CurrGameStats = null;
        m_PlayerMatchStats.Clear();
    }
}

[System.Serializable]
public class RoundMatchLevelInfo
{
    /// <summary>
    /// The key into LevelDataManager.AllLevels; HasBeenUsed marks a level already played in the
    /// current rotation.
    /// </summary>
    public System.Guid LevelUniqueId;
    public bool HasBeenUsed;

    public RoundMatchLevelInfo(System.Guid id, bool used = false)
    {
        LevelUniqueId = id;
        HasBeenUsed = used;
    }
}
