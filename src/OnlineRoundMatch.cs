/*
 * The networked round match follows the same rules as the local one. Games continue until a single
 * player tops the standings with at least RoundMatchGoal, and a tie at the top that reaches the
 * goal leads to a showdown among the tied players. Levels rotate through RoundMatchLevelList using
 * HasBeenUsed flags, with showdowns drawn from a separate pool. Unity's Random is seeded from
 * NetworkMgr's RandomSeed_GameStartLoadScene at the start of LoadNextScene and, while in a room,
 * again before each level draw, so those draws follow from that seed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class OnlineRoundMatch : OnlineMatchBase, IRoundMatch
{
    /// <summary>
    /// With the default 0, any top total of zero or more is enough.
    /// </summary>
    public int RoundMatchGoal { get; set; } = 0;
    protected bool m_NeedShowdown = false;
    public bool NeedShowdown { get { return m_NeedShowdown; } }
    protected List<int> m_ShowdownPlayerIds;
    public List<int> ShowdownPlayerIds { get { return m_ShowdownPlayerIds; } }

    public List<RoundMatchLevelInfo> RoundMatchLevelList { get; set; }

    /// <summary>
    /// 遊戲的類型
    /// </summary>
    public override MatchManager.MatchType MatchType
    {
        get
        {
            return MatchManager.MatchType.RoundMatch;
        }
    }

    public override void LoadNextScene()
    {
        // Reseeded before every branch, including the finished one.
        Random.InitState(NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
        if (IsMatchFinished)
        {
            AudioManager.StopMusic(1f);
            AudioManager.Play2dSound("BackToMain0");
            ResetMatch();
            LoadPreStart();
        }
        else
        {
            if (m_NeedShowdown)
            {
               
                foreach (var item in MatchManager.Instance.PlayerSettings)
                {
                    // Only the tied players stay in game for the showdown; the rest are marked
                    // out.
                    item.IsInGame = m_ShowdownPlayerIds.Contains(item.Identity);
                }

                setShowdownLevel();
            }
            else
            {
               
                setNextLevel();
            }


            loadInGame();

        }
    }

    protected override void startMatch()
    {
        setNextLevel();
    }


    protected override void resetMatch()
    {
        RoundMatchLevelList = new List<RoundMatchLevelInfo>();
    }

    protected override void oneGameOver()
    {
        var sortedStats = new List<PlayerMatchStats>(MatchStatsHandler.PlayerMatchStats);
        sortedStats.Sort((x, y) => y.TotalRoundMatchPoint.CompareTo(x.TotalRoundMatchPoint));
        // Winners must reach RoundMatchGoal and equal the highest total. With goal 10, totals 15,
        // 15, 9 give a showdown between two players, 15, 9 give one winner, and 7, 5 give none.
        var winners = sortedStats.Where(x => x.TotalRoundMatchPoint >= RoundMatchGoal)
                                .Where(x => x.TotalRoundMatchPoint == sortedStats[0].TotalRoundMatchPoint)
                                .Select(x => x.PlayerIdentity).ToList();


        winners.Sort((x, y) => x.CompareTo(y));
        // Only one winner finishes the match and is stored; a tie sets up the showdown instead,
        // and no qualifier clears it.
        if (winners.Count == 1)
        {
            m_WinnerIds = winners;
            MatchManager.Instance.MatchFinished();
        }
        if (winners.Count > 1)
        {
            m_NeedShowdown = true;
            m_ShowdownPlayerIds = winners;
        }
        else
        {
            m_NeedShowdown = false;
        }
    }

    public override void OnGameManagerNotificationEnter()
    {
        // In continuous mode, a pending showdown passes 0 and 1f, otherwise -1 and 3f.
        if (AudioManager.IsContinuousMode())
        {
            if (NeedShowdown)
            {
                AudioManager.PlayContinuousGameSceneMusic(0, 1f);
            }
            else
            {
                AudioManager.PlayContinuousGameSceneMusic(-1, 3f);
            }
        }
    }
    public override void OnGameManagerPlayEnter()
    {
        // Outside continuous mode, music starts once play begins.
        if (!AudioManager.IsContinuousMode())
        {
            AudioManager.PlayContinuousGameSceneMusic(-1, 0f);
        }
    }
    //決定本次遊戲地圖
    private void setNextLevel()
    {
        // In a room, the seed is reset again, so the level draw restarts from the same seed
        // whatever was drawn since LoadNextScene seeded it.
        if (NetworkMgr.Ins.InRoom)
        {
            Random.InitState(NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
        }

        Level levelPick = null;

        // No current level means the first game: any entry can be picked, and it is marked used.
        if (m_MatchManager.CurrentLevel == null)
        {
            //第一局
            int idx = Random.Range(0, RoundMatchLevelList.Count);
            RoundMatchLevelList[idx].HasBeenUsed = true;
            levelPick = LevelDataManager.AllLevels[RoundMatchLevelList[idx].LevelUniqueId];
        }
        else
        {
            // Draws from unused entries. When none are left, all flags are cleared and the whole
            // list becomes the pool again.
            var lessList = RoundMatchLevelList.Where(info => !info.HasBeenUsed).ToList();
            if (lessList.Count == 0)
            {
                lessList = RoundMatchLevelList;
                //全部恢復成false
                foreach (var item in lessList)
                {
                    item.HasBeenUsed = false;
                }
            }
            // Leaves out the current level if anything else remains. For example, with A and B
            // both used and A current, the flags are cleared and B is picked.
            var lessAndNotCurrent = lessList.Where(info => info.LevelUniqueId != m_MatchManager.CurrentLevel.UniqueId).ToList();
            List<RoundMatchLevelInfo> pickList;
            //盡量選不同的選項
            if (lessAndNotCurrent.Count >= 1)
            {
                pickList = lessAndNotCurrent;
            }
            else
            {
                pickList = lessList;
            }

            var maxCount = pickList.Count;
            var idx = Random.Range(0, maxCount);
            var pick = pickList[idx];
            pick.HasBeenUsed = true;
            levelPick = LevelDataManager.AllLevels[pick.LevelUniqueId];
        }
        // The next call compares against this level to avoid repeating it.
        m_MatchManager.CurrentLevel = levelPick;
    }

    private void setShowdownLevel()
    {
        if (NetworkMgr.Ins.InRoom)
        {
            // Because of this reseed, and the one in setNextLevel on fallback, the fallback draw
            // also starts from the seed.
            Random.InitState(NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
        }
        // Showdown levels come from their own pool, so no rotation flag changes unless the
        // fallback runs.
        m_MatchManager.CurrentLevel = LevelDataManager.GetRndShowndownLevel();
        if (m_MatchManager.CurrentLevel == null)
        {
            //當拿不到null的時候 就用一般的關卡
            setNextLevel();
        }
    }
}
