/*
 * Keeps the game's settings in one INI file through a single lazily created instance that owns an
 * INIParser, and exposes all access through static methods. Open must run first: it opens the file
 * at ApplicationDataPath.ConfigDataPath and, if no file was there, writes default values for the
 * Audio, Video, Game and Control sections and saves them. Getters and setters work only on the
 * parser's loaded data, and nothing reaches disk until Save, which also raises
 * OnSaveConfiguration. Booleans are stored as the text True or False.
 */
using UnityEngine;
using System;

public class Configuration
{

    #region Section Keys

    #region Audio

    /// <summary>
    /// Indices restart at 0 in each section region, so a value has meaning only together with its
    /// section.
    /// </summary>
    public static readonly int s_Audio_MainVolume				= 0;
	public static readonly int s_Audio_MusicVolume				= 1;
	public static readonly int s_Audio_SoundVolume				= 2;
    
	#endregion

    #region Video

    public static readonly int s_Video_Resolution               = 0;

    #endregion

    #region Game

    public static readonly int s_Game_Language                  = 0;
    public static readonly int s_Game_LevelRule_Collapse        = 1;
    public static readonly int s_Game_LevelRule_MultiMasterSlave = 2;
	public static readonly int s_Game_ShowPlayerNameInGame		= 3;
    public static readonly int s_Game_EnableJoystickVibration   = 4;
    public static readonly int s_Game_EnableAiReplacementInGame  = 5;
    public static readonly int s_Game_RandomlyChooseAllLevelsInRoundMatch  = 6;
    
    #endregion

    #endregion

    public static readonly string[] s_Sections = new string[]
	{
		"Audio",
        "Video",
		"Game",
		"Control"
	};

    /// <summary>
    /// Default values written by setupCleanControlCfg, one row per player P1..P4 and one column per
    /// name in s_DefaultInputNames; both dimensions must stay at four to match its loops.
    /// </summary>
    public static readonly int[][] s_DefaultInputElementIds = new int[][]
    {
        new int[4] { 0, 1, 2, 3 },     // P1
        new int[4] { 6, 7, 4, 5 },     // P2
        new int[4] { 7, 8, 5, 7 },     // P3
        new int[4] { 8, 9, 6, 9 }      // P4
    };

    public static readonly string[] s_DefaultInputNames = new string[4]
    {
        "Jump", "Hook", "Break", "Item"
    };

    /// <summary>
    /// Default keys of the first four button maps (Up, Left, Down, Right) of each player's
    /// "Default" keyboard map; rows are players P1..P4.
    /// </summary>
    public static readonly KeyCode[,] s_Control_KeyboardKey = new KeyCode[4, 4]
    {
        { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D },
        { KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.RightArrow },
        { KeyCode.I, KeyCode.J, KeyCode.K, KeyCode.L },
        { KeyCode.Keypad8, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6 }
    };

    /// <summary>
    /// Created on first use of instance, so any static call, including a getter before Open,
    /// creates the parser.
    /// </summary>
    private static Configuration s_Instance = null;
	private INIParser m_Cfg;

