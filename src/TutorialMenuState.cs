/*
 * Tutorial level-select menu state. Each time it is entered it reloads the localized explanation
 * texts, rebuilds the hover and select triggers and click listeners of the three level buttons,
 * and unlocks buttons according to PlayerProgress.TutorialLevel. Hovering or selecting a level
 * button shows that level's explanation, or a locked hint, with a horizontal-scale tween. Clicking
 * an unlocked level sets up a tutorial match with that level's index, starts the match, and loads
 * the Tutorial scene. The return button is wired once in Awake and goes back to the parent menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TutorialMenuState : TitleMenuState
{
    [Header("Helper")]
    [SerializeField]
    PlayLocalMatchHelper m_PlayMatchHelper;

    [Header("UI Reference")]
    [SerializeField]
    Button m_BasicLevelButton;
    [SerializeField]
    Button m_GridLevelButton;
    [SerializeField]
    Button m_PowerupLevelButton;
    [SerializeField]
    Button m_ReturnButton;

    [Space]
    [SerializeField]
    CanvasGroup m_BasicLevelButtonGroup;
    [SerializeField]
    CanvasGroup m_GridLevelButtonGroup;
    [SerializeField]
    CanvasGroup m_PowerupLevelButtonGroup;

    [Space]
    [SerializeField]
    Canvas m_BasicLevelTag;
    [SerializeField]
    Canvas m_GridLevelTag;
    [SerializeField]
    Canvas m_PowerupLevelTag;

    [Space]
    [SerializeField]
    Canvas m_BasicLevelLock;
    [SerializeField]
    Canvas m_GridLevelLock;
    [SerializeField]
    Canvas m_PowerupLevelLock;

    [Space]
    [SerializeField]
    Text m_ExplainText;
    /// <summary>
    /// Holds the running explanation tween; its terminate callback clears it, so non-null means a
    /// tween is in progress.
    /// </summary>
    TweenManager.Tweener m_ShowExplainTextTwner;
    string m_LockedHintText;
    string m_BasicLevelText;
    string m_GridLevelText;
    string m_PowerupLevelText;

    void Awake()
    {
        // Wired once here because Awake runs once; the level buttons are rewired on every entry
        // instead.
        m_ReturnButton.onClick.AddListener(returnToParentMenu);
        var selectButtonEntry = new EventTrigger.Entry();
        selectButtonEntry.eventID = EventTriggerType.PointerEnter;
        selectButtonEntry.callback.AddListener(delegate { OnButtonHovered(); });
        var deselectButtonEntry = new EventTrigger.Entry();
        deselectButtonEntry.eventID = EventTriggerType.Select;
        // Pointer enter and Select both play the hover feedback, so mouse and keyboard or gamepad
        // navigation behave alike.
        deselectButtonEntry.callback.AddListener(delegate { OnButtonHovered(); });
        var trigger = m_ReturnButton.gameObject.GetOrAddComponent<EventTrigger>();
        trigger.triggers.Add(selectButtonEntry);
        trigger.triggers.Add(deselectButtonEntry);
    }

    protected override void onEnter(TitleStateMachine fsm, TitleState prevState)
    {
        base.onEnter(fsm, prevState);

        // Fetched on each entry rather than once in Awake.
        m_LockedHintText = LocalizationManager.GetText("UnlockTutorialHintText");
        m_BasicLevelText = LocalizationManager.GetText("BasicTutorialExplain");
        m_GridLevelText = LocalizationManager.GetText("GridTutorialExplain");
        m_PowerupLevelText = LocalizationManager.GetText("PowerupTutorialExplain");

        // Clears the runtime listeners from the last entry so a click does not fire twice after
        // re-entering the menu.
        m_BasicLevelButton.onClick.RemoveAllListeners();
        m_GridLevelButton.onClick.RemoveAllListeners();
        m_PowerupLevelButton.onClick.RemoveAllListeners();

        var levelSelectEntry = new EventTrigger.Entry();
        levelSelectEntry.eventID = EventTriggerType.PointerEnter;
        // Each button's delegates pass a fixed level index (0, 1 or 2) to showExplainText.
        levelSelectEntry.callback.AddListener(delegate { OnButtonHovered(); showExplainText(0); });
        var levelDeselectEntry = new EventTrigger.Entry();
        levelDeselectEntry.eventID = EventTriggerType.Select;
        levelDeselectEntry.callback.AddListener(delegate { OnButtonHovered(); showExplainText(0); });
        var trigger1 = m_BasicLevelButton.gameObject.GetOrAddComponent<EventTrigger>();
        // Cleared before adding so repeated entries do not stack trigger entries on the same
        // button.
        trigger1.triggers.Clear();
        trigger1.triggers.Add(levelSelectEntry);
        trigger1.triggers.Add(levelDeselectEntry);

        levelSelectEntry = new EventTrigger.Entry();
        levelSelectEntry.eventID = EventTriggerType.PointerEnter;
        levelSelectEntry.callback.AddListener(delegate { OnButtonHovered(); showExplainText(1); });
        levelDeselectEntry = new EventTrigger.Entry();
        levelDeselectEntry.eventID = EventTriggerType.Select;
        levelDeselectEntry.callback.AddListener(delegate { OnButtonHovered(); showExplainText(1); });
        var trigger2 = m_GridLevelButton.gameObject.GetOrAddComponent<EventTrigger>();
        trigger2.triggers.Clear();
        trigger2.triggers.Add(levelSelectEntry);
        trigger2.triggers.Add(levelDeselectEntry);

        levelSelectEntry = new EventTrigger.Entry();
        levelSelectEntry.eventID = EventTriggerType.PointerEnter;
        levelSelectEntry.callback.AddListener(delegate { OnButtonHovered(); showExplainText(2); });
        levelDeselectEntry = new EventTrigger.Entry();
        levelDeselectEntry.eventID = EventTriggerType.Select;
        levelDeselectEntry.callback.AddListener(delegate { OnButtonHovered(); showExplainText(2); });
        var trigger3 = m_PowerupLevelButton.gameObject.GetOrAddComponent<EventTrigger>();
        trigger3.triggers.Clear();
        trigger3.triggers.Add(levelSelectEntry);
        trigger3.triggers.Add(levelDeselectEntry);

        // TutorialLevel -1 unlocks only basic, 0 adds grid, and 1 or 2 unlock all three. The tag
        // marks the newest unlocked button and is hidden at 2. Locked buttons get alpha 0.3 and no
        // click listener, so clicking them does nothing. Any other value leaves alphas, locks and
        // tags as they were, with no click listeners.
        switch (PlayerPersistentData.PlayerProgress.Instance.TutorialLevel)
        {
            case -1:
                m_BasicLevelButton.onClick.AddListener(() => { gotoBasicTutorial(); });
                m_BasicLevelButtonGroup.alpha = 1f;
                m_GridLevelButtonGroup.alpha = 0.3f;
                m_PowerupLevelButtonGroup.alpha = 0.3f;

                m_BasicLevelLock.enabled = false;
                m_GridLevelLock.enabled = true;
                m_PowerupLevelLock.enabled = true;

                m_BasicLevelTag.enabled = true;
                m_GridLevelTag.enabled = false;
                m_PowerupLevelTag.enabled = false;
                break;
            case 0:
                m_BasicLevelButton.onClick.AddListener(() => { gotoBasicTutorial(); });
                m_GridLevelButton.onClick.AddListener(() => { gotoGridTutorial(); });
                m_BasicLevelButtonGroup.alpha = 1f;
                m_GridLevelButtonGroup.alpha = 1f;
                m_PowerupLevelButtonGroup.alpha = 0.3f;

                m_BasicLevelLock.enabled = false;
                m_GridLevelLock.enabled = false;
                m_PowerupLevelLock.enabled = true;

                m_BasicLevelTag.enabled = false;
                m_GridLevelTag.enabled = true;
                m_PowerupLevelTag.enabled = false;
                break;
            case 1:
                m_BasicLevelButton.onClick.AddListener(() => { gotoBasicTutorial(); });
                m_GridLevelButton.onClick.AddListener(() => { gotoGridTutorial(); });
                m_PowerupLevelButton.onClick.AddListener(() => { gotoPowerupTutorial(); });
                m_BasicLevelButtonGroup.alpha = 1f;
                m_GridLevelButtonGroup.alpha = 1f;
                m_PowerupLevelButtonGroup.alpha = 1f;

                m_BasicLevelLock.enabled = false;
                m_GridLevelLock.enabled = false;
                m_PowerupLevelLock.enabled = false;

                m_BasicLevelTag.enabled = false;
                m_GridLevelTag.enabled = false;
                m_PowerupLevelTag.enabled = true;
                break;
            case 2:
                m_BasicLevelButton.onClick.AddListener(() => { gotoBasicTutorial(); });
                m_GridLevelButton.onClick.AddListener(() => { gotoGridTutorial(); });
                m_PowerupLevelButton.onClick.AddListener(() => { gotoPowerupTutorial(); });
                m_BasicLevelButtonGroup.alpha = 1f;
                m_GridLevelButtonGroup.alpha = 1f;
                m_PowerupLevelButtonGroup.alpha = 1f;

                m_BasicLevelLock.enabled = false;
                m_GridLevelLock.enabled = false;
                m_PowerupLevelLock.enabled = false;

                m_BasicLevelTag.enabled = false;
                m_GridLevelTag.enabled = false;
                m_PowerupLevelTag.enabled = false;
                break;
            default:
                break;
        }
    }

    void gotoBasicTutorial()
    {
        AudioManager.Play2dSound("ShowPanel");
        // The index passed to the helper matches the level order used in the switch: 0 basic, 1
        // grid, 2 powerup.
        m_PlayMatchHelper.PlayTutorialMatch(0);
        MatchManager.Instance.StartMatch();
        // Music stops only when LoadSceneWithID returns true.
        if(SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Tutorial))
            AudioManager.StopMusic();
    }

    void gotoGridTutorial()
    {
        AudioManager.Play2dSound("ShowPanel");
        m_PlayMatchHelper.PlayTutorialMatch(1);
        MatchManager.Instance.StartMatch();
        if(SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Tutorial))
            AudioManager.StopMusic();
    }

    void gotoPowerupTutorial()
    {
        AudioManager.Play2dSound("ShowPanel");
        m_PlayMatchHelper.PlayTutorialMatch(2);
        MatchManager.Instance.StartMatch();
        if(SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Tutorial))
            AudioManager.StopMusic();
    }

    void showExplainText(int level)
    {
        // Level n is unlocked when TutorialLevel >= n - 1, matching the switch in onEnter. For
        // example, TutorialLevel -1 unlocks level 0 (-1 >= -1) but not level 1 (-1 < 0).
        if (PlayerPersistentData.PlayerProgress.Instance.TutorialLevel >= level - 1)
        {
            switch (level)
            {
                case 0:
                    m_ExplainText.text = m_BasicLevelText;
                    break;
                case 1:
                    m_ExplainText.text = m_GridLevelText;
                    break;
                case 2:
                    m_ExplainText.text = m_PowerupLevelText;
                    break;
                default:
                    break;
            }
        }
        else
        {
            m_ExplainText.text = m_LockedHintText;
        }

        // Aborts the previous tween first so two tweens do not write the scale at once.
        if (m_ShowExplainTextTwner != null)
        {
            m_ShowExplainTextTwner.Abort();
            m_ShowExplainTextTwner = null;
        }
        m_ShowExplainTextTwner = TweenManager.Instance
                         .Tween(EasingFunction.Ease.EaseOutElastic,
                                duration: 1.25f,
                                onUpdate: (float progress) =>
                                {
                                    // The value passed in becomes the x scale, while y and z stay
                                    // 1, so the text stretches in horizontally.
                                    m_ExplainText.transform.localScale = new Vector3(progress, 1f, 1f);
                                },
                                onFinish: null);

        // Clears the field when the tween ends, so the next call skips the abort.
        m_ShowExplainTextTwner.OnTerminateCallback += () =>
        {
            m_ShowExplainTextTwner = null;
        };
    }
}
