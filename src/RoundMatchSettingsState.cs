/*
 * Runs the round-match level selection step of a pre-start state machine. On entry it builds one
 * card per filtered level plus a random card, once, and wires their events. It also decides whose
 * EventSystem may act and, online, starts a countdown. Selecting a card refreshes the preview and
 * the info panel. Confirming copies the card into the selected row with tweens and adds a round
 * level until RoundMatchLevelCount is reached. gameStart then either reports readiness to the
 * network or starts the match and loads the game scene.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 对战模式选关状态
/// 1. 生成可选关卡列表
/// 2. 玩家确认每个回合的关卡，选满后开始对战
/// </summary>
public class RoundMatchSettingsState : PreStartState
{
    /// <summary>
    /// 选关时间
    /// </summary>
    private const float MaxOnlineSelectTime = 30f;
    [Header("Prefab")]
    [SerializeField]
    private SelectLevelItem m_LevelItemPrefab;
    [SerializeField]
    private Selectable m_SelectedLevelItemPlaceholderPrefab;
    [Header("UI Reference")]
    [SerializeField]
    private Scroller m_LevelItemsScroller;
    [SerializeField]
    private Scroller m_SelectedLevelItemScroller;
    [SerializeField]
    private SelectLevelItem m_RandomLevelItem;
    [SerializeField]
    private HintText m_RoundMatchLevelHintText;
    [SerializeField]
    private Text m_RemainingLevelCountText;
    [SerializeField]
    private Text m_TimeCounterText;
    [SerializeField]
    private GameObject m_PanTip;//手柄按键提示
    [SerializeField]
    private GameObject m_OnlinePanTip;//联机按键提示

    [Space]
    [SerializeField]
    private List<Image> m_EnvironmentIcons;
    [SerializeField]
    private Text m_ObjectiveText;
    [SerializeField]
    private Image m_ObjectiveIcon;

    [Header("Resources")]
    [SerializeField]
    private Sprite m_CountdownModeSprtie;
    [SerializeField]
    private Sprite m_GoalModeSprtie;
    [SerializeField]
    private Sprite m_RandomModeSprite;

    /// <summary>
    /// This is the duration of the remaining-count pop. The timer counts down from it and doAction
    /// turns the elapsed fraction into a scale.
    /// </summary>
    private float m_RemainLevelTextAnimationTime = 5f / 6f;

    private TweenManager.Tweener m_PopCardTweener;

    private List<SelectLevelItem> m_LevelItems;

    private float m_RemainLevelTextAnimationTimer;

    private bool m_IsSelectLevelReady;

    private float m_SelectTime;

    private int m_HostNo;

    public ReadOnlyCollection<SelectLevelItem> LevelItems => m_LevelItems.AsReadOnly();

    private void Start() {

    }

    /// <summary>
    /// 实例化关卡Item
    /// </summary>
    private void InitSelectLevelItem() {
        // The null check means only the first round-match entry builds cards, and later entries
        // reuse them.
        if (MatchManager.Instance.IsRoundMatch && m_LevelItems == null) {

            GridTypeTable gridTable = GridTypeManager.GridTable;



            ReadOnlyCollection<KeyValuePair<System.Guid, string>> levelIds = LevelDataManager.FilteredLevelIds;

            m_LevelItemPrefab.gameObject.SetActive(true);
            m_LevelItems = new List<SelectLevelItem>();
            // itemId is each card's build position. The random card takes the next value, so with
            // three levels it gets 3.
            int itemId = 0;

            foreach (var kvp in levelIds) {

                SelectLevelItem levelItem = Instantiate(m_LevelItemPrefab, m_LevelItemsScroller.transform).GetComponent<SelectLevelItem>();

                var level = LevelDataManager.AllLevels[kvp.Key];

                // Only built-in levels still flagged new get a deselect handler, which clears that
                // flag once focus leaves the card.
                var hasUnnewEffect = level.IsBuiltIn && PlayerPersistentData.PlayerProgress.Instance.IsLevelNew(level.RawLevelName);

                if (!hasUnnewEffect) {
                    levelItem.Init(itemId, level.LevelName, kvp.Key, hasUnnewEffect);
                } else {
                    levelItem.Init(itemId, level.LevelName, kvp.Key, hasUnnewEffect);
                    levelItem.OnItemDeselected += () => onDeselectLevelItem(level.RawLevelName);
                }

                m_LevelItems.Add(levelItem);
                m_LevelItemsScroller.PushItem(levelItem);

                levelItem.OnItemSelected += () => {
                    onSelectLevelItem(levelItem);
                };

                levelItem.OnConfirm += () => {
                    onConfirmSelectedLevel(levelItem);
                };


                itemId++;
            }

            // The random card is the scene's own instance, not a prefab copy. It is pushed last,
            // after every level card.
            m_RandomLevelItem.Init(itemId, LocalizationManager.GetText("RandomCardName"), default(System.Guid), false);
            m_LevelItems.Add(m_RandomLevelItem);
            m_LevelItemsScroller.PushItem(m_RandomLevelItem);
            m_RandomLevelItem.OnItemSelected += () => {
                onSelectRandomLevelItem(m_RandomLevelItem);
            };
            m_RandomLevelItem.OnConfirm += () => {
                onConfirmSelectedLevel(m_RandomLevelItem);
            };

            m_LevelItemsScroller.CalculateItemPosition();
        }
    }
    /// <summary>
    /// stateMachine进入RoundSettingsState状态时应该做的事情
    /// 1. 判断是哪种stateMachine, 联机或本地
    // 2. 初始化选关卡的ItemList,并附加事件
    // 3. 都要初始化,但只有联机下初始化timeCounter
    // 4. Agent从0~3循环enter,但只有Agent0可以操作(其他人eventSystem取消interactable)
    /// </summary>
    public override void OnEnter(PreStartStateMachine fsm, PreStartState prevState) {
        base.OnEnter(fsm, prevState);
        // Reset on every entry so that the online countdown can run again; gameStart sets it.
        m_IsSelectLevelReady = false;
        if (MatchManager.Instance.IsOnlineMatch) {
            m_OnlinePanTip.SetActive(true);
            m_PanTip.SetActive(false);
        } else {
            m_OnlinePanTip.SetActive(false);
            m_PanTip.SetActive(true);
        }

        InitSelectLevelItem();

        // Online, the local player number picks the settings UI that drives selection, and only
        // then is the countdown armed. Offline, m_SelectTime stays 0, so doAction never counts
        // down.
        m_HostNo = 0; //联网下是自己，单机下是0
        if (NetworkMgr.Ins.InRoom) {
            m_HostNo = NetworkMgr.Ins.PlayerNum;
            m_SelectTime = MaxOnlineSelectTime;
            m_TimeCounterText.text = m_SelectTime.ToString();
        } else {
            m_SelectTime = 0f;
        }
        m_TimeCounterText.gameObject.SetActive(NetworkMgr.Ins.InRoom);

        // Focuses the first card for that player. The loop below leaves only that player's
        // EventSystem enabled.
        PlayerSettingsState.Ins.PlayerSettingsUIs[m_HostNo].EventSystem.SetSelectedGameObject(m_StateMachine.RoundMatchSettingsState.LevelItems[0].gameObject);// 默认选中第一个关卡
        foreach (var playerSettingsPanelUI in PlayerSettingsState.Ins.PlayerSettingsUIs) {
            int identity = playerSettingsPanelUI.Identity;
            var matchSettings = MatchManager.Instance.GetPlayerMatchSettings(identity);

            playerSettingsPanelUI.EventSystem.enabled = (identity == m_HostNo);
        }

        //当进入模式是按大Back键到：对战-》玩家选择-》对战
        if (prevState is PlayerSettingsState) {
            // 如果未进入房间且参数设置项里的【选关参数】设置为随机
            if (!NetworkMgr.Ins.InRoom 
                                    && Configuration.GetBool("Game", "RandomlyChooseAllLevelsInRoundMatch", false)) {
                // Fills every round with a random level, so gameStart sees a full list.
                for (int i = 0; i < MatchManager.Instance.RoundMatchLevelCount; ++i) {
                    MatchManager.Instance.AddRandomRoundMatchLevel();
                }

                gameStart();
            } else {
                AudioManager.Play2dSound("GameStart0");
                //进入此话说明大模式从-》玩家选择-》对战手都未操作，直接进入这里
                m_StateMachine.PagesAnimator.SetInteger("page", 2);
            }
        }
        // Only the room host draws a seed from the current ticks, truncated to int. It applies the
        // seed to UnityEngine.Random and sends it with SendRandomSeed.
        if (NetworkMgr.Ins.InRoom && NetworkMgr.Ins.IsActorHost()) {
            int seed = (int)System.DateTime.Now.Ticks;
            Random.InitState(seed);
            SendRevMessage.SendRandomSeed(-1, seed);
        }
    }

    public override void OnExit(PreStartState nextState) {

    }

    /// <summary>
    /// RoundMatchSettingsState主要做了以下事情
    /// 1. 检测方向键移动
    /// 2. 处理剩余关卡数字的动画
    /// 3. 联机下进行选关倒计时，时间到后随机补足剩余关卡并开始游戏
    /// </summary>
    protected override void doAction(float timeStep) {
        DoChkMoveDirection(true, 0);

        //处理【Remaining rounds: 3】字体的动画效果
        if (m_RemainLevelTextAnimationTimer > 0f) {
            m_RemainLevelTextAnimationTimer -= timeStep;
            // Clamping keeps progress at most 1 and stops the animation on the next frame.
            if (m_RemainLevelTextAnimationTimer < 0f) {
                m_RemainLevelTextAnimationTimer = 0f;
            }

            var progress = 1f - m_RemainLevelTextAnimationTimer / m_RemainLevelTextAnimationTime;
            var easeOutExpo = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutExpo).Invoke(0f, 1f, progress);
            m_RemainingLevelCountText.rectTransform.localScale =
                new Vector3(2f, 2f, 1f) * (1f - easeOutExpo) + Vector3.one * easeOutExpo;
        }

        if (NetworkMgr.Ins.InRoom) {
            if (!m_IsSelectLevelReady) {
                // Counts down only while time remains. The label is rounded, so 29.6 s shows 30.
                if (m_SelectTime > 0f) {
                    m_SelectTime -= timeStep;
                    if (m_SelectTime < 0f) {
                        m_SelectTime = 0f;
                    }
                    m_TimeCounterText.text = Mathf.Round(m_SelectTime).ToString();

                    if (m_SelectTime <= 0f) {
                        // On timeout the unconfirmed rounds are filled randomly; for example, 5
                        // rounds with 2 confirmed adds 3. gameStart then marks selection ready,
                        // which halts this block.
                        int needCount = MatchManager.Instance.RoundMatchLevelCount - m_SelectedLevelItemScroller.Items.Count;
                        for (int i = 0; i < needCount; ++i) {
                            MatchManager.Instance.AddRandomRoundMatchLevel();
                        }

                        gameStart();
                    }
                }
            }
        }
    }

    /// <summary>
    /// 选择了随机关卡道具
    /// </summary>
    /// <param name="levelItem"></param>
    private void onSelectRandomLevelItem(SelectLevelItem levelItem) {
        AudioManager.Play2dSound("HorizontalSelect0");
        m_LevelItemsScroller.Scroll(levelItem.ListOrder);
        // The random card has no level, so the camera targets and preview are cleared.
        m_StateMachine.CameraAdapter.SetTargets(new List<GameObject>() { });
        m_StateMachine.ResetPreviewLevel();
        setRandomLevelInformationUI();
    }

    /// <summary>
    /// 选择了关卡
    /// </summary>
    /// <param name="levelItem"></param>
    private void onSelectLevelItem(SelectLevelItem levelItem) {
        AudioManager.Play2dSound("HorizontalSelect0");
        m_LevelItemsScroller.Scroll(levelItem.ListOrder);

        Level level = LevelDataManager.GetLevelDetail(levelItem.LevelUniqueId);
        // An illegal level shows hint option 2, clears the preview and drops the card's
        // selectOnDown link, then shows the random-style panel.
        if (!level.IsLegal) {
            m_RoundMatchLevelHintText.ChangeText(2);
            m_StateMachine.CameraAdapter.SetTargets(new List<GameObject>() { });
            Navigation navigation = levelItem.navigation;
            navigation.selectOnDown = null;
            levelItem.navigation = navigation; //清除下面的关卡不能选
            m_StateMachine.ResetPreviewLevel();
            setRandomLevelInformationUI();
            return;
        }

        // Reflects confirms made so far; for example, 5 rounds with 2 confirmed shows 3.
        int remainingCount = MatchManager.Instance.RoundMatchLevelCount - m_SelectedLevelItemScroller.Items.Count;
        updateRemainLevels(remainingCount);

        //创建关卡Prefab实例
        m_StateMachine.GenerateLevelPreview(level);

        setLevelInformationUI(level);
    }

    /// <summary>
    /// 取消选择关卡时，将new 状态移除
    /// </summary>
    /// <param name="rawLevelName"></param>
    private void onDeselectLevelItem(string rawLevelName) {
        PlayerPersistentData.PlayerProgress.Instance.UnnewLevel(rawLevelName);
    }

    /// <summary>
    /// 在交互期选择确定了关卡
    ///     1.已选满match所需的关卡数时直接返回
    ///      else,  生成新的LevelItem在m_SelectedLevelItemScroller, 相同的关卡可以重复选择, 并加入MatchManager的回合关卡列表; 选满后开始游戏
    /// </summary>
    /// <param name="selected"></param>
    private void onConfirmSelectedLevel(SelectLevelItem selected) {
        int roundCount = MatchManager.Instance.RoundMatchLevelCount;
        // Once the row holds RoundMatchLevelCount entries, further confirms add nothing.
        if(m_SelectedLevelItemScroller.Items.Count == roundCount) {
            return;
        }
        AudioManager.Play2dSound("UIPop0");

        //this poping animation:
        //  placehold_item = add to scroller
        //  selected.scale = 1.2 to 1.0
        //  newItem.alpha = 0.0 to 1.0
        //  newItem.pos = placehold_item.pos
        selected.transform.SetAsLastSibling();
        // The placeholder reserves the next slot in the selected row. The card copy is parented to
        // it while keeping its world position, so it starts over the source card and tweens into
        // the slot.
        var placehold_item = Instantiate(m_SelectedLevelItemPlaceholderPrefab, m_SelectedLevelItemScroller.transform);
        // Read before the push, so the first confirmed card gets order 0.
        int nextOrder = m_SelectedLevelItemScroller.Items.Count;
        m_SelectedLevelItemScroller.PushItem(placehold_item);

        m_SelectedLevelItemScroller.Scroll(nextOrder);

        var newItem = Instantiate(selected, placehold_item.transform, true);
        newItem.ListOrder = nextOrder;
        newItem.Unfocus();
        var itemCanvasGroup = newItem.GetComponent<CanvasGroup>();
        itemCanvasGroup.alpha = 0f;
        var itemTransform = newItem.GetComponent<RectTransform>();
        var placeHolderTransform = placehold_item.GetComponent<RectTransform>();
        //item = newItem.pos(placehold_item)
        var initialPos = itemTransform.position;
        //selected.scale = 1.2 to 1.0
        if (m_PopCardTweener != null) {
            m_PopCardTweener.Abort();
            m_PopCardTweener = null;
        }

        m_PopCardTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic,
            3.5f,
            progress => {
                selected.transform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.2f, Vector3.one, progress);
            }, null);

        //newItem.alpha = 0.0 to 1.0
        TweenManager.Instance.Tween(EasingFunction.Ease.Linear,
            3f,
            progress => {
                itemCanvasGroup.alpha = progress;
                var easeInOutCubic = EasingFunction.EaseInOutCubic(0f, 1f, progress);
                // The copy tracks the placeholder's current position each frame. The completion
                // callback snaps it exactly into place.
                itemTransform.position = Vector2.LerpUnclamped(initialPos, placeHolderTransform.position, easeInOutCubic);
                var easeOutBackScaler = EasingFunction.EaseOutBackDouble(0f, 1f, progress);
                itemTransform.localScale = Vector2.one * easeOutBackScaler;
            }, () => {
                itemTransform.position = placeHolderTransform.position;
            });



        // Counted after the push, so this confirm is already included; for example, 3 rounds with
        // 2 earlier picks gives 0.
        int remainingCount = roundCount - m_SelectedLevelItemScroller.Items.Count;
        updateRemainLevels(remainingCount);

        if(selected.IsRandomLevelCard) {
            MatchManager.Instance.AddRandomRoundMatchLevel();
        }
        else {
            MatchManager.Instance.AddRoundMatchLevel(selected.LevelUniqueId);
        }

        // Restarts the remaining-count pop handled in doAction.
        m_RemainLevelTextAnimationTimer = m_RemainLevelTextAnimationTime;


        //确认已经选满了match所需的关卡总数
        if(remainingCount == 0) {
            foreach(var item in m_LevelItemsScroller.Items) {
                item.GetComponent<SelectLevelItem>().DisableOnConfirm();
            }

            exceptLeftAndRight(selected.navigation);
            m_RoundMatchLevelHintText.ChangeText(0);
            gameStart();
        }
    }

    private void exceptLeftAndRight(Navigation navigation) {
        navigation.GetModifiedNavigation(NavigationDirection.Right);
        navigation.GetModifiedNavigation(NavigationDirection.Left);
    }

    /// <summary>
    /// Icons match environment types by position, so m_EnvironmentIcons needs at least as many
    /// entries. Enabled environments show at full alpha and the rest at 0.2.
    /// </summary>
    private void setLevelInformationUI(Level level) {
        int i = 0;
        foreach(var type in LevelSettings.GetEnvironmentTypeList()) {
            var color = m_EnvironmentIcons[i].color;
            color.a = level.Settings.IsEnvironmentOn(type) ? 1f : 0.2f; 
            m_EnvironmentIcons[i++].color = color;
        }

        // Any other objective leaves the text and icon from the previous selection.
        if(level.Settings.Objective == LevelSettings.GameObjective.Countdown) {
            m_ObjectiveText.text = GameConstant.GetTimeDescription(level.Settings.TimeId);
            m_ObjectiveIcon.sprite = m_CountdownModeSprtie;
        }
        else if(level.Settings.Objective == LevelSettings.GameObjective.Goal) {
            m_ObjectiveText.text = level.Settings.Goal.ToString();
            m_ObjectiveIcon.sprite = m_GoalModeSprtie;
        }
    }

    /// <summary>
    /// Nothing is known about a random pick, so every icon is dimmed and the random sprite is
    /// shown.
    /// </summary>
    private void setRandomLevelInformationUI() {
        m_ObjectiveText.text = "???";

        int i = 0;
        foreach(var type in LevelSettings.GetEnvironmentTypeList()) {
            var color = m_EnvironmentIcons[i].color;
            color.a = 0.2f;
            m_EnvironmentIcons[i++].color = color;
        }

        m_ObjectiveIcon.sprite = m_RandomModeSprite;
    }

    private void updateRemainLevels(int remainingCount) {
        // Hint option 1 receives this key before it is shown, for example RemainHint#2. At zero,
        // option 0 is shown instead.
        string hint = "RemainHint#" + remainingCount;
        if(remainingCount == 0) {
            m_RoundMatchLevelHintText.ChangeText(0);
        }
        else {
            m_RoundMatchLevelHintText.SetText(hint, 1);
            m_RoundMatchLevelHintText.ChangeText(1);
        }

        m_RemainingLevelCountText.text = remainingCount.ToString();
    }
    
    /// <summary>
    /// 回合对战开始
    /// 联机下未收到网络通知时，先发送选关完成；否则开始比赛，延迟0.3秒后加载游戏场景
    /// </summary>
    public void gameStart(bool isNetSend = false) {

        //联机开始玩的时候也不给了
        PlayerSettingsState.Ins.PlayerSettingsUIs[m_HostNo].EventSystem.enabled = false;
        // Setting this stops the online countdown, and disabling the EventSystem blocks further
        // confirms.
        m_IsSelectLevelReady = true;
        m_TimeCounterText.gameObject.SetActive(false);

       
        // Online, a call without isNetSend only sends the chosen list and returns. The match
        // starts only on a call with isNetSend true.
        if (NetworkMgr.Ins.InRoom && !isNetSend) {
            
            NetworkMgr.Ins.DoSelectLevelReady(MatchManager.Instance.GetRoundMatch().RoundMatchLevelList);
            return;
        }

        AudioManager.Play2dSound("GameStart0");
        AudioManager.StopMusic(1f);

        // Players are ordered by Identity and marked in game before StartMatch.
        MatchManager.Instance.PlayerSettings.Sort((x, y) => x.Identity.CompareTo(y.Identity));
        foreach (var playerMatchSettings in MatchManager.Instance.PlayerSettings) {
            playerMatchSettings.IsInGame = true;
        }

        MatchManager.Instance.StartMatch();

        if (NetworkMgr.Ins.InRoom) {
            NetworkMgr.Ins.ClearSelectCharacter();
        }

        // The in-game scene load is scheduled 0.3 seconds later, after the start sound has played
        // and the music fade has begun.
        this.Invoke(
            () => {

                SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.InGame, 1.5f, null, false);
            },
            0.3f
        );
    }
}
