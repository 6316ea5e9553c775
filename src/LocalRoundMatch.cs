/*
 * A local round match plays games until one player alone leads with at least RoundMatchGoal
 * points. When several players tie at the top and reach the goal, a showdown game is played among
 * only them. StartMatch and every LoadNextScene pick a level from RoundMatchLevelList, which
 * resetMatch empties, and the HasBeenUsed flags make it cycle through all levels before repeating
 * any. oneGameOver decides between finishing and a showdown, and LoadNextScene acts on that
 * decision. The two audio hooks choose continuous game music based on the mode and on whether a
 * showdown is pending.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class LocalRoundMatch : LocalMatchBase, IRoundMatch
{
    /// <summary>
    /// With the default 0, any top total of zero or more qualifies.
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
        // A finished match resets and returns to pre-start; otherwise the next game is set up and
        // the in-game scene is loaded.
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
                // Only the tied players stay in game for the showdown; everyone else is marked out
                // through IsInGame.
                foreach (var item in MatchManager.Instance.PlayerSettings)
                {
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
        // Sorts the cumulative match totals, highest first. A winner must both reach
        // RoundMatchGoal and equal the top total. With goal 10, totals 12, 12, 8 give two winners
        // and a showdown, totals 12, 9 give one winner, and totals 8, 6 give none, so play
        // continues without a showdown.
        sortedStats.Sort((x, y) => y.TotalRoundMatchPoint.CompareTo(x.TotalRoundMatchPoint));
        var winners = sortedStats.Where(x => x.TotalRoundMatchPoint >= RoundMatchGoal)
                                .Where(x => x.TotalRoundMatchPoint == sortedStats[0].TotalRoundMatchPoint)
                                .Select(x => x.PlayerIdentity).ToList();


        // Ids are sorted ascending so that showdown ids come in a fixed order.
        winners.Sort((x, y) => x.CompareTo(y));
        // Only a single winner is stored in m_WinnerIds; a showdown leaves that list unchanged.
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
        // Music only changes here in continuous mode: a pending showdown passes 0 and 1f,
        // otherwise -1 and 3f.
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
        // Outside continuous mode, music starts here instead, once play begins.
        if (!AudioManager.IsContinuousMode())
        {
            AudioManager.PlayContinuousGameSceneMusic(-1, 0f);
        }
    }
    
    private void setNextLevel()
    {
        Level levelPick = null;

        // No current level means this is the first game: any entry may be picked, and it is marked
        // used.
        if (m_MatchManager.CurrentLevel == null)
        {
            //第一局
            int idx = Random.Range(0, RoundMatchLevelList.Count);
            RoundMatchLevelList[idx].HasBeenUsed = true;
            levelPick = LevelDataManager.AllLevels[RoundMatchLevelList[idx].LevelUniqueId];
        }
        else
        {
            // Later games draw from unused entries. Once all have been used, every flag is cleared
            // and the whole list becomes the pool again.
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
            // The current level is left out whenever another option remains, so a level only
            // repeats if it is the only one in the pool. For example, with A, B, C all used and B
            // current, the flags are cleared and A or C is picked.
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
        // CurrentLevel is what the next setNextLevel call compares against to avoid a repeat.
        m_MatchManager.CurrentLevel = levelPick;
    }

    private void setShowdownLevel()
    {
        // Showdown levels come from a separate pool, so no RoundMatchLevelList flag changes unless
        // the fallback runs.
        m_MatchManager.CurrentLevel = LevelDataManager.GetRndShowndownLevel();
        if (m_MatchManager.CurrentLevel == null)
        {
            //當拿不到null的時候 就用一般的關卡
            setNextLevel();
        }
    }
}
