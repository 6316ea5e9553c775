/*
 * Drives the custom-match setup screen of a pre-start state machine. It gathers a level choice (a
 * hand-made level or a generated one), objective, time, goal, environment toggles and
 * generated-grid weights into a CustomMatchLevelSetup, and on game start turns that setup into the
 * match's level. Awake wires selector events once, OnEnable and OnDisable add and remove the named
 * value handlers, and Start and OnEnter reset the level selection to index 0. Most value handlers
 * write into m_LevelSetup, play a sound and restart a scale tween on a label. In a network room
 * the host broadcasts selector focus and value changes by their index in FSelectorList.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomMatchSettingsState : PreStartState
{
    /// <summary>
    /// One tab-plus-page pair (hand-made level or generated level). Toggle is called directly on
    /// the serialized fields, so the tweener stored in m_Twner stays with that field between calls.
    /// </summary>
    [Serializable]
    private struct CustomMatchPage
    {
        public Canvas PageCanvas;
        public Image SelectorTabImage;
        public Animator SelectorTabAnimator;
        public RectTransform TabInformationTransform;
        public Selectable FirstSelectable;
        public Selector LastSelector;
        public SelectorCursor LastSelectorCursor;

        private bool m_IsOn;
        private TweenManager.Tweener m_Twner;

        /// <summary>
        /// Turning a page on aborts any running pop tween and starts a new one that scales the tab
        /// information from 1.1 back to 1. It also tints the tab, sets the animator's Selected flag
        /// and enables the page canvas. Turning it off only tints, clears Selected and disables the
        /// canvas, so any running tween is left to finish.
        /// </summary>
        public void Toggle(bool toggle)
        {
            m_IsOn = toggle;
            if (m_IsOn)
            {
                if (m_Twner != null)
                {
                    m_Twner.Abort();
                    m_Twner = null;
                }
                var targetTransform = TabInformationTransform;
                // LerpUnclamped goes from 1.1 times size at progress 0 to normal size at progress
                // 1. The transform is copied to a local because a lambda in a struct method cannot
                // capture this.
                m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 4f, (progress) =>
                {
                    targetTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.1f, Vector3.one, progress);
                });

                SelectorTabImage.color = new Color(1, 1, 1, 0.392157f);
                SelectorTabAnimator.SetBool("Selected", true);
                PageCanvas.enabled = true;
                return;
            }

            SelectorTabImage.color = new Color(0, 0, 0, 0.1176471f);
            SelectorTabAnimator.SetBool("Selected", false);
            PageCanvas.enabled = false;
        }

        /// <summary>
        /// Sets both animator flags. Deselecting clears only OnSelector, so the tab stays marked
        /// Selected while its page is shown.
        /// </summary>
        public void OnSelectTab()
        {
            SelectorTabAnimator.SetBool("Selected", true);
            SelectorTabAnimator.SetBool("OnSelector", true);
        }

        public void OnDeselectTab()
        {
            SelectorTabAnimator.SetBool("OnSelector", false);
        }
    }

    [Header("Page Reference")]
    [SerializeField]
    private CustomMatchPage m_CustomLevelPage;
    [SerializeField]
    private CustomMatchPage m_PCGLevelPage;

    [Header("UI Reference")]
    [Header("Selectors")]
    [SerializeField]
    private Selector m_CustomMatchPageFirstSelector;
    [SerializeField]
    private Selector m_CustomMatchPageSelector;
    [SerializeField]
    private Selector m_PlayerSettingsPageLastSeletor;
    [Space]
    [SerializeField]
    private SelectorCursorPair m_LevelSelector;
    [SerializeField]
    private SelectorCursorPair m_ObjectiveSelector;
    [SerializeField]
    private SelectorCursorPair m_TimeSelector;
    [SerializeField]
    private SelectorCursorPair m_GoalSelector;
    [Space]
    [SerializeField]
    private SelectorCursorPair m_PCGTimeSelector;
    [SerializeField]
    private SelectorCursorPair m_PCGSizeSelector;
    /// <summary>
    /// Matched by index with GridTypeManager.GridTable.Table, m_PCGGridTransforms and
    /// m_PCGGridTweeners. The table and the transform list must have at least as many entries as
    /// this list.
    /// </summary>
    [SerializeField]
    private List<SelectorCursorPair> m_PCGGridSettingsSelectors;
    [Space]
    [SerializeField]
    private SelectorCursorPair m_EnvironmentPanelLastSelector;
    [SerializeField]
    private Selector m_GameStartSelector;
    /// <summary>
    /// Not serialized. Awake takes it from the first mode panel, and it is the Up/Down link target
    /// between the level pages and the environment panels.
    /// </summary>
    private Selector m_EnvironmentPanelHeadSelector;

    [Header("Others")]
    [Space]
    [SerializeField]
    private Text m_LevelNameText;
    [Space]
    //custom level
    [SerializeField]
    private Canvas m_TimeCanvas;
    [SerializeField]
    private Canvas m_GoalCanvas;
    [Space]
    [SerializeField]
    private HintText m_LevelSelectionHint;
    [SerializeField]
    private Animator m_CustomMatchHintAnimator;
    [Space]
    [SerializeField]
    private Scroller m_EnvironmentScroller;
    [SerializeField]
    private List<ModePanel> m_ModePanels;

    [Header("RectTransforms")]
    [SerializeField]
    private RectTransform m_LevelNameTransform;
    [SerializeField]
    private RectTransform m_ObjectiveTextTransform;
    [SerializeField]
    private RectTransform m_TimeTransform;
    [SerializeField]
    private RectTransform m_GoalTransform;
    [SerializeField]
    private RectTransform m_CustomLevelPageLastTransform;
    [SerializeField]
    private RectTransform m_PCGPageLastTransform;
    [SerializeField]
    private RectTransform m_EnvironmentPageLastTransform;
    [SerializeField]
    private RectTransform m_PCGTimeTransfrom;
    [SerializeField]
    private RectTransform m_PCGSizeTransfrom;
    [SerializeField]
    private List<RectTransform> m_PCGGridTransforms;
    //pc platform tip
    [SerializeField]
    private GameObject m_PanTip;

    /// <summary>
    /// Each tweener field holds the running pop animation for one label. Its handler aborts it
    /// before starting a new one, so repeated changes restart the animation instead of stacking.
    /// </summary>
    private TweenManager.Tweener m_LevelNameTweener;
    private TweenManager.Tweener m_ObjectiveTextTweener;
    private TweenManager.Tweener m_TimeTweener;
    private TweenManager.Tweener m_GoalTweener;
    private TweenManager.Tweener m_CustomLevelPageLastTweener;
    private TweenManager.Tweener m_EnvironmentPageLastTweener;
    private TweenManager.Tweener m_PCGPageLastTweener;
    private TweenManager.Tweener m_PCGTimeTweener;
    private TweenManager.Tweener m_PCGSizeTweener;
    /// <summary>
    /// Gets one null slot per grid selector in Awake, so a grid listener can index it by that
    /// selector's position.
    /// </summary>
    private List<TweenManager.Tweener> m_PCGGridTweeners = new List<TweenManager.Tweener>();
    /// <summary>
    /// Selectors in top-to-bottom order, built once in Awake. A selector's position in this list is
    /// the number sent over the network and accepted by SetSelectorNo and SetSelectorValueChanged.
    /// </summary>
    private List<Selector> FSelectorList = new List<Selector>();

    /// <summary>
    /// The page selector's original Up target, kept before Awake may clear it in online matches.
    /// DoGoToPlayerSettingsState still selects it.
    /// </summary>
    private Selectable FCustomSelectOnUp;
    /// <summary>
    /// Index into m_StateMachine.EventSystems. OnEnter sets it to the room's host player number, or
    /// 0 when not in a room.
    /// </summary>
    private int FHostNo;

    private CustomMatchLevelSetup m_LevelSetup;

    /// <summary>
    /// Set in Awake, so it refers to whichever instance woke last.
    /// </summary>
    public static CustomMatchSettingsState Ins { get; private set; }
    /// <summary>
    /// Position in FSelectorList of the most recently selected listed selector. gameStart uses it
    /// to deselect that selector on clients.
    /// </summary>
    public int SelectorNo { get; private set; }

    /// <summary>
    /// Runs once per instance. The lambda subscriptions made here are never removed, unlike the
    /// named handlers that OnEnable and OnDisable pair up.
    /// </summary>
    private void Awake()
    {
        Ins = this;

        m_LevelSetup = new CustomMatchLevelSetup();

        m_EnvironmentPanelHeadSelector = m_ModePanels[0].Selector;

        // For each grid selector, the starting weight is taken from its current value. Two value
        // listeners are added: one stores the weight under the grid type's name, and one pops that
        // grid's label from 1.5 times size back to 1.
        for (var i = 0; i < m_PCGGridSettingsSelectors.Count; i++)
        {
            var type = GridTypeManager.GridTable.Table[i];
            var gridSelector = m_PCGGridSettingsSelectors[i];
            var gridName = type.Name;
            // Copied into a local so every closure keeps its own loop position. Capturing i
            // directly would give all of them the final value.
            var index = i;
            m_PCGGridTweeners.Add(null);


            m_LevelSetup.PCGGridProbs[gridName] = (int)gridSelector.Selector.value;
            gridSelector.Selector.OnSelectorSelected += () =>
            {
                AudioManager.Play2dSound("VerticalSelect0");
                gridSelector.CursorSelector.SetActive(true);
            };
            gridSelector.Selector.OnSelectorDeselected += () =>
            {
                gridSelector.CursorSelector.SetActive(false);
            };
            gridSelector.Selector.onValueChanged.AddListener((value) =>
            {
                onPCGGridSelectorValueChanged(gridName, value);
            });

            gridSelector.Selector.onValueChanged.AddListener((value) =>
            {
                var tweener = m_PCGGridTweeners[index];
                if (tweener != null)
                {
                    tweener.Abort();
                    tweener = null;
                }

                m_PCGGridTweeners[index] = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 5.5f, (progress) =>
                {
                    m_PCGGridTransforms[index].localScale = Vector3.LerpUnclamped(Vector3.one * 1.5f, Vector3.one, progress);
                }, null);
            });
        }

        // Both time selectors are bounded by the first and last entries of GameConstant.TimeTable.
        // The table is assumed to be ordered, so the first entry is the smallest.
        var maxTime = GameConstant.TimeTable[GameConstant.TimeTable.Count - 1];
        var minTime = GameConstant.TimeTable[0];

        m_TimeSelector.Selector.maxValue = maxTime;
        m_TimeSelector.Selector.minValue = minTime;

        m_PCGTimeSelector.Selector.maxValue = maxTime;
        m_PCGTimeSelector.Selector.minValue = minTime;

        // Clears the selectors' text lists, so their display no longer comes from preset strings.
        m_TimeSelector.Selector.selectTexts.Clear();
        m_PCGTimeSelector.Selector.selectTexts.Clear();

        // Panel i is tied to entry i of LevelSettings.GetEnvironmentTypeList(). Toggling a panel
        // flips that environment, and focusing a panel scrolls the environment scroller to i.
        for (int i = 0; i < m_ModePanels.Count; i++)
        {
            var index = i;
            var panel = m_ModePanels[i];
            var envList = LevelSettings.GetEnvironmentTypeList();
            panel.OnToggled += (toggle) =>
            {
                onToggleEnvironment(envList[index], toggle);
            };
            panel.Selector.OnSelectorSelected += () =>
            {
                onSelectModePanel(index);
            };
        }

        m_LevelSelector.Selector.OnSelectorSelected += () => m_LevelSelector.CursorSelector.SetActive(true);
        m_ObjectiveSelector.Selector.OnSelectorSelected += () => m_ObjectiveSelector.CursorSelector.SetActive(true);
        m_TimeSelector.Selector.OnSelectorSelected += () => m_TimeSelector.CursorSelector.SetActive(true);
        m_GoalSelector.Selector.OnSelectorSelected += () => m_GoalSelector.CursorSelector.SetActive(true);

        m_PCGTimeSelector.Selector.OnSelectorSelected += () =>
        {
            AudioManager.Play2dSound("VerticalSelect0");
            m_PCGTimeSelector.CursorSelector.SetActive(true);
        };
        m_PCGSizeSelector.Selector.OnSelectorSelected += () =>
        {
            AudioManager.Play2dSound("VerticalSelect0");
            m_PCGSizeSelector.CursorSelector.SetActive(true);
        };

        m_LevelSelector.Selector.OnSelectorDeselected += () => m_LevelSelector.CursorSelector.SetActive(false);
        m_ObjectiveSelector.Selector.OnSelectorDeselected += () => m_ObjectiveSelector.CursorSelector.SetActive(false);
        m_TimeSelector.Selector.OnSelectorDeselected += () => m_TimeSelector.CursorSelector.SetActive(false);
        m_GoalSelector.Selector.OnSelectorDeselected += () => m_GoalSelector.CursorSelector.SetActive(false);

        m_PCGTimeSelector.Selector.OnSelectorDeselected += () => m_PCGTimeSelector.CursorSelector.SetActive(false);
        m_PCGSizeSelector.Selector.OnSelectorDeselected += () => m_PCGSizeSelector.CursorSelector.SetActive(false);

        // Adds cursor show/hide handlers to the grid selectors. They already got the same handlers
        // in the first loop, so the cursor calls now run twice per event.
        foreach (var pair in m_PCGGridSettingsSelectors)
        {
            pair.Selector.OnSelectorSelected += () => pair.CursorSelector.SetActive(true);
            pair.Selector.OnSelectorDeselected += () => pair.CursorSelector.SetActive(false);
        }

        //UP Navigation, 對前幾頁最上層和本來的做Navigation Mixture, 不確定是否有用
        FCustomSelectOnUp = m_CustomMatchPageFirstSelector.navigation.selectOnUp;

        // In online matches the first selector loses its Up link, so pressing Up there no longer
        // leaves this page.
        if (MatchManager.Instance.IsOnlineMatch)
        {
            var nav = m_CustomMatchPageFirstSelector.navigation;
            nav.selectOnUp = null;
            m_CustomMatchPageFirstSelector.navigation = nav;
        }

        //FindSelcter From TL To BR
        FSelectorList.Clear();

        // Walks Down links from the first selector and stops at the start selector or a missing
        // link. Every selectable reached must be a Selector, because the explicit cast throws
        // otherwise. Example: first, level, objective, time, then start gives four entries
        // numbered 0 to 3.
        Selector selector = m_CustomMatchPageFirstSelector;
        int aSelectorNo = 0;
        while (selector != null)
        {
            if (selector == m_GameStartSelector) break; // End searching

            FSelectorList.Add(selector);
            aSelectorNo += 1;
            selector = (Selector)selector.FindSelectableOnDown();
        }

        // Appended after the walk, so its index is the walk's count. If the walk already reached
        // it, it appears twice.
        FSelectorList.Add(m_GoalSelector.Selector); // goalselector maybe not find

        for (int i = 0; i < FSelectorList.Count; i++)
        {
            selector = FSelectorList[i];
            int ano = i;
            // On the host, focus sends an action with code 1 and this index, and a value change
            // sends code 2 with the index and the new value. Non-hosts and offline play only
            // record SelectorNo.
            selector.OnSelectorSelected += () =>
            {
                SelectorNo = ano;
                if (NetworkMgr.Ins.InRoom)
                {
                    if (NetworkMgr.Ins.IsActorHost())
                    {
                        SendRevMessage.SendSelectAction(-1, 1, ano, 0);
                    }
                }
            };
            selector.onValueChanged.AddListener((value) =>
            {
                if (NetworkMgr.Ins.InRoom)
                {
                    if (NetworkMgr.Ins.IsActorHost())
                    {
                        SendRevMessage.SendSelectAction(-1, 2, ano, value);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Applies a received focus index locally. An index outside FSelectorList throws.
    /// </summary>
    public void SetSelectorNo(int aNo)
    {
        FSelectorList[aNo].Select();
    }

    /// <summary>
    /// Applies a received value by index. It assigns value directly, so it does not go through any
    /// helper that skips listeners.
    /// </summary>
    public void SetSelectorValueChanged(int aNo,float value)
    {
        FSelectorList[aNo].value = value;
    }

    /// <summary>
    /// Every subscription here has a matching removal in OnDisable. Both time selectors share
    /// onTimeSelectorValueChanged.
    /// </summary>
    private void OnEnable()
    {
        m_CustomMatchPageSelector.onValueChanged.AddListener(onPageSelectorValueChanged);

        m_LevelSelector.Selector.onValueChanged.AddListener(onLevelSelectorValueChanged);
        m_ObjectiveSelector.Selector.onValueChanged.AddListener(onObjectiveSelectorValueChanged);
        m_TimeSelector.Selector.onValueChanged.AddListener(onTimeSelectorValueChanged);
        m_GoalSelector.Selector.onValueChanged.AddListener(onGoalSelectorValueChanged);

        m_PCGTimeSelector.Selector.onValueChanged.AddListener(onTimeSelectorValueChanged);
        m_PCGSizeSelector.Selector.onValueChanged.AddListener(onPCGSizeSelectorValueChanged);


        m_CustomMatchPageFirstSelector.OnSelectorSelected += onSelectPageSelector;
        m_CustomMatchPageFirstSelector.OnSelectorDeselected += onDeselectPageSelector;

        m_CustomLevelPage.LastSelector.OnSelectorSelected += onSelectPageLastSelector;
        m_PCGLevelPage.LastSelector.OnSelectorSelected += onSelectPageLastSelector;

        m_CustomLevelPage.LastSelector.OnSelectorDeselected += onDeselectPageLastSelector;
        m_PCGLevelPage.LastSelector.OnSelectorDeselected += onDeselectPageLastSelector;

        m_EnvironmentPanelLastSelector.Selector.OnSelectorSelected += onSelectEnvironmentPanelLastSelector;
        m_EnvironmentPanelLastSelector.Selector.OnSelectorDeselected += onDeselectEnvironmentPanelLastSelector;

        m_GameStartSelector.OnSelectorSelected += onSelectGameStartSelector;
    }

    private void OnDisable()
    {
        m_CustomMatchPageSelector.onValueChanged.RemoveListener(onPageSelectorValueChanged);

        m_LevelSelector.Selector.onValueChanged.RemoveListener(onLevelSelectorValueChanged);
        m_ObjectiveSelector.Selector.onValueChanged.RemoveListener(onObjectiveSelectorValueChanged);
        m_TimeSelector.Selector.onValueChanged.RemoveListener(onTimeSelectorValueChanged);
        m_GoalSelector.Selector.onValueChanged.RemoveListener(onGoalSelectorValueChanged);

        m_PCGTimeSelector.Selector.onValueChanged.RemoveListener(onTimeSelectorValueChanged);
        m_PCGSizeSelector.Selector.onValueChanged.RemoveListener(onPCGSizeSelectorValueChanged);

        m_CustomMatchPageFirstSelector.OnSelectorSelected -= onSelectPageSelector;
        m_CustomMatchPageFirstSelector.OnSelectorDeselected -= onDeselectPageSelector;

        m_CustomLevelPage.LastSelector.OnSelectorSelected -= onSelectPageLastSelector;
        m_PCGLevelPage.LastSelector.OnSelectorSelected -= onSelectPageLastSelector;

        m_CustomLevelPage.LastSelector.OnSelectorDeselected -= onDeselectPageLastSelector;
        m_PCGLevelPage.LastSelector.OnSelectorDeselected -= onDeselectPageLastSelector;

        m_EnvironmentPanelLastSelector.Selector.OnSelectorSelected -= onSelectEnvironmentPanelLastSelector;
        m_EnvironmentPanelLastSelector.Selector.OnSelectorDeselected -= onDeselectEnvironmentPanelLastSelector;

        m_GameStartSelector.OnSelectorSelected -= onSelectGameStartSelector;
    }

    /// <summary>
    /// Only for non-round matches: it shows the hand-made page, hides the generated one and sets up
    /// the level selector range before the first OnEnter.
    /// </summary>
    private void Start()
    {
        if (!MatchManager.Instance.IsRoundMatch)
        {
            m_CustomLevelPage.Toggle(true);
            m_PCGLevelPage.Toggle(false);

            //two more selection for pre-village / village
            m_LevelSelector.Selector.minValue = -1f;
            // The range is one below 0 and one above the last index. Example: with 5 levels the
            // selector spans -1 to 5, but onLevelSelectorValueChanged accepts only 0 to 4 and
            // returns early at -1 or 5.
            m_LevelSelector.Selector.maxValue = LevelDataManager.FilteredLevelIds.Count;

            // Sets the value without callbacks, then applies level 0 directly so setup and UI
            // agree without playing the change animation.
            m_LevelSelector.Selector.SetValueWithoutCallback(0);
            setLevel(0);
            updateLevelUI(0);
        }
    }

    /// <summary>
    /// Runs on every entry. The level choice goes back to index 0 each time, and the page animation
    /// and back-link handler are added only when coming from PlayerSettingsState.
    /// </summary>
    public override void OnEnter(PreStartStateMachine fsm, PreStartState prevState)
    {
        base.OnEnter(fsm, prevState);
        FHostNo = NetworkMgr.Ins.InRoom ? NetworkMgr.Ins.GetHostPlayerNum() : 0;

		if (MatchManager.Instance.IsOnlineMatch && !NetworkMgr.Ins.IsActorHost())
		{
			//disable panning tip for network client
			m_PanTip.SetActive(false);
		}
		else
		{
			m_PanTip.SetActive(true);
		}

		if (!MatchManager.Instance.IsRoundMatch)
        {
            if (NetworkMgr.Ins.InRoom)
            {
                // Cleared first so it stays null when the host cannot be found or has no level
                // list.
                NetworkMgr.Ins.filteredLevelIds = null;

                int hostNumber = NetworkMgr.Ins.GetActorPlayerNum(NetworkMgr.Ins.ActorHostID);
                if (hostNumber != -1)
                {
                    List<int> temp = NetworkMgr.Ins.PlayerData[hostNumber].LevelIdxList;
                    if (temp != null)
                    {
                        // Host level indices are mapped through AllLevelIdsList and ordered by
                        // difficulty. OrderBy keeps the host's order among levels of equal
                        // difficulty, and the result is exposed read-only.
                        var sortedLevels = temp.OrderBy(l =>
                        {
                            var levelIdPair = LevelDataManager.AllLevelIdsList[l];
                            return LevelDataManager.AllLevels[levelIdPair.Key].Settings.Difficulty;
                        });
                        NetworkMgr.Ins.filteredLevelIds = sortedLevels.Select(l => LevelDataManager.AllLevelIdsList[l]).ToList().AsReadOnly();
                    }
                }
                // Here the upper bound is the count, not count minus 1, as in Start. The value
                // just past the last level is rejected by onLevelSelectorValueChanged.
                m_LevelSelector.Selector.maxValue = LevelDataManager.FilteredLevelIds.Count;
            }
            setLevel(0);
            updateLevelUI(0);
        }

        if (prevState is PlayerSettingsState)
        {
            AudioManager.Play2dSound("GameStart0");
            m_StateMachine.PagesAnimator.SetInteger("page", 2);
            // Subscribed only on entry from PlayerSettingsState and removed in OnExit only when
            // going back there, so selecting that selector returns to player settings.
            m_PlayerSettingsPageLastSeletor.OnSelectorSelected += onSelectPlayerSettingsPageLastSelector;
        }
    }

    public override void OnExit(PreStartState nextState)
    {
        if (nextState is PlayerSettingsState)
        {
            m_PlayerSettingsPageLastSeletor.OnSelectorSelected -= onSelectPlayerSettingsPageLastSelector;
        }
    }

    protected override void doAction(float timeStep)
    {
        // Enter next state
        DoChkMoveDirection(true, 0);
    }

    /// <summary>
    /// The cast follows LevelType's order, so 0 means CustomLevel and 1 means PCGLevel. Any other
    /// number also takes the generated-level branch. The setup's time is refreshed from the page
    /// now shown, and navigation is rewired so Down from the page selector and Up from the
    /// environment head point into that page.
    /// </summary>
    private void onPageSelectorValueChanged(float value)
    {
        AudioManager.Play2dSound("HorizontalSelect0");
        var type = (int)value;
        m_LevelSetup.LvlType = (CustomMatchLevelSetup.LevelType)type;

        if (m_LevelSetup.LvlType == CustomMatchLevelSetup.LevelType.CustomLevel)
        {
            // Uses the level selector's current value as an index without a range check.
            var index = (int)m_LevelSelector.Selector.value;
            m_LevelSetup.ReferenceLevel = LevelDataManager.GetLevelDetail(LevelDataManager.FilteredLevelIds[index].Key);
            // The hand-made level's time is the one its own page shows.
            m_LevelSetup.Time = (int)m_TimeSelector.Selector.value;

            //Change Navigation
            (m_CustomMatchPageSelector).navigation = m_CustomMatchPageSelector.navigation.GetModifiedNavigation(NavigationDirection.Down, m_CustomLevelPage.FirstSelectable);
            (m_EnvironmentPanelHeadSelector).navigation = m_EnvironmentPanelHeadSelector.navigation.GetModifiedNavigation(NavigationDirection.Up, m_CustomLevelPage.LastSelector);
            m_CustomLevelPage.Toggle(true);
            m_PCGLevelPage.Toggle(false);
        }
        else
        {
            // The generated level's time and size are the ones its own selectors show.
            m_LevelSetup.Time = (int)m_PCGTimeSelector.Selector.value;
            m_LevelSetup.PCGSize = (int)m_PCGSizeSelector.Selector.value;

            //Change Navigation
            (m_CustomMatchPageSelector).navigation = m_CustomMatchPageSelector.navigation.GetModifiedNavigation(NavigationDirection.Down, m_PCGLevelPage.FirstSelectable);
            (m_EnvironmentPanelHeadSelector).navigation = m_EnvironmentPanelHeadSelector.navigation.GetModifiedNavigation(NavigationDirection.Up, m_PCGLevelPage.LastSelector);
            m_PCGLevelPage.Toggle(true);
            m_CustomLevelPage.Toggle(false);
        }
    }

    /// <summary>
    /// Validates the index, applies the level and refreshes the page, then pops the level name from
    /// 1.5 times size back to 1.
    /// </summary>
    private void onLevelSelectorValueChanged(float value)
    {
        var index = (int)value;
        if (LevelDataManager.FilteredLevelIds == null)
        {
            Debug.LogWarning("Filtered list is null");
        }
        if (index < 0 || index > LevelDataManager.FilteredLevelIds.Count - 1)
        {
            Debug.LogWarning("Illegal Level Index");
            return;
        }

        setLevel(index);
        updateLevelUI(index);

        if (m_LevelNameTweener != null)
        {
            m_LevelNameTweener.Abort();
            m_LevelNameTweener = null;
        }

        m_LevelNameTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 3.5f, (progress) =>
        {
            m_LevelNameTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.5f, Vector3.one, progress);
        });
    }

    /// <summary>
    /// Always updates ReferenceLevel. Only a legal level replaces LevelSettings, Time and Goal.
    /// LevelSettings must be replaced first, because the Time and Goal setters write into whatever
    /// LevelSettings currently is.
    /// </summary>
    private void setLevel(float value)
    {
        var index = (int)value;
        var reference = LevelDataManager.GetLevelDetail(LevelDataManager.FilteredLevelIds[index].Key);
        m_LevelSetup.ReferenceLevel = reference;
        if (reference.IsLegal)
        {
            m_LevelSetup.LevelSettings = new LevelSettings(reference.Settings);
            m_LevelSetup.Time = reference.Settings.TimeId;
            m_LevelSetup.Goal = reference.Settings.Goal;
        }
    }

    /// <summary>
    /// Refreshes the hand-made page for the level at this index. An illegal level cuts the Down
    /// link off the page's last selector, shows hint 1, clears the preview and camera targets and
    /// stops there. A legal level relinks Down to the environment panels and fills in objective,
    /// time, goal and environment toggles before building a preview.
    /// </summary>
    private void updateLevelUI(float value)
    {
        var index = (int)value;
        var levelIdPair = LevelDataManager.FilteredLevelIds[index];
        var reference = LevelDataManager.GetLevelDetail(levelIdPair.Key);
        AudioManager.Play2dSound("HorizontalSelect0");
        m_LevelNameText.text = reference.LevelName;
        // Keeps the selector in step when this is called from Start or OnEnter rather than from
        // the selector itself.
        m_LevelSelector.Selector.SetValueWithoutCallback(value);

        if (!reference.IsLegal)
        {
            //no objective, time and goal setting for invalid levels(pre-start/ village)
            m_CustomLevelPage.LastSelector.navigation = m_CustomLevelPage.LastSelector.navigation.GetModifiedNavigation(NavigationDirection.Down, null);
            m_LevelSelectionHint.ChangeText(1);

            m_StateMachine.ResetPreviewLevel();
            m_StateMachine.CameraAdapter.SetTargets(new List<GameObject>());
            return;
        }

        m_CustomLevelPage.LastSelector.navigation = m_CustomLevelPage.LastSelector.navigation.GetModifiedNavigation(NavigationDirection.Down, m_EnvironmentPanelHeadSelector);

        //Hint Text
        m_LevelSelectionHint.ChangeText(0);

        //Objective
        var objective = (int)reference.Settings.Objective;
        m_ObjectiveSelector.Selector.SetValueWithoutCallback(objective);
        setObjectiveUI((LevelSettings.GameObjective)objective);

        //Time
        m_TimeSelector.Selector.SetValueWithoutCallback(reference.Settings.TimeId);

        //Goal
        var goal = reference.Settings.Goal > 0 ? reference.Settings.Goal : reference.AvailableCount / 2;
        // The goal range is widened so it always contains the starting goal. Example: with
        // AvailableCount 10 and no preset goal, the goal is 10/2 = 5, the maximum is 30/4 = 7 and
        // the minimum is 10/4 = 2, giving 2 to 7. A preset goal of 9 would raise the maximum to 9.
        var goalRangeMax = (reference.AvailableCount * 3) / 4;
        goalRangeMax = (goal > goalRangeMax) ? goal : goalRangeMax;
        var goalRangeMin = (reference.AvailableCount) / 4;
        goalRangeMin = (goal < goalRangeMin) ? goal : goalRangeMin;
        // The named handler is detached while the range and value are set, so this update does not
        // play its sound or tween. Other onValueChanged listeners, such as the network one, still
        // fire, and Goal is written directly below.
        m_GoalSelector.Selector.onValueChanged.RemoveListener(onGoalSelectorValueChanged);
        m_GoalSelector.Selector.minValue = goalRangeMin;
        m_GoalSelector.Selector.maxValue = goalRangeMax;
        m_GoalSelector.Selector.SetValueWithCallback(goal);
        m_GoalSelector.Selector.onValueChanged.AddListener(onGoalSelectorValueChanged);
        m_LevelSetup.Goal = goal;

        //Environment
        var envList = reference.Settings.GetEnvironmentToggle();
        // Panel i takes entry i of the level's environment toggles, so that list must have at
        // least as many entries as there are panels.
        for (int i = 0; i < m_ModePanels.Count; i++)
        {
            m_ModePanels[i].Selector.SetValueWithoutCallback(envList[i] ? 1 : 0);
            m_ModePanels[i].ToggleToggleAnimator(envList[i]);
        }

        m_StateMachine.GenerateLevelPreview(reference);
    }

    private void onObjectiveSelectorValueChanged(float value)
    {
        var objective = (LevelSettings.GameObjective)((int)value);
        // Only Countdown and Goal are accepted. Any other value is ignored and m_LevelSetup is left
        // unchanged.
        if (objective != LevelSettings.GameObjective.Countdown && objective != LevelSettings.GameObjective.Goal)
        {
            return;
        }

        m_LevelSetup.Objective = objective;
        AudioManager.Play2dSound("HorizontalSelect0");
        setObjectiveUI(objective);

        if (m_ObjectiveTextTweener != null)
        {
            m_ObjectiveTextTweener.Abort();
            m_ObjectiveTextTweener = null;
        }
        m_ObjectiveTextTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 3.5f, (progress) =>
        {
            m_ObjectiveTextTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.5f, Vector3.one, progress);
        }, () =>
        {
            m_ObjectiveTextTweener = null;
        });

        // Resets all three value labels to normal size.
        m_TimeTransform.localScale = Vector3.one;
        m_GoalTransform.localScale = Vector3.one;
        m_PCGTimeTransfrom.localScale = Vector3.one;
    }

    private void setObjectiveUI(LevelSettings.GameObjective obj)
    {
        // Countdown shows the time setting and every other objective shows the goal setting. Navigation
        // is relinked so Up and Down skip the hidden canvas.
        if (obj == LevelSettings.GameObjective.Countdown)
        {
            m_TimeCanvas.enabled = true;
            m_GoalCanvas.enabled = false;

            (m_ObjectiveSelector.Selector).navigation = m_ObjectiveSelector.Selector.navigation.GetModifiedNavigation(NavigationDirection.Down, m_TimeSelector.Selector);
            m_CustomLevelPage.LastSelector.navigation = m_CustomLevelPage.LastSelector.navigation.GetModifiedNavigation(NavigationDirection.Up, m_TimeSelector.Selector);
        }
        else
        {
            m_GoalCanvas.enabled = true;
            m_TimeCanvas.enabled = false;

            (m_ObjectiveSelector.Selector).navigation = m_ObjectiveSelector.Selector.navigation.GetModifiedNavigation(NavigationDirection.Down, m_GoalSelector.Selector);
            (m_CustomLevelPage.LastSelector).navigation = m_CustomLevelPage.LastSelector.navigation.GetModifiedNavigation(NavigationDirection.Up, m_GoalSelector.Selector);
        }

    }

    /// <summary>
    /// Shared by the hand-made and generated time selectors. Both time labels are popped whichever
    /// one changed, the hand-made one for 3.5 and the generated one for 5.5. An aborted tween has
    /// its label reset to 1 first, and the completion callback clears the field.
    /// </summary>
    private void onTimeSelectorValueChanged(float value)
    {
        m_LevelSetup.Time = (int)value;
        AudioManager.Play2dSound("HorizontalSelect0");

        if (m_TimeTweener != null)
        {
            m_TimeTweener.Abort();
            m_TimeTweener = null;
            m_TimeTransform.localScale = Vector3.one;
        }
        m_TimeTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 3.5f, (progress) =>
        {
            m_TimeTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.5f, Vector3.one, progress);
        }, () =>
        {
            m_TimeTweener = null;
        });


        if (m_PCGTimeTweener != null)
        {
            m_PCGTimeTweener.Abort();
            m_PCGTimeTweener = null;
            m_PCGTimeTransfrom.localScale = Vector3.one;
        }
        m_PCGTimeTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 5.5f, (progress) =>
        {
            m_PCGTimeTransfrom.localScale = Vector3.LerpUnclamped(Vector3.one * 1.5f, Vector3.one, progress);
        }, () =>
        {
            m_PCGTimeTweener = null;
        });
    }
    /// <summary>
    /// Stores the goal, plays a sound and pops the goal label from 1.5 times size back to 1. An
    /// interrupted animation is aborted and its label reset to normal size first.
    /// </summary>
    private void onGoalSelectorValueChanged(float value)
    {
        m_LevelSetup.Goal = (int)value;
        AudioManager.Play2dSound("HorizontalSelect0");

        if (m_GoalTweener != null)
        {
            m_GoalTweener.Abort();
            m_GoalTweener = null;
            m_GoalTransform.localScale = Vector3.one;
        }
        m_GoalTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 3.5f, (progress) =>
        {
            m_GoalTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.5f, Vector3.one, progress);
        }, () =>
        {
            m_GoalTweener = null;
        });
    }

    /// <summary>
    /// Flips the environment in the setup's LevelSettings and copies the resulting flag set back
    /// through Environment. The same sound plays with 1.5 when switched on and 0.5 when switched
    /// off.
    /// </summary>
    private void onToggleEnvironment(LevelSettings.GameEnvironment env, bool toggle)
    {
        var settings = m_LevelSetup.LevelSettings;
        settings.ToggleEnvironment(env, toggle);
        m_LevelSetup.Environment = settings.Environment;

        if (toggle)
        {
            AudioManager.Play3dSoundAtCamera("Toggle", 1.5f, false);
        }
        else
        {
            AudioManager.Play3dSoundAtCamera("Toggle", 0.5f, false);
        }
    }

    /// <summary>
    /// Stores the generated level's size and restarts its label pop. The tween has no completion
    /// callback, so the field keeps the finished tweener until the next change.
    /// </summary>
    private void onPCGSizeSelectorValueChanged(float value)
    {
        AudioManager.Play2dSound("HorizontalSelect0");
        m_LevelSetup.PCGSize = (int)value;
        if (m_PCGSizeTweener != null)
        {
            m_PCGSizeTweener.Abort();
            m_PCGSizeTweener = null;
        }

        m_PCGSizeTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 5.5f, (progress) =>
        {
            m_PCGSizeTransfrom.localScale = Vector3.LerpUnclamped(Vector3.one * 1.5f, Vector3.one, progress);
        }, null);
    }

    /// <summary>
    /// Weights are stored under the grid type's name. gameStart hands this whole dictionary to
    /// MapGenerator when a generated level is chosen.
    /// </summary>
    private void onPCGGridSelectorValueChanged(string gridName, float value)
    {
        AudioManager.Play2dSound("HorizontalSelect0");
        m_LevelSetup.PCGGridProbs[gridName] = (int)value;
    }

    /// <summary>
    /// Focusing environment panel i scrolls the scroller to position i.
    /// </summary>
    private void onSelectModePanel(int index)
    {
        AudioManager.Play2dSound("VerticalSelect0");
        m_EnvironmentScroller.Scroll(index);
    }

    private void onSelectPlayerSettingsPageLastSelector()
    {
        m_StateMachine.TransitionToState(m_StateMachine.PlayerSettingsState);
    }
    
    /// <summary>
    /// Moves focus on the host's event system to the page selector's original Up target, which
    /// Awake kept even when it removed that link.
    /// </summary>
    public void DoGoToPlayerSettingsState()
    {
        m_StateMachine.EventSystems[FHostNo].SetSelectedGameObject(FCustomSelectOnUp.gameObject);
    }

    /// <summary>
    /// Highlights the tab of the page that is currently chosen. The hint animator is shown only
    /// outside online matches, but it is hidden on deselect in all cases.
    /// </summary>
    private void onSelectPageSelector()
    {
        if (m_LevelSetup.LvlType == CustomMatchLevelSetup.LevelType.CustomLevel)
        {
            m_CustomLevelPage.OnSelectTab();
        }
        else
        {
            m_PCGLevelPage.OnSelectTab();
        }

        if (!MatchManager.Instance.IsOnlineMatch)
        {
            m_CustomMatchHintAnimator.SetBool("active", true);
            m_CustomMatchHintAnimator.SetInteger("type", 1);
        }
    }

    private void onDeselectPageSelector()
    {
        if (m_LevelSetup.LvlType == CustomMatchLevelSetup.LevelType.CustomLevel)
        {
            m_CustomLevelPage.OnDeselectTab();
        }
        else
        {
            m_PCGLevelPage.OnDeselectTab();
        }

        m_CustomMatchHintAnimator.SetBool("active", false);
    }

    /// <summary>
    /// Both pages' last-selector cursors are switched together, since only the enabled page canvas
    /// is visible. Both last transforms pop from 1.1 times size back to 1.
    /// </summary>
    private void onSelectPageLastSelector()
    {
        AudioManager.Play2dSound("VerticalSelect0");
        m_CustomLevelPage.LastSelectorCursor.SetActive(true);
        m_CustomLevelPage.LastSelectorCursor.SetDone(true);
        m_PCGLevelPage.LastSelectorCursor.SetActive(true);
        m_PCGLevelPage.LastSelectorCursor.SetDone(true);

        if (m_CustomLevelPageLastTweener != null)
        {
            m_CustomLevelPageLastTweener.Abort();
            m_CustomLevelPageLastTweener = null;
        }

        m_CustomLevelPageLastTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 4f, (progress) =>
        {
            m_CustomLevelPageLastTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.1f, Vector3.one, progress);
            m_PCGPageLastTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.1f, Vector3.one, progress);
        });
    }

    private void onDeselectPageLastSelector()
    {
        m_CustomLevelPage.LastSelectorCursor.SetActive(false);
        m_CustomLevelPage.LastSelectorCursor.SetDone(false);
        m_PCGLevelPage.LastSelectorCursor.SetActive(false);
        m_PCGLevelPage.LastSelectorCursor.SetDone(false);
    }

    /// <summary>
    /// Pops the environment area's last element from 1.3 times size back to 1 and shows its cursor
    /// as active and done.
    /// </summary>
    private void onSelectEnvironmentPanelLastSelector()
    {
        AudioManager.Play2dSound("VerticalSelect0");
        if (m_EnvironmentPageLastTweener != null)
        {
            m_EnvironmentPageLastTweener.Abort();
            m_EnvironmentPageLastTweener = null;
        }

        m_EnvironmentPageLastTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 4f, (progress) =>
        {
            m_EnvironmentPageLastTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.3f, Vector3.one, progress);
        });

        m_EnvironmentPanelLastSelector.CursorSelector.SetActive(true);
        m_EnvironmentPanelLastSelector.CursorSelector.SetDone(true);
    }

    private void onDeselectEnvironmentPanelLastSelector()
    {
        m_EnvironmentPanelLastSelector.CursorSelector.SetActive(false);
        m_EnvironmentPanelLastSelector.CursorSelector.SetDone(false);
    }

    /// <summary>
    /// Turns off the current EventSystem before starting, so no further UI input is handled during
    /// the delayed scene load.
    /// </summary>
    private void onSelectGameStartSelector()
    {
        EventSystem.current.enabled = false;
        gameStart();
    }

    public void playSound2D(string sound)
    {
        AudioManager.Play2dSound(sound);
    }

    /// <summary>
    /// Builds the match level from m_LevelSetup and starts the match. It seeds Unity's random
    /// generator on the host, picks a generated or cloned hand-made level, applies the settings,
    /// sorts players and marks them in game, then loads the in-game scene after 0.3 seconds.
    /// </summary>
    public void gameStart()
    {
        if (NetworkMgr.Ins.InRoom)
        {
            if (NetworkMgr.Ins.IsActorHost())
            {
                // The host sets and sends the load-scene seed, then seeds UnityEngine.Random with
                // the same value. A client instead deselects the selector it last focused.
                NetworkMgr.Ins.SetAndSendRandomSeed_GameStartLoadScene(NetworkActionType.GameCustomStartLoadScene);

                UnityEngine.Random.InitState(NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
            }
            else
            {
                FSelectorList[SelectorNo].OnDeselect(null);
            }
        }

        AudioManager.Play2dSound("GameStart0");
        AudioManager.StopMusic(1f);
        

        if (m_LevelSetup.LvlType == CustomMatchLevelSetup.LevelType.PCGLevel)
        {
            MapGenerator.GridProbTable = m_LevelSetup.PCGGridProbs;
        }

        // A generated level is built from PCGSize, which runs after the grid weights have been
        // handed to MapGenerator. A hand-made level is cloned from ReferenceLevel.
        var lvl = (m_LevelSetup.LvlType == CustomMatchLevelSetup.LevelType.PCGLevel)
            ? LevelDataManager.GetProceduralLevel(m_LevelSetup.PCGSize)
            : Level.Factory.GetLevelCloneSynchronously(m_LevelSetup.ReferenceLevel);

        LevelInitializer.InitializeLevel(ref lvl);
        lvl.Settings.TimeId = m_LevelSetup.Time;
        lvl.Settings.Goal = m_LevelSetup.Goal;
        // After this line lvl.Settings is the setup's own LevelSettings object. It already holds
        // Time and Goal, because those setters write into it.
        lvl.Settings = m_LevelSetup.LevelSettings;

        //Save Level Data
        MatchManager.Instance.CurrentLevel = lvl;

        //Setup PlayerSettings
        MatchManager.Instance.PlayerSettings.Sort((x, y) =>
        {
            return x.Identity.CompareTo(y.Identity);
        });

        foreach (var settings in MatchManager.Instance.PlayerSettings)
        {
            settings.IsInGame = true;
        }

        MatchManager.Instance.StartMatch();

        if (NetworkMgr.Ins.InRoom)
        {
            //Android: Destroy the InstanteiateCharacter
            NetworkMgr.Ins.ClearSelectCharacter();
        }

        // Scene loading is delayed by 0.3 seconds through Invoke.
        this.Invoke(() =>
        {
            SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.InGame, 1.5f, null, false);
        }, 0.3f);
    }

    /// <summary>
    /// Holds the working choices of the screen. Each setter returns early when the value is
    /// unchanged and otherwise raises its event. Objective, Time, Goal and Environment read and
    /// write the current LevelSettings, so replacing LevelSettings changes them all at once without
    /// raising any event.
    /// </summary>
    [Serializable]
    private class CustomMatchLevelSetup
    {
        /// <summary>
        /// Every event starts with an empty handler, so invoking it needs no null check. Time and
        /// Goal both raise OnObjectiveValueChanged.
        /// </summary>
        public event Action<LevelType> OnLevelTypeChanged = (a) => { };
        public event Action<Level> OnReferenceLevelChanged = (a) => { };
        public event Action<LevelSettings.GameObjective> OnObjectiveTypeChanged = (a) => { };
        public event Action<int> OnObjectiveValueChanged = (a) => { };
        public event Action<LevelSettings.GameEnvironment> OnEnvironmentChanged = (a) => { };
        public event Action<int> OnPCGSizeChanged = (a) => { };

        public enum LevelType
        {
            CustomLevel,
            PCGLevel
        }

        private LevelType m_LevelType;
        private Level m_ReferenceLevel;
        private LevelSettings m_LevelSettings = new LevelSettings(true);
        private int m_PCGSize;
        /// <summary>
        /// Exposed only through a getter, and callers fill it in place. Keys are grid type names
        /// and values are integer weights.
        /// </summary>
        private Dictionary<string, int> m_PCGGridProbs = new Dictionary<string, int>();

        public LevelType LvlType
        {
            get { return m_LevelType; }
            set
            {
                if (m_LevelType == value)
                {
                    return;
                }
                m_LevelType = value;
                OnLevelTypeChanged(m_LevelType);
            }
        }
        public Level ReferenceLevel
        {
            get { return m_ReferenceLevel; }
            set
            {
                if (m_ReferenceLevel == value)
                {
                    return;
                }
                m_ReferenceLevel = value;
                OnReferenceLevelChanged(m_ReferenceLevel);
            }
        }
        public LevelSettings LevelSettings
        {
            get
            {
                return m_LevelSettings;
            }
            set
            {
                m_LevelSettings = value;
            }
        }

        public LevelSettings.GameObjective Objective
        {
            get { return LevelSettings.Objective; }
            set
            {
                if (LevelSettings.Objective == value)
                {
                    return;
                }
                LevelSettings.Objective = value;
                OnObjectiveTypeChanged(LevelSettings.Objective);
            }
        }
        public int Time
        {
            get { return LevelSettings.TimeId; }
            set
            {
                if (LevelSettings.TimeId == value)
                {
                    return;
                }
                LevelSettings.TimeId = value;
                OnObjectiveValueChanged(LevelSettings.TimeId);
            }

        }
        public int Goal
        {
            get { return LevelSettings.Goal; }
            set
            {
                if (LevelSettings.Goal == value)
                {
                    return;
                }
                LevelSettings.Goal = value;
                OnObjectiveValueChanged(LevelSettings.Goal);
            }
        }
        public LevelSettings.GameEnvironment Environment
        {
            get { return LevelSettings.Environment; }
            set
            {
                if (LevelSettings.Environment == value)
                {
                    return;
                }
                LevelSettings.Environment = value;
                OnEnvironmentChanged(LevelSettings.Environment);
            }
        }
        public int PCGSize
        {
            get { return m_PCGSize; }
            set
            {
                if (m_PCGSize == value)
                {
                    return;
                }
                m_PCGSize = value;
                OnPCGSizeChanged(m_PCGSize);
            }
        }

        public Dictionary<string, int> PCGGridProbs
        {
            get { return m_PCGGridProbs; }
        }
    }

    /// <summary>
    /// Links a selector to the cursor object that its select and deselect handlers show and hide.
    /// </summary>
    [Serializable]
    private struct SelectorCursorPair
    {
        public Selector Selector;
        public SelectorCursor CursorSelector;
    }
}
