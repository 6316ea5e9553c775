/*
 * Provides one scene-wide base for game flow: the first instance to wake becomes the static
 * Instance, and any later one destroys its GameObject. Subclasses supply onStart and onUpdate, and
 * DoFixedUpdate feeds onUpdate a time step scaled by GameUpdateRate. Setting GameState raises the
 * old state's exit event, then the new state's enter event, and sends the state out when the
 * network manager reports being in a room. Only subclasses can set GameTimer, and its setter
 * raises OnGameTimerChanged.
 */
using System;
using UnityEngine;

public abstract class GameUpdater : MonoBehaviour
{
    /// <summary>
    /// 這個倍率會影響 GameTimer 和 WorldTimer 的快慢
    /// </summary>
    private float m_GameUpdateRate = 1;

    public float GameUpdateRate { get => m_GameUpdateRate; set => m_GameUpdateRate = value; }

    private static GameUpdater s_Instance;

    public static GameUpdater Instance { get => s_Instance; protected set => s_Instance = value; }

    protected float m_GameTimer;
    /// <summary>
    /// 整場遊戲的計時器
    /// </summary>
    public float GameTimer
    {
        // Writing through this protected setter raises OnGameTimerChanged with the new value; a
        // subclass writing m_GameTimer directly skips the event.
        get => m_GameTimer; protected set
        {
            m_GameTimer = value;
            OnGameTimerChanged(value);
        }
    }

    private InGameState m_GameState;
    /// <summary>
    /// 遊戲進行狀態的 getter , setter
    /// </summary>
    public InGameState GameState
    {
        get
        {
            return m_GameState;
        }
        set
        {
            // Assigning the current state again does nothing: no exit or enter events fire and
            // nothing is sent.
            if (m_GameState == value) return;
            //執行 執行緒退出時的 events
            InGameState oldState = m_GameState;
            // Initial appears only here and not in the enter switch, so leaving it raises
            // OnInitialExit while entering it raises nothing.
            switch (oldState)
            {
                case InGameState.Initial: OnInitialExit(); break;
                case InGameState.Notification: OnNotificationExit(); break;
                case InGameState.Intro: OnIntroExit(); break;
                case InGameState.CountDown: OnCountdownExit(); break;
                case InGameState.Play: OnPlayExit(); break;
                case InGameState.Pause: OnPauseExit(); break;
                case InGameState.GameOver: OnGameOverExit(); break;
                case InGameState.ShowStatistics: OnShowStatisticsExit(); break;
            }

            // The field changes between the two switches, so exit handlers still read the old
            // GameState and enter handlers read the new one.
            m_GameState = value;

            //執行執行緒剛啟動時的 events
            switch (m_GameState)
            {
                case InGameState.Notification: OnNotificationEnter(); break;
                case InGameState.Intro: OnIntroEnter(); break;
                case InGameState.CountDown: OnCountdownEnter(); break;
                case InGameState.Play:
                    // Play checks where it came from: Pause to Play raises OnPauseExit then
                    // OnResume, and any other previous state raises OnPlayEnter instead.
                    if (oldState == InGameState.Pause) OnResume();
                    else OnPlayEnter();
                    break;
                case InGameState.Pause: OnPauseEnter(); break;
                case InGameState.GameOver: OnGameOverEnter(); break;
                case InGameState.ShowStatistics: OnShowStatisticsEnter(); break;
            }

            // The send happens only after every local exit and enter handler has run.
            if (NetworkMgr.Ins.InRoom)
                SendRevMessage.SendGameState(-1);
        }
    }

    /// <summary>
    /// 指定要執行 Pause 這個 state
    /// </summary>
    public void Pause()
    {
        GameState = InGameState.Pause;
    }

    /// <summary>
    /// 指定要執行 Play 這個 state
    /// </summary>
    public void Resume()
    {
        // Calling this from any state other than Pause raises OnPlayEnter rather than OnResume,
        // and calling it while already in Play does nothing.
        GameState = InGameState.Play;
    }

    /// <summary>
    /// Each event starts with an empty delegate, so the GameState setter can raise it without a
    /// null check.
    /// </summary>
    public event Action OnInitialExit = delegate { };
    public event Action OnNotificationEnter = delegate { };
    public event Action OnNotificationExit = delegate { };
    public event Action OnIntroEnter = delegate { };
    public event Action OnIntroExit = delegate { };
    public event Action OnCountdownEnter = delegate { };
    public event Action OnCountdownExit = delegate { };
    public event Action OnResume = delegate { };
    public event Action OnPlayEnter = delegate { };
    public event Action OnPlayExit = delegate { };
    public event Action OnPauseEnter = delegate { };
    public event Action OnPauseExit = delegate { };
    public event Action OnGameOverEnter = delegate { };
    public event Action OnGameOverExit = delegate { };
    public event Action OnShowStatisticsEnter = delegate { };
    public event Action OnShowStatisticsExit = delegate { };
    public event Action<float> OnGameTimerChanged = delegate { };

    protected abstract void onStart();
    protected abstract void onUpdate(float timeStep);

    protected virtual void onAwake()
    {

    }

    // 當讀取關卡一開始時給關卡使用的一些功能
    public virtual void OnLoadPreStart()
    {
    }
    // 當讀取關卡開始進行初始化
    public virtual void OnLoadInGame()
    {
    }
    // 當讀取關卡後准備讀取Title
    public virtual void OnLoadTitle()
    {
    }

    private void Awake()
    {
        // A second instance destroys its whole GameObject and returns before onAwake, so only the
        // first instance's hooks run.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        onAwake();
    }

    private void Start()
    {
        onStart();
    }

    /// <summary>
    /// Unity does not call this by name, so it runs only when something invokes it. With a rate of
    /// 0.5 and a timeStep of 0.02, onUpdate receives 0.01, and a rate of 0 passes zero.
    /// </summary>
    public void DoFixedUpdate(float timeStep)
    {
        onUpdate(GameUpdateRate * timeStep);
    }
}
