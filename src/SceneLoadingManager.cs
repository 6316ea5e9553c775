/*
 * Runs scene transitions as a timed state machine in FixedUpdate. FadingOut raises a loading mask
 * and PreLoading waits. Loading runs a task queue for the target scene for at least a minimum
 * time, and PreFadingIn waits and then allows the scene to activate. FadingIn lowers the mask
 * after Unity reports the active scene changed. LoadSceneWithID starts a cycle only from None
 * unless forced, one instance persists across scenes, and the None state also handles the back
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Rewired;

// SceneLoadingManager is in charge of scene loading related functionalities,
// such as loading scene and providing reference to elements up for user interface.
public class SceneLoadingManager : MonoBehaviour
{
    /// <summary>
    /// Values follow build order, since buildIndex is cast to SceneID: PreLoad is index 0, Title 1,
    /// and so on.
    /// </summary>
    public enum SceneID
    {
        None = -1,
        PreLoad,
        Title,
        OnlineLobby,
        PreStart,
        Tutorial,
        LevelEditor,
        InGame,
        NumOfScene
    }

    public enum SceneState
    {
        None,
        FadingOut,
        PreLoading,
        Loading,
        PreFadingIn,
        FadingIn
    }

    /// <summary>
    /// Each static event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public static event Action<SceneState> OnSceneStateChanged = a => { };
    public static event Action<SceneID> OnWillLoadScene = a => { };
    public static event Action<SceneID> OnLoadingSceneComplete = a => { };
    public static event Action<Scene, Scene> OnActiveSceneChanged = (a, b) => { };

    [Header("Reference")]
    [SerializeField] private CanvasGroup m_LoadingScreenMask = null;

    [Header("Settings")]
    [SerializeField] private float m_PreLoadingTime = 0.5f;
    [SerializeField] private float m_PreFadingInTime = 0.5f;
    [SerializeField, Range(0f, 10f)] private float m_MinimumLoadingTime = 2f;

    /// <summary>
    /// Starts in FadingIn with one-second timers, and init makes the mask opaque, so the first
    /// scene fades in.
    /// </summary>
    private SceneState m_SceneState = SceneState.FadingIn; public SceneState LoadingState
    {
        get
        {
            return m_SceneState;
        }
        private set
        {
            // OnSceneStateChanged fires only on an actual change.
            SceneState oldState = m_SceneState; m_SceneState = value;
            if (m_SceneState != oldState)
            {
                OnSceneStateChanged(m_SceneState);
            }
        }
    }

    /// <summary>
    /// m_StateTime is the fade length and m_StateTimer the time left; their ratio sets the mask
    /// alpha.
    /// </summary>
    private float m_StateTime = 1f;
    private float m_StateTimer = 1f;
    /// <summary>
    /// Counts down the PreLoading and PreFadingIn waits.
    /// </summary>
    private float m_PreStateTimer = 0f;

    public float PreLoadingTime { get { return m_PreLoadingTime; } }
    public float PreFadingInTime { get { return m_PreFadingInTime; } }


    /// <summary>
    /// Refilled on every PreLoading tick, so it counts down only once Loading begins.
    /// </summary>
    private float m_LoadingTimer = 0f;
    private SceneID m_PrevSceneID = SceneID.None; public static SceneID PrevSceneID { get { return s_Instance.m_PrevSceneID; } }
    private SceneID m_ActiveSceneID = SceneID.None; public static SceneID ActiveSceneID { get { return s_Instance.m_ActiveSceneID; } }
    private SceneID m_TargetSceneID = SceneID.None;
    /// <summary>
    /// Replaced on each load and may become null, which FadingOut checks.
    /// </summary>
    private Action m_OnFadeOutFinishedCache = () => { };

    private SceneBehaviour m_CurrSceneBehaviour;
    private LoadingTaskQueue m_TaskQueue; public LoadingTaskQueue TaskQueue { get { return m_TaskQueue; } }
    private SceneDataTask m_SceneDataTask;

    // Singleton.
    private static SceneLoadingManager s_Instance;
    /// <summary>
    /// Logs an error but still returns null when none exists. PrevSceneID and ActiveSceneID read
    /// s_Instance without this check.
    /// </summary>
    public static SceneLoadingManager Instance
    {
        get
        {
            if (!s_Instance)
            { Debug.LogError("There is no SceneLoadingManager in this scene!"); }

            return s_Instance;
        }
    }


    void Awake()
    {
        // A later copy, for example from reloading the first scene, removes itself and keeps the
        // existing manager.
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        s_Instance = this;

        // Keeps the manager alive through scene swaps so the state machine can finish.
        DontDestroyOnLoad(gameObject);


        s_Instance.init();
    }

    void FixedUpdate()
    {
        switch (LoadingState)
        {
            case SceneState.None:
            {
                var keyboard = ReInput.players.GetPlayer(0);
                if (keyboard.GetButtonDown("UIBack"))
                {
                    // Only PreStart, Tutorial and LevelEditor react to back.
                    SceneID id = (SceneID)SceneManager.GetActiveScene().buildIndex;
                    if (id >= SceneID.PreStart && id <= SceneID.LevelEditor)
                    {
                        // In an online match, back is ignored while the PreStart state machine is
                        // past PlayerSettingsState.
                        if (MatchManager.Instance.IsOnlineMatch && PreStartStateMachine.Ins != null && !(PreStartStateMachine.Ins.CurrState is PlayerSettingsState))
                            return;

                        AudioManager.Play2dSound("BackToMain0");
                        // Online in PreStart, back leaves the room and returns to the lobby.
                        // Otherwise it disconnects and goes to Title.
                        if(MatchManager.Instance.IsOnlineMatch && ActiveSceneID == SceneID.PreStart)
                        {
                            if (NetworkMgr.Ins.InRoom)
                            {
                                NetworkMgr.Ins.LeaveRoom();
                            }
                            LoadSceneWithID(SceneID.OnlineLobby);
                        }
                        else
                        {
                            if (NetworkMgr.Ins.IsConnect())
                            {
                                NetworkMgr.Ins.Disconnect();
                            }
                            LoadSceneWithID(SceneID.Title);
                        }


                    }
                }
            }
            break;

            case SceneState.FadingOut:
            {
                m_StateTimer -= Time.fixedDeltaTime;
                // Once half a second or less remains, the preload movie object is activated on
                // every tick.
                if (m_StateTimer <= 0.5f)
                {
                    PreLoadMovieManager.instance.gameObject.SetActive(true);
                }

                // Example with fadeTime 0.5 and 0.02 s steps: alpha 1 - timer/0.5 climbs to 1 over
                // 25 ticks. The callback runs when the timer passes below zero.
                if (m_StateTimer < 0f)
                {
                    if (m_OnFadeOutFinishedCache != null)
                    {
                        m_OnFadeOutFinishedCache();
                    }

                    m_LoadingScreenMask.alpha = 1f;

                    m_PreStateTimer = m_PreLoadingTime;
                    LoadingState = SceneState.PreLoading;
                }
                else
                {
                    m_LoadingScreenMask.alpha = 1f - (m_StateTimer / m_StateTime);
                }
            }
            break;

            case SceneState.PreLoading:
            {
                m_PreStateTimer -= Time.fixedDeltaTime;
                if (m_PreStateTimer < 0f)
                {
                    m_LoadingScreenMask.alpha = 1f;

                    // beginLoading switches to Loading, so this runs once.
                    beginLoading();
                }

                m_LoadingTimer = m_MinimumLoadingTime;
            }
            break;

            case SceneState.Loading:
            {
                m_LoadingTimer -= Time.fixedDeltaTime;
                // Both are needed. If tasks finish at 0.7 s with a 2 s minimum, finishLoading
                // waits until 2 s.
                if (m_TaskQueue.IsComplete && m_LoadingTimer < 0f)
                {
                    finishLoading();
                }
            }
            break;

            case SceneState.PreFadingIn:
            {
                m_PreStateTimer -= Time.fixedDeltaTime;
                // Repeats every tick until activation leads Unity to raise activeSceneChanged, and
                // handleActiveSceneChanged moves to FadingIn.
                if (m_PreStateTimer < 0f)
                {
                    m_SceneDataTask.AsyncOp.allowSceneActivation = true;
                    PreLoadMovieManager.instance.gameObject.SetActive(false);
                }
            }
            break;

            case SceneState.FadingIn:
            {
                m_StateTimer -= Time.fixedDeltaTime;
                // alpha is timer/time, going from 1 to 0. At the end raycasts are unblocked and
                // the state returns to idle.
                if (m_StateTimer < 0f)
                {
                    m_LoadingScreenMask.alpha = 0f;
                    m_LoadingScreenMask.blocksRaycasts = false;

                    LoadingState = SceneState.None;
                }
                else
                {
                    m_LoadingScreenMask.alpha = m_StateTimer / m_StateTime;
                }
            }
            break;
        }
    }

    /// <summary>
    /// Refused with false while a transition runs, unless isForce. It disables the current scene's
    /// EventSystems so UI input stops during the transition.
    /// </summary>
    public static bool LoadSceneWithID(SceneID sceneId, float fadeTime = 0.5f,Action onFadeOutFinished = null,bool isForce = false)
    {        
        // Only one SceneState.None state that allow this operation.
        if (!isForce && Instance.LoadingState != SceneState.None)
        {
            return false;
        }

        // Raised before any state changes.
        OnWillLoadScene(sceneId);

        Instance.m_TargetSceneID = sceneId;
        Instance.LoadingState = SceneState.FadingOut;
        Instance.m_StateTime = fadeTime;
        Instance.m_StateTimer = fadeTime;
        Instance.m_LoadingScreenMask.blocksRaycasts = true;
        Instance.m_OnFadeOutFinishedCache = onFadeOutFinished;

        if(Instance.m_CurrSceneBehaviour != null)
        {
            foreach(EventSystem eventSystem in Instance.m_CurrSceneBehaviour.EventSystems)
            {
                eventSystem.enabled = false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs once, on the surviving instance. It takes the first scene's ID from its build index.
    /// </summary>
    private void init()
    {        
        m_ActiveSceneID = (SceneID)SceneManager.GetActiveScene().buildIndex;


        SceneManager.activeSceneChanged += handleActiveSceneChanged;

        m_TaskQueue = new LoadingTaskQueue(this);
        m_LoadingScreenMask.alpha = 1f;
    }

    private void beginLoading()
    {
        LoadingState = SceneState.Loading;

        m_SceneDataTask = new SceneDataTask(m_TargetSceneID);
        m_TaskQueue.AddTask(m_SceneDataTask);

        // High priority speeds background loading; finishLoading restores Normal.
        Application.backgroundLoadingPriority = ThreadPriority.High;
        // The coroutine works the queue while Loading polls IsComplete.
        StartCoroutine(m_TaskQueue.Work());
    }

    private void finishLoading()
    {
        Application.backgroundLoadingPriority = ThreadPriority.Normal;

        // Shifts the IDs: previous takes active, active takes target, and target is cleared.
        m_PrevSceneID = m_ActiveSceneID;
        m_ActiveSceneID = m_TargetSceneID;
        m_TargetSceneID = SceneID.None;

        // Fires before PreFadingIn sets allowSceneActivation.
        OnLoadingSceneComplete(m_ActiveSceneID);

        LoadingState = SceneState.PreFadingIn;
        m_PreStateTimer = m_PreFadingInTime;
    }

    /// <summary>
    /// Handles every active scene change and always fades in over one second, whatever fadeTime
    /// was. It also finds the SceneBehaviour whose EventSystems the next load disables.
    /// </summary>
    private void handleActiveSceneChanged(Scene from, Scene to)
    {
        LoadingState = SceneState.FadingIn;
        m_StateTime = 1f;
        m_StateTimer = m_StateTime;

        m_CurrSceneBehaviour = FindObjectOfType<SceneBehaviour>();
        if (m_CurrSceneBehaviour == null)
        { Debug.LogWarning("There should be one [and only one] SceneBehaviour foreach Scene."); }

        OnActiveSceneChanged(from, to);
    }
}
