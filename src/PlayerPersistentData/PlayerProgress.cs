/*
 * Holds the player's saved progress as a singleton that survives scene loads: tutorial state,
 * level and experience, currency, match and death counters, and the sets of unlocked levels and
 * skins. Most property setters mark the data dirty and raise a change event when the value
 * differs, and setting Exp can raise Level, which in turn moves AvailableUnlockableCount. All data
 * goes through one in-memory ES3File under fixed keys, with the level and skin collections stored
 * as JSON strings. The resulting bytes are written to the save path either at once or through a
 * write task whose completion clears the dirty flag.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayerPersistentData;
using Newtonsoft.Json;

namespace PlayerPersistentData
{
    public class PlayerProgress : MonoBehaviour
    {
        /// <summary>
        /// A fixed experience amount for callers to use; nothing in this class adds it to Exp
        /// itself.
        /// </summary>
        public static float ExpPerGame { get { return 1.5f; } }
        /// <summary>
        /// Handed to the ES3 AES settings both when loading and when creating a fresh save file, so
        /// changing it leaves earlier saves unreadable with these settings.
        /// </summary>
        private const string c_EncryptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Written into every save; loading keeps the stored number, or falls back to this one when
        /// the key is absent.
        /// </summary>
        private const int c_LatestSaveVersion = 1;
        //Keys for Progress data. If developer changed the following key names, 
        //please make sure to update version number and refactor converting paths.
        private const string c_SaveVersionKey = "SaveVersion";
        private const string c_HasPlayedTutorialKey = "HasPlayedTutorial";
        private const string c_TutorialLevelKey = "TutorialLevel";
        private const string c_NumOfMatchPlayedKey = "NumOfMatchPlayed";
        private const string c_LevelKey = "Level";
        private const string c_ExpKey = "Exp";
        private const string c_CurrencyKey = "Currency";
        private const string c_AvailableUnlockableCountKey = "AvailableUnlockableCount";
        private const string c_UnlockedLevelsKey = "UnlockedLevels";
        private const string c_UnlockedSkinsKey = "UnlockedSkins";

        /// <summary>
        /// Each event starts with an empty handler, so the setters can invoke it directly without a
        /// null check even when nobody has subscribed.
        /// </summary>
        public event System.Action OnHasPlayedTutorial = () => { };
        public event System.Action<int> OnTutorialLevelChanged = (int a) => { };
        public event System.Action<int> OnLevelChanged = (int a) => { };
        public event System.Action<float> OnExpChanged = (float a) => { };
        public event System.Action<int> OnCurrencyChanged = (int a) => { };
        public event System.Action<int> OnAvailableUnlockableCountChanged = (int a) => { };

        public event System.Action<string> OnUnlockLevel = (string a) => { };
        public event System.Action<string> OnLockLevel = (string a) => { };

        public event System.Action<string> OnUnlockSkin = (string a) => { };
        public event System.Action<string> OnLockSkin = (string a) => { };

        public event System.Action<int> OnNumOfTwoPlayerRoundMatchPlayedChanged = (int a) => { };

        public event System.Action<int> OnNumOfAllAITwoPlayerRoundMatchPlayedChanged = (int a) => { };

        public event System.Action<int> OnTotalDeathCountChanged = (int a) => { };

        /// <summary>
        /// Assigned only in Init, so Instance is null until Init has run, and the HasPlayedTutorial
        /// setter saves through it.
        /// </summary>
        private static PlayerProgress s_Instance;
        public static PlayerProgress Instance { get { return s_Instance; } }

        /// <summary>
        /// Lists of level raw names. The default set seeds the unlocked levels on reset, and the
        /// three reward sets are unlocked when TutorialLevel rises to 0, 1 or 2.
        /// </summary>
        [SerializeField]
        private BuiltInLevelsFilter m_DefaultUnlockedLevels;
        [SerializeField]
        private BuiltInLevelsFilter m_BasicTutorialRewardLevels;
        [SerializeField]
        private BuiltInLevelsFilter m_GridTutorialRewardLevels;
        [SerializeField]
        private BuiltInLevelsFilter m_PowerupTutorialRewardLevels;

        private int m_SaveVersion = c_LatestSaveVersion;

        private bool m_HasPlayedTutorial = false;
        public bool HasPlayedTutorial
        {
            get { return m_HasPlayedTutorial; }
            // Only a real change marks the data dirty and writes the save file at once, through
            // Instance rather than this object. The event fires only on the false-to-true change,
            // and it runs before the field is updated, so handlers reading the property still see
            // false.
            set
            {
                bool isSavingDataNeeded = false;

                if (m_HasPlayedTutorial != value)
                {
                    isSavingDataNeeded = true;

                    m_IsSaveDataDirty = true;

                    if (value && !m_HasPlayedTutorial)
                    {
                        OnHasPlayedTutorial();
                    }
                }
                m_HasPlayedTutorial = value;

                if (isSavingDataNeeded)
                {
                    Instance.SaveToFileSynchronously();
                }
            }
        }

        private int m_TutorialLevel = -1;
        public int TutorialLevel
        {
            get { return m_TutorialLevel; }
            // The event handlers and the reward unlock both run before the field is assigned, so
            // they still read the old TutorialLevel. Only a rise unlocks rewards, and only those
            // for the new value: going from -1 straight to 2 unlocks the level-2 reward set but
            // not the sets for 0 and 1. Lowering the value neither unlocks nor relocks anything.
            set
            {
                if (m_TutorialLevel != value)
                {
                    m_IsSaveDataDirty = true;

                    OnTutorialLevelChanged(value);

                    if (value > m_TutorialLevel)
                    {
                        UnlockTutorialRewardLevel(value);
                    }
                }
                m_TutorialLevel = value;
            }
        }

        private int m_NumOfMatchPlayed = 0;
        public int NumOfMatchPlayed
        {
            get { return m_NumOfMatchPlayed; }
            // Unlike the other counters, this one raises no change event; it only marks the data
            // dirty.
            set
            {
                if (m_NumOfMatchPlayed != value)
                {
                    m_IsSaveDataDirty = true;
                }

                m_NumOfMatchPlayed = value;
            }
        }

        private int m_Level = 0;
        public int Level
        {
            get { return m_Level; }
            // Every change, up or down, moves AvailableUnlockableCount by the same difference.
            // Lowering Level from 3 to 1 takes 2 away, which can bring the count below zero. The
            // event fires with the new value before m_Level is updated.
            set
            {
                if (m_Level != value)
                {
                    m_IsSaveDataDirty = true;

                    OnLevelChanged(value);
                }

                AvailableUnlockableCount += value - m_Level;

                m_Level = value;
            }
        }

        private float m_Exp = 0f;
        public float Exp
        {
            get { return m_Exp; }
            // The level only moves upward here: starting from the current Level, it climbs while
            // the new total reaches the threshold of that level. From Level 0 with Exp set to 20,
            // the thresholds 5 (level 0) and 15 (level 1) are met but 25 (level 2) is not, so
            // Level becomes 2 and AvailableUnlockableCount grows by 2. Lowering Exp never lowers
            // Level.
            set
            {
                if (m_Exp != value)
                {
                    m_IsSaveDataDirty = true;

                    OnExpChanged(value);
                }

                m_Exp = value;
                int levelTobe = Level;

                while (value >= GetExpForLevel(levelTobe))
                {
                    levelTobe++;
                }

                Level = levelTobe;
            }
        }

        private int m_Currency = 0;
        public int Currency
        {
            get { return m_Currency; }
            set
            {
                if (m_Currency != value)
                {
                    m_IsSaveDataDirty = true;

                    OnCurrencyChanged(value);
                }

                m_Currency = value;
            }
        }

        private int m_AvailableUnlockableCount = 0;
        public int AvailableUnlockableCount
        {
            get { return m_AvailableUnlockableCount; }
            set
            {
                if (m_AvailableUnlockableCount != value)
                {
                    m_IsSaveDataDirty = true;

                    OnAvailableUnlockableCountChanged(value);
                }

                m_AvailableUnlockableCount = value;
            }
        }

        /// <summary>
        /// Key: Level raw name
        /// Value: Is New
        /// </summary>
        private Dictionary<string, bool> m_UnlockedLevels;
        /// <summary>
        /// Counts every unlocked level, whether or not it is still marked new.
        /// </summary>
        public int NumOfUnlockedLevels { get { return m_UnlockedLevels.Count; } }

        /// <summary>
        /// Hash set of unlocked skins' raw names.
        /// </summary>
        private HashSet<string> m_UnlockedSkins;

        private int m_NumOfTwoPlayerRoundMatchPlayed = 0;
        public int NumOfTwoPlayerRoundMatchPlayed
        {
            get { return m_NumOfTwoPlayerRoundMatchPlayed; }
            set
            {
                if (m_NumOfTwoPlayerRoundMatchPlayed != value)
                {
                    m_IsSaveDataDirty = true;

                    OnNumOfTwoPlayerRoundMatchPlayedChanged(value);
                }

                m_NumOfTwoPlayerRoundMatchPlayed = value;
            }
        }

        private int m_NumOfAllAITwoPlayerRoundMatchPlayed = 0;
        public int NumOfAllAITwoPlayerRoundMatchPlayed
        {
            get { return m_NumOfAllAITwoPlayerRoundMatchPlayed; }
            set
            {
                if (m_NumOfAllAITwoPlayerRoundMatchPlayed != value)
                {
                    m_IsSaveDataDirty = true;

                    OnNumOfAllAITwoPlayerRoundMatchPlayedChanged(value);
                }

                m_NumOfAllAITwoPlayerRoundMatchPlayed = value;
            }
        }

        /// <summary>
        /// Total death count of all playthroughs.
        /// </summary>
        private int m_TotalDeathCount = 0;
        public int TotalDeathCount
        {
            get
            {
                return m_TotalDeathCount;
            }
            set
            {
                if (m_TotalDeathCount != value)
                {
                    m_IsSaveDataDirty = true;

                    OnTotalDeathCountChanged(value);
                }

                m_TotalDeathCount = value;
            }
        }

        /// <summary>
        /// One in-memory ES3 file is reused across saves and loads. loadFromBinary creates it, or
        /// the first save creates it on demand, and ResetToDefaultSaveData leaves it in place.
        /// </summary>
        private ES3File m_MemoryFile;

        /// <summary>
        /// Set by changes to the data and by level and skin unlocks. It is cleared only after a
        /// synchronous save, or when an async save task reports completion.
        /// </summary>
        private bool m_IsSaveDataDirty = false;
        public bool IsSaveDataDirty { get { return m_IsSaveDataDirty; } }

        /// <summary>
        /// Please don't use this function. It is reserved for unity GameObject Instantiation.
        /// </summary>
        public void Init()
        {
            // DontDestroyOnLoad keeps this object, and with it the loaded progress, alive across
            // scene loads.
            DontDestroyOnLoad(gameObject);
            s_Instance = this;
        }

        public void SaveToFileSynchronously()
        {
            // The flag is cleared only after WriteAllBytes returns, so a write that throws leaves
            // the data marked dirty.
            FileSystem.File.WriteAllBytes(ApplicationDataPath.SaveDataPath, saveToBinary());
            m_IsSaveDataDirty = false;
        }

        public void LoadFromFileSynchronously()
        {
            // Reads the whole file at the save path and replaces every field from it, without
            // raising events or touching the dirty flag.
            loadFromBinary(FileSystem.File.ReadAllBytes(ApplicationDataPath.SaveDataPath));
        }

        public WriteBinaryToFileTask GetAsyncSaveTask()
        {
            // The buffer is built now, so changes made after this call do not reach the written
            // file, even though the task has not run yet.
            byte[] buffer = saveToBinary();

            WriteBinaryToFileTask t = new WriteBinaryToFileTask(ApplicationDataPath.SaveDataPath, buffer);

            // The dirty flag is cleared by this handler when the task completes, not when the task
            // is created.
            t.OnComplete += HandleOnProgressSaveTaskComplele;

            return t;
        }

        /// <summary>
        /// Assigns the backing fields directly, so no events fire, the dirty flag is left as it was
        /// and nothing is written; call a save afterwards to keep the reset. Each default level
        /// starts marked new, and a name listed twice in the default table would make
        /// Dictionary.Add throw.
        /// </summary>
        public void ResetToDefaultSaveData()
        {
            m_SaveVersion = c_LatestSaveVersion;
            m_HasPlayedTutorial = false;
            m_TutorialLevel = -1;
            m_NumOfMatchPlayed = 0;
            m_Level = 0;
            m_Exp = 0;
            m_Currency = 0;
            m_AvailableUnlockableCount = 0;

            m_UnlockedLevels = new Dictionary<string, bool>();
            for (int i = 0; i < m_DefaultUnlockedLevels.Table.Count; i++)
            {
                m_UnlockedLevels.Add(m_DefaultUnlockedLevels.Table[i], true);
            }

            m_UnlockedSkins = new HashSet<string>();

            m_NumOfTwoPlayerRoundMatchPlayed = 0;
            m_NumOfAllAITwoPlayerRoundMatchPlayed = 0;
            m_TotalDeathCount = 0;
        }

        /// <summary>
        /// Uses the same AES settings and in-memory location as saveToBinary, so the bytes that
        /// method produces can be read back here. When a key is missing, each scalar value falls
        /// back to the same default that ResetToDefaultSaveData uses.
        /// </summary>
        private void loadFromBinary(byte[] bytes)
        {
            ES3Settings settings = new ES3Settings(ES3.EncryptionType.Aes, c_EncryptionPassword);
            settings.location = ES3.Location.InternalMS;

            m_MemoryFile = new ES3File(bytes, settings);

            m_SaveVersion = m_MemoryFile.Load<int>(c_SaveVersionKey, c_LatestSaveVersion);

            m_HasPlayedTutorial = m_MemoryFile.Load(c_HasPlayedTutorialKey, false);
            m_TutorialLevel = m_MemoryFile.Load(c_TutorialLevelKey, -1);
            m_NumOfMatchPlayed = m_MemoryFile.Load(c_NumOfMatchPlayedKey, 0);
            m_Level = m_MemoryFile.Load(c_LevelKey, 0);
            m_Exp = m_MemoryFile.Load(c_ExpKey, 0f);
            m_Currency = m_MemoryFile.Load(c_CurrencyKey, 0);
            m_AvailableUnlockableCount = m_MemoryFile.Load(c_AvailableUnlockableCountKey, 0);

            // The collections are stored as JSON text and not as native ES3 types. The dictionary
            // keeps its pairs of raw name and new flag, and the set keeps its raw names.
            string value = m_MemoryFile.Load<string>(c_UnlockedLevelsKey);
            m_UnlockedLevels = JsonConvert.DeserializeObject<Dictionary<string, bool>>(value);

            value = m_MemoryFile.Load<string>(c_UnlockedSkinsKey);
            m_UnlockedSkins = JsonConvert.DeserializeObject<HashSet<string>>(value);

            // These keys come from nameof, so each stored key is the field's own name. Renaming
            // one of these fields changes its key, and older saves would then load the default 0.
            m_NumOfTwoPlayerRoundMatchPlayed = m_MemoryFile.Load(nameof(m_NumOfTwoPlayerRoundMatchPlayed), 0);
            m_NumOfAllAITwoPlayerRoundMatchPlayed = m_MemoryFile.Load(nameof(m_NumOfAllAITwoPlayerRoundMatchPlayed), 0);

            m_TotalDeathCount = m_MemoryFile.Load(nameof(m_TotalDeathCount), 0);
        }

        /// <summary>
        /// Writes every field into the shared ES3File under the same keys that loadFromBinary
        /// reads, then returns the file's raw bytes as its settings produce them. Any key added or
        /// renamed must change in both methods.
        /// </summary>
        private byte[] saveToBinary()
        {
            // No file exists yet when nothing has been loaded, for example after
            // ResetToDefaultSaveData on a first run.
            if (m_MemoryFile == null)
            {
                ES3Settings settings = new ES3Settings(ES3.EncryptionType.Aes, c_EncryptionPassword);
                settings.location = ES3.Location.InternalMS;

                m_MemoryFile = new ES3File(settings);
            }

            m_MemoryFile.Save<int>(c_SaveVersionKey, m_SaveVersion);

            m_MemoryFile.Save<bool>(c_HasPlayedTutorialKey, m_HasPlayedTutorial);
            m_MemoryFile.Save<int>(c_TutorialLevelKey, m_TutorialLevel);
            m_MemoryFile.Save<int>(c_NumOfMatchPlayedKey, m_NumOfMatchPlayed);
            m_MemoryFile.Save<int>(c_LevelKey, m_Level);
            m_MemoryFile.Save<float>(c_ExpKey, m_Exp);
            m_MemoryFile.Save<int>(c_CurrencyKey, m_Currency);
            m_MemoryFile.Save<int>(c_AvailableUnlockableCountKey, m_AvailableUnlockableCount);

            var value = JsonConvert.SerializeObject(m_UnlockedLevels);
            m_MemoryFile.Save<string>(c_UnlockedLevelsKey, value);

            value = JsonConvert.SerializeObject(m_UnlockedSkins);
            m_MemoryFile.Save<string>(c_UnlockedSkinsKey, value);

            m_MemoryFile.Save<int>(nameof(m_NumOfTwoPlayerRoundMatchPlayed), m_NumOfTwoPlayerRoundMatchPlayed);
            m_MemoryFile.Save<int>(nameof(m_NumOfAllAITwoPlayerRoundMatchPlayed), m_NumOfAllAITwoPlayerRoundMatchPlayed);

            m_MemoryFile.Save<int>(nameof(m_TotalDeathCount), m_TotalDeathCount);

            return m_MemoryFile.LoadRawBytes();
        }
        #region Level/Skin Unlock/Lock
        /// <summary>
        /// Maps a tutorial stage to its reward list: 0 to the basic set, 1 to the grid set and 2 to
        /// the powerup set; any other number unlocks nothing. Names that are already unlocked only
        /// log a warning through UnlockLevel.
        /// </summary>
        public void UnlockTutorialRewardLevel(int tutorialLvl)
        {
            switch (tutorialLvl)
            {
                case 0:
                    for (int i = 0; i < m_BasicTutorialRewardLevels.Table.Count; i++)
                    {
                        UnlockLevel(m_BasicTutorialRewardLevels.Table[i]);
                    }
                    break;
                case 1:
                    for (int i = 0; i < m_GridTutorialRewardLevels.Table.Count; i++)
                    {
                        UnlockLevel(m_GridTutorialRewardLevels.Table[i]);
                    }
                    break;
                case 2:
                    for (int i = 0; i < m_PowerupTutorialRewardLevels.Table.Count; i++)
                    {
                        UnlockLevel(m_PowerupTutorialRewardLevels.Table[i]);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unity event handler. The parameter is level raw name.
        /// </summary>
        public void UnlockLevel(string rawLevelName)
        {
            // A new name is stored as new (true) and announced. A name that is already present
            // keeps its current new flag and only logs a warning, with no event and no dirty flag.
            if (!m_UnlockedLevels.ContainsKey(rawLevelName))
            {
                m_UnlockedLevels.Add(rawLevelName, true);
                m_IsSaveDataDirty = true;

                OnUnlockLevel(rawLevelName);
            }
            else
            {
                Debug.LogWarning("The level - " + rawLevelName + " has already been unlocked!");
            }
        }

        /// <summary>
        /// Unity event handler. The parameter is level raw name.
        /// </summary>
        public void LockLevel(string rawLevelName)
        {
            // Unknown names are ignored silently, with no dirty flag and no event.
            if (m_UnlockedLevels.ContainsKey(rawLevelName))
            {
                m_UnlockedLevels.Remove(rawLevelName);
                m_IsSaveDataDirty = true;

                OnLockLevel(rawLevelName);
            }
        }

        /// <summary>
        /// Clears the new mark on an unlocked level and marks the data dirty even when the mark was
        /// already false; a level that is not unlocked is not added.
        /// </summary>
        public void UnnewLevel(string rawLevelName)
        {
            if (m_UnlockedLevels.ContainsKey(rawLevelName))
            {
                m_UnlockedLevels[rawLevelName] = false;
                m_IsSaveDataDirty = true;
            }
        }

        /// <summary>
        /// Unity event handler. The parameter is skin raw name.
        /// </summary>
        public void UnlockSkin(string skinName)
        {
            // HashSet.Add ignores duplicates, but the data is marked dirty either way.
            m_UnlockedSkins.Add(skinName);
            m_IsSaveDataDirty = true;
        }

        /// <summary>
        /// Unity event handler. The parameter is skin raw name.
        /// </summary>
        public void LockSkin(string skinName)
        {
            // Removing a skin that is not present changes nothing, yet still marks the data dirty.
            m_UnlockedSkins.Remove(skinName);
            m_IsSaveDataDirty = true;
        }

        public bool IsLevelUnlocked(string rawLevelName)
        {
            return m_UnlockedLevels.ContainsKey(rawLevelName);
        }

        /// <summary>
        /// The values are bools, so changes to the returned dictionary never affect the stored
        /// unlocks.
        /// </summary>
        public Dictionary<string, bool> GetCopyOfUnlockLevels()
        {
            return new Dictionary<string, bool>(m_UnlockedLevels);
        }

        public bool IsLevelNew(string rawLevelName)
        {
            // A level that is not unlocked also counts as new. Not unlocked gives true, unlocked
            // and still new gives true, and unlocked after UnnewLevel gives false.
            return !m_UnlockedLevels.ContainsKey(rawLevelName) || m_UnlockedLevels[rawLevelName];
        }

        public bool IsSkinUnlocked(string skinName)
        {
            return m_UnlockedSkins.Contains(skinName);
        }
        #endregion
        /// <summary>
        /// Returns the experience total at which the given level is passed, in four linear bands
        /// with steps of 5, 10, 20 and 30. Level 0 gives 5, levels 1 to 4 give 15, 25, 35 and 45,
        /// levels 5 and 9 give 65 and 145, and level 10 gives 175. Negative levels give 0 or less,
        /// so any non-negative Exp passes them.
        /// </summary>
        public static float GetExpForLevel(int level)
        {
            if (level < 1)
            {
                return (level + 1) * 5;
            }
            else if (level >= 1 && level < 5)
            {
                return 5 + (level + 1 - 1) * 10;
            }
            else if (level >= 5 && level < 10)
            {
                return 45 + (level + 1 - 5) * 20;
            }
            else
            {
                return 145 + (level + 1 - 10) * 30;
            }
        }

        /// <summary>
        /// GetAsyncSaveTask subscribes this to the OnComplete of each task it creates.
        /// </summary>
        public void HandleOnProgressSaveTaskComplele()
        {
            m_IsSaveDataDirty = false;
        }
    }
}
