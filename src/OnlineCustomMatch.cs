/*
 * The networked custom match: one game decides it, the players tied for the most grid cells win,
 * and LoadNextScene follows the NextScene set by its caller. It differs from the local version in
 * one way: before loading the in-game scene, it seeds Unity's Random from the network manager's
 * game-start seed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class OnlineCustomMatch : OnlineMatchBase, ICustomMatch
{
    public SceneLoadingManager.SceneID NextScene
    {
        get
        {
            return m_NextScene;
        }
        set
        {
            m_NextScene = value;
        }
    }

    public override MatchManager.MatchType MatchType
    {
        get
        {
            return MatchManager.MatchType.CustomMatch;
        }
    }
    /// <summary>
    /// Any other scene, including the default None, does nothing.
    /// </summary>
    public override void LoadNextScene()
    {
        if (NextScene == SceneLoadingManager.SceneID.Title)
        {
            AudioManager.Play2dSound("BackToMain0");
            loadTitle();
        } else if(NextScene == SceneLoadingManager.SceneID.InGame)
        {
            // Seeding from RandomSeed_GameStartLoadScene makes the random values drawn afterwards
            // depend only on that seed.
            Random.InitState(NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
            AudioManager.Play2dSound("GameStart0");

            loadInGame();
        } else if(NextScene == SceneLoadingManager.SceneID.PreStart)
        {
            AudioManager.StopMusic(1f);
            AudioManager.Play2dSound("BackToMain0");
            ResetMatch();
            LoadPreStart();
        }
    }

    protected override void oneGameOver()
    {
        // Winners are all players tied with the highest GridCount; empty stats give no winners, so
        // the match does not finish.
        var sortedStats = new List<PlayerGameStats>(MatchStatsHandler.CurrGameStats.PlayerStats);
        sortedStats.Sort((x, y) => y.GridCount.CompareTo(x.GridCount));
        var winners = sortedStats.Where(x => x.GridCount >= sortedStats[0].GridCount).Select(x => x.PlayerIdentity).ToList();
        m_WinnerIds = winners;
        if (m_WinnerIds.Count >= 1)
        {
            
            MatchManager.Instance.MatchFinished();
        }
    }

    public override void OnGameManagerPlayEnter()
    {
        AudioManager.PlayGameSceneMusic(-1);
    }

  

    private SceneLoadingManager.SceneID m_NextScene = SceneLoadingManager.SceneID.None;
}
