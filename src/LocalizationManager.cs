/*
 * Loads localized strings from JSON text assets into maps keyed by text key, then by language
 * code, and serves them through static lookups on the single Instance. Init picks the language,
 * indexes the inspector's scene file lists and font data, then loads the global texts and the
 * Title scene's texts; LoadSceneLocalizationData later replaces only the scene set. GetText
 * searches scene texts before global ones, falls back to English when a language is missing, and
 * fills '##' placeholders from '#'-separated key arguments. The static accessors rely on Init
 * having run, except GetText, which returns an empty string until then.
 */
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json;

public class LocalizationManager : MonoBehaviour
{
    //------------------------
    // Members
    //------------------------    
    public class Sentence
    {
        /// <summary>
        /// Holds a language code spelled as a Language enum name, such as en_US, because lookups
        /// compare it to lang.ToString().
        /// </summary>
        public string lang;
        public string sent;

        public Sentence(string l, string s)
        {
            lang = l;
            sent = s;
        }
    };
    /// <summary>
    /// One translatable key with its sentence in each language, deserialized from the JSON contexts
    /// array.
    /// </summary>
    public class Context
    {
        public string key;
        public List<Sentence> sentences;
    };
    public class LocContent
    {
        public List<Context> contexts;
    };

    public enum Language
    {
        en_US,
        zh_tw,
        zh_cn,
        ja_jp,
        /// <summary>
        /// A count sentinel, not a real language. The values before it index s_LanguageNames and
        /// s_SteamLangCodes.
        /// </summary>
        NumOfLang
    }
    public enum FontLevel
    {
        regular,
        medium,
        semibold,
        bold
    }

    [System.Serializable]
    public struct FontData
    {
        public Language language;
        /// <summary>
        /// Indexed by FontLevel, so the fonts go in regular, medium, semibold, bold order.
        /// </summary>
        public List<Font> fontList;
        public float fontScale;
    }

    [System.Serializable]
    private struct LocalizeTextFile
    {
        public SceneLoadingManager.SceneID SceneID;
        public List<string> FileList;
    }

    /// <summary>
    /// These files are loaded for every scene, on Init and on Refresh. Names are given without the
    /// .json extension.
    /// </summary>
    [SerializeField]
    private List<string> m_GlobalFileList;
    /// <summary>
    /// Per-scene file lists. Each SceneID may appear once, since Init adds them to m_FileDic with
    /// Add.
    /// </summary>
    [SerializeField]
    private List<LocalizeTextFile> m_FileList;
    [SerializeField]
    private List<FontData> m_FontDataList;

    private Dictionary<SceneLoadingManager.SceneID, LocalizeTextFile> m_FileDic;
    private Dictionary<Language, FontData> m_FontDataDic;

    private string m_Folder = "\\LocalizedText\\";
    private SceneLoadingManager.SceneID m_CurrSceneID = SceneLoadingManager.SceneID.None;

    private List<Context> m_GlobalContextList;
    /// <summary>
    /// Maps each key to a map from language code to sentence, built from the global files.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> m_GlobalContextDic;

    private List<Context> m_ContextList;
    /// <summary>
    /// Same shape as the global map, rebuilt for the current scene and searched first by GetText.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> m_ContextDic;

    private Language m_Language;
    private const Language c_DefaultLanguage = Language.en_US;

    //------------------------
    // Members
    //------------------------
    public static LocalizationManager Instance { get; private set; }
    public static readonly string[] s_LanguageNames = 
        {
            "English (English)",
            "繁體中文 (Traditional Chinese)",
            "簡体中文 (Simplified Chinese)",
            "日本語 (Japanese)"
        };

    public static readonly string[] s_SteamLangCodes =
       {
            "english",
            "tchinese",
            "schinese",
            "japanese"
        };

    //------------------------
    // Events
    //------------------------
    public static System.Action OnLoadLocalizedTextComplete = () => { };

