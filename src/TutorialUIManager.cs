/*
 * Singleton that builds and shows the tutorial's hint UI. In Awake it subscribes to
 * TutorialManager's events: each spawned player gets a pointer and a hidden hint label, and each
 * trigger grid gets a hidden hint label with localized text. TutorialManager then shows and hides
 * these through the static Attach and Detach methods. Those methods find player labels by spawn
 * index and grid labels by the number stored when the label was made. Grid text comes from the
 * per-level key list chosen by SetTextKeyList, which must be called before any grid labels are
 * added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Linq;

public class TutorialUIManager : MonoBehaviour {
    [Header("Reference")]
    [SerializeField]
    private PlayerManager m_PlayerManager;
    [SerializeField]
    private TutorialManager tutorialManager;

    [Header("UI Reference")]
    [SerializeField]
    private EventSystem m_EventSystem;

    [Header("In Game UI Prefab")]
    [SerializeField]
    private GameObject m_PlayerPointerPrefab;
    /// <summary>
    /// Filled in spawn order, and that position is the playerID the static methods use.
    /// </summary>
    private List<PlayerPointer> m_PlayerPointers;
    [SerializeField]
    private GameObject m_PlayerHintLabelPrefab;
    private List<PlayerHintLabel> m_PlayerHintLabels;
    [SerializeField]
    private GameObject m_GridHintLabelPrefab;

    private List<GridHintLabel> m_GridHintLabels;
    /// <summary>
    /// Pairs a grid label with the TriggerId it was made for. TutorialManager passes local grid
    /// groups to Attach and DetachGridLabel, so a label shows when its trigger id equals the group
    /// the player entered.
    /// </summary>
    class GridHintLabel
    {
        public int level;
        public PlayerHintLabel label;

        public GridHintLabel(int lvl, PlayerHintLabel label)
        {
            this.label = label;
            this.level = lvl;
        }
    }

    public static TutorialUIManager instance;

    /// <summary>
    /// A second instance destroys itself before subscribing, so only the first one receives events.
    /// The lists are created before subscribing because the handlers append to them.
    /// </summary>
    private void Awake()
    {
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        m_PlayerPointers = new List<PlayerPointer>();
        m_PlayerHintLabels = new List<PlayerHintLabel>();
        m_GridHintLabels = new List<GridHintLabel>();

        tutorialManager.OnTutorialEnter += onTutorialEnter;
        tutorialManager.OnPlayerSpawn += onPlayerSpawn;
        tutorialManager.OnAddGridHintLabel += onAddGridHintLabel;
    }

    /// <summary>
    /// Grid TriggerId values index the chosen list.
    /// </summary>
    public void SetTextKeyList(int aLevel)
    {
        m_TextKeyList = Level_TextKeyList[aLevel];
    }

    private void LateUpdate()
    {
        // Camera shake is advanced here every frame.
        ShakeCamera.Instance._LateUpdate(Time.deltaTime);
    }

    #region Event
    private void onTutorialEnter()
    {
    }

    private void onAddGridHintLabel(GridBase grid)
    {
        // Trigger ids past the end of the list are logged and get no label. For example, level 0
        // has 5 keys, so id 5 is rejected; if no list has been chosen, every id is rejected.
        if (grid.TriggerId >= m_TextKeyList.Count)
        {
            Debug.LogError("onAddGridHintLabel id:" + grid.TriggerId + " count:" + m_TextKeyList.Count);
            return;
        }

        GameObject obj = Instantiate(m_GridHintLabelPrefab, grid.transform);
        PlayerHintLabel label = obj.GetComponent<PlayerHintLabel>();
        var text = LocalizationManager.GetText(m_TextKeyList[grid.TriggerId], "");
        label.SetText(text);

        GridHintLabel gh = new GridHintLabel(grid.TriggerId, label);
        m_GridHintLabels.Add(gh);

        // Created inactive; AttachGridLabel activates and shows it.
        obj.SetActive(false);
    }

    private void onPlayerSpawn(PlayerController playerController)
    {
        PlayerPointer pp = Instantiate(m_PlayerPointerPrefab).
            GetComponent<PlayerPointer>();
        pp.Init(playerController);
        pp.ToggleName(true);
        // Identity 0 is named as the player; every other identity gets the AI bot name.
        if(playerController.Identity == 0)
            pp.SetName(LocalizationManager.GetText("player-name", ""));
        else
            pp.SetName(LocalizationManager.GetText("aibot-name", ""));

        m_PlayerPointers.Add(pp);

        GameObject obj = Instantiate(m_PlayerHintLabelPrefab, pp.transform);
        PlayerHintLabel l = obj.GetComponent<PlayerHintLabel>();
        m_PlayerHintLabels.Add(l);

        // Hidden until AttachPlayerLabel or its auto-hide variants activate it.
        obj.SetActive(false);
    }
    #endregion

    #region Static Function
    /// <summary>
    /// Returns null for an ID beyond the pointers spawned so far.
    /// </summary>
    public static PlayerPointer GetPlayerPointer(int playerID)
    {
        if(playerID >= instance.m_PlayerPointers.Count)
        {
            return null;
        }

        return instance.m_PlayerPointers[playerID];
    }

    /// <summary>
    /// There is no range check, so playerID must be below the number of spawned players.
    /// </summary>
    public static void AttachPlayerLabel(int playerID, string textkey)
    {
        setupPlayerLabel(playerID, textkey);
        instance.m_PlayerHintLabels[playerID].ShowLabel();
    }

    public static void AttachPlayerLabelWithAutoHide(int playerID, string textkey, float timeBeforeAutoHide)
    {
        setupPlayerLabel(playerID, textkey);
        instance.m_PlayerHintLabels[playerID].ShowLabelWithAutoHide(timeBeforeAutoHide);
    }

    public static void AttachPlayerLabelWithAutoHide(int playerID, string textkey)
    {
        setupPlayerLabel(playerID, textkey);
        instance.m_PlayerHintLabels[playerID].ShowLabelWithAutoHide();
    }

    /// <summary>
    /// Activates the label if needed and replaces its text with the localized key.
    /// </summary>
    private static void setupPlayerLabel(int playerID, string textkey)
    {
        if(instance.m_PlayerHintLabels[playerID].gameObject.activeSelf == false)
        {
            instance.m_PlayerHintLabels[playerID].gameObject.SetActive(true);
        }

        var text = LocalizationManager.GetText(textkey, "");
        instance.m_PlayerHintLabels[playerID].SetText(text);
    }

    /// <summary>
    /// Labels that were never attached are still inactive and are left alone.
    /// </summary>
    public static void DetachPlayerLabel(int playerID, float hideSpeed = 2f)
    {
        if(instance.m_PlayerHintLabels[playerID].gameObject.activeSelf == false)
        {
            return;
        }
            
        instance.m_PlayerHintLabels[playerID].HideLabel(hideSpeed);
    }

    /// <summary>
    /// Only the first label with this number is activated and shown; if none matches, nothing
    /// happens.
    /// </summary>
    public static void AttachGridLabel(int index)
    {
        for(int i = 0; i<instance.m_GridHintLabels.Count; i++)
        {
            if(instance.m_GridHintLabels[i].level == index)
            {
                if (instance.m_GridHintLabels[i].label.gameObject.activeSelf == false)
                {
                    instance.m_GridHintLabels[i].label.gameObject.SetActive(true);
                }

                instance.m_GridHintLabels[i].label.ShowLabel();

                return;
            }
        }
    }

    /// <summary>
    /// Same as the overload above, but also replaces the label's text.
    /// </summary>
    public static void AttachGridLabel(int index, string textkey)
    {
        for(int i = 0; i<instance.m_GridHintLabels.Count; i++)
        {
            if(instance.m_GridHintLabels[i].level == index)
            {
                if (instance.m_GridHintLabels[i].label.gameObject.activeSelf == false)
                {
                    instance.m_GridHintLabels[i].label.gameObject.SetActive(true);
                }

                var text = LocalizationManager.GetText(textkey, "");
                instance.m_GridHintLabels[i].label.SetText(text);
                instance.m_GridHintLabels[i].label.ShowLabel();

                return;
            }
        }
    }

    /// <summary>
    /// Hides the first matching label at speed 2, unless it is inactive.
    /// </summary>
    public static void DetachGridLabel(int index)
    {
        for(int i = 0; i<instance.m_GridHintLabels.Count; i++)
        {
            if(instance.m_GridHintLabels[i].level == index)
            {
                if (instance.m_GridHintLabels[i].label.gameObject.activeSelf == false)
                {
                    return;
                }

                instance.m_GridHintLabels[i].label.HideLabel(2f);

                return;
            }
        }
    }
    #endregion

    /// <summary>
    /// Serializable page data holding text, details and an image, grouped into PageGroup lists.
    /// </summary>
    [Serializable]
    public class PageGroup
    {
        public List<Page> pages;
    }

    [Serializable]
    public class Page
    {
        public string text;
        public string details;
        public Sprite image;
    }

    public void OnHover()
    {
        AudioManager.Play2dSound("VerticalSelect0");
    }

    public void OnChange()
    {
        AudioManager.Play2dSound("HorizontalSelect0");
    }

    /// <summary>
    /// Hint text keys for each level, indexed by TriggerId; the trailing numbers mark list
    /// positions.
    /// </summary>
    List<string>[] Level_TextKeyList = new List<string>[]
        {
            new List<string>()
            {
                "gridhint-move",            // 0
                "gridhint-stepon",          // 1
                "gridhint-own",
                "gridhint-kill",
                "gridhint-basicFinal"
            },
            new List<string>()
            {
                "gridhint-gridStart",       // 0
                "gridhint-spike",           // 1
                "gridhint-speed",           
                "gridhint-master",
                "gridhint-collapse",        // 4
                "gridhint-teleport1",
                "gridhint-teleport2",
                "gridhint-gridFinal",       
                "",                         // 8
                "",
                "",
                "",
                "",
                "",
                "",
            },
            new List<string>()
            {
                "gridhint-itemStart",
                "gridhint-itemSpeed",
                "gridhint-itemInvincible",
                "gridhint-itemSlow",
                "gridhint-itemConfuse",     
                "gridhint-itemBomb",
                "gridhint-itemFinal",
                ""
            }
        };

    /// <summary>
    /// Empty until SetTextKeyList replaces it.
    /// </summary>
    List<string> m_TextKeyList = new List<string>();
}
