/*
 * Keeps a UI Text localized. On enable, when Key is set, and on LocalizationManager.Refresh, it
 * reloads the string, applies the current language's font for the chosen weight, and can rescale
 * the font size and set the line spacing per language. Scaling always starts from the values
 * captured in Awake, so repeated loads never compound.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Text))]
public class UITextLoc : MonoBehaviour
{
    [SerializeField]
    private string m_Key;

    [SerializeField]
    private LocalizationManager.FontLevel m_FontLevel;

    [SerializeField]
    private bool m_UseLanguageSpecifiedFontScale = false;
    [SerializeField]
    private bool m_UseCustomLanguageSpecifiedFontScale = false;
    [SerializeField]
    private bool m_UseCustomLanguageLineSpacing = false;
    /// <summary>
    /// Inspector form of the per-language scale and line-spacing maps that Awake builds.
    /// </summary>
    [SerializeField]
    private List<CustomLangSettings> m_CustomLanguageFontScales; //sorry don't know how to serialize Dictionary
    private Dictionary<LocalizationManager.Language, float> m_CustomLanguageFontScaleDic;
    private Dictionary<LocalizationManager.Language, float> m_CustomLanguageLineSpacingDic;

    private Text m_Text;
    private int m_OriginalFontSize;
    private float m_OriginalLineSpacing;

    public string Key
    {
        set
        {
            m_Key = value;
            Load();
        }
        get
        {
            return m_Key;
        }
    }

    private void Awake()
    {
        m_Text = GetComponent<Text>();
        // Captured once, so a size of 20 with scale 1.2 gives 24 on every load rather than growing
        // each time.
        m_OriginalFontSize = m_Text.fontSize;
        m_OriginalLineSpacing = m_Text.lineSpacing;
        //initialize dictionary (which cannnot be serialized)
        m_CustomLanguageFontScaleDic = new Dictionary<LocalizationManager.Language, float>();
        m_CustomLanguageLineSpacingDic = new Dictionary<LocalizationManager.Language, float>();
        // Each entry feeds both maps; a Language listed twice makes Add throw.
        foreach (var scaleSetting in m_CustomLanguageFontScales)
        {
            m_CustomLanguageFontScaleDic.Add(scaleSetting.Language, scaleSetting.Scale);
            m_CustomLanguageLineSpacingDic.Add(scaleSetting.Language, scaleSetting.LineSpacing);
        }
    }

    // Use this for initialization
    private void OnEnable()
    {
        Load();
    }

    public void Load()
    {

        //set text
        if (m_Key != null && m_Key != "")
        {
            // The current text serves as the default, so a missing key leaves the label unchanged.
            string refText = LocalizationManager.GetText(m_Key, m_Text.text, this);
            m_Text.text = refText;
        }

        //set fontsize & font
        LocalizationManager.FontData fontData = LocalizationManager.GetFontData();
        // The FontLevel value indexes fontList, so each language's list must hold a font at that
        // position.
        m_Text.font = fontData.fontList[(int)m_FontLevel];
        if (m_UseLanguageSpecifiedFontScale)
        {
            if (m_UseCustomLanguageSpecifiedFontScale && m_CustomLanguageFontScaleDic.ContainsKey(LocalizationManager.GetLanguage()))
            {
                // The cast truncates: scale 0.9 on size 15 gives 13.
                m_Text.fontSize = (int)(m_CustomLanguageFontScaleDic[LocalizationManager.GetLanguage()] * m_OriginalFontSize);
            }
            else
            {
                m_Text.fontSize = (int)(fontData.fontScale * m_OriginalFontSize);
            }

        }

        //set line spacing
        if (m_UseCustomLanguageLineSpacing)
        {
            if (m_CustomLanguageLineSpacingDic.ContainsKey(LocalizationManager.GetLanguage()))
            {
                m_Text.lineSpacing = m_CustomLanguageLineSpacingDic[LocalizationManager.GetLanguage()];
            }
            else
            {
                // Languages without an entry get the spacing captured in Awake.
                m_Text.lineSpacing = m_OriginalLineSpacing;
            }
        }
    }

    [System.Serializable]
    class CustomLangSettings
    {
        public LocalizationManager.Language Language;
        /// <summary>
        /// Scale multiplies the original font size, while LineSpacing is applied as given, not as a
        /// multiplier.
        /// </summary>
        public float Scale = 1.0f;
        public float LineSpacing = 1.0f;
    }
}
