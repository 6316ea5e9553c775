using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the current match, its players and the level of the next game, and tells listeners when
/// they change. Lives on GameCore, which calls Init once at boot, so it outlives every scene. The
/// match itself is a component the match helpers add beside it and hand over with SetMatch.
/// </summary>
public class MatchManager : MonoBehaviour
{
    /// <summary>
    /// Stored boxed in the online room properties, so it stays int-backed.
    /// </summary>
    public enum MatchType
    {
        CustomMatch,
        RoundMatch,
    }

    /// <summary>
    /// Whether a finished game was a real game or the tutorial; only battles earn experience.
    /// </summary>
    public enum MatchTypes
    {
        Battle,
        Tutorial,
    }

    public class MatchStartedEventArgs
    {
        /// <summary>
        /// Every player of the match in list order; the stats roster uses the index as the
        /// player's order in the match.
        /// </summary>
        public ReadOnlyCollection<PlayerMatchSettings> PlayerSettings { get; private set; }

        public MatchStartedEventArgs(List<PlayerMatchSettings> playerSettings)
        {
            PlayerSettings = playerSettings.AsReadOnly();
        }
    }

    public class PreOneGameOverEventArgs
    {
        public bool IsOnlineMatch { get; private set; }
        public MatchTypes MatchType { get; private set; }

        public PreOneGameOverEventArgs(bool isOnlineMatch, MatchTypes matchType)
        {
            IsOnlineMatch = isOnlineMatch;
            MatchType = matchType;
        }
    }

    public class MatchFinishedEventArgs
    {
        public bool IsOnlineMatch { get; private set; }
        public MatchTypes MatchType { get; private set; }

        public MatchFinishedEventArgs(bool isOnlineMatch, MatchTypes matchType)
        {
            IsOnlineMatch = isOnlineMatch;
            MatchType = matchType;
        }
    }

    public static MatchManager Instance { get; private set; }

    public event Action<MatchBase> OnSetMatch = (match) => { };
    public event Action<MatchStartedEventArgs> OnMatchStarted = (args) => { };
    /// <summary>
    /// Raised when a game ends, before the match decides winners, so the stats already hold this
    /// game when the match reads them.
    /// </summary>
    public event Action<PreOneGameOverEventArgs> OnPreOneGameOver = (args) => { };
    public event Action<MatchFinishedEventArgs> OnMatchFinished = (args) => { };
    public event Action<PlayerMatchSettings> OnPlayerJoinMatch = (settings) => { };
    public event Action<PlayerMatchSettings> OnPlayerLeaveMatch = (settings) => { };
    public event Action<PlayerMatchSettings> OnPlayerChangeSkin = (settings) => { };
    public event Action<PlayerMatchSettings> OnPlayerChangeColor = (settings) => { };
    /// <summary>
    /// (identity, isAI) when a joined player's seat switches between a person and AI.
    /// </summary>
    public event Action<int, bool> OnPlayerIsAIChanged = (id, isAI) => { };
    public event Action<Level> OnInitCurrentLevel = (lvl) => { };

    [SerializeField]
    private MatchManagerRegisterEventBroadcaster m_RegisterEventBroadcaster;

    /// <summary>
    /// How many levels the players pick for a round match.
    /// </summary>
    [SerializeField]
    private int m_RoundMatchLevelCount = 5;

    private MatchBase m_Match;
    private List<PlayerMatchSettings> m_PlayerSettings = new List<PlayerMatchSettings>();

    public MatchBase Match { get { return m_Match; } }

    /// <summary>
    /// Joined players, kept sorted by Identity by the match's JoinPlayer.
    /// </summary>
    public List<PlayerMatchSettings> PlayerSettings { get { return m_PlayerSettings; } }

    /// <summary>
    /// Level of the next game. A round match picks it when it starts and after every game; a custom
    /// match and the tutorial set it before starting.
    /// </summary>
    public Level CurrentLevel { get; set; }

    public int RoundMatchLevelCount { get { return Mathf.Max(1, m_RoundMatchLevelCount); } }

    public bool IsOnlineMatch { get { return m_Match != null && m_Match is OnlineMatchBase; } }
    public bool IsRoundMatch { get { return m_Match != null && m_Match is IRoundMatch; } }
    public int RoundMatchGoal { get { return IsRoundMatch ? GetRoundMatch().RoundMatchGoal : 0; } }
    public bool NeedShowdown { get { return IsRoundMatch && GetRoundMatch().NeedShowdown; } }