    private static Configuration instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new Configuration();
            }
            return s_Instance;
        }
    }

    public static event Action OnSaveConfiguration;

    /// <summary>
    /// Private so the only instance comes from the instance property; the parser holds no file
    /// until Open.
    /// </summary>
    private Configuration() {
		m_Cfg = new INIParser();
	}

    /// <summary>
    /// The private helpers only write values, so all four sections are reset and then saved once.
    /// </summary>
    public static void SetupCleanCfg()
    {
        setupCleanAudioCfg();
        setupCleanVideoCfg();
		setupCleanGameCfg();
		setupCleanControlCfg();
		Save();
	}

	/// <summary>
	/// Each public single-section reset saves at once, which also raises OnSaveConfiguration.
	/// </summary>
	public static void SetupCleanAudioCfg()
    {
		setupCleanAudioCfg();
		Save();
	}

    public static void SetupCleanVideoCfg()
    {
        setupCleanVideoCfg();
        Save();
    }

	public static void SetupCleanGameCfg()
    {
	    setupCleanGameCfg();
		Save();
	}

	public static void SetupCleanControlCfg()
    {
		setupCleanControlCfg();
		Save();
	}

	private static void setupCleanAudioCfg()
	{
		SetInt("Audio", "MainVolume", 5);
		SetInt("Audio", "MusicVolume", 2);
		SetInt("Audio", "SoundVolume", 5);
	}

	private static void setupCleanVideoCfg()
	{
		// -1 is an index that VideoSettingsManager.SetResolution maps to the last entry of its
		// list; Fullscreen takes the current screen mode.
		SetInt("Video", "Resolution", -1);
		SetBool("Video", "Fullscreen", Screen.fullScreen);
	}

    /// <summary>
    /// Chinese and ChineseTraditional both give zh_tw, and any language not listed falls back to
    /// en_US.
    /// </summary>
    public static LocalizationManager.Language GetSystemLanguage()
    {
        LocalizationManager.Language lang = LocalizationManager.Language.en_US;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.ChineseSimplified:
            lang = LocalizationManager.Language.zh_cn;
            break;

            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseTraditional:
            lang = LocalizationManager.Language.zh_tw;
            break;

            case SystemLanguage.Japanese:
            lang = LocalizationManager.Language.ja_jp;
            break;
        }

        return lang;
    }

    private static void setupCleanGameCfg()
	{
	    // Stored as the enum member name, for example zh_cn on a Simplified Chinese system.
	    SetString("Game", "Language", GetSystemLanguage().ToString());

        SetInt("Game", "LevelDifficultyFilter-Min", 1);
        SetInt("Game", "LevelDifficultyFilter-Max", 3);
        SetBool("Game", "LevelRule-Collapse", false);
        SetBool("Game", "LevelRule-MultiMasterSlave", false);
        SetBool("Game", "ShowPlayerNameInGame", true);
        SetBool("Game", "EnableJoystickVibration", true);
        SetBool("Game", "EnableAiReplacementInGame", true);
        SetBool("Game", "RandomlyChooseAllLevelsInRoundMatch", false);
	}

    private static void setupCleanControlCfg()
    {
        // For pId 1 this writes P2-LocalName = PLAYER 2 and, with i 0, P2-Jump =
        // s_DefaultInputElementIds[1][0] = 6.
        for (int pId = 0; pId < 4; pId++)
        {
            string prefix = "P" + (pId + 1).ToString() + "-";
            SetString("Control", prefix + "LocalName", "PLAYER " + (pId + 1).ToString());
            for (int i = 0; i < 4; i++)
            {
                SetInt("Control", prefix + s_DefaultInputNames[i], s_DefaultInputElementIds[pId][i]);
            }
        }
    }

    public static void Open()
	{
        // NOTE:
        // 每次預先讀取 cfg 時若發現沒有檔案，則自動生成一個新的功能設定檔
        // 目前是用來生成設定的第一個時機

        bool isCfgFileNotExist = !FileSystem.File.Exists(ApplicationDataPath.ConfigDataPath);

        // Existence is checked before the parser opens the path, so defaults are written only when
        // no file was found; an existing file is used as it is.
        instance.m_Cfg.Open(ApplicationDataPath.ConfigDataPath);
		
        if (isCfgFileNotExist)
        {
            SetupCleanCfg();
            Save();
        }
	}

    /// <summary>
    /// Writes the parser's data, then notifies subscribers; setters alone leave the file unchanged.
    /// </summary>
    public static void Save()
    {
        instance.m_Cfg.Save();
        OnSaveConfiguration?.Invoke();
    }

    public static void Close()
    {
        instance.m_Cfg.Close();
    }

    #region Get Configuration

    public static int GetInt(string section, string key, int defaultValue)
    {
        return instance.m_Cfg.ReadValue(section, key, defaultValue);
    }

    public static bool GetBool(string section, string key, bool defaultValue)
    {
        // Only the exact text True reads as true, so a stored value such as true or 1 gives false.
        return (instance.m_Cfg.ReadValue(section, key, defaultValue ? "True" : "False") == "True") ? true : false;
    }

    public static float GetFloat(string section, string key, float defaultValue)
    {
        return instance.m_Cfg.ReadValue(section, key, defaultValue);
    }

    public static string GetString(string section, string key, string defaultValue)
    {
        return instance.m_Cfg.ReadValue(section, key, defaultValue);
    }

    #endregion

    #region Set Configuration

    public static void SetInt(string section, string key, int value)
    {
        instance.m_Cfg.WriteValue(section, key, value);
    }

    public static void SetBool(string section, string key, bool value)
    {
        instance.m_Cfg.WriteValue(section, key, value ? "True" : "False");
    }

    public static void SetFloat(string section, string key, float value)
    {
        instance.m_Cfg.WriteValue(section, key, value);
    }

    public static void SetString(string section, string key, string value)
    {
        instance.m_Cfg.WriteValue(section, key, value);
    }

    public static void SetValue<T>(string section, string key, T value)
	{
		// Stores value.ToString(), so a bool becomes True or False and stays readable by GetBool;
		// a null reference value throws.
		instance.m_Cfg.WriteValue(section, key, value.ToString());
	}

	#endregion
}
