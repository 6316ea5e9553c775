/*
 * Runs the title scene's menu states: it holds serialized references to each state, tracks the
 * current one, and passes the frame delta to its OnUpdate every frame. Start picks the first state
 * from the previous scene and tutorial progress. TransitionToState swaps the current state, calls
 * OnExit on the old one, sets the Rewired input module's dummy selectable, and then calls OnEnter
 * on the new one. A scene-load event subscription moves the machine into LoadOtherSceneState once,
 * just before another scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

using Rewired;
using Rewired.Integration.UnityUI;

public class TitleStateMachine : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, not Awake, so it stays unset until this component's Start runs.
    /// </summary>
    public static TitleStateMachine Ins;
    [Header("State Reference")]
    [SerializeField]
    private PressToStartState m_PressToStartState;
    [SerializeField]
    private MainMenuState m_MainMenuState;
    [SerializeField]
    private MatchMenuState m_MatchMenuState;
    [SerializeField]
    private TutorialMenuState m_TutorialMenuState;

    [Space]
    [SerializeField]
    private OptionMenuState m_OptionMenuState;
    [SerializeField]
    private OptionSubMenuState m_GameOptionMenuState;
    [SerializeField]
    private OptionSubMenuState m_ControlOptionMenuState;
    [SerializeField]
    private OptionSubMenuState m_AudioOptionMenuState;
    [SerializeField]
    private OptionSubMenuState m_VideoOptionMenuState;

    [SerializeField]
    private CreditRollState m_CreditRollState;
    [SerializeField]
    private CreditRollState m_TutorialHintState;

    [Space]
    [SerializeField]
    private LoadOtherSceneState m_LoadOtherSceneState;

    [Header("Main Page Reference")]
    [SerializeField]
    private RectTransform m_PageRoot;

    [Space]
    [SerializeField]
    private GameObject m_MainLayerCoverPanel;
    [SerializeField]
    private RewiredStandaloneInputModule m_RewiredStandaloneInputModulee;

    /// <summary>
    /// Set true at the end of Start; until then updateStateMachine does nothing.
    /// </summary>
    private bool m_IsRunning = false;
    private TitleState m_CurrState;

    public PressToStartState PressToStartState { get { return m_PressToStartState; } }
    public MainMenuState MainMenuState { get { return m_MainMenuState; } }
    public MatchMenuState MatchMenuState { get { return m_MatchMenuState; } }
    public TutorialMenuState TutorialMenuState { get { return m_TutorialMenuState; } }
    public OptionMenuState OptionMenuState { get { return m_OptionMenuState; } }
    public OptionSubMenuState GameOptionMenuState { get { return m_GameOptionMenuState; } }
    public OptionSubMenuState ControlOptionMenuState { get { return m_ControlOptionMenuState; } }
    public OptionSubMenuState AudioOptionMenuState { get { return m_AudioOptionMenuState; } }
    public OptionSubMenuState VideoOptionMenuState { get { return m_VideoOptionMenuState; } }
    public CreditRollState CreditRollState { get { return m_CreditRollState; } }
    public CreditRollState TutorialHintState { get { return m_TutorialHintState; } }
    public LoadOtherSceneState LoadOtherSceneState { get { return m_LoadOtherSceneState; } }
    public RectTransform PageRoot { get { return m_PageRoot; } }
    public RewiredStandaloneInputModule RewiredStandaloneInput { get { return m_RewiredStandaloneInputModulee; } }

    public TitleState CurrState { get { return m_CurrState; } }

    void Start()
    {
        Ins = this;
        titleSceneSetup();

        // Three entry paths: first return from the tutorial shows the unlock hint, later returns
        // open the tutorial menu, and anything else opens press-to-start.
        if (SceneLoadingManager.PrevSceneID == SceneLoadingManager.SceneID.Tutorial)
        {
            if (!PlayerPersistentData.PlayerProgress.Instance.HasPlayedTutorial)
            {
                PlayerPersistentData.PlayerProgress.Instance.HasPlayedTutorial = true;
                // The page root is offset 1080 units up here, unlike the zero offset used on the
                // press-to-start path.
                PageRoot.anchoredPosition = new Vector3(0f, 1080f, 0f);
                MainMenuState.Canvas.transform.AsRT().anchoredPosition = MainMenuState.centerAnchorPosition;

                // The tween's update does nothing, so it acts as a 2.5 s delay before the hint
                // sound and transition. No state is entered until it fires, so updateStateMachine
                // logs its null-state warning each frame meanwhile.
                TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 2.5f, (float progress) => { }, () =>
                {
                    AudioManager.Play2dSound("ShowUnlockLevelHint");
                    TransitionToState(TutorialHintState);
                });
            }
            else
            {
                PageRoot.anchoredPosition = new Vector3(0f, 1080f, 0f);
                TutorialMenuState.Canvas.transform.AsRT().anchoredPosition = TutorialMenuState.centerAnchorPosition;
                MainMenuState.Canvas.transform.AsRT().anchoredPosition = MainMenuState.hideLeftAnchorPosition;

                TransitionToState(TutorialMenuState);
            }
        }
        else
        {
            PageRoot.anchoredPosition = new Vector3(0f, 0f, 0f);

            TransitionToState(PressToStartState);
        }

        m_IsRunning = true;
    }

    void Update()
    {
        updateStateMachine(Time.deltaTime);
    }

    private void titleSceneSetup()
    {
        // Title music plays only when arriving from a scene other than None or PreStart.
        if (SceneLoadingManager.PrevSceneID != SceneLoadingManager.SceneID.None &&
            SceneLoadingManager.PrevSceneID != SceneLoadingManager.SceneID.PreStart)
        {
            AudioManager.PlayTitleSceneMusic();
        }

        SceneLoadingManager.OnWillLoadScene += handleOnLoadOtherScene;

        // Zeroes custom win and lose counts for player indices 0 to 3, e.g. keys
        // "Player0_CustomWin" and "Player0_CustomLose".
        for (int i = 0; i < 4; i++)
        {
            PlayerPrefs.SetInt("Player" + i + "_CustomWin", 0);
            PlayerPrefs.SetInt("Player" + i + "_CustomLose", 0);
        }
    }

    private void handleOnLoadOtherScene(SceneLoadingManager.SceneID sceneId)
    {
        // Unsubscribing first means each subscription made in titleSceneSetup causes at most one
        // transition.
        SceneLoadingManager.OnWillLoadScene -= handleOnLoadOtherScene;
        TransitionToState(LoadOtherSceneState);
    }

    private void updateStateMachine(float timeStep)
    {
        if (m_IsRunning)
        {
            if (m_CurrState != null)
            {
                m_CurrState.OnUpdate(timeStep);
            }
            else
                Debug.LogWarning("CurrState is null");
        }

    }

    public void TransitionToState(TitleState nextState)
    {
        if (nextState != null)
        {
            TitleState prevState = m_CurrState;
            // The current state is replaced before OnExit runs, so during OnExit CurrState already
            // returns the next state.
            m_CurrState = nextState;

            if (prevState != null)
            {
                prevState.OnExit(nextState);
            }

            if (RewiredStandaloneInput != null)
            {
                // The as cast gives null for other state types, and the result is tested through
                // Unity's object-to-bool conversion; states of neither type leave DummySelectable
                // unchanged.
                if (m_CurrState as TitleMenuState)
                {
                    RewiredStandaloneInput.DummySelectable = ((TitleMenuState)m_CurrState).DummySelectable;
                }
                else if (m_CurrState as CreditRollState)
                {
                    RewiredStandaloneInput.DummySelectable = null;
                }
            }

            // On the first transition prevState is null.
            m_CurrState.OnEnter(this, prevState);
        }
        else
            Debug.LogWarning("TitleStateMachine: Try to enter a null state.");
    }
}
