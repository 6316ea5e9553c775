/*
 * Keeps the game's level catalogue. Loading tasks read level files from streaming-asset folders
 * and register each loaded level as built-in, custom or showdown. SetInit then numbers the
 * catalogue and builds the filtered list, which holds levels inside the stored difficulty range,
 * sorted by difficulty then name; built-in levels appear only when unlocked. Init must run first,
 * because every static accessor reads the instance it sets. A difficulty change marks the filter
 * dirty so the next FilteredLevelIds read rebuilds it, while the unlock and lock handlers patch
 * the list at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;
using System.IO;


public class LevelDataManager : MonoBehaviour
{
    /// <summary>
    /// Each directory constant is appended to Application.streamingAssetsPath, so it starts and
    /// ends with a slash.
    /// </summary>
    public const string c_BuiltInLevelDirectory = "/levels/";
    public const string c_BuiltInShowdownLevelDirectory = "/levels/showdown/";
    public const string c_CustomLevelDirectory = "/CustomLevel/";

    public static LevelDataManager Instance => s_Instance;

    // All loaded level assets
    public static Dictionary<Guid, Level> AllLevels => s_Instance.m_AllLevels;

    /// <summary>
    /// Pairs of id and raw name in Guid order, built by SetInit; this is null until SetInit runs.
    /// </summary>
    public static List<KeyValuePair<Guid, string>> AllLevelIdsList => s_Instance.m_AllLevelIdsList;

    // All BuiltIn level guids
    public static Dictionary<string, Guid> AllBuiltInLevels => s_Instance.m_AllBuiltInLevels;

    // Filtered Level GUIDs that can be used as tips
    public static ReadOnlyCollection<KeyValuePair<Guid, string>> FilteredLevelIds
    {
        get
        {
            // Inside a network room that supplies its own list, that list wins over the local one,
            // and the dirty flag is left untouched.
            var networkMgr = NetworkMgr.Ins;
            if (networkMgr.InRoom && networkMgr.filteredLevelIds != null)
            {
                return networkMgr.filteredLevelIds;
            }

            // The rebuild is lazy: a difficulty change only sets the flag, and the first read
            // afterwards does the work.
            if (IsLevelFilterDirty)
            {
                s_Instance.UpdateFilteredLevels();
                IsLevelFilterDirty = false;
            }
            // This wraps the current list object, but rebuilds assign a new list, so a wrapper a
            // caller keeps goes on showing the old contents.
            return s_Instance.m_FilteredLevelIds.AsReadOnly();
        }
    }

    /// <summary>
    /// Maps each filtered id to the No assigned in SetInit. It reads the local list directly,
    /// skipping both the room list and the dirty check.
    /// </summary>
    public static List<int> GetFilteredLevelListNo
        => s_Instance.m_FilteredLevelIds.Select(x => AllLevels[x.Key].No).ToList();

    /// <summary>
    /// When set, every loading task picks .map files instead of .png, and Init copies this flag
    /// into LevelAssetHelper.s_IsLegacy.
    /// </summary>
    [SerializeField]
    private bool m_LoadLegacyLevelFile;
    // Level Filter
    private Vector2Int m_LevelDifficulty = new Vector2Int(1, 3);

    // Singletons
    private static LevelDataManager s_Instance;
    // All loaded level assets
    private Dictionary<Guid, Level> m_AllLevels;
    private List<KeyValuePair<Guid, string>> m_AllLevelIdsList;
    // All BuiltIn level guids
    private Dictionary<string, Guid> m_AllBuiltInLevels;
    // Unlocked BuiltIn level guids
    private Dictionary<string, Guid> m_UnlockedBuiltInLevels;
    // Filtered Level GUIDs that can be used as tips
    private List<KeyValuePair<Guid, string>> m_FilteredLevelIds;

    // Loaded showdown level assets
    private List<KeyValuePair<Guid, Level>> m_ShowdownLevels;

    /// <summary>
    /// Set when the difficulty range changes; the FilteredLevelIds getter clears it after
    /// rebuilding.
    /// </summary>
    private bool m_IsLevelFilterDirty;
    public static Vector2Int LevelDifficulty
    {
        get => s_Instance.m_LevelDifficulty;
        set
        {
            // Only a real change dirties the filter and writes both bounds to the configuration.
            // For example, moving from (1,3) to (2,3) writes Min=2 and Max=3.
            if (s_Instance.m_LevelDifficulty != value)
            {
                IsLevelFilterDirty = true;
                Configuration.SetInt("Game", "LevelDifficultyFilter-Min", value.x);
                Configuration.SetInt("Game", "LevelDifficultyFilter-Max", value.y);
            }
            s_Instance.m_LevelDifficulty = value;
        }
    }
    public static bool IsLevelFilterDirty
    {
        get => s_Instance.m_IsLevelFilterDirty;
        set => s_Instance.m_IsLevelFilterDirty = value;
    }

    public static List<KeyValuePair<Guid, Level>> ShowdownLevels => s_Instance.m_ShowdownLevels;

    public void Init()
    {
        DontDestroyOnLoad(gameObject);

        // The singleton is set here, and every static property dereferences s_Instance, so calling
        // any of them before Init throws.
        s_Instance = this;

        // load configurations
        m_LevelDifficulty = new Vector2Int(
            Configuration.GetInt(
                "Game",
                "LevelDifficultyFilter-Min",
                1),
            Configuration.GetInt(
                "Game",
                "LevelDifficultyFilter-Max",
                3));


        // Init the dictionaries
        m_AllLevels = new Dictionary<Guid, Level>();
        m_AllBuiltInLevels = new Dictionary<string, Guid>();
        m_UnlockedBuiltInLevels = new Dictionary<string, Guid>();
        m_ShowdownLevels = new List<KeyValuePair<Guid, Level>>();
        // LevelInitializer reads this flag to decide whether to regenerate each level's Guid.
        LevelAssetHelper.s_IsLegacy = m_LoadLegacyLevelFile;
    }

    public void SetInit()
    {
        // Sorting by Guid gives a numbering that does not depend on load order, and each level's
        // No becomes its index; the third-smallest Guid gets No 2. Run this after all loading
        // tasks finish, since levels added later get no number.
        m_AllLevelIdsList = m_AllLevels
            .OrderBy(lvl => lvl.Key)
            .Select(lvl => new KeyValuePair<Guid, string>(lvl.Key, lvl.Value.RawLevelName))
                .ToList();
        for (int i = 0; i < m_AllLevelIdsList.Count; ++i)
            m_AllLevels[m_AllLevelIdsList[i].Key].No = i;

        // Builds the first filtered list, which also makes m_FilteredLevelIds non-null before the
        // unlock handler appends to it.
        UpdateFilteredLevels();
    }

    // Get LevelDataTask of All BuiltIn Levels (Get all level file paths at given directory)
    public LevelDataTask GetBuiltInLevelLoadingTask()
    {
        // Legacy mode picks .map files, otherwise .png. Directory.GetFiles throws if the folder
        // does not exist.
        var searchPattern = "*" + (m_LoadLegacyLevelFile ? ".map" : ".png");
        var dirPath = Application.streamingAssetsPath + c_BuiltInLevelDirectory;
        var pathArray = Directory.GetFiles(dirPath, searchPattern);
        var task = new LevelDataTask(dirPath, pathArray);
        // Runs once per loaded level. Dictionary.Add throws on a duplicate Guid, or on a repeated
        // raw name in the built-in map.
        task.OnOneLevelLoaded += (lvl) =>
        {
            lvl.IsBuiltIn = true;
            m_AllLevels.Add(lvl.UniqueId, lvl);
            m_AllBuiltInLevels.Add(lvl.RawLevelName, lvl.UniqueId);

            // Unlock state is read from player progress at load time; later changes arrive through
            // HandleOnLevelUnlocked and HandleOnLevelLocked.
            if (PlayerPersistentData.PlayerProgress.Instance.IsLevelUnlocked(lvl.RawLevelName))
                m_UnlockedBuiltInLevels.Add(lvl.RawLevelName, lvl.UniqueId);
        };

        return task;
    }

    public LevelDataTask GetCustomLevelLoadingTask()
    {
        var searchPattern = "*" + (m_LoadLegacyLevelFile ? ".map" : ".png");
        var dirPath = Application.streamingAssetsPath + c_CustomLevelDirectory;
        var pathArray = Directory.GetFiles(dirPath, searchPattern);
        var task = new LevelDataTask(dirPath, pathArray);
        // Custom levels join m_AllLevels only, not the built-in maps, so the filter admits them
        // without an unlock check.
        task.OnOneLevelLoaded += (lvl) =>
        {
            lvl.IsBuiltIn = false;
            m_AllLevels.Add(lvl.UniqueId, lvl);
        };

        return task;
    }

    public LevelDataTask GetShowdownLevelLoadingTask()
    {
        var searchPattern = "*" + (m_LoadLegacyLevelFile ? ".map" : ".png");
        var dirPath = Application.streamingAssetsPath + c_BuiltInShowdownLevelDirectory;
        var pathArray = Directory.GetFiles(dirPath, searchPattern);
        var task = new LevelDataTask(dirPath, pathArray);
        // Showdown levels go into a separate list, never into m_AllLevels, so they get no No and
        // never appear in the filtered list.
        task.OnOneLevelLoaded += (lvl) =>
        {
            lvl.IsBuiltIn = true;
            m_ShowdownLevels.Add(new KeyValuePair<Guid, Level>(lvl.UniqueId, lvl));
        };

        return task;
    }

    public void UpdateFilteredLevels()
    {
        // Keeps levels whose difficulty lies in the inclusive range [x, y]; with (1,3), a
        // difficulty-4 level is dropped. A built-in level passes only if its raw name is unlocked.
        m_FilteredLevelIds = m_AllLevels
            // 1. Filter level by difficulty
            .Where(lvl => lvl.Value.Settings.Difficulty <= m_LevelDifficulty.y &&
                          lvl.Value.Settings.Difficulty >= m_LevelDifficulty.x &&
                          (!lvl.Value.IsBuiltIn || m_UnlockedBuiltInLevels.ContainsKey(lvl.Value.RawLevelName)))
            // 2. Then order by difficulty
            .OrderBy(lvl => lvl.Value.Settings.Difficulty)
            // 3. Then order by level name
            .ThenBy(lvl => lvl.Value.RawLevelName)
            .Select(lvl => new KeyValuePair<Guid, string>(lvl.Key, lvl.Value.RawLevelName))
            .ToList();
    }

    public static Level GetLevelDetail(Guid id)
    {
        // An unknown id throws KeyNotFoundException. A level's detailed data is initialized on its
        // first request here.
        Level rtn = AllLevels[id];
        if (!rtn.IsInitialized)
            LevelInitializer.InitializeLevel(ref rtn);
        return rtn;
    }

    public static Level GetProceduralLevel(int size)
    {
        // A random seed from Random.Range, whose int upper bound is exclusive, drives generation;
        // the square size is set before InitializeLevel runs.
        Level rtn = Level.Factory.GetProceduralLevel(UnityEngine.Random.Range(0, int.MaxValue));
        rtn.Size = new Vector2Int(size, size);
        LevelInitializer.InitializeLevel(ref rtn);
        return rtn;
    }

    public static Level GetRndShowndownLevel()
    {
        // Returns null when no showdown level was loaded; otherwise the exclusive upper bound lets
        // every entry be picked.
        if (ShowdownLevels.Count > 0)
        {
            var rndIndex = UnityEngine.Random.Range(0, ShowdownLevels.Count);
            return ShowdownLevels[rndIndex].Value;
        }

        return null;
    }

    public static Level GetTutorialLevel(int level)
    {
        // Loads synchronously by number, so level 2 reads Tutorial-2.png, whatever the legacy flag
        // says.
        Level rtn = Level.Factory.GetLevelSynchronously(Application.streamingAssetsPath + "/Tutorial/", "Tutorial-" + level + ".png");
        LevelInitializer.InitializeLevel(ref rtn);
        return rtn;
    }

    [Obsolete("HintLevel is deleted")]
    public static Level GetHintLevel(string hintName)
    {
        Level rtn = Level.Factory.GetLevelSynchronously(Application.streamingAssetsPath + "/Hint/", hintName + ".png");
        LevelInitializer.InitializeLevel(ref rtn);
        return rtn;
    }

    public static string[] GetBuiltInLevelFileNameList()
    {
        // Always *.png, unlike the loading tasks, which follow the legacy flag.
        var searchPattern = "*.png";
        return Directory.GetFiles(Application.streamingAssetsPath + c_BuiltInLevelDirectory, searchPattern);
    }

    public static string[] GetCustomLevelFileNameList()
    {
        var searchPattern = "*.png";
        return Directory.GetFiles(Application.streamingAssetsPath + c_CustomLevelDirectory, searchPattern);
    }

    public void HandleOnLevelUnlocked(string rawLevelName)
    {
        // An already unlocked level needs nothing, and this check keeps the Add below from
        // throwing on a duplicate key.
        if (m_UnlockedBuiltInLevels.ContainsKey(rawLevelName))
            return;

        if (!AllBuiltInLevels.ContainsKey(rawLevelName))
        {
            Debug.LogWarningFormat("Try to unlock a Level that's not in the built-in level list: {0}", rawLevelName);
            return;
        }

        var id = AllBuiltInLevels[rawLevelName];
        m_UnlockedBuiltInLevels.Add(rawLevelName, id);

        var lvl = AllLevels[id];
        // Outside the current range, the level is recorded as unlocked but not listed; a later
        // rebuild includes it once the range covers it.
        if (lvl.Settings.Difficulty > LevelDifficulty.y || lvl.Settings.Difficulty < LevelDifficulty.x)
            return;

        // Appends and re-sorts in the same difficulty-then-name order as UpdateFilteredLevels
        // instead of rebuilding, which needs SetInit to have built the list first.
        m_FilteredLevelIds.Add(new KeyValuePair<Guid, string>(id, lvl.RawLevelName));
        m_FilteredLevelIds = m_FilteredLevelIds
            // 1. Then order by difficulty
            .OrderBy(pair => AllLevels[pair.Key].Settings.Difficulty)
            // 2. Then order by level name
            .ThenBy(pair => AllLevels[pair.Key].RawLevelName)
            .ToList();
    }

    public void HandleOnLevelLocked(string rawLevelName)
    {
        if (!m_UnlockedBuiltInLevels.ContainsKey(rawLevelName))
            return;

        var id = AllBuiltInLevels[rawLevelName];
        m_UnlockedBuiltInLevels.Remove(rawLevelName);
        // Removal needs a full rebuild, since the level may sit anywhere in the sorted list.
        UpdateFilteredLevels();
    }
}
