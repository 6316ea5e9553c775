/*
 * Holds a level's game settings and is serialized with Newtonsoft.Json, which writes and reads
 * only the properties marked JsonProperty, each through its setter. Defaults come from field
 * initializers or from the useAllItem constructor. The copy constructor makes new lists and sets,
 * so a copy can be changed on its own. Environments are bit flags set and queried with bitwise
 * operations, and item availability packs into a five-bit code in which a set bit means the item
 * is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;

[Serializable, JsonObject(MemberSerialization.OptIn)]
public class LevelSettings
{
    public enum GameObjective
    {
        Countdown, Goal, Survival, None
    }

    /// <summary>
    /// Bit flags, so several environments can be on at once; None is zero.
    /// </summary>
    public enum GameEnvironment
    {
        None = 0,
        BlackOut = 1 << 0,  
        GameOfTag = 1 << 1,
        AirRaid = 1 << 2,
        ThunderStorm = 1 << 3
    }

    [JsonProperty]
    public GameObjective Objective { get { return m_Objective; } set { m_Objective = value; } }
    [JsonProperty]
    public GameEnvironment Environment { get { return m_Environment; } set { m_Environment = value; } }
    [JsonProperty]
    public int TimeId { get { return m_TimeId; } set { m_TimeId = value; } }
    [JsonProperty]
    public int Goal { get { return m_Goal; } set { m_Goal = value; } }
    /// <summary>
    /// Clamped to 1..5 on every set, deserialization included; e.g. 7 becomes 5 and 0 becomes 1.
    /// </summary>
    [JsonProperty]
    public int Difficulty { 
        get { return m_Difficulty; } 
        set { 
            if(value < 1) m_Difficulty = 1;
            else if(value > 5) m_Difficulty = 5;
            else m_Difficulty = value; 
        } 
    }
    /// <summary>
    /// Four sets by default, one per spawn area; -1 inside a set means random team spawn.
    /// </summary>
    [JsonProperty]
    public HashSet<int>[] SpawnAreaSets { get { return m_SpawnAreaSets; } set { m_SpawnAreaSets = value; } }
    [JsonProperty]
    public List<bool> ItemEnable { get { return m_ItemEnable; } set { m_ItemEnable = value; } }
    [JsonProperty]
    public float ItemSpawnInterval { get { return m_ItemSpawnInterval; } set { m_ItemSpawnInterval = value; } }
    [JsonProperty]
    public int NumOfItemPerSpawn { get { return m_ItemCountPerSpawn; } set { m_ItemCountPerSpawn = value; } }
    //-1 = no bound
    [JsonProperty]
    public int MaxOnFieldItemCount { get { return m_MaxOnFieldItem; } set { m_MaxOnFieldItem = value; } }
    //-1 = no bound
    [JsonProperty]
    public int MaxSpawnedItemCount { get { return m_MaxSpawnedItem; } set { m_MaxSpawnedItem = value; } }

    
    private GameObjective m_Objective;
    private GameEnvironment m_Environment;
    private int m_TimeId;
    private int m_Goal;
    private int m_Difficulty = 1;
    private HashSet<int>[] m_SpawnAreaSets;
    private List<bool> m_ItemEnable;
    private float m_ItemSpawnInterval = 4;
    private int m_ItemCountPerSpawn = 1;
    //-1 = no bound
    private int m_MaxOnFieldItem = 4;
    //-1 = no bound
    private int m_MaxSpawnedItem = -1;

    //For Serializing
    [JsonConstructor]
    private LevelSettings(){}

    /// <summary>
    /// Creates five item flags, all equal to useAllItem, and four spawn area sets each holding -1.
    /// </summary>
    public LevelSettings(bool useAllItem)
    {
        void SetItemEnable(Action<int> action)
        {
            for(int itemType = 0; itemType < 5; itemType++)
            {
                action(itemType);
            }
        }
        ItemEnable = new List<bool>();
        SetItemEnable(key => ItemEnable.Add(useAllItem));

        SpawnAreaSets = new HashSet<int>[4];
        for(int i = 0; i < SpawnAreaSets.Length; i++)
        {
            SpawnAreaSets[i] = new HashSet<int>();
            // Default = -1 which means random team spawn 
            SpawnAreaSets[i].Add(-1);
        }        
    }
    /// <summary>
    /// Copies through the setters, so Difficulty is clamped again, and builds new ItemEnable and
    /// SpawnAreaSets collections. A null source spawn array falls back to the four -1 defaults.
    /// </summary>
    public LevelSettings(LevelSettings other){
        Environment = other.Environment;
        Difficulty = other.Difficulty;
        Objective = other.Objective;
        TimeId = other.TimeId;
        Goal = other.Goal;
        ItemEnable = new List<bool>(other.ItemEnable);
        ItemSpawnInterval = other.ItemSpawnInterval;
        NumOfItemPerSpawn = other.NumOfItemPerSpawn;
        MaxOnFieldItemCount = other.MaxOnFieldItemCount;
        MaxSpawnedItemCount = other.MaxSpawnedItemCount;
        if(other.SpawnAreaSets != null){
            SpawnAreaSets = new HashSet<int>[other.SpawnAreaSets.Length];
            int i = 0;
            foreach(HashSet<int> set in other.SpawnAreaSets) SpawnAreaSets[i++] = new HashSet<int>(set);
        }else{
            Debug.LogWarning("SpawnAreaSets is null, use default HashSet array instead");
            SpawnAreaSets = new HashSet<int>[4];
            for(int i = 0; i < SpawnAreaSets.Length; i++)
            {
                SpawnAreaSets[i] = new HashSet<int>();
                // Default = -1 which means random team spawn 
                SpawnAreaSets[i].Add(-1);
            }
        }
    }

    /// <summary>
    /// Trims ItemEnable to its first five flags and SpawnAreaSets to its first four sets, so at
    /// least that many must exist. TimeId is clamped between the first and last TimeTable entries.
    /// </summary>
    public void CleanUp()
    {
        ItemEnable = ItemEnable.GetRange(0, 5);
        SpawnAreaSets = SpawnAreaSets.ToList().GetRange(0, 4).ToArray();
        TimeId = Mathf.Clamp(TimeId, GameConstant.TimeTable[0], GameConstant.TimeTable[GameConstant.TimeTable.Count-1]);
    }
    public bool IsEnvironmentOn(GameEnvironment env)
    {
        // True if any bit of env is set, so a combined argument such as BlackOut | AirRaid passes
        // when either one is on.
        return ((Environment & env) != GameEnvironment.None);
    }
    public void ToggleEnvironment(GameEnvironment env, bool set)
    {
        if(set)
        {
            Environment |= env;
        }
        else
        {
            Environment &= ~env;
        }
    }
    /// <summary>
    /// One entry per non-None environment, in enum value order: BlackOut, GameOfTag, AirRaid,
    /// ThunderStorm.
    /// </summary>
    public List<bool> GetEnvironmentToggle()
    {
        var toggles = new List<bool>();
        int _nowEnv = (int)Environment;
        foreach(GameEnvironment _env in Enum.GetValues(typeof(GameEnvironment)))
        {
            if(_env != GameEnvironment.None) 
            {
                if((_nowEnv & (int)_env) == (int)GameEnvironment.None) toggles.Add(false);
                else toggles.Add(true);
            }            
        }
        return toggles;
    } 

    public static List<GameEnvironment> GetEnvironmentTypeList()
    {
        var envtypelist = Enum.GetValues(typeof(GameEnvironment)).OfType<GameEnvironment>().ToList();
        // Index 0 is None, since Enum.GetValues sorts by value and None is 0.
        envtypelist.RemoveAt(0);
        return envtypelist;
    }

    /// <summary>
    /// A set bit disables an item: code 5 (binary 00101) gives false, true, false, true, true.
    /// </summary>
    public void SetItemEnableByCode(int enableCode)
    {
        ItemEnable = new List<bool>();
        int m = 5;
        for(int b = 0; b < m; b++)
        {
            int n = 1 << b;
            int res = enableCode & n;
            ItemEnable.Add((res == 0));
        }
    }
    public int GetItemEnableCode()
    {
        return EncodeItemEnableFromList(ItemEnable);
    }
    /// <summary>
    /// Inverse of SetItemEnableByCode over the first five flags, so [false, true, false, true,
    /// true] encodes to 5; the list needs at least five entries.
    /// </summary>
    public static int EncodeItemEnableFromList(List<bool> itemEnable)
    {
        int res = 0;
        int m = 5;

        for(int b = 0; b < m; b++)
        {
            if(itemEnable[b] == false) res |= (1 << b);
        }
        return res;
    }
}
