/*
 * Connects the game options panel's seven selectors to the option sub-menu state's Game
 * configurables and to LocalizationManager. Refresh reads the language from LocalizationManager
 * and six on/off flags from ConfigurableBoolean entries, showing each flag as index 1 for true and
 * 0 for false. Any selector change writes back through the callbacks at the end of the class,
 * turning index 1 into true, every other index into false, and the language index into an enum
 * name. Apply acts on the Language configurable only, parsing that name and switching the
 * language.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(OptionSubMenuState))]
public class GameSubMenuListener : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_LangaugeSelector;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_CollapseRuleSelector;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_MasterSlaveRuleSelector;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_ShowPlayerNameInGameSelector;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_EnableJoystickVibration;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_EnableReplaceAIInGame;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_EnableRandomlyChooseAllLevelsInRoundMatch;

    private OptionSubMenuState m_State;

    private void Awake()
    {
        m_State = GetComponent<OptionSubMenuState>();
    }

    private void Start()
    {
        // Subscribed in Start, after Awake has set m_State; nothing in this class unsubscribes.
        m_State.OnRefreshUIBasedOnConfigurable += handleOnRefreshUIBasedOnConfigurable;
        m_State.OnApplyChangesBasedOnConfigurable += handleOnApplyChangesBasedOnConfigurable;
        m_State.OnSetDefaultBasedOnConfigurable += handleOnSetDefault;

        // Each listener rewrites one Game configurable; its key string must match the key used for
        // the same setting in refresh and apply.
        m_LangaugeSelector.onValueChanged.AddListener(setLanguage);
        m_CollapseRuleSelector.onValueChanged.AddListener(setCollapseGridRule);
        m_MasterSlaveRuleSelector.onValueChanged.AddListener(setMasterSlaveGridRule);
        m_ShowPlayerNameInGameSelector.onValueChanged.AddListener(setShowPlayerNameInGame);
        m_EnableJoystickVibration.onValueChanged.AddListener(setJoystickVibration);
        m_EnableReplaceAIInGame.onValueChanged.AddListener(setEnableAiReplacementInGame);
        m_EnableRandomlyChooseAllLevelsInRoundMatch.onValueChanged.AddListener(setRandomlyChooseAllLevelsInRoundMatch);

        // Hover Event
        UnityEngine.EventSystems.EventTrigger.Entry entrySelect = new UnityEngine.EventSystems.EventTrigger.Entry();
        // Both entries are shared by all seven triggers, so select or pointer enter on any
        // selector calls OnButtonHovered.
        entrySelect.eventID = UnityEngine.EventSystems.EventTriggerType.Select; entrySelect.callback.AddListener((eventData) => { m_State.OnButtonHovered(); });
        UnityEngine.EventSystems.EventTrigger.Entry entryPointerEnter = new UnityEngine.EventSystems.EventTrigger.Entry();
        entryPointerEnter.eventID = UnityEngine.EventSystems.EventTriggerType.PointerEnter; entryPointerEnter.callback.AddListener((eventData) => { m_State.OnButtonHovered(); });

        // AddComponent adds a new EventTrigger each time, so the entries go on a fresh trigger
        // even if the object already has one.
        var trigger_languageSelector = m_LangaugeSelector.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_languageSelector.triggers.Add(entrySelect);
        trigger_languageSelector.triggers.Add(entryPointerEnter);

        var trigger_collapseRuleSelector = m_CollapseRuleSelector.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_collapseRuleSelector.triggers.Add(entrySelect);
        trigger_collapseRuleSelector.triggers.Add(entryPointerEnter);

        var trigger_masterSlaveRuleSelector = m_MasterSlaveRuleSelector.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_masterSlaveRuleSelector.triggers.Add(entrySelect);
        trigger_masterSlaveRuleSelector.triggers.Add(entryPointerEnter);

        var trigger_showPlayerNameInGame = m_ShowPlayerNameInGameSelector.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_showPlayerNameInGame.triggers.Add(entrySelect);
        trigger_showPlayerNameInGame.triggers.Add(entryPointerEnter);

        var trigger_joystickVibration = m_EnableJoystickVibration.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_joystickVibration.triggers.Add(entrySelect);
        trigger_joystickVibration.triggers.Add(entryPointerEnter);

        var trigger_EnableAiReplacement = m_EnableReplaceAIInGame.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_EnableAiReplacement.triggers.Add(entrySelect);
        trigger_EnableAiReplacement.triggers.Add(entryPointerEnter);

        var trigger_RandomlyChooseAllLevelsInRoundMatch = m_EnableRandomlyChooseAllLevelsInRoundMatch.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_RandomlyChooseAllLevelsInRoundMatch.triggers.Add(entrySelect);
        trigger_RandomlyChooseAllLevelsInRoundMatch.triggers.Add(entryPointerEnter);
    }

    private void handleOnRefreshUIBasedOnConfigurable()
    {
        // Read from LocalizationManager, not from the Language configurable, so the selector shows
        // the language in force rather than an unapplied edit.
        int langID = (int)LocalizationManager.GetLanguage();

        // 語言
        m_LangaugeSelector.MinValue = 0;
        // The range 0 to 3 gives four entries, so the language enum, s_LanguageNames and this
        // range must keep the same order and length for an index to mean the same language
        // everywhere.
        m_LangaugeSelector.MaxValue = 3;
        m_LangaugeSelector.TextTable = new List<string>(LocalizationManager.s_LanguageNames);
        m_LangaugeSelector.Set(langID, true, false);

        // 關卡規則
        var collapseRule = m_State.Configurables.GetConfigurable("Game", "LevelRule-Collapse");
        // true shows as index 1 and false as 0, the inverse of the value == 1 tests in the
        // callbacks.
        m_CollapseRuleSelector.Set(((collapseRule as ConfigurableBoolean).GetValue() ? 1 : 0), true, false);

        var masterSlaveRule = m_State.Configurables.GetConfigurable("Game", "LevelRule-MultiMasterSlave");
        m_MasterSlaveRuleSelector.Set(((masterSlaveRule as ConfigurableBoolean).GetValue() ? 1 : 0), true, false);

        // 遊戲內顯示玩家名稱
        var showPlayerName = m_State.Configurables.GetConfigurable("Game", "ShowPlayerNameInGame");
        m_ShowPlayerNameInGameSelector.Set(((showPlayerName as ConfigurableBoolean).GetValue() ? 1 : 0), true, false);

        // 開啟搖杆震動
        var enableJoystickVibration = m_State.Configurables.GetConfigurable("Game", "EnableJoystickVibration");
        m_EnableJoystickVibration.Set(((enableJoystickVibration as ConfigurableBoolean).GetValue() ? 1 : 0), true, false);

        // 開啟ai代打
        var enableAiReplaceInGame = m_State.Configurables.GetConfigurable("Game", "EnableAiReplacementInGame");
        m_EnableReplaceAIInGame.Set(((enableAiReplaceInGame as ConfigurableBoolean).GetValue() ? 1 : 0), true, false);

        // 開啟全關卡隨機
        var enableRandomlyChooseAllLevelsInRoundMatch = m_State.Configurables.GetConfigurable("Game", "RandomlyChooseAllLevelsInRoundMatch");
        m_EnableRandomlyChooseAllLevelsInRoundMatch.Set(((enableRandomlyChooseAllLevelsInRoundMatch as ConfigurableBoolean).GetValue() ? 1 : 0), true, false);
    }

    private void handleOnApplyChangesBasedOnConfigurable()
    {
        // 設定語言
        var language = m_State.Configurables.GetConfigurable("Game", "Language");
        // Starts at zh_tw so the language stays traditional Chinese whenever the stored name
        // cannot be parsed.
        LocalizationManager.Language lang = LocalizationManager.Language.zh_tw;
        try
        {
            // Enum.Parse throws for a null or unknown name, and a non-string configurable makes
            // the as cast null so GetValue throws; the empty catch swallows all of these and keeps
            // zh_tw.
            lang = (LocalizationManager.Language)System.Enum.Parse(typeof(LocalizationManager.Language), (language as ConfigurableString).GetValue());
        }
        catch
        {   // Fallback to traditional Chinese.             
        }

        // Only the language is applied here; the six flags stay in their configurables.
        LocalizationManager.SetLanguage(lang);
        LocalizationManager.Refresh();
    }

    /// <summary>
    /// Writes defaults through the selectors with the flag pair opposite to refresh, as the audio
    /// panel does. Both level rules get 0, player names, vibration and AI replacement get 1, and
    /// all-level random choice gets 0.
    /// </summary>
    private void handleOnSetDefault()
    {
        // 語言
        m_LangaugeSelector.Set((int)Configuration.GetSystemLanguage(), false, true);

        // 關卡規則
        m_CollapseRuleSelector.Set(0, false, true);
        m_MasterSlaveRuleSelector.Set(0, false, true);

        // 遊戲內顯示玩家名稱
        m_ShowPlayerNameInGameSelector.Set(1, false, true);

        // 開啟搖杆震動
        m_EnableJoystickVibration.Set(1, false, true);

        // 開啟ai代打
        m_EnableReplaceAIInGame.Set(1, false, true);

        // 開啟全關卡隨機
        m_EnableRandomlyChooseAllLevelsInRoundMatch.Set(0, false, true);
    }

    #region ConfigurableData值改變Callback
    /// <summary>
    /// Stores the enum name, not the index: index 1 becomes the name of the enum member with value
    /// 1, which apply parses back with Enum.Parse.
    /// </summary>
    private void setLanguage(int Index)
    {
        (m_State.Configurables.GetConfigurable("Game", "Language") as ConfigurableString).SetValue(((LocalizationManager.Language)Index).ToString());
    }

    /// <summary>
    /// Only index 1 counts as true; index 0 or any other value stores false.
    /// </summary>
    private void setCollapseGridRule(int value)
    {
        (m_State.Configurables.GetConfigurable("Game", "LevelRule-Collapse") as ConfigurableBoolean).SetValue(value == 1);
    }

    private void setMasterSlaveGridRule(int value)
    {
        (m_State.Configurables.GetConfigurable("Game", "LevelRule-MultiMasterSlave") as ConfigurableBoolean).SetValue(value == 1);
    }

    private void setShowPlayerNameInGame(int value)
    {
        (m_State.Configurables.GetConfigurable("Game", "ShowPlayerNameInGame") as ConfigurableBoolean).SetValue(value == 1);
    }

    private void setJoystickVibration(int value)
    {
        (m_State.Configurables.GetConfigurable("Game", "EnableJoystickVibration") as ConfigurableBoolean).SetValue(value == 1);
    }

    private void setEnableAiReplacementInGame(int value)
    {
        (m_State.Configurables.GetConfigurable("Game", "EnableAiReplacementInGame") as ConfigurableBoolean).SetValue(value == 1);
    }

    private void setRandomlyChooseAllLevelsInRoundMatch(int value)
    {
        (m_State.Configurables.GetConfigurable("Game", "RandomlyChooseAllLevelsInRoundMatch") as ConfigurableBoolean).SetValue(value == 1);
    }
    #endregion
}
