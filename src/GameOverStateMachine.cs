/*
 * Plays a queue of game-over states after a match. The queue is built when GameManager's game-over
 * event fires and started when its show-statistics event fires. Each frame the current state
 * updates until it reports finished, then the next one is entered. Which states are queued depends
 * on whether the match is a round match, an online match or a custom match.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameOverStateMachine : MonoBehaviour
{
    [Header("GlobalHandler")]
    [SerializeField]
    private MatchStatsHandler m_MatchStatsHandler = null;

    [Header("Reference")]
    [SerializeField]
    private GameManager m_GameManager = null;
    [SerializeField]
    private GameOverUIManager m_GameOverUIManager = null;

    private GameOverState m_CurrState;
    private Queue<GameOverState> m_StateQueue;

    private bool m_IsRunning;

    public MatchStatsHandler MatchStatsHandler { get => m_MatchStatsHandler; }
    public GameOverUIManager GameOverUIManager { get => m_GameOverUIManager; }

    private void Start()
    {
        // initializeStateQueue must have run before runStateQueue, since runStateQueue dequeues
        // from the queue it builds.
        m_GameManager.OnGameOverEnter += initializeStateQueue;
        m_GameManager.OnShowStatisticsEnter += runStateQueue;
    }

    private void Update()
    {
        updateStateMachine(Time.deltaTime);
    }

    private void initializeStateQueue()
    { 
        m_StateQueue = new Queue<GameOverState>(generateStateQueue());
    }

    /// <summary>
    /// Every branch queues a score panel first and a FinishedState last, and FinishedState never
    /// finishes, so it stays current. Only the custom-match FinishedState has no callback and loads
    /// nothing.
    /// </summary>
    private GameOverState[] generateStateQueue()
    {
        List<GameOverState> stateList = new List<GameOverState>();

        // Round match
        if (MatchManager.Instance.IsRoundMatch)
        {
            // Showdown
            if (MatchManager.Instance.NeedShowdown)
            {
                stateList.Add(new ScorePanelState(this));
                stateList.Add(new RoundMatchRacePanelState(this));
                stateList.Add(new ShowdownPanelState(this));
                stateList.Add(new FinishedState(this, MatchManager.Instance.LoadNextScene));
            }
            else if (MatchManager.Instance.Match.IsMatchFinished)
            { 
                stateList.Add(new ScorePanelState(this));
                stateList.Add(new RoundMatchRacePanelState(this));
                stateList.Add(new RoundMatchWinnerState(this));
                stateList.Add(new ShowStatCardState(this));
                stateList.Add(new WaitInputState(this));
                stateList.Add(new FinishedState(this, MatchManager.Instance.LoadNextScene));
            }
            else
            {
                stateList.Add(new ScorePanelState(this));
                stateList.Add(new RoundMatchRacePanelState(this));
                stateList.Add(new FinishedState(this, MatchManager.Instance.LoadNextScene));
            }
        }
        else if (MatchManager.Instance.IsOnlineMatch)
        {
            (MatchManager.Instance.Match as OnlineCustomMatch).NextScene = SceneLoadingManager.SceneID.PreStart;

            // The online branch points the match's next scene to PreStart before queuing its
            // states.
            stateList.Add(new ScorePanelState(this));
            stateList.Add(new WaitInputState(this));
            stateList.Add(new FinishedState(this, MatchManager.Instance.LoadNextScene));
        }
        // Custom match
        else
        {
            stateList.Add(new ScorePanelState(this));
            stateList.Add(new FinishedState(this));
        }
        return stateList.ToArray();
    }

    private void runStateQueue()
    {
        m_IsRunning = true;
        m_CurrState = m_StateQueue.Dequeue();
        m_CurrState.OnEnter();
    }

    /// <summary>
    /// A state's OnUpdate runs before IsFinished is checked, so each state gets at least one
    /// update. The next state is entered in the same frame but first updated on the next one. With
    /// an empty queue the current state becomes null and the machine idles.
    /// </summary>
    private void updateStateMachine(float timeStep)
    {
        if (m_IsRunning && (m_CurrState != null))
        {
            m_CurrState.OnUpdate(timeStep);

            if (m_CurrState.IsFinished())
            {
                m_CurrState.OnExit();

                if (m_StateQueue.Count > 0)
                {
                    m_CurrState = m_StateQueue.Dequeue();
                    m_CurrState.OnEnter();
                }
                else
                {
                    m_CurrState = null;
                }
            }
        }
    }
}
