/// <summary>
/// The match behind a tutorial lesson: one local player (the tutorial adds its own AI), played on
/// the lesson's level.
/// </summary>
public class TutorialMatch : LocalMatchBase
{
    /// <summary>
    /// The tutorial match currently set, read by the tutorial scene.
    /// </summary>
    public static TutorialMatch Ins { get; private set; }

    /// <summary>
    /// Lesson index, 0 to 2.
    /// </summary>
    public int TutorialLevel { get; set; } = 0;

    /// <summary>
    /// A tutorial is a single game, so it counts as a custom match.
    /// </summary>
    public override MatchManager.MatchType MatchType
    {
        get
        {
            return MatchManager.MatchType.CustomMatch;
        }
    }

    private void Awake()
    {
        Ins = this;
    }

    /// <summary>
    /// The lesson's level is loaded here, since the tutorial scene builds its map from
    /// MatchManager.CurrentLevel.
    /// </summary>
    protected override void startMatch()
    {
        m_MatchManager.CurrentLevel = LevelDataManager.GetTutorialLevel(TutorialLevel);
    }

    /// <summary>
    /// Finishing a lesson records it as the furthest one cleared; replaying an earlier lesson keeps
    /// the progress.
    /// </summary>
    protected override void oneGameOver()
    {
        var progress = PlayerPersistentData.PlayerProgress.Instance;
        if (TutorialLevel > progress.TutorialLevel)
        {
            progress.TutorialLevel = TutorialLevel;
        }
    }

    public override void LoadNextScene()
    {
        loadTitle();
    }
}
