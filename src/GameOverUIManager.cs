/*
 * Holds the prefabs and scene references used by the game-over screens and exposes them through
 * read-only properties. GenerateGameOverPanelUI builds one score bar per player from the current
 * game stats. Depending on the match type, it then either centers the score panel and hides the
 * statistics panel, or fills the kill and death panels with player columns ranked from highest to
 * lowest. Nothing here animates or removes what it creates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameOverUIManager : MonoBehaviour
{
    /// <summary>
    /// Source of CurrGameStats, whose PlayerStats list drives both the score bars and the
    /// statistics columns.
    /// </summary>
    [Header("GlobalHandler")]
    [SerializeField]
    private MatchStatsHandler m_MatchStatsHandler = null;

    /// <summary>
    /// Prefabs instantiated at runtime. This class itself uses only the score bar and player column
    /// prefabs; the rest are exposed through properties for other code.
    /// </summary>
    [Header("Prefab")]
    [SerializeField]
    protected StaticsBarUI m_ScoreBarPrefab = null;
    [SerializeField]
    protected RectTransform m_PlayerColumnPrefab = null;
    [SerializeField]
    protected RectTransform m_WinnerIconPrefab = null;
    [SerializeField]
    protected RectTransform m_LoserIconPrefab = null;
    [Space]
    [SerializeField]
    protected RectTransform m_RaceCheckPointPrefab = null;
    [SerializeField]
    protected RectTransform m_RaceStripPrefab = null;
    [SerializeField]
    protected RectTransform m_RacePointerPrefab = null;
    [SerializeField]
    protected RectTransform m_RaceAddTextPrefab = null;
    [SerializeField]
    protected Camera m_RoundMatchStatCameraPrefab = null;
    [SerializeField]
    protected StatCard m_StatCardPrefab = null;
    [Space]
    [SerializeField]
    protected ShowdownCandidateUI m_ShowdownCandidatePrefab = null;

    [Header("Reference")]
    [SerializeField]
    protected GameObject m_GameOverMenu;
    [SerializeField]
    protected GameObject m_CustomMatchTextPanel;
    [SerializeField]
    protected CameraAdapter m_RoundMatchWinnerCamera;

    /// <summary>
    /// Panels that the generate methods fill or toggle. The score panel parents the bars, and the
    /// kill and death panels parent the ranked columns.
    /// </summary>
    [Header("Result UI Reference")]
    [Space]
    [SerializeField]
    private RectTransform m_GameOverUIGroup = null;
    [SerializeField]
    private RectTransform m_ScorePanel = null;
    [SerializeField]
    private RectTransform m_StatisticsPanel = null;

    [SerializeField]
    private Canvas m_RoundMatchPanelCanvas = null;
    [SerializeField]
    private RectTransform m_RoundMatchPanel = null;
    [SerializeField]
    private CanvasGroup m_RoundMatchPanelMainGroup = null;
    [Space]
    [SerializeField]
    private RectTransform m_RacePanel = null;
    [SerializeField]
    private RectTransform m_RoundMatchEndPanel = null;
    [SerializeField]
    private RectTransform m_RoundMatchStatisticsPanel = null;
    [Space]
    [SerializeField]
    private RectTransform m_KillPanel = null;
    [SerializeField]
    private RectTransform m_DeathPanel = null;
    [SerializeField]
    private RectTransform m_CrownPanel = null;
    [SerializeField]
    private RectTransform m_PoopPanel = null;
    [Space]
    [SerializeField]
    private RectTransform m_RaceCourseParent = null;
    [SerializeField]
    private RectTransform m_RacePointerParent = null;
    [Space]
    [SerializeField]
    private RectTransform m_ShowdownPanel = null;
    [SerializeField]
    private RectTransform m_ShowdownCandidateParent = null;
    [SerializeField]
    private Text m_ShowdownTitleText = null;
    [Space]
    [SerializeField]
    private RectTransform m_RoundMatchWinner = null;
    [SerializeField]
    private RectTransform m_RoundMatchWinnerText = null;
    [SerializeField]
    private Text m_RoundMatchWinnerName = null;
    [SerializeField]
    private Text m_QuitRoundMatchHintText = null;
    [SerializeField]
    private Text m_QuitCustomMatchHintText = null;
    [Space]

    [SerializeField]
    private EventSystem m_EventSystem = null;
    [SerializeField]
    private GameObject m_GameOverOption_Round = null;
    [SerializeField]
    private GameObject m_GameOverOption_Custom = null;
    [SerializeField]
    private GameObject m_PanTip = null;

    [Space]

    // Runtime panel
    [HideInInspector]
    public List<PreviewCamera> PlayerPreviewCameras;
    /// <summary>
    /// Rebuilt on each GenerateGameOverPanelUI call, with one entry per player in stats order.
    /// </summary>
    private List<StaticsBarUI> m_PlayerScoreBars;
    /// <summary>
    /// Bar scale given to a player whose GridCount equals maxScore.
    /// </summary>
    private float m_MaxScoreBarScale = 7f;

    public StaticsBarUI ScoreBarPrefab { get => m_ScoreBarPrefab; }
    public RectTransform PlayerColumnPrefab { get => m_PlayerColumnPrefab; }
    public RectTransform WinnerIconPrefab { get => m_WinnerIconPrefab; }
    public RectTransform LoserIconPrefab { get => m_LoserIconPrefab; }
    public RectTransform RaceCheckPointPrefab { get => m_RaceCheckPointPrefab; }
    public RectTransform RaceStripPrefab { get => m_RaceStripPrefab; }
    public RectTransform RacePointerPrefab { get => m_RacePointerPrefab; }
    public RectTransform RaceAddTextPrefab { get => m_RaceAddTextPrefab; }
    public Camera RoundMatchStatCameraPrefab { get => m_RoundMatchStatCameraPrefab; }
    public StatCard StatCardPrefab { get => m_StatCardPrefab; }
    public ShowdownCandidateUI ShowdownCandidatePrefab { get => m_ShowdownCandidatePrefab; }

    public GameObject GameOverMenu { get => m_GameOverMenu; }
    public GameObject CustomMatchTextPanel { get => m_CustomMatchTextPanel; }
    public CameraAdapter RoundMatchWinnerCamera { get => m_RoundMatchWinnerCamera; }

    public RectTransform GameOverUIGroup { get => m_GameOverUIGroup; }
    public RectTransform ScorePanel { get => m_ScorePanel; }
    public Canvas RoundMatchPanelCanvas { get => m_RoundMatchPanelCanvas; }
    public RectTransform RoundMatchPanel { get => m_RoundMatchPanel; }
    public CanvasGroup RoundMatchPanelMainGroup { get => m_RoundMatchPanelMainGroup; }
    public RectTransform RacePanel { get => m_RacePanel; }
    public RectTransform RoundMatchEndPanel { get => m_RoundMatchEndPanel; }
    public RectTransform RoundMatchStatisticsPanel { get => m_RoundMatchStatisticsPanel; }
    public RectTransform KillPanel { get => m_KillPanel; }
    public RectTransform DeathPanel { get => m_DeathPanel; }
    public RectTransform CrownPanel { get => m_CrownPanel; }
    public RectTransform PoopPanel { get => m_PoopPanel; }
    public RectTransform RaceCourseParent { get => m_RaceCourseParent; }
    public RectTransform RacePointerParent { get => m_RacePointerParent; }
    public RectTransform ShowdownPanel { get => m_ShowdownPanel; }
    public RectTransform ShowdownCandidateParent { get => m_ShowdownCandidateParent; }
    public Text ShowdownTitleText { get => m_ShowdownTitleText; }
    public RectTransform RoundMatchWinner { get => m_RoundMatchWinner; }
    public RectTransform RoundMatchWinnerText { get => m_RoundMatchWinnerText; }
    public Text RoundMatchWinnerName { get => m_RoundMatchWinnerName; }
    public Text QuitRoundMatchHintText { get => m_QuitRoundMatchHintText; }
    public Text QuitCustomMatchHintText { get => m_QuitCustomMatchHintText; }
    public EventSystem EventSystem { get => m_EventSystem; }
    public GameObject GameOverOption_Round { get => m_GameOverOption_Round; }
    public GameObject GameOverOption_Custom { get => m_GameOverOption_Custom; }
    public List<StaticsBarUI> PlayerScoreBars { get => m_PlayerScoreBars; }

    /// <summary>
    /// A maxScore equal to the top GridCount gives that player the full scale of 7. Zero makes the
    /// float division give infinity or NaN rather than throwing.
    /// </summary>
    public void GenerateGameOverPanelUI(int maxScore)
    {
        m_GameOverUIGroup.gameObject.SetActive(true);

        generateScorePanelUI(maxScore);

        if (MatchManager.Instance.IsRoundMatch)
        {
            // Round matches center the score panel horizontally, keep its y, and hide both the
            // statistics panel and the pan tip.
            m_ScorePanel.anchoredPosition = new Vector2(0f, m_ScorePanel.anchoredPosition.y);
            m_StatisticsPanel.gameObject.SetActive(false);
            m_PanTip.gameObject.SetActive(false);
        }
        else if (MatchManager.Instance.IsOnlineMatch)
        {
            // Online matches hide the pan tip but still show statistics. Custom matches leave the
            // pan tip as it is.
            m_PanTip.gameObject.SetActive(false);
            generateStatisticsPanelUI();
        }
        else
        {
            generateStatisticsPanelUI();
        }
    }

    /// <summary>
    /// Builds the bars in PlayerStats order, each parented to the score panel and reset to unit
    /// scale.
    /// </summary>
    private void generateScorePanelUI(int maxScore)
    {
        int cnt = 0;
        m_PlayerScoreBars = new List<StaticsBarUI>();
        foreach (PlayerGameStats playerGameStats in m_MatchStatsHandler.CurrGameStats.PlayerStats)
        {
            StaticsBarUI obj = Instantiate(m_ScoreBarPrefab, m_ScorePanel.transform);
            StaticsBarUI scoreBar = obj.GetComponent<StaticsBarUI>();
            m_PlayerScoreBars.Add(scoreBar);

            RectTransform objTr = scoreBar.transform as RectTransform;
            // Bars are spaced 220 apart starting at x = -330, so four players sit at -330, -110,
            // 110 and 330. A fifth would go to 550.
            objTr.anchoredPosition = new Vector2(-330f + cnt * 220f, 100f);
            objTr.localScale = new Vector3(1f, 1f, 1f);

            scoreBar.BarColor = playerGameStats.PlayerColor;
            // Value starts at zero while MaxScale holds the player's share of maxScore times 7.
            // For example, 30 of 60 grids gives 3.5.
            scoreBar.Value = 0f;
            scoreBar.MaxScale = ((float)playerGameStats.GridCount / (float)maxScore) * m_MaxScoreBarScale;

            ++cnt;
        }
    }

    /// <summary>
    /// Builds two ranked columns, kills then deaths, each with one row per player.
    /// </summary>
    private void generateStatisticsPanelUI()
    {
        // Sorting a copy leaves the handler's PlayerStats order, which the score bars follow,
        // untouched.
        List<PlayerGameStats> playerGameStatsList = new List<PlayerGameStats>(m_MatchStatsHandler.CurrGameStats.PlayerStats);

        float firstColumnSize = 50f;
        int firstTextSize = 55;
        float otherTextOpacity = 0.6f;

        // Kill
        playerGameStatsList.Sort((PlayerGameStats a, PlayerGameStats b) => { return b.KillCount.CompareTo(a.KillCount); });
        // Comparing b to a sorts in descending order. List.Sort is not stable, so players with
        // equal counts may appear in any order.
        int cnt = 0;
        foreach (PlayerGameStats playerGameStats in playerGameStatsList)
        {
            var column = Instantiate(m_PlayerColumnPrefab, m_KillPanel).GetComponent<RectTransform>();
            var image = column.GetComponent<Image>();
            image.color = playerGameStats.PlayerColor;
            var text = column.GetComponentInChildren<Text>();
            text.text = playerGameStats.KillCount.ToString();
            column.localScale = Vector3.one;
            // Rows step down by 50 from y = 60, giving 60, 10, -40 and -90 for four players.
            column.anchoredPosition = new Vector2(-80, 60 - (cnt * 50));

            // The top row gets a 50 by 50 image and font size 55, and is lifted 5 to y = 65. Other
            // rows keep the prefab size, and their text drops to 60 percent opacity.
            if (cnt == 0)
            {
                image.rectTransform.sizeDelta = new Vector2(firstColumnSize, firstColumnSize);
                text.fontSize = firstTextSize;
                column.anchoredPosition += new Vector2(0, 5);
            }
            else
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, otherTextOpacity);
            }
            ++cnt;
        }

        // Death
        playerGameStatsList.Sort((PlayerGameStats a, PlayerGameStats b) => { return b.DeathCount.CompareTo(a.DeathCount); });
        // The same copy is re-sorted by death count, and the death panel is laid out by the same
        // rules as the kill panel.
        cnt = 0;
        foreach (PlayerGameStats playerGameStats in playerGameStatsList)
        {
            var column = Instantiate(m_PlayerColumnPrefab, m_DeathPanel).GetComponent<RectTransform>();
            var image = column.GetComponent<Image>();
            image.color = playerGameStats.PlayerColor;
            var text = column.GetComponentInChildren<Text>();
            text.text = playerGameStats.DeathCount.ToString();
            column.localScale = Vector3.one;
            column.anchoredPosition = new Vector2(-80, 60 - (cnt * 50));

            if (cnt == 0)
            {
                image.rectTransform.sizeDelta = new Vector2(firstColumnSize, firstColumnSize);
                text.fontSize = firstTextSize;
                column.anchoredPosition += new Vector2(0, 5);
            }
            else
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, otherTextOpacity);
            }
            ++cnt;
        }
    }
}