    //------------------------
    // Public Functions
    //------------------------
    public void Init()
    {
        // Set before anything else so that static calls made during loading find this instance.
        Instance = this;

        try{
            string lang = "";
            lang = Configuration.GetString("Game", "Language", "");                      
            // An empty saved setting means no language has been chosen yet; only then is the Steam
            // client language consulted.
            if (lang == "")
            {
                string steamLang = Steamworks.SteamUtils.GetSteamUILanguage();
                // The index found in s_SteamLangCodes is cast to Language, so both must keep the
                // enum order; for example, 'schinese' is index 2 and gives zh_cn.
                int langIndex = System.Array.FindIndex(s_SteamLangCodes, code => code == steamLang);
                if (langIndex != -1)
                {                    
                    lang = ((Language)langIndex).ToString();
                    // Saves the detected language so later starts read it from configuration. The
                    // English fallback below is not saved.
                    Configuration.SetString("Game", "Language", lang);
                }
                else
                {
                    lang = Language.en_US.ToString();
                }
            }
            // Parsing ignores case. An unknown name, or any failure in this block (including the
            // Steam call), lands in the catch and selects en_US.
            m_Language = (Language)System.Enum.Parse(typeof(Language), lang, true);

        }catch{
            m_Language = Language.en_US;
        }

        //Replace mapping
        m_FileDic = new Dictionary<SceneLoadingManager.SceneID, LocalizeTextFile>();
        for (int i = 0; i < m_FileList.Count; ++i)
        {
            // Add throws if a SceneID or a language appears twice in the inspector lists.
            m_FileDic.Add(m_FileList[i].SceneID, m_FileList[i]);
        }

        m_FontDataDic = new Dictionary<Language, FontData>();
        for (int i = 0; i < m_FontDataList.Count; ++i)
        {
            m_FontDataDic.Add(m_FontDataList[i].language, m_FontDataList[i]);
        }

        // Global text is loaded first, then Title is the first scene set loaded.
        loadGlobalText();
        LoadSceneLocalizationData(SceneLoadingManager.SceneID.Title);
    }

    public void LoadSceneLocalizationData(SceneLoadingManager.SceneID id)
    {
        // The scene id is kept so that Refresh reloads the same scene set.
        m_CurrSceneID = id;
        loadSceneText();
    }

    

    #region CORE_FUNC

