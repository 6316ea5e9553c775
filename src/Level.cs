using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;
using UnityEngine;

using LevelSpawnAreaSets = System.Collections.Generic.HashSet<int>;

[Serializable]
public class Level
{
    #region LevelFileData Struct
    class LevelFileData
    {
        public struct LevelData
        {
            public string RawLevelName;
            public string Description;
            public int SizeX;
            public int SizeY;

            public LevelSettings Settings;
            public GridData[] Grids;
        }

        public string UniqueId;
        public LevelData Data;

        [JsonConstructor]
        LevelFileData(string uniqueId, LevelData data)
        {
            this.UniqueId = uniqueId;
            this.Data = data;
        }

        string getDataInJsonFormat()
        {
            return JsonConvert.SerializeObject(Data);
        }

        public Guid CalculateUniqueId()
        {
            using (var md5 = MD5.Create())
            {
                var asBytes = md5.ComputeHash(Encoding.Default.GetBytes(getDataInJsonFormat()));
                var hashcode = new Guid(asBytes);
                return hashcode;
            }
        }

        public LevelFileData(Level inGameLevel)
        {
            this.Data.RawLevelName = inGameLevel.m_RawLevelName;
            this.Data.Description = inGameLevel.LevelDescription;
            this.Data.SizeX = inGameLevel.Size.x;
            this.Data.SizeY = inGameLevel.Size.y;
            this.Data.Grids = inGameLevel.Grids;
            this.Data.Settings = new LevelSettings(inGameLevel.Settings);
            this.UniqueId = CalculateUniqueId().ToString();
        }
    }
    #endregion

    private Guid m_UniqueId;
    private string m_RawLevelName;
    public string LevelDescription = "";
    private Vector2Int m_Size = new Vector2Int(10, 10);
    public GridData[] Grids;
    private LevelSettings m_Settings;

    public int No;
    public bool IsInitialized;

    private bool m_IsBuiltIn;
    private string m_FileName;
    private string m_FileFolder;

    // To avoid downloading or modifying corrupted level, 
    // Correctness of level file will be check
    public LevelLegalityChecker.IllegalLevelCase LevelLegality;
    public MapParser.IllegalFileFormat FileFormatLegality;

    public bool IsRandomlyGenerated;
    public int RandomSeed;
    public int AvailableCount;

    // Temporary solution, this part of work should be done in Map Parser
    // After new level format implemented
    public List<int> SpawnGridIndices;
    public List<int> TeleportGridIndices;
    public List<MasterSlavePair> MasterSlavePairList;

    private Level(Guid id = new Guid())
    {
        this.IsRandomlyGenerated = false;
        this.FileName = "";
        this.FileFolder = "";
        this.LevelName = "";
        this.m_UniqueId = id;
        this.m_Settings = new LevelSettings(true);
    }

    public Guid UniqueId { get { return m_UniqueId; } }

    public string RawLevelName { get { return m_RawLevelName; } }

    public string LevelName
    {
        get
        {
            if (this.IsBuiltIn)
            {
                string localizedLevelName = LocalizationManager.GetText(m_RawLevelName + "-Name");
                return localizedLevelName.Length == 0 ? m_RawLevelName : localizedLevelName;
            }
            else
            {
                return m_RawLevelName;
            }
        }
        set { m_RawLevelName = value; }
    }
    public Vector2Int Size { get { return m_Size; } set { m_Size = value; } }
    public int SizeX { get { return m_Size.x; } set { m_Size.x = value; } }
    public int SizeY { get { return m_Size.y; } set { m_Size.y = value; } }
    public LevelSettings Settings
    {
        get
        {
#           if UNITY_EDITOR
            if (m_Settings == null)
            {
                Debug.LogWarning("m_Settings is null");
                m_Settings = new LevelSettings();
            }
#           endif
            return m_Settings;
        }
        set { m_Settings = value; }
    }
    public bool IsBuiltIn
    {
        get { return m_IsBuiltIn; }
        set { m_IsBuiltIn = value; }
    }
    public string FileName
    {
        get { return m_FileName; }
        set { m_FileName = value; }
    }
    public string FileFolder
    {
        get { return m_FileFolder; }
        set { m_FileFolder = value; }
    }

