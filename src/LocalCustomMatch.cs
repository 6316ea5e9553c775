/*
 * A local custom match is decided by one game, which is won by whoever covers the most grid cells.
 * The scene that loads next is whatever NextScene was set to. LoadNextScene plays a sound and then
 * loads the title, the game, or the pre-start scene after resetting match state.
 * OnGameManagerPlayEnter starts the game music.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class LocalCustomMatch : LocalMatchBase, ICustomMatch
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
    /// Any other NextScene, including the default None, loads nothing and plays no sound.
    /// </summary>
    public override void LoadNextScene()
    {
        if (NextScene == SceneLoadingManager.SceneID.Title)
        {
            AudioManager.Play2dSound("BackToMain0");
            loadTitle();
        } else if(NextScene == SceneLoadingManager.SceneID.InGame)
        {
            AudioManager.Play2dSound("GameStart0");
            loadInGame();
        } else if(NextScene == SceneLoadingManager.SceneID.PreStart)
        {
            AudioManager.StopMusic(1f);
            AudioManager.Play2dSound("BackToMain0");
            // ResetMatch runs before the pre-start scene loads, so the winners and the finished
            // flag are already cleared there.
            ResetMatch();
            LoadPreStart();
        }
    }

    protected override void oneGameOver()
    {
        // Copies the current game's stats and sorts them by GridCount, highest first, then keeps
        // every player tied with the top count. For example, counts 30, 30, 12 give two winners.
        var sortedStats = new List<PlayerGameStats>(MatchStatsHandler.CurrGameStats.PlayerStats);
        sortedStats.Sort((x, y) => y.GridCount.CompareTo(x.GridCount));
        var winners = sortedStats.Where(x => x.GridCount >= sortedStats[0].GridCount).Select(x => x.PlayerIdentity).ToList();
        m_WinnerIds = winners;

        // With no player stats, the filter never reads sortedStats[0], winners stays empty and the
        // match is not finished.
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
