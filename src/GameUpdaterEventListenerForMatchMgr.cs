/*
 * Wires handlers while this component is enabled: GameUpdater's notification and play phase events
 * go to the current match, the end of its initial phase and the player manager's init event go to
 * the stats handler. OnDisable removes the same handlers, so toggling the component never adds a
 * handler twice.
 */
using UnityEngine;

public class GameUpdaterEventListenerForMatchMgr : MonoBehaviour
{
    [SerializeField]
    private MatchStatsHandler m_MatchStatsHandler;

    [Space]
    [SerializeField]
    private GameUpdater m_GameUpdater;
    [SerializeField]
    private PlayerManager m_PlayerManager;

    private void OnEnable()
    {
        m_GameUpdater.OnNotificationEnter += MatchManager.Instance.Match.OnGameManagerNotificationEnter;
        m_GameUpdater.OnPlayEnter += MatchManager.Instance.Match.OnGameManagerPlayEnter;

        m_GameUpdater.OnInitialExit += m_MatchStatsHandler.HandleOnOneGameInitialCallback;

        m_PlayerManager.OnPlayerInit.AddListener(m_MatchStatsHandler.HandleOnPlayerInit);
    }

    private void OnDisable()
    {
        m_GameUpdater.OnNotificationEnter -= MatchManager.Instance.Match.OnGameManagerNotificationEnter;
        m_GameUpdater.OnPlayEnter -= MatchManager.Instance.Match.OnGameManagerPlayEnter;

        m_GameUpdater.OnInitialExit -= m_MatchStatsHandler.HandleOnOneGameInitialCallback;

        m_PlayerManager.OnPlayerInit.RemoveListener(m_MatchStatsHandler.HandleOnPlayerInit);
    }
}
