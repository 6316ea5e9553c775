/*
 * Runs one match as a per-frame state machine that moves through GameState in a fixed order:
 * notification, grid intro, countdown, play, game over and statistics. During play the simulation
 * advances only as many steps as the input buffer allows, and each step checks the level objective
 * (goal score, countdown or survival). Every end condition calls Gameover. Gameover picks the
 * winners, terminates the map and mode managers and sets the game-over state. The game-over timer
 * then leads on to statistics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : GameUpdater
{
    public const float c_ShowdownTime = 10f;

    [Header("Manager Reference")]
    [SerializeField]
    private MapManager m_MapManager = null;
    [SerializeField]
    private PlayerManager m_PlayerManager = null;
    [SerializeField]
    private AIManager m_AIManager = null;
    [SerializeField]
    private GridIntro m_GridIntro = null;
    [SerializeField]
    private ModeManager m_ModeManager = null;

    /// <summary>
    /// Countdown length in timer units. It drains at 1.5 times the frame step, so 4 lasts about 2.7
    /// seconds of steps.
    /// </summary>
    private float m_InitialCountdownStateTimer = 4f;

    public ModeManager ModeManager { get => m_ModeManager; }
    public LevelSettings.GameObjective GameObjective { get => MatchManager.Instance.CurrentLevel.Settings.Objective; }

    // After winning checking
    private List<PlayerController> m_Winners = null;

    // State Timer
    private float m_NotificationStateTimer = 0f;

    // Online controller
    private bool m_IsCountDownStart = false;

    // Event
    public event Action<float> OnCountdownTimerChange = new Action<float>((float a) => { });
    public event Action<int> OnPlayGoalModeStay = new Action<int> ((int a) => { });
    public event Action<float> OnPlayCountdownModeStay = new Action<float>((float a) => { });
    public event Action<float> OnPlaySurvivalModeStay = new Action<float>((float a) => { });

    /// <summary>
    /// Time limit used only in Goal mode. When it runs out before anyone reaches the goal, the
    /// match ends with IsAllInGameTimerEnd set.
    /// </summary>
    private float m_AllInGameTimer = 121f;
    /// <summary>
    /// Set to 2 or 5 by the objective check that ends the match, then drained in the GameOver state
    /// before statistics are shown.
    /// </summary>
    private float m_GameOverStateTimer = 0f;
    private float m_CountdownTimer = 0f;

    private int m_HighestScore = 0;

    /// <summary>
    /// Cleared once a lost connection is detected online. After that, onUpdate returns at once for
    /// the rest of this object's life.
    /// </summary>
    private bool m_IsUpdate = true;

    public List<PlayerController> Winners { get => m_Winners; }
    public float CountdownTimer { get => m_CountdownTimer; }
    public int GoalScore { get => MatchManager.Instance.CurrentLevel.Settings.Goal; }
    public float CountdownTime { get => MatchManager.Instance.CurrentLevel.Settings.TimeId; }

    public bool IsAllInGameTimerEnd { get; private set; } = false;

    protected override void onStart()
    {
        // Resets the static counts of sent and received inputs before a new game starts.
        SendRevMessage.SendInputNum = 0;
        SendRevMessage.RevInputNum = 0;

        // Initialize
        m_CountdownTimer = CountdownTime + 1f;

        // Online clients seed Unity's generator with the room's shared seed, so random calls made
        // while building the map give the same results on each client. Offline play seeds from the
        // clock ticks, truncated to int.
        if (NetworkMgr.Ins.InRoom)
        {            
            UnityEngine.Random.InitState(NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
        }
        else
        {
            UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
        }

        // Game content settup
        m_MapManager.Init();
        m_GridIntro.Init(MapManager.Instance.Grids, MapManager.GetMapX(), MapManager.GetMapY());
        m_ModeManager.InitLoadData();

        // Self check
        OnNotificationEnter += MatchManager.Instance.Match.OnGameManagerNotificationEnter;
        OnPlayEnter += MatchManager.Instance.Match.OnGameManagerPlayEnter;

        // The notification timer starts at zero, so the first update with a positive step moves
        // straight on to Intro.
        GameState = InGameState.Notification;
    }

    protected override void onUpdate(float timeStep)
    {
        if (m_IsUpdate == false)
        {
            return;
        }

        // Only an online match whose room is lost while no scene load is in progress counts as a
        // disconnect.
        if (MatchManager.Instance.IsOnlineMatch && NetworkMgr.Ins.InRoom == false && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None)
        {
            //如果網路連線中斷
            MessageMgr.Ins.ShowDisconnectMessage();
            m_IsUpdate = false;
            return;
        }


        // Notification State
        if (GameState == InGameState.Notification)
        {
            m_NotificationStateTimer -= timeStep;
            if (m_NotificationStateTimer < 0f)
            {
                InputBufferMgr.Ins.ClearDirecctionList();
                GameState = InGameState.Intro;
            }
        }
        // Game Intro
        else if (GameState == InGameState.Intro)
        {
            m_GridIntro._Update(timeStep);
            if (m_GridIntro.IsComplete)
            {
                // Reseeding with the same shared seed just before players are initialized and
                // spawned makes those random calls start from the same point, whatever the intro
                // consumed.
                if (NetworkMgr.Ins.InRoom)
                {
                    UnityEngine.Random.InitState(NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
                }

                m_PlayerManager.Init();
                m_AIManager.Init();

                // Spawn All Player
                m_PlayerManager.InitSpawn();

                m_ModeManager.Init(this);

                if (GameObjective == LevelSettings.GameObjective.Survival)
                {
                    // In Survival, only player 0's death ends the match. The flag is read in
                    // doOneGamePlayerUpdate.
                    MapManager.GetPlayer(0).OnPlayerDieCallback += () => { m_IsSurviveModeFinished = true; };
                }

                GameState = InGameState.CountDown;
            }
        }
        // Count Down
        else if (GameState == InGameState.CountDown)
        {
            //讓聯網玩家都進入倒數時，才的開始計時
            if (NetworkMgr.Ins.InRoom)
            {
                //如果大家已進入倒數但自己還沒進，則return繼續停在這個狀態裡       
                if (NetworkMgr.Ins.NowAllGameState != InGameState.CountDown)
                {
                    // Online, the countdown does not move until NowAllGameState is CountDown.
                    return;
                }
            }

            // 由Host發送多人隨機遊戲角色資訊
            if (!m_IsCountDownStart)
            {
                // The flag makes the host send a new seed only once, on the first countdown frame
                // that gets past the wait.
                m_IsCountDownStart = true;

                if (NetworkMgr.Ins.IsActorHost()) // IsMasterClient
                {
                    NetworkMgr.Ins.SetAndSendRandomSeed_GameStartLoadScene(NetworkActionType.GameStartLoadScene);
                }
            }

            m_InitialCountdownStateTimer -= timeStep * 1.5f;
            OnCountdownTimerChange.Invoke(m_InitialCountdownStateTimer);

            // Players are already updated during the countdown, before the switch to Play.
            m_PlayerManager._Update(timeStep);

            if (m_InitialCountdownStateTimer < 0f)
            {
                GameState = InGameState.Play;
            }
        }
        else if (GameState == InGameState.Play)
        {
            doGamePlayerUpdate(timeStep);
        }
        else if (GameState == InGameState.GameOver)
        {
            // Online, the game-over timer likewise waits for NowAllGameState to reach GameOver.
            if (NetworkMgr.Ins.InRoom && NetworkMgr.Ins.NowAllGameState != InGameState.GameOver)
            {
                return;
            }
            
            m_GameOverStateTimer -= timeStep;

            // The timer is decremented before this check. With 2 and a step of 0.02, the end-game
            // updates run for roughly 100 frames before ShowStatistics.
            if (m_GameOverStateTimer > 0f)
            {
                m_MapManager._EndGameUpdate(timeStep);
                m_PlayerManager._EndGameUpdate(timeStep);
                m_ModeManager._EndGameUpdate(timeStep);
            }
            else
            {
                GameState = InGameState.ShowStatistics;
            }

            ShakeCamera.Instance._LateUpdate(timeStep);
        }
        else if (GameState == InGameState.ShowStatistics)
        {
            // Players are no longer updated here; the map, mode and camera shake keep running.
            m_MapManager._EndGameUpdate(timeStep);
            m_ModeManager._EndGameUpdate(timeStep);

            ShakeCamera.Instance._LateUpdate(timeStep);
        }
    }

    /// <summary>
    /// Set only by the Survival death callback hooked up in the Intro step.
    /// </summary>
    private bool m_IsSurviveModeFinished = false;

    private void doGamePlayerUpdate(float timeStep)
    {
        InputBufferMgr.Ins.DoGetDirecction();

        // With a backlog of N actions, N minus 3 steps run this frame, but never fewer than one.
        // For example, 5 gives 2 steps, while 1 to 4 give a single step. With no actions nothing
        // advances, so play waits for input.
        int actionCount = InputBufferMgr.Ins.GetActionCount();

        if (actionCount > 0)
        {
            actionCount -= 3;

            if (actionCount <= 0)
                actionCount = 1;

            for (int i = 0; i < actionCount; i++)
            {
                InputBufferMgr.Ins.DoOneAction();

                // GameTimer grows by one step per consumed action, not per frame.
                GameTimer += timeStep;
                doOneGamePlayerUpdate(timeStep);
                ShakeCamera.Instance._LateUpdate(timeStep);

                // Stops as soon as a step ends the match, and drops any remaining buffered
                // directions.
                if (GameState == InGameState.GameOver)
                {
                    InputBufferMgr.Ins.ClearDirecctionList();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs one simulation step of map, players and mode, then checks the level objective for an
    /// end condition.
    /// </summary>
    private void doOneGamePlayerUpdate(float timeStep)
    {
        m_MapManager._Update(timeStep);
        m_PlayerManager._Update(timeStep);
        m_ModeManager._Update(timeStep);

        // When the highest score has reached the goal score
        // finish the match

        if (GameObjective == LevelSettings.GameObjective.Goal)
        {
            // Starting at -1 means an empty player list gives -1, which never reaches a
            // non-negative goal.
            int highestScore = -1;
            List<PlayerController> playerList = MapManager.GetPlayers();
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].GridCount >= highestScore)
                {
                    highestScore = playerList[i].GridCount;
                }
            }
            m_HighestScore = highestScore;
            OnPlayGoalModeStay.Invoke(m_HighestScore);

            m_AllInGameTimer -= timeStep;

            // The goal check comes before the time limit. If both happen on the same step, the win
            // counts and IsAllInGameTimerEnd stays false.
            if (m_HighestScore >= GoalScore)
            {
                m_GameOverStateTimer = 2f;
                Gameover();
            }
            else if (m_AllInGameTimer <= 0f)
            {
                IsAllInGameTimerEnd = true;
                m_GameOverStateTimer = 2f;
                Gameover();
            }
        }
        else if (GameObjective == LevelSettings.GameObjective.Countdown)
        {
            // m_CountdownTimer started at CountdownTime plus 1, so a setting of 60 ends after 61
            // time units of steps.
            m_CountdownTimer -= timeStep;

            OnPlayCountdownModeStay.Invoke(m_CountdownTimer);

            // Finished
            if (m_CountdownTimer <= 0f)
            {
                m_GameOverStateTimer = 2f;
                Gameover();
            }
        }
        else if (GameObjective == LevelSettings.GameObjective.Survival)
        {
            OnPlaySurvivalModeStay.Invoke(GameTimer);

            if(m_IsSurviveModeFinished)
            {
                // Survival gives the game-over phase 5 time units instead of 2.
                m_GameOverStateTimer = 5f;
                Gameover();
            }
        }
    }

    /// <summary>
    /// All three scene-load hooks do the same thing: exit the mode manager.
    /// </summary>
    public override void OnLoadPreStart()
    {
        m_ModeManager.Exit();
    }

    public override void OnLoadInGame()
    {
        m_ModeManager.Exit();
    }

    public override void OnLoadTitle()
    {
        m_ModeManager.Exit();
    }

    /// <summary>
    /// Winners are taken from PlayerManager before MatchManager is told the game is over and before
    /// the mode and map managers terminate.
    /// </summary>
    public void Gameover()
    {
        m_Winners = m_PlayerManager.GetHighestScorePlayers();

        MatchManager.Instance.OneGameOver();

        // Outside Survival, any dead winner is respawned, so the winners are alive when game over
        // begins.
        if(GameObjective != LevelSettings.GameObjective.Survival)
        {
            foreach (PlayerController winner in m_Winners)
            {
                if (winner.CurrStatus is Dead)
                {
                    winner.Spawn(-1, true, true);
                }
            }
        }

        m_ModeManager.Terminate();
        m_MapManager.Terminate();

        GameState = InGameState.GameOver;
    }
}