    /// <summary>
    /// Called once by GameCore. Registering is what lets MatchStatsHandler hook the match events.
    /// </summary>
    public void Init()
    {
        Instance = this;
        if (m_RegisterEventBroadcaster != null)
        {
            m_RegisterEventBroadcaster.RegisterMatchManager(this);
        }
    }

    /// <summary>
    /// Makes the given match the current one, replacing (and destroying) the previous one. The
    /// match is reset and the next level is cleared, so the first game starts fresh.
    /// </summary>
    public void SetMatch(MatchBase match)
    {
        if (m_Match != null && m_Match != match)
        {
            Destroy(m_Match);
        }
        m_Match = match;
        CurrentLevel = null;
        match.Init(this);
        OnSetMatch(match);
    }

    public IRoundMatch GetRoundMatch()
    {
        return m_Match as IRoundMatch;
    }

    /// <summary>
    /// Listeners get the players first (the stats roster is built from them); then the match starts
    /// and a round match picks its first level.
    /// </summary>
    public void StartMatch()
    {
        OnMatchStarted(new MatchStartedEventArgs(m_PlayerSettings));
        m_Match.StartMatch();
    }

    /// <summary>
    /// Called when a game ends. The stats are worked out by OnPreOneGameOver's listeners before
    /// the match reads them to decide winners or a showdown.
    /// </summary>
    public void OneGameOver()
    {
        OnPreOneGameOver(new PreOneGameOverEventArgs(IsOnlineMatch, getMatchTypes()));
        m_Match.OneGameOver();
    }

    /// <summary>
    /// Called by the match once it has its winner.
    /// </summary>
    public void MatchFinished()
    {
        m_Match.MatchFinished();
        OnMatchFinished(new MatchFinishedEventArgs(IsOnlineMatch, getMatchTypes()));
    }

    public void LoadNextScene()
    {
        m_Match.LoadNextScene();
    }

    /// <summary>
    /// Chooses where a custom match goes next; ignored by other matches.
    /// </summary>
    public void SetCustomMatchNextScene(SceneLoadingManager.SceneID sceneId)
    {
        ICustomMatch customMatch = m_Match as ICustomMatch;
        if (customMatch != null)
        {
            customMatch.NextScene = sceneId;
        }
    }

    /// <summary>
    /// Called by MapManager as a game is built. Levels from the round list are still raw, so the
    /// level is initialised here (this does nothing for a level already initialised).
    /// </summary>
    public void InitCurrentLevel()
    {
        Level lvl = CurrentLevel;
        LevelInitializer.InitializeLevel(ref lvl);
        CurrentLevel = lvl;
        OnInitCurrentLevel(CurrentLevel);
    }

    public void AddRoundMatchLevel(Guid levelUniqueId)
    {
        GetRoundMatch().RoundMatchLevelList.Add(new RoundMatchLevelInfo(levelUniqueId));
    }

    /// <summary>
    /// Adds a random legal level from the filtered list. Online, the callers seed Random first so
    /// every client draws the same one.
    /// </summary>
    public void AddRandomRoundMatchLevel()
    {
        List<Guid> legalIds = LevelDataManager.FilteredLevelIds
            .Select(x => x.Key)
            .Where(id => LevelDataManager.GetLevelDetail(id).IsLegal)
            .ToList();
        if (legalIds.Count == 0)
        {
            Debug.LogWarning("No legal level to add to the round match.");
            return;
        }
        AddRoundMatchLevel(legalIds[UnityEngine.Random.Range(0, legalIds.Count)]);
    }

    #region Players

    /// <summary>
    /// Joins a player through the match (identity -1 takes the lowest free seat). Returns the
    /// identity, or -1 when the seat is taken or none is free; nothing is raised then.
    /// </summary>
    public int JoinPlayer(int identity = -1, bool isAI = false)
    {
        if (m_Match == null)
        {
            return -1;
        }
        int joined = m_Match.JoinPlayer(identity, isAI);
        if (joined != -1)
        {
            PlayerMatchSettings settings = GetPlayerMatchSettings(joined);
            settings.OnIsAIChanged += handleOnPlayerIsAIChanged;
            // A new player's skin and colour are shown as if just chosen.
            OnPlayerJoinMatch(settings);
            OnPlayerChangeSkin(settings);
            OnPlayerChangeColor(settings);
        }
        return joined;
    }

