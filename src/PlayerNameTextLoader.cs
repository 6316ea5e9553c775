/*
 * Shows a localized default name for one player slot in a UI Text, or that player's network name
 * while in a room. It reapplies the font, and optionally a language-specific font scale, each time
 * it loads.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PlayerNameTextLoader : MonoBehaviour {
    private const int defaultFontSize = 10;

    [Range(0, 3)]
    [SerializeField]
    private int m_Identity = 0;
    [SerializeField]
    private LocalizationManager.FontLevel m_FontLevel;
    [SerializeField]
    private bool m_UseLanguageSpecifiedFontScale = false;
    private Text m_Text = null;
    /// <summary>
    /// The size is cached in Awake so that scaling always starts from the authored size. With size
    /// 20 and scale 1.2, each Load sets 24 instead of compounding.
    /// </summary>
    private int m_OriginalFontSize = defaultFontSize;

    void Awake() {
        m_Text = GetComponent<Text>();
        m_OriginalFontSize = m_Text.fontSize;
    }

    void Start() {
        Load();
        if (NetworkMgr.Ins.InRoom) {
            // The subscription is made only if the object starts inside a room, so it refreshes as
            // players join or leave.
            NetworkMgr.Ins.OnPlayerInAndOutEvent += Load;
        }
    }

    /// <summary>
    /// Always unsubscribes, which is harmless when Start made no subscription.
    /// </summary>
    void OnDestroy() {
        NetworkMgr.Ins.OnPlayerInAndOutEvent -= Load;
    }

    public void Load() {
        LocalizationManager.FontData curFontData = LocalizationManager.GetFontData();
        m_Text.font = curFontData.fontList[(int)m_FontLevel];
        m_Text.text = LoadName(m_Identity);

        if (m_UseLanguageSpecifiedFontScale) {
            m_Text.fontSize = (int)(curFontData.fontScale * m_OriginalFontSize);
        }
    }

    public static string LoadName(int identity) {
        //default
        string displayName = LocalizationManager.GetText("LocalPlayerDefaultName" + (identity + 1));

        if (NetworkMgr.Ins.InRoom) {
            displayName = NetworkMgr.Ins.GetPlayerName(identity);
        }
        return displayName;
    }
}