    public bool IsLegal { get { return LevelLegality == LevelLegalityChecker.IllegalLevelCase.None 
                                    && FileFormatLegality == MapParser.IllegalFileFormat.None; } }

    void loadFromLevelFileData(LevelFileData.LevelData data)
    {
        this.m_RawLevelName = data.RawLevelName;
        this.LevelDescription = data.Description;
        this.Size = new Vector2Int(data.SizeX, data.SizeY);
        this.Settings = data.Settings;
        this.Grids = data.Grids;
    }

    public void UpdateGuid()
    {
        m_UniqueId = new LevelFileData(this).CalculateUniqueId();
    }

    // Convert level to json, a verion that supported being loaded
    public string ToJson(Newtonsoft.Json.Formatting formatting)
    {
        return JsonConvert.SerializeObject(new LevelFileData(this), formatting);
    }

    // Convert level to old style of text arrangement
    public string ToOldFormat()
    {
        // Example:
        // m 10 0 t1 g0 i0 d3 Goal Environment [ {1,2} ]

        string levelSettingLine = "m " 
            + SizeX + " " 
            + SizeY + " t" 
            + Settings.TimeId + " g"
            + Settings.Goal + " i"
            + Settings.GetItemEnableCode() + " d"
            + Settings.Difficulty + " "
            + Settings.Objective;

        {
            var availableEnvironment = System.Enum.GetValues(typeof(LevelSettings.GameEnvironment)).Length - 1;

            for (int i = 0; i < availableEnvironment; i++)
            {
                int tester = 1 << i;

                if ((tester & (int)m_Settings.Environment) != 0)
                    levelSettingLine += " " + (LevelSettings.GameEnvironment)tester;
            }
        }
        // Spawn Area
        if (Settings.SpawnAreaSets != null)
        {
            int i = 0;
            levelSettingLine += " [";
            foreach (var set in Settings.SpawnAreaSets)
            {
                if (i != 0)
                    levelSettingLine += ":";
                levelSettingLine += "(";
                int j = 0;
                foreach (var cell in set)
                {
                    if (j != 0)
                        levelSettingLine += ",";
                    levelSettingLine += cell;
                    j++;
                }
                levelSettingLine += ")";
                i++;
            }
            levelSettingLine += "]";
        }

        string grids = "";
        for (int i = 0; i < SizeX; i++)
        {
            grids += "\n";
            for (int j = 0; j < SizeY; j++)
            {
                int itemIndex = i * SizeY + j;
                GridData gridData = Grids[itemIndex];

                grids += gridData.ToString();
            }
        }

        return m_RawLevelName + "\n" + LevelDescription + "\n" + levelSettingLine + grids;
    }

    #region INSTANCE FACTORY
    public static class Factory
    {
        #region Private: Common Members
        // It returns the level with only data, with nothing to do with a unity scene
        static Level getLevelFromFileSynchronously(string folder, string file)
        {
            string jsonString;
            if (LevelAssetHelper.s_IsLegacy)
            {
                jsonString = System.IO.File.ReadAllText(folder + file);
            }
            else
            {
                jsonString = LevelAssetHelper.LoadLevelJsonDataFromFile(folder, file);
            }

            var formatedData = JsonConvert.DeserializeObject<LevelFileData>(jsonString);
            Level deserializedLevel = new Level(new Guid(formatedData.UniqueId));
            deserializedLevel.IsRandomlyGenerated = false;

            deserializedLevel.FileName = file;
            deserializedLevel.FileFolder = folder;

            deserializedLevel.loadFromLevelFileData(formatedData.Data);

            return deserializedLevel;
        }

