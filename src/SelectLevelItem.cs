/*
 * Level card in a selection list that drives its Animator, a cursor and a new-level tag from UI
 * select, deselect and confirm events. Init fills the card, and OnSelect and OnDeselect switch its
 * look and raise events. Selecting the separate confirm object marks the card as confirmed and
 * puts selection back on the card. m_State lets the OnSelect that follows a confirm skip
 * OnItemSelected, and a select-back that cannot run yet is deferred to Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class SelectLevelItem : Selectable
{
    private enum ItemState
    {
        Select,
        Confirm,
    }

    /// <summary>
    /// Each event starts with an empty handler, so raising it never needs a null check.
    /// </summary>
    public event Action OnItemSelected = () => { };
    public event Action OnItemDeselected = () => { };
    public event Action OnConfirm = () => { };

    // Settings
    [Header("Settings")]
    public bool IsRandomLevelCard = true;
    /// <summary>
    /// The parity of ListOrder picks the card's style.
    /// </summary>
    public int ListOrder { get; set; }
    public Guid LevelUniqueId { get; private set; }

    // Animator
    private Animator m_Animator;

    // UI references
    [Header("UI Reference")]

    [SerializeField]
    private Text m_LevelNameText;

    [SerializeField]
    private Canvas m_NewLevelTagCanvas;
    [SerializeField]
    private CanvasGroup m_NewLevelTagCanvasGroup;
    [SerializeField]
    private Image m_NewLevelTagImg;
    [SerializeField]
    private Text m_NewLevelTagText;

    [SerializeField]
    private List<GameObject> m_EnvironmentIcons;

    [SerializeField]
    private Text m_ObjectiveText;
    [SerializeField]
    private Image m_ObjectiveIcon;

    [SerializeField]
    private EventTrigger m_ConfirmSelectableEventTrigger;

    [SerializeField]
    private GameObject m_Cursor;

    // Resources
    [Header("Resources")]
    [SerializeField]
    private Sprite m_CountdownModeSprite;
    [SerializeField]
    private Sprite m_GoalModeSprite;

    // Private behaviour paramters
    private string m_LevelName;
    /// <summary>
    /// Set when a select-back must wait for the event system to finish its current selection;
    /// m_SelectedEventSys is the system to use.
    /// </summary>
    private bool m_SelectBackIsDelayed;
    private EventSystem m_SelectedEventSys;
    private ItemState m_State;
    private TweenManager.Tweener m_NewLevelTagTwner;

    protected override void Awake()
    {
        base.Awake();

        m_Animator = GetComponent<Animator>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Create and add confirm menu event listener
        var entry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.Select
        };
        // Every enable adds one Select entry to the confirm trigger, and OnDisable clears the
        // whole trigger list, so entries do not pile up across enable cycles.
        entry.callback.AddListener(onConfirmSelected);
        m_ConfirmSelectableEventTrigger.triggers.Add(entry);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // This removes every entry on the trigger, including any that were not added here.
        m_ConfirmSelectableEventTrigger.triggers.Clear();
    }

    private void Update()
    {
        // If current event system is not already at playing animation, play back animation now
        if(m_SelectBackIsDelayed && !m_SelectedEventSys.alreadySelecting)
        {
            // Runs on the first frame the stored event system is no longer mid-selection.
            selectBack();
            m_SelectBackIsDelayed = false;
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        // OnItemSelected is raised only in the Select state: the reselection caused by a confirm
        // arrives in the Confirm state, skips the event, and then the state goes back to Select.
        m_Animator.SetBool("active", true);
        m_Animator.SetBool("enabled", true);

        // notify that the item was selected
        if (m_State == ItemState.Select)
            OnItemSelected();

        // reset state
        m_State = ItemState.Select;

        // Animate the new level tag
        if(m_NewLevelTagCanvas.enabled)
        {
            // The stored tag tween is aborted before a new one starts; the new tween scales the
            // tag image from 0.8 to 1 over one second.
            if (m_NewLevelTagTwner != null)
            {
                m_NewLevelTagTwner.Abort();
                m_NewLevelTagTwner = null;
            }

            m_NewLevelTagTwner = TweenManager.Instance.Tween(
                ease: EasingFunction.Ease.Linear,
                duration: 1.0f,
                onUpdate: (progress) =>
                {
                    // progress 0 - 1 value, scale based on EaseOutExpo function
                    m_NewLevelTagImg.transform.localScale = Vector3.one * EasingFunction.EaseOutExpo(0.8f, 1.0f, progress);
                },
                onFinish: () =>
                {
                    // Clearing the handle on finish keeps a later call from aborting a completed
                    // tween.
                    m_NewLevelTagTwner = null;
                });
        }

        // show cursor when selected
        m_Cursor.SetActive(true);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        m_Animator.SetBool("active", false);
        m_Animator.SetBool("enabled", false);

        // notify that the item was deselected
        OnItemDeselected();

        if (m_NewLevelTagCanvas.enabled)
        {
            // Animate the new level tag
            if (m_NewLevelTagTwner != null)
            {
                m_NewLevelTagTwner.Abort();
                m_NewLevelTagTwner = null;
            }

            // This fade-out tween is not stored, so a later OnSelect does not abort it; over three
            // seconds it takes alpha from 1 to 0 and grows the tag canvas from 1 to 1.3, then
            // disables the canvas.
            TweenManager.Instance.Tween(
                ease: EasingFunction.Ease.Linear,
                duration: 3.0f,
                onUpdate: (progress) =>
                {
                    // progress 0 - 1 value, fade out and scale based on EaseOutSine function
                    m_NewLevelTagCanvasGroup.alpha = (1.0f - progress);
                    m_NewLevelTagCanvas.transform.localScale = Vector3.one * EasingFunction.EaseOutSine(1.0f, 1.3f, progress);
                },
                onFinish: () =>
                {
                    m_NewLevelTagCanvas.enabled = false;
                });
        }

        // hide cursor when deselected
        m_Cursor.SetActive(false);
    }

    public void Init(int listOrder, string levelName, Guid levelId, bool isNewLevel)
    {
        // Init values
        ListOrder = listOrder;
        m_LevelName = levelName;
        LevelUniqueId = levelId;

        // New level checker
        if (isNewLevel)
        {
            // Alpha is set back to 1 because an earlier fade-out can leave it at 0.
            m_NewLevelTagCanvas.enabled = true;
            m_NewLevelTagCanvasGroup.alpha = 1.0f;
        }
        else
        {
            m_NewLevelTagCanvas.enabled = false;
        }

        // Initialize appearence
        setupAppearances();

        // Initialize appearance for levels
        if (!IsRandomLevelCard)
        {
            // Random-level cards skip the per-level name, icons and objective.
            setupLevelInformation();
        }
    }

    public void Unfocus()
    {
        setupAppearances();
    }

    public void DisableOnConfirm()
    {
        // Navigation is a struct, so it is copied, changed and assigned back; clearing
        // selectOnDown stops navigation downward from this card.
        Navigation nav = this.navigation;
        nav.selectOnDown = null;
        this.navigation = nav;

        m_Cursor.SetActive(false);
    }

    private void setupAppearances()
    {
        m_Cursor.SetActive(false);

        // Even list orders get style 2 and odd ones style 1; for example, ListOrder 3 has low bit
        // 1 and gets style 1.
        if ((ListOrder & 0x01) == 0)
            m_Animator.SetInteger("styletype", 2);
        else
            m_Animator.SetInteger("styletype", 1);

        m_Animator.SetBool("active", false);
        m_Animator.SetBool("enabled", false);
    }

    private void setupLevelInformation()
    {
        m_LevelNameText.text = m_LevelName;

        Level level = LevelDataManager.GetLevelDetail(LevelUniqueId);
        List<bool> envSettings = level.Settings.GetEnvironmentToggle();
        // The environment toggle list must have at least as many entries as there are icons; entry
        // i shows or hides icon i.
        for (int i = 0; i < m_EnvironmentIcons.Count; i++)
            m_EnvironmentIcons[i].SetActive(envSettings[i]);

        // Countdown levels show a time description and goal levels show the goal number; any other
        // objective leaves the text and icon as they were.
        if (level.Settings.Objective == LevelSettings.GameObjective.Countdown)
        {
            m_ObjectiveText.text = GameConstant.GetTimeDescription(level.Settings.TimeId);
            m_ObjectiveIcon.sprite = m_CountdownModeSprite;
        }
        else if (level.Settings.Objective == LevelSettings.GameObjective.Goal)
        {
            m_ObjectiveText.text = level.Settings.Goal.ToString();
            m_ObjectiveIcon.sprite = m_GoalModeSprite;
        }
    }

    private void onConfirmSelected(BaseEventData data)
    {
        // The state must be set before selectBack, because the OnSelect it triggers reads it to
        // skip OnItemSelected.
        m_State = ItemState.Confirm;

        // This is to fix animation glitch on select back that
        // seems to happens due to Ui navigation event loses focus
        // alreadySelecting is true when navigation event do not yet finish it's run
        if (!PlayerInputModule.current.GetEventSystem().alreadySelecting)
        {
            m_SelectedEventSys = PlayerInputModule.current.GetEventSystem();
            selectBack();
        }
        else
        {
            // delay selectBack if it still in alreadySelecting state
            m_SelectedEventSys = PlayerInputModule.current.GetEventSystem();
            m_SelectBackIsDelayed = true;
        }

        // Animate for selected state
        m_Animator.SetBool("active", true);
        m_Animator.SetBool("enabled", true);

        // Remove 'new level' tag
        m_NewLevelTagCanvas.enabled = false;

        OnConfirm();
    }

    private void selectBack()
    {
        // Selecting this card again triggers OnSelect through the event system.
        m_SelectedEventSys.SetSelectedGameObject(gameObject);
    }
}