    /// <summary>
    /// Removes a player; returns false, raising nothing, when the seat is empty.
    /// </summary>
    public bool LeavePlayer(int identity)
    {
        PlayerMatchSettings settings = GetPlayerMatchSettings(identity);
        if (m_Match == null || settings == null)
        {
            return false;
        }
        bool left = m_Match.LeavePlayer(identity);
        if (left)
        {
            settings.OnIsAIChanged -= handleOnPlayerIsAIChanged;
            OnPlayerLeaveMatch(settings);
        }
        return left;
    }

    /// <summary>
    /// Returns the skin set, or -1 when nobody holds the seat. A local human's choice is saved
    /// and used again the next time that seat joins.
    /// </summary>
    public int ChangePlayerSkin(int identity, int skinId)
    {
        PlayerMatchSettings settings = GetPlayerMatchSettings(identity);
        if (settings == null)
        {
            return -1;
        }
        skinId = m_Match.ChangePlayerSkin(identity, skinId);
        if (!IsOnlineMatch && !settings.IsAI)
        {
            PlayerPrefs.SetInt("PlayerSkinId" + identity, skinId);
        }
        OnPlayerChangeSkin(settings);
        return skinId;
    }

    /// <summary>
    /// Returns the colour set, or -1 when nobody holds the seat. A colour another player has is
    /// skipped in the given direction; force sets it as given, for an online client applying the
    /// host's choice. A local human's colour is saved for the next time that seat joins.
    /// </summary>
    public int ChangePlayerColor(int identity, int colorId, int direction = 1, bool force = false)
    {
        PlayerMatchSettings settings = GetPlayerMatchSettings(identity);
        if (settings == null)
        {
            return -1;
        }
        if (force)
        {
            settings.ColorId = colorId;
        }
        else
        {
            colorId = m_Match.ChangePlayerColor(identity, colorId, direction);
        }
        if (!IsOnlineMatch && !settings.IsAI)
        {
            PlayerPrefs.SetInt("PlayerColorId" + identity, colorId);
        }
        OnPlayerChangeColor(settings);
        return colorId;
    }

    /// <summary>
    /// Null when nobody holds the seat.
    /// </summary>
    public PlayerMatchSettings GetPlayerMatchSettings(int identity)
    {
        return m_PlayerSettings.Find(x => x.Identity == identity);
    }

    public bool IsIdAvailiable(int identity)
    {
        return GetPlayerMatchSettings(identity) == null;
    }

    public bool IsAIPlayer(int identity)
    {
        PlayerMatchSettings settings = GetPlayerMatchSettings(identity);
        return settings != null && settings.IsAI;
    }

    /// <summary>
    /// The wanted colour if no other player has it, otherwise the next free one stepping by
    /// direction and wrapping round the colour list. A direction of 0 steps forward.
    /// </summary>
    public int GetValidColorId(int identity, int colorId, int direction = 1)
    {
        int count = GameConstant.ColorList.Count;
        int step = direction < 0 ? -1 : 1;
        colorId = ((colorId % count) + count) % count;
        for (int i = 0; i < count; i++)
        {
            int id = colorId;
            if (!m_PlayerSettings.Any(x => x.Identity != identity && x.ColorId == id))
            {
                return colorId;
            }
            colorId = (colorId + step + count) % count;
        }
        return colorId;
    }

    /// <summary>
    /// A random skin no player has yet, or any random skin when all are taken.
    /// </summary>
    public int GetRandomValidSkin()
    {
        int count = GameCollectables.Skins.Count;
        List<int> freeSkins = Enumerable.Range(0, count)
            .Where(skin => !m_PlayerSettings.Any(x => x.SkinId == skin))
            .ToList();
        if (freeSkins.Count == 0)
        {
            return UnityEngine.Random.Range(0, count);
        }
        return freeSkins[UnityEngine.Random.Range(0, freeSkins.Count)];
    }

    public List<PlayerMatchSettings> GetInGamePlayerMatchSettingsList()
    {
        return m_PlayerSettings.Where(x => x.IsInGame).ToList();
    }

    public List<PlayerMatchSettings> GetAllAIPlayerMatchSettingsList()
    {
        return m_PlayerSettings.Where(x => x.IsAI).ToList();
    }

    public void ClearPlayerSettings()
    {
        foreach (var settings in m_PlayerSettings)
        {
            settings.OnIsAIChanged -= handleOnPlayerIsAIChanged;
        }
        m_PlayerSettings.Clear();
    }

    #endregion

    private MatchTypes getMatchTypes()
    {
        return m_Match is TutorialMatch ? MatchTypes.Tutorial : MatchTypes.Battle;
    }

    private void handleOnPlayerIsAIChanged(int identity, bool isAI)
    {
        OnPlayerIsAIChanged(identity, isAI);
    }
}
