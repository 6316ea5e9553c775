/*
 * Drives the in-match HUD by reacting to GameManager phase events and ModeManager mode events,
 * which Awake subscribes to. Each handler animates panels, pointers or the camera through
 * TweenManager callbacks that receive an eased progress value. The match runs in order: a level
 * notification while the camera frames four map corners, then a countdown that spawns one pointer
 * per player and makes the camera follow the players, then play-phase timer or score updates with
 * a "showdown" state. A game-over notification follows, and it sends the camera back to the
 * corners. Update polls player 0's Rewired buttons for pause, resume and statistics navigation,
 * but only after CanPause has been set at play start. The pause and game-over sliders store an
 * option index, and the matching Execute method later switches on that index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class InGameUIManager : MonoBehaviour
{
    #region Field

    #region UI Prefab

    /// <summary>
    /// Instantiated once per player in onCountdownEnter, and GetComponent&lt;PlayerPointer&gt; is
    /// used on it without a check, so the prefab needs that component.
    /// </summary>
    [Header("UI Prefab")]
    [SerializeField]
    private GameObject m_PlayerPointerPrefab;

    /// <summary>
    /// The mode sprites are swapped into the level detail notification icon by onNotificationEnter,
    /// one per game objective.
    /// </summary>
    [SerializeField]
    private Sprite m_CountdownModeIcon;

    [SerializeField]
    private Sprite m_GoalModeIcon;

    [SerializeField]
    private Sprite m_SurvivalModeIcon;

    #endregion

    #region Reference

    /// <summary>
    /// GameManager and ModeManager must be assigned in the inspector, because Awake subscribes to
    /// their events with no null check.
    /// </summary>
    [Header("Reference")]
    [SerializeField]
    private GameManager m_GameManager;

    [SerializeField]
    private ModeManager m_ModeManager;

    [SerializeField]
    private PlayerManager m_PlayerManager;

    /// <summary>
    /// Retargeted three times: to the corner dummies at notification, to the players at countdown,
    /// and back to the corners at game over, where its speeds are also raised.
    /// </summary>
    [Space]
    [SerializeField]
    private CameraAdapter m_CameraAdapter;

    #endregion

    #region UI Reference

    [Header("UI Reference")]
    [SerializeField]
    private RectTransform m_TimerPanel;

    /// <summary>
    /// The timer panel sits 180 above its anchor while hidden and 20 below it once shown;
    /// updateShowTimerPanel and updateHideTimerPanel blend these two positions.
    /// </summary>
    private Vector2 m_HideTimerPanelPos = new Vector2(0.0f, 180.0f);

    private Vector2 m_ShowUpTimerPanelPos = new Vector2(0.0f, -20.0f);

    /// <summary>
    /// onCountdownExit activates exactly one of the two sets: GoalSet for the Goal objective, and
    /// CountDownSet (holding m_TimerText) for Countdown and Survival.
    /// </summary>
    [SerializeField]
    private GameObject m_CountDownSet;

    [SerializeField]
    private Text m_TimerText;

    [SerializeField]
    private GameObject m_GoalSet;

    [SerializeField]
    private Text m_GoalText;

    [SerializeField]
    private Text m_HighestText;

    /// <summary>
    /// The level detail panel grows from 0 to 220 high while its content slides in from x = -500;
    /// onCountdownEnter reverses this and deactivates the whole notification when done.
    /// </summary>
    [Space]
    [SerializeField]
    private RectTransform m_LevelDetailNotification;

    [SerializeField]
    private RectTransform m_LevelDetailNotificationPanel;

    [SerializeField]
    private RectTransform m_LevelDetailNotificationContent;

    [SerializeField]
    private Image m_LevelDetailNotificationIcon;

    [SerializeField]
    private Text m_LevelDetailNotificationText;

    /// <summary>
    /// The level name panel uses the same scheme as the detail panel, with a height of 0 to 90.
    /// </summary>
    [SerializeField]
    private RectTransform m_LevelNamePanel;

    [SerializeField]
    private RectTransform m_LevelNameContent;

    [SerializeField]
    private Text m_LevelNameText;

    /// <summary>
    /// Game-over panel height tweens 0 to 150 and back to 0 in onGameOverAnimEnter.
    /// </summary>
    [Space]
    [SerializeField]
    private RectTransform m_GameOverNotification;

    [SerializeField]
    private RectTransform m_GameOverNotificationPanel;

    [SerializeField]
    private Text m_GameOverNotificationText;

    [Space]
    [SerializeField]
    private GameObject m_PauseMenu;

    /// <summary>
    /// Enabled only while the pause menu is open, and also used by Update to reach the
    /// PlayerInputModule for statistics navigation.
    /// </summary>
    [SerializeField]
    private EventSystem m_EventSystem;

    [SerializeField]
    private GameObject m_PauseEntry;

    /// <summary>
    /// Pressing UIConfirm while paused selects this object in the EventSystem.
    /// </summary>
    [Space]
    [SerializeField]
    private GameObject m_PauseOptionExecuteObject;

    #endregion

    /// <summary>
    /// Built in onCountdownEnter, so setting IsShowdownTime and running onGameOverAnimEnter both
    /// need the countdown to have started first.
    /// </summary>
    private List<PlayerPointer> m_PlayerPointers;

    /// <summary>
    /// Holds the last whole second seen. During the countdown it tracks the integer part of the
    /// timer; in Countdown-mode play it is reset to 10 and stepped down as the timer falls below
    /// it.
    /// </summary>
    private int m_PreivousTimeInt;

    /// <summary>
    /// The Goal-mode score from which showdown starts; set in onCountdownExit from GoalScore.
    /// </summary>
    private int m_GoalModeShowdownScore;

    private bool m_IsShowdownTime;

    /// <summary>
    /// The setter pushes the value to every player pointer's leading-icon flag, and the play
    /// handlers assign it only when the value actually changes.
    /// </summary>
    public bool IsShowdownTime
    {
        get => m_IsShowdownTime;
        private set
        {
            m_IsShowdownTime = value;
            setPlayerPointerLeadingIcon(value);
        }
    }

    /// <summary>
    /// Stays false until onPlayEnter, which turns it on for offline matches only; Update does
    /// nothing while it is false.
    /// </summary>
    public bool CanPause { get; private set; }

    /// <summary>
    /// Starts at -1 so that a first reported score of 0 still counts as a rise in
    /// onPlayGoalModeStay.
    /// </summary>
    private int m_HighestGoalScore = -1;

    /// <summary>
    /// Defaults to 1, so GameOverOptionExecute reloads the InGame scene if the slider never moves.
    /// </summary>
    private int m_GameOverOption = 1;
    
    /// <summary>
    /// Defaults to 0, which PauseOptionExecute treats as resume.
    /// </summary>
    private int m_PauseOption;

    #region Mode UI

    [Space]
    [SerializeField]
    private GameObject m_ModeIconPrefab;

    [SerializeField]
    private RectTransform m_ModePanelParent;

    /// <summary>
    /// Mode panel offsets: the parent sits at y -180 when hidden and y 20 when shown, and each icon
    /// starts 140 below its slot and eases up to offset zero.
    /// </summary>
    private Vector2 m_HideModePanelParentPos = new Vector2(0.0f, -180.0f);
    
    private Vector2 m_ShowModePanelParentPos = new Vector2(0.0f, 20.0f);

    private Vector2 m_HideModeIconOffset = new Vector2(0.0f, -140.0f);

    private Vector2 m_ShowModeIconOffset = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// Filled by onAddEnvironmentMode and searched by Environment in the activate and deactivate
    /// handlers.
    /// </summary>
    private List<ModeIconSet> m_ModeIcons;

    #endregion

    // dummy objects that hold the start camera position
    private List<GameObject> m_CornerCameraDummies = new List<GameObject>();

    #endregion

    #region MonoBehaviour

    #region Unity Method

    private void Awake()
    {
        // Created here so it exists before ModeManager raises OnAddEnvironmentMode.
        m_ModeIcons = new List<ModeIconSet>();

        m_GameManager.OnNotificationEnter += onNotificationEnter;
        m_GameManager.OnCountdownEnter += onCountdownEnter;
        m_GameManager.OnCountdownExit += onCountdownExit;
        m_GameManager.OnCountdownTimerChange += onCountdownTimerChange;
        m_GameManager.OnPlayEnter += onPlayEnter;
        m_GameManager.OnPlayGoalModeStay += onPlayGoalModeStay;
        m_GameManager.OnPlayCountdownModeStay += onPlayCountdownModeStay;
        m_GameManager.OnPlaySurvivalModeStay += onPlaySurvivalModeStay;
        m_GameManager.OnPauseEnter += onPauseEnter;
        m_GameManager.OnPauseExit += onPauseExit;
        m_GameManager.OnGameOverEnter += onGameOverAnimEnter;

        m_ModeManager.OnAddEnvironmentMode += onAddEnvironmentMode;
        m_ModeManager.OnModeManagerInitialized += onModeManagerInitialized;
        m_ModeManager.OnModeManagerTerminate += onModeManagerTerminate;

        // Notification objects start inactive; the notification and tween callbacks switch them on
        // when needed.
        m_GameOverNotification.gameObject.SetActive(false);
        m_LevelDetailNotification.gameObject.SetActive(false);
        m_LevelDetailNotificationContent.gameObject.SetActive(false);
        m_LevelNameContent.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Only player 0's input is read, and the whole block is guarded by CanPause, so statistics
        // navigation also runs only in offline matches.
        if (CanPause)
        {
            if (m_GameManager.GameState == InGameState.Play)
            {
                if (ReInput.players.GetPlayer(0).GetButtonDown("UIBack"))
                {
                    m_GameManager.Pause();
                }
            }
            else if (m_GameManager.GameState == InGameState.Pause)
            {
                // While paused, Back or Cancel resumes the game, and Confirm moves selection to
                // the execute object instead of pressing it.
                if (ReInput.players.GetPlayer(0).GetButtonDown("UIBack") ||
                    ReInput.players.GetPlayer(0).GetButtonDown("UICancel"))
                {
                    m_GameManager.Resume();
                }
                else if (ReInput.players.GetPlayer(0).GetButtonDown("UIConfirm"))
                {
                    m_EventSystem.SetSelectedGameObject(m_PauseOptionExecuteObject);
                }
            }
            else if (m_GameManager.GameState == InGameState.ShowStatistics)
            {
                // Confirm maps to a downward move and Cancel to an upward one. If both are pressed
                // in the same frame, Up wins because it is checked second, giving the vector (0,
                // 1); otherwise Down gives (0, -1).
                MoveDirection direction = MoveDirection.None;
                if (ReInput.players.GetPlayer(0).GetButtonDown("UIConfirm"))
                {
                    direction = MoveDirection.Down;
                }
                if (ReInput.players.GetPlayer(0).GetButtonDown("UICancel"))
                {
                    direction = MoveDirection.Up;
                }
                if (direction != MoveDirection.None)
                {
                    var moveVector = new Vector2(0, direction == MoveDirection.Up ? 1 : -1);
                    m_EventSystem.GetComponent<PlayerInputModule>().DoExecuteEvents(moveVector);
                }
            }
        }
    }

    private void LateUpdate()
    {
    }

    #endregion

    #region Event Listener

    #region Game

    private void onNotificationEnter()
    {
        // show notification
        m_LevelDetailNotification.gameObject.SetActive(true);
        // The level name comes from MatchManager's current level, not from GameManager.
        m_LevelNameText.text = MatchManager.Instance.CurrentLevel.LevelName;

        // The name content eases from x = -500 to its anchor over 2 s. The 0.01 argument sits
        // where onModeManagerInitialized passes a per-icon delay, and the last callback activates
        // the content.
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic,
                                    2.0f,
                                    0.01f,
                                    (progress) => m_LevelNameContent.anchoredPosition = Vector2.LerpUnclamped(new Vector2(-500.0f, 0.0f), Vector2.zero, progress),
                                    null,
                                    () => m_LevelNameContent.gameObject.SetActive(true));
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                    3.0f,
                                    (progress) => m_LevelNamePanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.LerpUnclamped(0.0f, 90.0f, progress)),
                                    null);


        // Picks the localized text and icon for the objective: Countdown formats CountdownTime,
        // Goal formats GoalScore, and Survival takes no argument. Any other objective leaves the
        // text and icon unchanged.
        switch (m_GameManager.GameObjective)
        {
            case LevelSettings.GameObjective.Countdown:
                var timeText = string.Format(LocalizationManager.GetText("CountdownDetail"), m_GameManager.CountdownTime);
                m_LevelDetailNotificationText.text = timeText;
                m_LevelDetailNotificationIcon.sprite = m_CountdownModeIcon;
                break;
            case LevelSettings.GameObjective.Goal:
                var goalText = string.Format(LocalizationManager.GetText("GoalDetail"), m_GameManager.GoalScore);
                m_LevelDetailNotificationText.text = goalText;
                m_LevelDetailNotificationIcon.sprite = m_GoalModeIcon;
                break;
            case LevelSettings.GameObjective.Survival:
                var surviveText = string.Format(LocalizationManager.GetText("SurviveDetail"));
                m_LevelDetailNotificationText.text = surviveText;
                m_LevelDetailNotificationIcon.sprite = m_SurvivalModeIcon;
                break;
        }

        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic,
                                    2.0f,
                                    0.01f,
                                    updateShowLevelDetailContent,
                                    null,
                                    () => m_LevelDetailNotificationContent.gameObject.SetActive(true));
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                    3.0f,
                                    updateShowLevelNotification,
                                    null);

        // Half the map size along X and along Y is scaled by the world size of one step, giving
        // the X and Y offsets from the origin. Adding and subtracting them yields the four corners
        // (+x+y, +x-y, -x+y, -x-y).
        var dimension = (MapManager.GetMapX() / 2) * MapManager.GetWorldDimension(new Vector2Int(1, 0));
        var max = (MapManager.GetMapY() / 2) * MapManager.GetWorldDimension(new Vector2Int(0, 1));
        var transforms = new List<Vector3>
        {
            dimension + max,
            dimension - max,
            -dimension + max,
            -dimension - max
        };
        // Empty GameObjects placed at the corners give the camera fixed targets, so it frames the
        // whole map during the notification; the same list is reused at game over.
        for (int i = 0; i < 4; i++)
        {
            var dummy = new GameObject("Camera Dummy Adapter");
            dummy.transform.position = transforms[i];
            m_CornerCameraDummies.Add(dummy);
        }

        m_CameraAdapter.SetTargets(m_CornerCameraDummies);
    }

    private void onCountdownEnter()
    {
        // hide level name
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic,
                                    3.0f,
                                    (progress) => m_LevelNameContent.anchoredPosition = Vector2.LerpUnclamped(Vector2.zero, new Vector2(900.0f, 0.0f), progress),
                                    () => m_LevelNameContent.gameObject.SetActive(false));
        // The panels close over 4 s while their content slides out to x = 900 over 3 s. Completing
        // the detail-content tween deactivates the whole detail notification.
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                    4.0f,
                                    (progress) => m_LevelNamePanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.LerpUnclamped(90.0f, 0.0f, progress)),
                                    null);

        // hide level detail
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic,
                                    3.0f,
                                    updateHideLevelDetailContent,
                                    () => m_LevelDetailNotification.gameObject.SetActive(false));
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                    4.0f,
                                    updateHideLevelNotification,
                                    null);

        // show timer
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBackDouble,
                                    2.0f,
                                    updateShowTimerPanel,
                                    null);

        // One pointer per player in PlayerManager.Players, each started with
        // SlowlyShowPointer(0.2, 0).
        m_PlayerPointers = new List<PlayerPointer>();
        foreach (var player in m_PlayerManager.Players)
        {
            var playerPointer = Instantiate(m_PlayerPointerPrefab).GetComponent<PlayerPointer>();
            playerPointer.Init(player);
            playerPointer.SlowlyShowPointer(0.2f, 0.0f);
            m_PlayerPointers.Add(playerPointer);
        }

        // The camera switches from the corner dummies to the players. InputDriverSwitch is
        // attached when Configuration.GetBool returns true for Game/EnableAiReplacementInGame.
        var followTargets = new List<GameObject>();
        foreach (var player in m_PlayerManager.Players)
        {
            followTargets.Add(player.gameObject);
            if (Configuration.GetBool("Game", "EnableAiReplacementInGame", true))
            {
                player.gameObject.AddComponent<InputDriverSwitch>();
            }
        }
        m_CameraAdapter.SetTargets(followTargets);
    }

    private void onCountdownExit()
    {
        if (m_GameManager.GameObjective == LevelSettings.GameObjective.Goal)
        {
            m_GoalSet.SetActive(true);
            m_CountDownSet.SetActive(false);

            m_GoalText.text = m_GameManager.GoalScore.ToString();
            m_HighestText.text = "0";

            // Sets the showdown threshold: a goal of 20 or more gives goal - 10 (25 gives 15), a
            // goal of 10 to 19 gives goal - 5 (12 gives 7), and a smaller goal gives the goal
            // itself (8 gives 8).
            if (m_GameManager.GoalScore >= 20)
            {
                m_GoalModeShowdownScore = m_GameManager.GoalScore - 10;
            }
            else if (m_GameManager.GoalScore >= 10)
            {
                m_GoalModeShowdownScore = m_GameManager.GoalScore - 5;
            }
            else
            {
                m_GoalModeShowdownScore = m_GameManager.GoalScore;
            }
        }
        else if (m_GameManager.GameObjective == LevelSettings.GameObjective.Countdown)
        {
            m_GoalSet.SetActive(false);
            m_CountDownSet.SetActive(true);
        }
        else if (m_GameManager.GameObjective == LevelSettings.GameObjective.Survival)
        {
            m_GoalSet.SetActive(false);
            m_CountDownSet.SetActive(true);
            // Survival reuses the countdown set, with a size of 50 for its two-decimal time.
            m_TimerText.fontSize = 50;
        }

        // restore camera lerp speed
        m_CameraAdapter.LerpSpeed = 1.0f;
        // Zoom speeds drop back to 0.5 for play; onGameOverAnimEnter raises them to 2 again.
        m_CameraAdapter.ZoomInSpeed = 0.5f;
        m_CameraAdapter.ZoomOutSpeed = 0.5f;
    }

    private void onCountdownTimerChange(float countDownTimer)
    {
        // Only frames where the whole second changes play a tick. For example, the timer at 2.9
        // gives int 2, which differs from 3, so a tick sounds and the text shows "2". At 0.7 the
        // int becomes 0, which plays the louder tick, scales the panel from 2 down to 1 and shows
        // "GO!".
        bool isCountdownToZero = false;
        if (countDownTimer > 0.0f)
        {
            int intTimer = (int)countDownTimer;
            if (intTimer != m_PreivousTimeInt)
            {
                isCountdownToZero = true;
                if (intTimer == 0)
                {
                    AudioManager.Play3dSoundAtCamera("CountDown0", 1.3f);
                    TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutExpo,
                                                1.2f,
                                                updateBlowUpTimerText,
                                                () => m_TimerPanel.localScale = Vector3.one);
                }
                else
                {
                    AudioManager.Play3dSoundAtCamera("CountDown0", 0.8f);
                }
                // A countdown that starts below 1.0 yields int 0, which equals the initial 0, so
                // no tick and no "GO!" happen.
                m_PreivousTimeInt = intTimer;
            }
        }

        // Below 1.0 the text changes only on the frame the int becomes 0; later frames leave "GO!"
        // in place, and a timer of 0 or less updates nothing.
        if (countDownTimer < 1.0f)
        {
            if (isCountdownToZero)
            {
                m_TimerText.text = "GO!";
            }
        }
        else
        {
            m_TimerText.text = m_PreivousTimeInt.ToString();
        }
    }

    private void onPlayEnter()
    {
        // Online matches never enable pausing here.
        CanPause = !MatchManager.Instance.IsOnlineMatch;
    }

    private void onPlayGoalModeStay(int highestScore)
    {
        m_HighestText.text = highestScore.ToString();

        // The panel pulses and the warning sounds only when the score rises and has reached the
        // threshold. The sound argument is 1 + ((score - (goal - 10)) / 10) * 0.5; with a goal of
        // 20, a score of 15 gives 1.25 and a score of 20 gives 1.5.
        if (highestScore > m_HighestGoalScore && highestScore >= m_GoalModeShowdownScore)
        {
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutExpo,
                                        5.0f,
                                        (progress) => m_TimerPanel.localScale = new Vector3(1.2f, 1.2f, 1.0f) * (1.0f - progress) + Vector3.one * progress,
                                        () => m_TimerPanel.localScale = Vector3.one);
            AudioManager.Play3dSoundAtCamera("Warning0", 1.0f + ((highestScore - (m_GameManager.GoalScore - 10)) / 10.0f) * 0.5f);
        }
        m_HighestGoalScore = highestScore;

        // Showdown follows the threshold in both directions, so a falling highest score turns it
        // off again.
        if (m_HighestGoalScore >= m_GoalModeShowdownScore)
        {
            if (!IsShowdownTime)
            {
                IsShowdownTime = true;
            }
        }
        else
        {
            if (IsShowdownTime)
            {
                IsShowdownTime = false;
            }
        }
    }

    private void onPlayCountdownModeStay(float timer)
    {
        // Entering the last ten seconds sets the step counter to 10, changes the music pitch and
        // starts showdown. Nothing in this method turns showdown off again.
        if (timer < 10.0f && !IsShowdownTime)
        {
            m_PreivousTimeInt = 10;
            // change music pitch
            AudioManager.ChangeMusicPitch(1.1f, 0.3f);

            IsShowdownTime = true;
        }

        // Each time the timer drops below the counter, the panel pulses once and the counter steps
        // down. Crossing 10, 9 and so on down to 1 gives ten pulses, and at 0.99 the counter
        // reaches 0, which stops further pulses.
        if (IsShowdownTime && timer > 0.0f && timer < m_PreivousTimeInt)
        {
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutExpo,
                                        1.2f,
                                        (progress) => m_TimerPanel.localScale = new Vector3(1.2f, 1.2f, 1.0f) * (1.0f - progress) + Vector3.one * progress,
                                        () => m_TimerPanel.localScale = Vector3.one);
            AudioManager.Play3dSoundAtCamera("Warning0", 1.3f);
            m_PreivousTimeInt -= 1;
        }

        // Casting to int truncates, so 9.7 shows as 9.
        m_TimerText.text = ((int)timer).ToString();
    }

    private void onPlaySurvivalModeStay(float time)
    {
        // Survival shows the reported time to two decimals, with no pulses or showdown.
        m_TimerText.text = time.ToString("0.00");
    }

    private void onGameOverAnimEnter()
    {
        // stop information player pointer
        foreach (var pointer in m_PlayerPointers)
        {
            // Pointers stop updating game information before they are hidden below.
            pointer.StopGameInformUpdate();
        }

        // For Countdown and Goal the notification appears at once. Its hide tween is started from
        // the show tween's completion callback, with a 1 s delay.
        if (m_GameManager.GameObjective == LevelSettings.GameObjective.Countdown)
        {
            AudioManager.Play3dSoundAtCamera("ReachGoal0", 2.0f);

            // show notification
            m_GameOverNotification.gameObject.SetActive(true);
            m_GameOverNotificationText.text = LocalizationManager.GetText("CountdownEnd");
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                        3.5f,
                                        updateShowGameOverNotification,
                                        () => TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                                                          3.5f,
                                                                          1.0f,
                                                                          updateHideGameOverNotification,
                                                                          null,
                                                                          null));
        }
        else if (m_GameManager.GameObjective == LevelSettings.GameObjective.Goal)
        {
            AudioManager.Play3dSoundAtCamera("ReachGoal0", 2.0f);

            // show notification
            m_GameOverNotification.gameObject.SetActive(true);
            // A Goal match that ended because every in-game timer ran out shows the countdown-end
            // text instead of the goal text.
            if (m_GameManager.IsAllInGameTimerEnd)
            {
                m_GameOverNotificationText.text = LocalizationManager.GetText("CountdownEnd");
            }
            else
            {
                m_GameOverNotificationText.text = LocalizationManager.GetText("GoalEnd");
            }
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                        3.5f,
                                        updateShowGameOverNotification,
                                        () => TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                                                          3.5f,
                                                                          1.0f,
                                                                          updateHideGameOverNotification,
                                                                          null,
                                                                          null));
        }
        else if (m_GameManager.GameObjective == LevelSettings.GameObjective.Survival)
        {
            m_GameOverNotificationText.text = string.Format(LocalizationManager.GetText("SurviveEnd"), m_GameManager.GameTimer.ToString("0.00"));
            // For Survival the show tween waits 2 s, and its last callback plays the sound and
            // activates the notification at that point; the hide tween then waits 1.5 s.
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                        3.5f,
                                        2.0f,
                                        updateShowGameOverNotification,
                                        () => TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                                                          3.5f,
                                                                          1.5f,
                                                                          updateHideGameOverNotification,
                                                                          null,
                                                                          null),
                                        () =>
                                        {
                                            AudioManager.Play3dSoundAtCamera("ReachGoal0", 2.0f);
                                            m_GameOverNotification.gameObject.SetActive(true);
                                        });
        }

        // hide timer
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuart,
                                    0.5f,
                                    updateHideTimerPanel,
                                    null);

        // animate player pointer
        foreach (var pointer in m_PlayerPointers)
        {
            // Survival hides every pointer at once. Other objectives slowly fade the winners'
            // pointers (0.6, 1.0) and hide the rest immediately.
            if (m_GameManager.GameObjective == LevelSettings.GameObjective.Survival)
            {
                pointer.HidePointer();
            }
            else if (m_GameManager.Winners.Contains(pointer.Owner))
            {
                pointer.SlowlyHidePointer(0.6f, 1.0f);
            }
            else
            {
                pointer.HidePointer();
            }
        }

        // animate camera field change
        if (m_GameManager.GameObjective != LevelSettings.GameObjective.Survival)
        {
            m_CameraAdapter.enabled = true;
            m_CameraAdapter.SetTargets(m_CornerCameraDummies);
            m_CameraAdapter.MinimalFieldSize = 3.0f;
            m_CameraAdapter.Scaling = 0.08f;
            m_CameraAdapter.LerpSpeed = 3.0f;
            m_CameraAdapter.ZoomInSpeed = 2.0f;
            m_CameraAdapter.ZoomOutSpeed = 2.0f;
        }
    }

    private void onPauseEnter()
    {
        AudioManager.Play2dSound("ShowPanel");
        // Enabling the EventSystem and selecting the entry gives controller navigation a focused
        // item in the menu.
        m_PauseMenu.SetActive(true);
        m_EventSystem.enabled = true;
        m_EventSystem.SetSelectedGameObject(m_PauseEntry);
    }

    private void onPauseExit()
    {
        AudioManager.Play2dSound("HidePanel");
        m_EventSystem.enabled = false;
        m_PauseMenu.SetActive(false);
    }

    private void updateShowTimerPanel(float progress)
    {
        // A plain linear blend with no clamp, so the overshooting EaseOutBackDouble ease briefly
        // carries the panel past its shown position.
        m_TimerPanel.anchoredPosition = m_HideTimerPanelPos * (1.0f - progress) + m_ShowUpTimerPanelPos * progress;
    }

    private void updateHideTimerPanel(float progress)
    {
        m_TimerPanel.anchoredPosition = m_ShowUpTimerPanelPos * (1.0f - progress) + m_HideTimerPanelPos * progress;
    }

    private void updateBlowUpTimerText(float progress)
    {
        // Scales from 2 down to 1 as progress goes 0 to 1; the caller's completion callback sets
        // exactly 1.
        m_TimerPanel.localScale = new Vector3(2.0f, 2.0f, 1.0f) * (1.0f - progress) + Vector3.one * progress;
    }

    private void setPlayerPointerLeadingIcon(bool set)
    {
        // Requires m_PlayerPointers to have been built by onCountdownEnter.
        foreach (PlayerPointer playerPointer in m_PlayerPointers)
        {
            playerPointer.UseLeadingIcon = set;
        }
    }

    private void updateShowLevelNotification(float progress)
    {
        m_LevelDetailNotificationPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.LerpUnclamped(0.0f, 220.0f, progress));
    }

    private void updateShowLevelDetailContent(float progress)
    {
        m_LevelDetailNotificationContent.anchoredPosition = Vector2.LerpUnclamped(new Vector2(-500.0f, 0.0f), Vector2.zero, progress);
    }

    private void updateHideLevelDetailContent(float progress)
    {
        m_LevelDetailNotificationContent.anchoredPosition = Vector2.LerpUnclamped(Vector2.zero, new Vector2(900.0f, 0.0f), progress);
    }

    private void updateHideLevelNotification(float progress)
    {
        m_LevelDetailNotificationPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.LerpUnclamped(220.0f, 0.0f, progress));
    }

    private void updateShowGameOverNotification(float progress)
    {
        m_GameOverNotificationPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.LerpUnclamped(0.0f, 150.0f, progress));
    }

    private void updateHideGameOverNotification(float progress)
    {
        m_GameOverNotificationPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.LerpUnclamped(150.0f, 0.0f, progress));
    }

    #endregion

    #region Mode

    private void onModeManagerInitialized()
    {
        // show all mode icons
        var spacingOffset = new Vector2(10.0f, 0.0f);
        // Icons are laid out in a centred row from the prefab width w and a spacing of 10, with
        // center = (n - 1)(w + 10) / 2. For 3 icons 100 wide, center is 110 and the slots are
        // -110, 0 and 110.
        var iconSize = m_ModeIconPrefab.GetComponent<RectTransform>().sizeDelta.x;
        var iconSizeOffset = new Vector2(iconSize, 0.0f);
        var center = (spacingOffset * (m_ModeIcons.Count - 1) + iconSizeOffset * (m_ModeIcons.Count - 1)) * 0.5f;
        var dtransform = iconSizeOffset + spacingOffset;
        var delay = 0.2f;
        // Only icons already added are placed, so icons added after this runs do not get this
        // layout. trans and pos are declared inside the loop, so each staggered tween (delay 0.2 *
        // i) moves its own icon.
        for (var i = 0; i < m_ModeIcons.Count; i++)
        {
            var trans = m_ModeIcons[i].GetComponent<RectTransform>();
            var pos = -center + dtransform * i;
            trans.anchoredPosition = pos + m_HideModeIconOffset;
            TweenManager.Instance
                .Tween(EasingFunction.Ease.EaseOutBack,
                       1.0f,
                       delay * i,
                       (progress) => trans.anchoredPosition = pos + m_HideModeIconOffset * (1.0f - progress) + m_ShowModeIconOffset * progress,
                       () => trans.anchoredPosition = pos,
                       null);
        }
    }

    private void onModeManagerTerminate()
    {
        // Slides the whole mode panel down to its hidden position over 0.5 s.
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuart,
                                    0.5f,
                                    updateHideModeIconPanel,
                                    null);
    }

    private void onAddEnvironmentMode(ModeParent mode)
    {
        // Created under the mode panel, and the prefab needs a ModeIconSet component. The
        // background and foreground both show the mode's icon.
        var iconSet = Instantiate(m_ModeIconPrefab, transform.position, Quaternion.identity, m_ModePanelParent).GetComponent<ModeIconSet>();
        m_ModeIcons.Add(iconSet);
        iconSet.Mode = mode.Environment;
        iconSet.BackGround.sprite = mode.ModeIcon;
        iconSet.ForeGround.sprite = mode.ModeIcon;

        // These subscriptions let the mode's own activation events drive its icon.
        mode.OnModeActivate += onModeActivateUI;
        mode.OnModeDeactivate += onModeDeactivateUI;
    }

    private void onModeActivateUI(ModeParent mode)
    {
        // Only the first icon with a matching Environment is changed, because of the break. The
        // foreground turns opaque, the top mask fades from white to clear over 1 s, and the icon
        // grows to 1.2 over 2 s.
        foreach (var iconSet in m_ModeIcons)
        {
            if (iconSet.Mode == mode.Environment)
            {
                iconSet.ForeGround.color = Color.white;

                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                            1.0f,
                                            (progress) => iconSet.TopMask.color = Color.LerpUnclamped(Color.white, new Color(1.0f, 1.0f, 1.0f, 0.0f), progress),
                                            () => iconSet.TopMask.color = new Color(1.0f, 1.0f, 1.0f, 0.0f));

                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutExpo,
                                            2.0f,
                                            (progress) => iconSet.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.2f, progress),
                                            () => iconSet.transform.localScale = Vector3.one * 1.2f);

                break;
            }
        }
    }

    private void onModeDeactivateUI(ModeParent mode)
    {
        // Mirrors activation: the foreground turns clear, the mask flash repeats, and the scale
        // returns from 1.2 to 1.
        foreach (var iconSet in m_ModeIcons)
        {
            if (iconSet.Mode == mode.Environment)
            {
                iconSet.ForeGround.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                            1.0f,
                                            (progress) => iconSet.TopMask.color = Color.LerpUnclamped(Color.white, new Color(1.0f, 1.0f, 1.0f, 0.0f), progress),
                                            () => iconSet.TopMask.color = new Color(1.0f, 1.0f, 1.0f, 0.0f));

                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine,
                                            2.0f,
                                            (progress) => iconSet.transform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.2f, Vector3.one, progress),
                                            () => iconSet.transform.localScale = Vector3.one);

                break;
            }
        }
    }

    private void updateShowModeIconPanel(float progress)
    {
        m_ModePanelParent.anchoredPosition = m_HideModePanelParentPos * (1.0f - progress) + m_ShowModePanelParentPos * progress;
    }

    /// <summary>
    /// Moves the panel from its shown position to its hidden one, used by onModeManagerTerminate.
    /// </summary>
    private void updateHideModeIconPanel(float progress)
    {
        m_ModePanelParent.anchoredPosition = m_ShowModePanelParentPos * (1.0f - progress) + m_HideModePanelParentPos * progress;
    }

    #endregion

    public void OnPauseOptionChange(float value)
    {
        AudioManager.Play2dSound("HorizontalSelect0");
        // The slider value is truncated to an int; PauseOptionExecute acts on 0, 1 and 2 and
        // ignores anything else.
        m_PauseOption = (int)value;
    }

    public void PauseOptionExecute()
    {
        // 0 resumes; 1 stops the music, resets the match and loads the pre-start; 2 loads the
        // title scene with ModeManager.Exit passed to the loader.
        switch (m_PauseOption)
        {
            case 0:
                AudioManager.Play2dSound("HidePanel");
                m_GameManager.Resume();
                break;
            case 1:
                AudioManager.StopMusic(1.0f);
                AudioManager.Play2dSound("BackToMain0");
                MatchManager.Instance.Match.ResetMatch();
                MatchManager.Instance.Match.LoadPreStart();
                break;
            case 2:
                AudioManager.Play2dSound("BackToMain0");
                SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Title, 1.0f, m_GameManager.ModeManager.Exit);
                break;
        }
    }

    public void OnGameOverOptionChange(float value)
    {
        AudioManager.Play2dSound("HorizontalSelect0");
        m_GameOverOption = (int)value;
    }

    public void GameOverOptionExecute()
    {
        // The music stops before the switch, so an out-of-range option silences it without loading
        // a scene.
        AudioManager.StopMusic(1.0f);
        // 0 goes to Title, 1 to InGame and 2 to PreStart, each through MatchManager's custom next
        // scene and LoadNextScene.
        switch (m_GameOverOption)
        {
            case 0:
                MatchManager.Instance.SetCustomMatchNextScene(SceneLoadingManager.SceneID.Title);
                MatchManager.Instance.LoadNextScene();
                break;
            case 1:
                MatchManager.Instance.SetCustomMatchNextScene(SceneLoadingManager.SceneID.InGame);
                MatchManager.Instance.LoadNextScene();
                break;
            case 2:
                MatchManager.Instance.SetCustomMatchNextScene(SceneLoadingManager.SceneID.PreStart);
                MatchManager.Instance.LoadNextScene();
                break;
            default:
                break;
        }
    }

    #endregion

    #endregion
}
