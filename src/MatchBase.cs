/*
 * The base for every match type, kept as a MonoBehaviour and driven by a MatchManager. Public
 * StartMatch, ResetMatch and OneGameOver wrap protected hooks: shared state is handled here and
 * match rules in subclasses. Init must run first, because it stores the manager the subclasses use
 * and resets the match. Winner ids and the finished flag live here, and subclasses fill
 * m_WinnerIds. The scene helpers load pre-start, in-game or title through SceneLoadingManager,
 * each with its GameUpdater callback.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public abstract class MatchBase : MonoBehaviour
{
    protected MatchManager m_MatchManager;
    protected List<int> m_WinnerIds = null;
    public abstract MatchManager.MatchType MatchType { get; }
    /// <summary>
    /// Reading WinnerIds while m_WinnerIds is null, such as after ResetMatch or before any winner
    /// is set, throws a NullReferenceException.
    /// </summary>
    public ReadOnlyCollection<int> WinnerIds { get { return m_WinnerIds.AsReadOnly(); } }
    public MatchStatsHandler MatchStatsHandler { get; set; }
    public void Init(MatchManager mgr)
    {
        m_MatchManager = mgr;
        ResetMatch();
    }
    /// <summary>
    /// Set only by MatchFinished and cleared only by ResetMatch.
    /// </summary>
    public bool IsMatchFinished { get; private set; } = false;
    public abstract void LoadNextScene();
    public void StartMatch()
    {
        startMatch();
    }
    protected virtual void startMatch()
    {
    }

    public void ResetMatch()
    {

        // Shared state is cleared before the subclass hook, so overrides see a fresh match.
        m_WinnerIds = null;
        IsMatchFinished = false;
        resetMatch();
    }

    protected virtual void resetMatch()
    {
    }

    public void OneGameOver()
    {
        oneGameOver();
    }

    protected virtual void oneGameOver()
    {
    }

    public void MatchFinished()
    {
        IsMatchFinished = true;
    }

    /// <summary>
    /// 加入玩家 注意當使用AI且identity==-1的時候 有可能因人滿而無法新增玩家
    /// </summary>
    /// <param name="identity"></param>
    /// <returns></returns>
    public abstract int JoinPlayer(int identity = -1, bool isAI = false);
    /// <summary>
    /// 踢除玩家
    /// </summary>
    /// <param name="identity"></param>
    /// <returns></returns>
    public abstract bool LeavePlayer(int identity);

    /// <summary>
    /// 改變玩家膚色
    /// </summary>
    /// <param name="identity"></param>
    /// <param name="skinId"></param>
    /// <returns></returns>
    public abstract int ChangePlayerSkin(int identity, int skinId);
    /// <summary>
    /// Returns the color actually applied, which may differ from colorId.
    /// </summary>
    public abstract int ChangePlayerColor(int identity, int colorId, int direction = 1);


    //音樂部分
    public virtual void OnGameManagerNotificationEnter()
    {

    }
    public virtual void OnGameManagerPlayEnter()
    {

    }

    public void LoadPreStart()
    {
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.PreStart, 1f, GameUpdater.Instance.OnLoadPreStart);
    }
    protected void loadInGame()
    {
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.InGame, 1f, GameUpdater.Instance.OnLoadInGame);
    }
    protected void loadTitle()
    {
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Title, 1f, GameUpdater.Instance.OnLoadTitle);
    }
}