        #endregion
        #region Level Instance Factory
        public static Level GetEmptyLevel(Vector2Int size, string lvlName = "new level")
        {
            Level ret = new Level();

            ret.SizeX = size.x;
            ret.SizeY = size.y;

            ret.LevelName = lvlName;

            var length = ret.SizeX * ret.SizeY;
            ret.Grids = new GridData[length];
            for (int i = 0; i < length; i++)
            {
                ret.Grids[i] = GridData.GetGridData("empty");
            }
            ret.IsInitialized = true;
            return ret;
        }

        public static Level GetEmptyLevel(int size = 10, string lvlName = "new level")
        {
            return GetEmptyLevel(new Vector2Int(size, size), lvlName);
        }
        #endregion
        #region Loading Asset Synchronously
        public static Level GetLevelSynchronously(string folder, string file)
        {
            var ret = getLevelFromFileSynchronously(folder, file);
            UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
            ret.RandomSeed = UnityEngine.Random.Range(0, int.MaxValue);
            return ret;
        }

        public static Level GetLevelSynchronously(string folder, string file, int seed)
        {
            var ret = getLevelFromFileSynchronously(folder, file);
            ret.RandomSeed = seed;
            return ret;
        }

        public static Level GetLevelCloneSynchronously(Level lvl)
        {
            var ret = getLevelFromFileSynchronously(lvl.FileFolder, lvl.FileName);
            ret.RandomSeed = lvl.RandomSeed;
            ret.IsBuiltIn = lvl.IsBuiltIn;
            return ret;
        }
        #endregion
        #region XxxLevel
        public static Level GetProceduralLevel(int seed)
        {
            return new Level()
            {
                IsRandomlyGenerated = true,
                FileName = "",
                FileFolder = "",
                RandomSeed = seed,
                IsBuiltIn = false
            };
        }
        #endregion

        public static Level CreateLevel(string levelName, GridData[] grids, Vector2Int size, LevelSettings settings)
        {
            var lvl = GetEmptyLevel(size, levelName);
            lvl.Settings = settings;
            var length = lvl.SizeX * lvl.SizeY;
            for (int i = 0; i < length; i++)
            {
                lvl.Grids[i] = grids[i];
            }
            return lvl;
        }

        public class DeserializeLevelDataFromJsonTask : ILoadingTask
        {
            #region Member variables
            string m_Folder;
            string m_FileName;

            string m_JsonData;

            Level m_OutputLevel;
            #endregion
            #region Public: module member interface

            // ILoadingTask interface
            public bool IsComplete { get { return Progress >= 1.0f; } }
            public System.Action OnComplete { get { return m_OnComplete; } set { m_OnComplete = value; } }
            public float Progress { get; private set; }

            public Level OutputLevel
            {
                get
                {
                    return m_OutputLevel;
                }
            }
            #endregion
            #region Public: member methods
            #endregion
            #region Private: member variables
            System.Action m_OnComplete = () => { };
            #endregion
            #region Private: member methods
            #endregion
            #region Unity & System functions
            public DeserializeLevelDataFromJsonTask(string folder, string file, string jsonData)
            {
                m_Folder = folder;
                m_FileName = file;
                m_JsonData = jsonData;
            }
            public IEnumerator Work()
            {
                while (!System.Threading.ThreadPool.QueueUserWorkItem(performDeserialization)) { yield return null; }

                while (!IsComplete)
                {
                    yield return null;
                }
            }

            void performDeserialization(object stateInfo)
            {
                try
                {
                    var formatedData = JsonConvert.DeserializeObject<LevelFileData>(m_JsonData);
                    m_OutputLevel = new Level(new Guid(formatedData.UniqueId));
                    m_OutputLevel.IsRandomlyGenerated = false;

                    m_OutputLevel.FileName = m_FileName;
                    m_OutputLevel.FileFolder = m_Folder;

                    m_OutputLevel.loadFromLevelFileData(formatedData.Data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_OutputLevel = null;
                }

                Progress = 1.0f;
            }
            #endregion
        }
    }
    #endregion

    public struct MasterSlavePair
    {
        public int MasterIndex;
        public List<int> SlaveIndexList;
    }
}