    private void loadGlobalText()
    {        
        m_GlobalContextList = new List<Context>();
        foreach (string fileName in m_GlobalFileList)
        {
            m_GlobalContextList.AddRange(loadAndParseJsonFile(m_Folder, fileName + ".json"));
        }

        m_GlobalContextDic = new Dictionary<string, Dictionary<string, string>>();
        foreach (Context c in m_GlobalContextList)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (Sentence s in c.sentences)
            {
                // Each context's sentences become a map by language code; a language repeated
                // within one context makes Add throw.
                dic.Add(s.lang, s.sent);
            }
            // Unlike the scene loader, a key repeated across global files is not caught here, so
            // Add throws.
            m_GlobalContextDic.Add(c.key, dic);
        }

    }

    private void loadSceneText()
    {
        m_ContextList = new List<Context>();
        // The current scene must have an entry in m_FileList, otherwise the indexer throws
        // KeyNotFoundException.
        foreach (string fileName in m_FileDic[m_CurrSceneID].FileList)
        {
            m_ContextList.AddRange(loadAndParseJsonFile(m_Folder, fileName + ".json"));
        }

        m_ContextDic = new Dictionary<string, Dictionary<string, string>>();
        foreach (Context c in m_ContextList)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (Sentence s in c.sentences)
            {
                dic.Add(s.lang, s.sent);
            }
            // When a key appears twice, the first context is kept and the later one is only
            // logged.
            try
            {
                m_ContextDic.Add(c.key, dic);
            }
            catch (System.ArgumentException)
            {
                Debug.LogError("There's a duplicate key in localization data <" + c.key + ">");
            }

        }

        // Raised after every scene load, including the one from Refresh, but not after global
        // loading.
        OnLoadLocalizedTextComplete();
    }

    public static string GetText(string Key, string dafaultValue = "", Object optionalContext = null)
    {
        // Before Init there is no instance, so this returns an empty string rather than
        // dafaultValue.
        if (Instance == null)
        {
            return "";
        }

        //For parsing strings with variable 
        //ex: DAILY_MESSAGE_3#5  -> translate DAILY_MESSAGE_3 then replace "##" with "5"
        if (Key.Contains("#"))
        {
            //Split the key
            string[] keySplit = { "#" };
            // For example, 'DAILY_MESSAGE_3#5' splits into 'DAILY_MESSAGE_3' and '5'. Element 0 is
            // the lookup key and the rest are arguments, in order.
            string[] realkeys = Key.Split(keySplit, System.StringSplitOptions.None);

            {
                //Translate for string with variables
                Dictionary<string, string> targetDic;
                if (Instance.m_ContextDic.TryGetValue(realkeys[0], out targetDic))
                {
                    string textString;
                    if (!Instance.tryLookUpByLanguage(targetDic, Instance.m_Language, out textString))
                    {
                        Debug.LogWarning("Unexpected! No sentence for key: " + Key + " in language:" + Instance.m_Language.ToString(), optionalContext);
                    }

                    string[] args = { "##" };
                    // Each '##' in the sentence marks one gap, so 'Win ## times' splits into 'Win
                    // ' and ' times'.
                    string[] splitted = textString.Split(args, System.StringSplitOptions.None);
                    // Concat all at once
                    // Argument count will be equal to destinatin spliited array size, by default
                    // Use destination splitted array size as for loop control, and access arguments with index
                    string finalS = splitted[0];
                    // Arguments alternate with pieces until both run out: 'Win ' + '5' + ' times'
                    // gives 'Win 5 times'. Extra arguments are appended with nothing between them,
                    // and with too few arguments the remaining pieces are joined directly.
                    for (int i = 1; i < splitted.Length || i < realkeys.Length; ++i)
                    {
                        if (i >= realkeys.Length)
                        {
                            finalS += splitted[i];
                        }
                        else if (i >= splitted.Length)
                        {
                            finalS += realkeys[i];
                        }
                        else
                        {
                            finalS += realkeys[i] + splitted[i];
                        }
                    }
                    return finalS;

                }
                else if (Instance.m_GlobalContextDic.TryGetValue(realkeys[0], out targetDic))
                {
                    string textString;
                    // Same placeholder handling as above, applied to a global entry.
                    if (!Instance.tryLookUpByLanguage(targetDic, Instance.m_Language, out textString))
                    {
                        Debug.LogWarning("Unexpected! No sentence for key: " + Key + " in language:" + Instance.m_Language.ToString(), optionalContext);
                    }

                    string[] args = { "##" };
                    string[] splitted = textString.Split(args, System.StringSplitOptions.None);
                    // Concat all at once
                    // Argument count will be equal to destinatin spliited array size, by default
                    // Use destination splitted array size as for loop control, and access arguments with index
                    string finalS = splitted[0];
                    for (int i = 1; i < splitted.Length || i < realkeys.Length; ++i)
                    {
                        if (i >= realkeys.Length)
                        {
                            finalS += splitted[i];
                        }
                        else if (i >= splitted.Length)
                        {
                            finalS += realkeys[i];
                        }
                        else
                        {
                            finalS += realkeys[i] + splitted[i];
                        }
                    }
                    return finalS;
                }
                else
                {
                    Debug.LogWarning("*** Localized Text Not Found: " + Key, optionalContext);
                    // dafaultValue is used only when neither map has the key. A key that is found
                    // but lacks the language returns the English or empty text instead.
                    return dafaultValue;
                }
            }
        }

        //Look up Scene Data first
        {
            Dictionary<string, string> targetDic;
            // Scene entries hide global entries that share the same key.
            if (Instance.m_ContextDic.TryGetValue(Key, out targetDic))
            {
                string textString;
                if (!Instance.tryLookUpByLanguage(targetDic, Instance.m_Language, out textString))
                {
                    Debug.LogWarning("Unexpected! No sentence for key: " + Key + " in language:" + Instance.m_Language.ToString(), optionalContext);
                }
                // If the language was missing, this is the English text, or an empty string if
                // English is missing too.
                return textString;
            }

            //  There is no text in scene context            
            if (Instance.m_GlobalContextDic.TryGetValue(Key, out targetDic))
            {
                string textString;
                if (!Instance.tryLookUpByLanguage(targetDic, Instance.m_Language, out textString))
                {
                    Debug.LogWarning("Unexpected! No sentence for key: " + Key + " in language:" + Instance.m_Language.ToString(), optionalContext);
                }
                return textString;
            }
            else
            {

                Debug.LogWarning("*** Localized Text Not Found <" + Key + "> in " + SceneLoadingManager.ActiveSceneID.ToString(), optionalContext);
                return dafaultValue;
            }

        }
    }

    //if there's no corresponding language in dictionay,
    //fallback to en_US 
    private bool tryLookUpByLanguage(Dictionary<string, string> dic, Language lang, out string text)
    {
        string result;
        // Returns true only on an exact language match. An English fallback still supplies text
        // but returns false, so callers log a warning.
        if (dic.TryGetValue(lang.ToString(), out result))
        {
            text = result;
            return true;
        }

        // if there's no result, fallback to en_US
        if (dic.TryGetValue(Language.en_US.ToString(), out result))
        {
            text = result;
            return false;
        }
        text = "";
        return false;

    }

    public static FontData GetFontData()
    {
        FontData data;
        // Falls back to the en_US font data, which must exist in m_FontDataList or the indexer
        // throws.
        if (Instance.m_FontDataDic.TryGetValue(Instance.m_Language, out data))
        {
            return data;
        }
        else
        {
            return Instance.m_FontDataDic[Language.en_US];
        }
    }

    public static void SetLanguage(Language lang)
    {
        // Only stores and saves the choice; call Refresh to reload the text and update labels.
        Instance.m_Language = lang;
        Configuration.SetString("Game", "Language", lang.ToString());
    }
    public static Language GetLanguage()
    {
        return Instance.m_Language;
    }

    public static void Refresh()
    {
        // Reloads both maps for the current language, then makes every active UITextLoc fetch its
        // text and font again.
        Instance.loadGlobalText();
        Instance.loadSceneText();
        UITextLoc[] locList = FindObjectsOfType<UITextLoc>();
        foreach (UITextLoc l in locList)
        {
            l.Load();
        }
    }

    #endregion

    #region Loading Helper
    private List<Context> loadAndParseJsonFile(string folder, string file)
    {

        /* load a JSON file */
        var asset = AssetBundlesLoader.Instance.LoadAssetOfType<TextAsset>("/localization/text", file);
        // A missing asset yields no contexts; the bundle path is unloaded either way.
        if (asset == null)
        {
            AssetBundlesLoader.Instance.UnloadAsset("/localization/text");
            return new List<Context>();
        }
        string[] args = { "\n" };
        // Newline characters are removed by splitting and rejoining before the JSON is
        // deserialized; the content of each line is kept unchanged.
        string[] splitted = asset.text.Split(args, System.StringSplitOptions.None);
        string cententAfterRemovingNLine = "";
        foreach (string line in splitted)
        {
            cententAfterRemovingNLine += line;
        }
        LocContent lc = JsonConvert.DeserializeObject<LocContent>(cententAfterRemovingNLine);
        AssetBundlesLoader.Instance.UnloadAsset("/localization/text");
        return lc.contexts;
    }
    #endregion
}
