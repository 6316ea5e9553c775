/*
 * Holds the scene's four environment modes and activates the ones the current level turns on. It
 * forwards the game loop's init, update, end-game update, terminate and exit calls to each active
 * mode, in the order the modes were added. It also converts environments and objectives to and
 * from their string keys.
 */
using System;
using System.Collections.Generic;
using Object = System.Object;

public class ModeManager : UnityEngine.MonoBehaviour
{
    [UnityEngine.Header("Mode Reference")]
    [UnityEngine.SerializeField] private LightSwitch m_BlackOut;
    [UnityEngine.SerializeField] private GhostMode m_GameOfTag;
    [UnityEngine.SerializeField] private AirRaid m_AirRaid;
    [UnityEngine.SerializeField] private ThunderStorm m_ThunderStorm;
    
    
    /// <summary>
    /// The events start with empty handlers, so they can be raised without a null check.
    /// </summary>
    public event Action<ModeParent> OnAddEnvironmentMode = _ => { };
    public event Action OnModeManagerInitialized = () => { };
    public event Action OnModeManagerTerminate = () => { };
        
    /// <summary>
    /// Keys are compared case-sensitively; the two environment methods round-trip for the four
    /// named modes, and anything else maps to an empty string or None.
    /// </summary>
    public static string GameModeToString(LevelSettings.GameEnvironment environment)
    {
        switch (environment)
        {
            case LevelSettings.GameEnvironment.BlackOut: return "BlackOut";
            case LevelSettings.GameEnvironment.AirRaid: return "AirRaid";
            case LevelSettings.GameEnvironment.GameOfTag: return "GameOfTag";
            case LevelSettings.GameEnvironment.ThunderStorm: return "ThunderStorm";
            default:
                return "";
        }
    }

    public static LevelSettings.GameEnvironment StringToGameMode(string key)
    {
        if (key == "BlackOut")
        {
            return LevelSettings.GameEnvironment.BlackOut;
        }
        else if (key == "AirRaid")
        {
            return LevelSettings.GameEnvironment.AirRaid;
        }
        else if (key == "GameOfTag")
        {
            return LevelSettings.GameEnvironment.GameOfTag;
        }
        else if (key == "ThunderStorm")
        {
            return LevelSettings.GameEnvironment.ThunderStorm;
        }

        return LevelSettings.GameEnvironment.None;
    }
    
    /// <summary>
    /// Only "Countdown" and "Goal" are recognised; any other key, null included, gives None.
    /// </summary>
    public static LevelSettings.GameObjective StringToObjective(string key)
    {
        if (key == "Countdown")
        {
            return LevelSettings.GameObjective.Countdown;
        }
        else if (key == "Goal")
        {
            return LevelSettings.GameObjective.Goal;
        }

        return LevelSettings.GameObjective.None;
    }

    public LightSwitch BlackOut => m_BlackOut;

    public GhostMode GameOfTag => m_GameOfTag;

    public AirRaid AirRaid => m_AirRaid;

    public ThunderStorm ThunderStorm => m_ThunderStorm;

    /// <summary>
    /// Active modes in the fixed order BlackOut, GameOfTag, AirRaid, ThunderStorm; it is null until
    /// InitLoadData runs, so InitLoadData must come before Init and the update calls.
    /// </summary>
    private List<ModeParent> m_CurrentModes;

    /// <summary>
    /// Rebuilds the list from the current level's settings and raises OnAddEnvironmentMode for each
    /// enabled mode, then OnModeManagerInitialized once all are added.
    /// </summary>
    public void InitLoadData()
    {
        LevelSettings settings = MatchManager.Instance.CurrentLevel.Settings;
        m_CurrentModes = new List<ModeParent>();
        
        if (settings.IsEnvironmentOn(LevelSettings.GameEnvironment.BlackOut))
        {
            AddEnvironmentMode(m_BlackOut);
        }

        if (settings.IsEnvironmentOn(LevelSettings.GameEnvironment.GameOfTag))
        {
            AddEnvironmentMode(m_GameOfTag);
        }

        if (settings.IsEnvironmentOn(LevelSettings.GameEnvironment.AirRaid))
        {
            AddEnvironmentMode(m_AirRaid);
        }
        
        if (settings.IsEnvironmentOn(LevelSettings.GameEnvironment.ThunderStorm))
        {
            AddEnvironmentMode(m_ThunderStorm);
        }

        OnModeManagerInitialized();
    }

    /// <summary>
    /// Hands each active mode the game manager and this manager; GhostMode reads the map size and
    /// player count and spawns its ghosts here.
    /// </summary>
    public void Init(GameManager gameManager)
    {
        foreach (var environment in m_CurrentModes)
        {
            environment.Init(gameManager, this);
        }
    }


    public void _Update(float timeStep)
    {
        foreach (var environment in m_CurrentModes)
        {
            environment._Update(timeStep);
        }
    }

    public void _EndGameUpdate(float timeStep)
    {
        foreach (var environment in m_CurrentModes)
        {
            environment._EndGameUpdate(timeStep);
        }
    }
    
    public void Terminate()
    {
        // Listeners hear about termination before any mode's Terminate runs.
        OnModeManagerTerminate();
        foreach (var mode in m_CurrentModes)
        {
            mode.Terminate();
        }
    }

    public void Exit()
    {
        foreach (var environment in m_CurrentModes)
        {
            environment.Exit();
        }
    }

    private void AddEnvironmentMode(ModeParent mode)
    {
        m_CurrentModes.Add(mode);
        OnAddEnvironmentMode(mode);
    }

}
