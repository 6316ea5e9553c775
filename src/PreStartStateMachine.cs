/*
 * Runs the pre-start scene: it sets match and room labels, drives a state machine of settings
 * states, and builds level previews from a grid pool. Awake creates the pool. Start publishes the
 * singleton, resets buffered input, configures the UI and enters the player settings state. In an
 * online room, Start also has the host join the players and checks character selections. Each
 * frame Update either handles a lost connection or ticks the current state. States change only
 * through TransitionToState, which calls OnExit on the old state and OnEnter on the new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PreStartStateMachine : SceneBehaviour
{
  /// <summary>
  /// Assigned in Start, not Awake, so code reading it during other objects' Awake sees whatever
  /// value it held before.
  /// </summary>
  public static PreStartStateMachine Ins { get; private set; }

  [Header("PreStartScene")]
  #region [State reference]
  [Header("State Reference")]
  [SerializeField] private PlayerSettingsState m_PlayerSettingsState;
  [SerializeField] private CustomMatchSettingsState m_CustomMatchSettingsState;
  [SerializeField] private RoundMatchSettingsState m_RoundMatchSettingsState;

  public PlayerSettingsState PlayerSettingsState => m_PlayerSettingsState;
  public CustomMatchSettingsState CustomMatchSettingsState => m_CustomMatchSettingsState;
  public RoundMatchSettingsState RoundMatchSettingsState => m_RoundMatchSettingsState;

  #endregion

  #region [Global UI reference]
  [Header("Global UI Reference")]

  [SerializeField] private Canvas m_RoundMatchPageCanvas;
  [SerializeField] private Canvas m_CustomMatchPageCanvas;

  [Space]
  [SerializeField] private Text m_RoomNameText;
  [SerializeField] private Text m_MatchNameText;
  [SerializeField] private Image m_MatchIconImage;

  [Space]
  [SerializeField] private Animator m_PagesAnimator;
  public Animator PagesAnimator => m_PagesAnimator;

  [Space]
  [SerializeField] private CameraAdapter m_CameraAdapter;
  public CameraAdapter CameraAdapter { get => m_CameraAdapter; set => m_CameraAdapter = value; }
  #endregion

  [Header("Resources")]
  [SerializeField] private Sprite m_RoundMatchIcon;
  [SerializeField] private Sprite m_CustomMatchIcon;

  private Transform m_PreviewLevelRoot;
  public Transform PreviewLevelRoot => m_PreviewLevelRoot;

  private GridPool m_GridPool;
  public GridPool GridPool => m_GridPool;

  /// <summary>
  /// Set true only after Start has entered the first state, so updateStateMachine never ticks a
  /// null m_CurrState.
  /// </summary>
  private bool m_IsRunning = false;

  private PreStartState m_CurrState;

  #region [Game States]

  public PreStartState CurrState => m_CurrState;

  #endregion

  #region [Unity Defaults]

  void Awake()
  {
    // Created in Awake, so the pool exists before any Start method runs.
    m_GridPool = new GridPool(50);
  }

  // Start is called before the first frame update
  void Start()
  {
    Ins = this;

    InputBufferMgr.Ins.Init();
    InputBufferMgr.Ins.Clear();

    prestartSceneSetup();
    TransitionToState(m_PlayerSettingsState);

    // if player is playing online match
    if (NetworkMgr.Ins.InRoom)
    {
      // Only the host registers the room's players with the match manager; every client checks
      // character selections.
      if (NetworkMgr.Ins.IsActorHost())
      {
        MatchManager.Instance.JoinPlayer(NetworkMgr.Ins.PlayerNum, false);
      }

      // check player's selection of characters
      NetworkMgr.Ins.ChkSelectCharacter();
    }

    m_IsRunning = true;
  }

  #endregion

  #region [Initializers]

  private void prestartSceneSetup()
  {
    // Title music is started here only when the previous scene was not the title scene.
    if (SceneLoadingManager.PrevSceneID != SceneLoadingManager.SceneID.Title)
    {
      AudioManager.PlayTitleSceneMusic();
    }

    // set match info for every match

    if (MatchManager.Instance.IsRoundMatch)
    {
      // if match is round match, hide custom match page and display round match info.

      m_CustomMatchPageCanvas.enabled = false;

      var str = LocalizationManager.GetText("RoomModeRound", "", null);
      // The localized template receives the round goal as its first format argument.
      str = string.Format(str, MatchManager.Instance.RoundMatchGoal);
      m_MatchNameText.text = str;
      m_MatchIconImage.sprite = m_RoundMatchIcon;
    }
    else
    {
      // if match is custom match, hide round match page and display custom match info.

      m_RoundMatchPageCanvas.enabled = false;
      m_MatchNameText.text = LocalizationManager.GetText("RoomModeCustom", "", null);
      m_MatchIconImage.sprite = m_CustomMatchIcon;
    }

    // set room info for online/local match
    if (MatchManager.Instance.IsOnlineMatch)
    {
      m_RoomNameText.text = LocalizationManager.GetText("RoomNameOnline", "", null);
    }
    else
    {
      m_RoomNameText.text = LocalizationManager.GetText("RoomNameLocal", "", null);
    }

  }

  #endregion

  #region [Setters]

  /// <summary>
  /// Clears the previous preview and camera targets, then places one pooled grid per cell under the
  /// preview root at world x = i, z = j. Cells are read row-major with index i * sizeY + j: for a 4
  /// by 3 level, cell (2, 1) is entry 7.
  /// </summary>
  public void GenerateLevelPreview(Level level)
  {
    ResetPreviewLevel();

    m_CameraAdapter.SetTargets(new List<GameObject>());

    int sizeX = level.SizeX;
    int sizeY = level.SizeY;
    for (int i = 0; i < sizeX; ++i)
    {
      for (int j = 0; j < sizeY; ++j)
      {
        var gridInstance =
            m_GridPool.GetPooledInstance(level.Grids[i * sizeY + j].TypeName,
            new Vector3(i, 0.0f, j),
            m_PreviewLevelRoot);

        var gridBase = gridInstance.GetComponent<GridBase>();
        gridBase.SetUpParameters(level.Grids[i * sizeY + j].Parameters);

        // Only the four corner cells go to the camera adapter as targets; in a one-cell-wide level
        // the corners coincide, but each cell is still added at most once because the tests share
        // one if.
        if ((i == 0 && j == 0) || (i == sizeX - 1 && j == sizeY - 1) || (i == 0 && j == sizeY - 1) || (i == sizeX - 1 && j == 0))
        {
          m_CameraAdapter.AddTargets(gridInstance);
        }
      }
    }
  }

  /// <summary>
  /// Creates the root on first use. The loop always takes child 0 and ends only once BackToPool has
  /// moved every child out from under the root.
  /// </summary>
  public void ResetPreviewLevel()
  {
    if (m_PreviewLevelRoot == null)
    {
      m_PreviewLevelRoot = new GameObject("LevelPreview").transform;
    }

    while (m_PreviewLevelRoot.childCount > 0)
    {
      m_GridPool.BackToPool(m_PreviewLevelRoot.GetChild(0));
    }
  }

  #endregion

  #region [Updaters]

  // Update is called once per frame
  void Update()
  {
    // if player is playing online match,
    // and disconnected with host,
    // back to title
    if (MatchManager.Instance.IsOnlineMatch && !NetworkMgr.Ins.InRoom &&
       SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None)
    {
      // Skipped while a scene load is in progress. After showing the message and clearing the
      // selection of each enabled player event system, the component disables itself, so this runs
      // once and states stop ticking.
      MessageMgr.Ins.ShowDisconnectMessage();

      foreach (var playerSettingsUI in PlayerSettingsState.Ins.PlayerSettingsUIs)
      {
        if (playerSettingsUI.EventSystem.enabled == true)
          playerSettingsUI.EventSystem.SetSelectedGameObject(null);
      }

      this.enabled = false;
      return;
    }

    updateStateMachine(Time.deltaTime);
  }

  // update pre-start scene state machine
  private void updateStateMachine(float timeStep)
  {
    if (m_IsRunning)
    {
      m_CurrState.OnUpdate(timeStep);
    }
  }
  #endregion

  /// <summary>
  /// change to next state.
  /// </summary>
  /// <param name="nextState"></param>
  public void TransitionToState(PreStartState nextState)
  {
    // A null state is ignored. m_CurrState is replaced before OnExit runs, so the old state
    // already sees CurrState as the new one. OnEnter receives the previous state, which is null on
    // the first transition from Start.
    if (nextState != null)
    {
      var prevState = m_CurrState;
      m_CurrState = nextState;
      if (prevState != null)
        prevState.OnExit(nextState);
      m_CurrState.OnEnter(this, prevState);
    }
  }
}
