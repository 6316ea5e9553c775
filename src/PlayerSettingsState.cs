/*
 * Runs the pre-start lobby page, where up to four player slots join, get ready, and then either
 * count down into a round match or unlock the custom match settings page. Awake builds one
 * PlayerPreStartState per slot and pairs it by index with a panel in m_PlayerSettingsUIs. OnEnable
 * subscribes to MatchManager's join, leave, skin and color events and to each slot's ready events,
 * and all ready changes end in checkIfAllPlayersAreReady. That check then calls
 * roundMatchSetReady, which starts, restarts or stops a tweened countdown ticked by
 * roundMatchUpdate, or customMatchSetReady, which opens or closes downward navigation. In an
 * online room, input routing and the AI hotkeys depend on who is the room host.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class PlayerSettingsState : PreStartState
{
    #region PUBLIC

    /// <summary>
    /// Set in Awake, so it stays null until this component has awoken;
    /// PreStartState.DoChkMoveDirection reaches the panels through it.
    /// </summary>
    public static PlayerSettingsState Ins { get; private set; }

    public List<PlayerSettingsPanelUI> PlayerSettingsUIs => m_PlayerSettingsUIs;

    /// <summary>
    /// Wraps the list on every read, so callers see the slot states but cannot add or remove slots.
    /// </summary>
    public ReadOnlyCollection<PlayerPreStartState> PlayerStates => m_PlayerStates.AsReadOnly();

    public bool IsCountingDown
    {
        get { return m_IsCountingDown; }
        private set { m_IsCountingDown = value; }
    }

    #endregion

    [Header("UI Reference")]
    [SerializeField]
    private List<PlayerSettingsPanelUI> m_PlayerSettingsUIs;

    [Space]
    [SerializeField]
    private CanvasGroup m_CountDownCanvasGroup;

    [SerializeField]
    private RectTransform m_CountDownSet;

    [SerializeField]
    private Text m_CountDownText;

    [SerializeField]
    private HintText m_PlayerStatesHintText;
    [SerializeField] private Animator m_HintTextAnimator;

    [Space]
    [SerializeField]
    private Selectable m_PageTailSelectable;

    [SerializeField]
    private Selector m_CustomMatchPageHeadSelector;

    [SerializeField]
    private GameObject m_RemoveAI_Tip;

    [SerializeField]
    private GameObject m_AddAI_Tip;

    [SerializeField]
    private GameObject m_Invite_Tip;

    /// <summary>
    /// Entry i is the state for identity i. Awake creates exactly four and OnEnable indexes this
    /// list by panel position, so m_PlayerSettingsUIs must hold exactly four panels.
    /// </summary>
    private List<PlayerPreStartState> m_PlayerStates;

    /// <summary>
    /// Result of the previous readiness check; the round-match path compares the new result against
    /// it to tell a fresh all-ready from a repeated one.
    /// </summary>
    private bool m_IsAllReady;
    private bool m_IsCountingDown;
    private TweenManager.Tweener m_CounterSetTwner;
    private TweenManager.Tweener m_CountDownPanelMoveTwner;
    private TweenManager.Tweener m_CountDownPanelFadeTwner;

    /// <summary>
    /// The timer drains at 1.25 per unit of timeStep, so going from 3 to below 0 takes a little
    /// over 3 / 1.25 = 2.4 units.
    /// </summary>
    private float m_CountDownSpeed = 1.25f;
    private float m_CountDownTimer = 3f;
    private int m_CountDownTimerInt = 3;

    /// <summary>
    /// The countdown panel slides between these anchored positions, 650 units below its shown spot
    /// and back.
    /// </summary>
    private readonly Vector2 m_CountDownPanelHiddenPosition = new Vector2(0, -650);
    private readonly Vector2 m_CountDownPanelShownPosition = new Vector2(0, 0);

    private Vector2 m_CountDownPanelCurrPosition = new Vector2(0, -650);

    private void Awake()
    {
        Ins = this;

        m_PlayerStates = new List<PlayerPreStartState>();
        for (int i = 0; i < 4; ++i)
        {
            // Only slot 0 is flagged as host, and each slot's identity equals its index.
            PlayerPreStartState state = new PlayerPreStartState((i == 0), i);
            m_PlayerSettingsUIs[i].Init(state.IsHost, state.Identity);
            m_PlayerStates.Add(state);
        }

        // Marks players already in the match as occupied and makes AI players ready. This runs
        // before OnEnable wires the handlers, so these Ready calls reach only the empty default
        // delegates, and no panel update or readiness check fires yet.
        syncPrestartPlayerState();
        UpdateAllImgHost();
    }

    private void syncPrestartPlayerState()
    {
        foreach (PlayerPreStartState state in m_PlayerStates)
        {
            PlayerMatchSettings settings = MatchManager.Instance.GetPlayerMatchSettings(state.Identity);
            if (settings != null)
            {
                state.IsOccupied = true;
                if (settings.IsAI)
                {
                    state.Ready();
                }
            }
        }
    }

    private void OnEnable()
    {
        // All four handlers index the panels and states by settings.Identity, so identities must
        // be 0 to 3.
        MatchManager.Instance.OnPlayerJoinMatch += onPlayerJoinMatch;
        MatchManager.Instance.OnPlayerLeaveMatch += onPlayerLeaveMatch;
        MatchManager.Instance.OnPlayerChangeSkin += onPlayerChangeSkin;
        MatchManager.Instance.OnPlayerChangeColor += onPlayerChangeColor;

        int index = 0;
        foreach (PlayerSettingsPanelUI settingsUI in m_PlayerSettingsUIs)
        {
            PlayerPreStartState state = m_PlayerStates[index];

            state.OnReady += settingsUI.OnPlayerReady;
            // Delegates run in the order they were added, so on each Ready or NotReady the panel
            // updates before the readiness check runs.
            state.OnReady += checkIfAllPlayersAreReady;

            state.OnNotReady += settingsUI.OnPlayerNotReady;
            state.OnNotReady += checkIfAllPlayersAreReady;

            settingsUI.EnableSelectorCallback();

            index++;
        }
    }

    private void OnDisable()
    {
        // Removes exactly what OnEnable added, so enabling the component again does not double the
        // subscriptions.
        MatchManager.Instance.OnPlayerJoinMatch -= onPlayerJoinMatch;
        MatchManager.Instance.OnPlayerLeaveMatch -= onPlayerLeaveMatch;
        MatchManager.Instance.OnPlayerChangeSkin -= onPlayerChangeSkin;
        MatchManager.Instance.OnPlayerChangeColor -= onPlayerChangeColor;

        int index = 0;
        foreach (PlayerSettingsPanelUI settingsUI in m_PlayerSettingsUIs)
        {
            PlayerPreStartState state = m_PlayerStates[index];

            state.OnReady -= settingsUI.OnPlayerReady;
            state.OnReady -= checkIfAllPlayersAreReady;

            state.OnNotReady -= settingsUI.OnPlayerNotReady;
            state.OnNotReady -= checkIfAllPlayersAreReady;

            settingsUI.DisableSelectorCallback();

            index++;
        }
    }

    //callback after addplayer 
    private void onPlayerJoinMatch(PlayerMatchSettings settings)
    {
        m_PlayerSettingsUIs[settings.Identity].OnPlayerJoinMatch(settings);
        PlayerPreStartState state = m_PlayerStates[settings.Identity];
        state.IsOccupied = true;

        // AI players become ready at once, and a joining human is forced to not ready. Either call
        // reruns the readiness check through the slot events.
        if (settings.IsAI)
        {
            state.Ready();
        }
        else
        {
            state.NotReady();
        }

    }

    //callback after leaveplayer 
    private void onPlayerLeaveMatch(PlayerMatchSettings settings)
    {
        m_PlayerSettingsUIs[settings.Identity].OnPlayerLeaveMatch(settings);
        // Occupancy is cleared before NotReady, so the readiness check that NotReady triggers
        // already leaves this slot out.
        m_PlayerStates[settings.Identity].IsOccupied = false;
        m_PlayerStates[settings.Identity].NotReady();
    }

    private void onPlayerChangeSkin(PlayerMatchSettings settings)
    {
        m_PlayerSettingsUIs[settings.Identity].OnPlayerChangeSkin(settings);
    }

    private void onPlayerChangeColor(PlayerMatchSettings settings)
    {
        m_PlayerSettingsUIs[settings.Identity].OnPlayerChangeColor(settings);
    }

    /// <summary>
    /// Goes through the slot state, so the panel and the readiness check update through the events
    /// wired in OnEnable.
    /// </summary>
    public void SetPlayerReady(int identity)
    {
        m_PlayerStates[identity].Ready();
    }

    public void SetPlayerNotReady(int identity)
    {
        m_PlayerStates[identity].NotReady();
    }

    private void checkIfAllPlayersAreReady()
    {
        // Acts only while this page is the machine's current state. Ready changes made on other
        // pages leave the hint text, countdown and navigation alone.
        if (m_StateMachine.CurrState != this)
        {
            return;
        }

        bool isNowAllReady = true;
        // This is a lazy query; the Count call below enumerates it again.
        IEnumerable<PlayerPreStartState> occupiedPlayerStates = m_PlayerStates.Where((state) => state.IsOccupied == true);
        foreach (PlayerPreStartState state in occupiedPlayerStates)
        {
            if (state.IsReady == false)
            {
                isNowAllReady = false;
                break;
            }
        }

        // With no occupied slots, the loop finds no one unready, so this forces false; an empty
        // lobby never counts as ready.
        if (occupiedPlayerStates.Count() == 0)
        {
            isNowAllReady = false;
        }

        // Online, each entry that is ready and not AI must also have selectState 3, or the lobby
        // is not ready.
        if (MatchManager.Instance.IsOnlineMatch)
        {
            int count = 0;
            for (int i = 0, length = NetworkMgr.Ins.PlayerData.Length; i < length; i++)
            {
                NetworkPlayerData d = NetworkMgr.Ins.PlayerData[i];
                if (d.isReady && !d.isAI)
                {
                    count++;
                    if (d.selectState != 3)
                    {
                        isNowAllReady = false;
                        break;
                    }
                }
            }
        }

        if (MatchManager.Instance.IsRoundMatch)
        {
            roundMatchSetReady(isNowAllReady);
        }
        else
        {
            customMatchSetReady(isNowAllReady);
        }

        m_HintTextAnimator.SetBool("active", true);
        // Stored after the branch, so roundMatchSetReady sees the previous result rather than this
        // one.
        m_IsAllReady = isNowAllReady;
    }

    private void roundMatchSetReady(bool isReady)
    {
        if (isReady)
        {
            m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.RoundMatch_Begin);
            // Example: previous false and now true starts the countdown; previous true and now
            // true, such as another player's ready event, restarts it at 3.
            if (m_IsAllReady)
            {
                resetCountingDown();
            }
            else
            {
                beginCountingDown();
            }
        }
        else
        {
            m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.CustomMatch_NeedMorePlayers);

            // Not Ready During Countdown
            Navigation navigation = m_PageTailSelectable.navigation;
            // Blocks moving down from the page tail while not everyone is ready.
            navigation.selectOnDown = null;
            m_PageTailSelectable.navigation = navigation;

            // Stops the countdown only if the previous check was all-ready, which is when one was
            // started or reset.
            if (m_IsAllReady)
            {
                terminateCountingDown();
            }
        }
    }

    private void customMatchSetReady(bool isReady)
    {
        Navigation navigation;
        if (isReady)
        {
            m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.CustomMatch_CanMoveToNextPage);
            navigation = m_PageTailSelectable.navigation;
            // Lets the page tail move down into the custom match page head; OnEnter hooks that
            // selector's selection to onSelectCustomMatchPageFirstSelector.
            navigation.selectOnDown = m_CustomMatchPageHeadSelector;
            m_PageTailSelectable.navigation = navigation;
        }
        else
        {
            m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.CustomMatch_NeedMorePlayers);
            navigation = m_PageTailSelectable.navigation;
            navigation.selectOnDown = null;
            m_PageTailSelectable.navigation = navigation;
        }
    }

    private void beginCountingDown()
    {
        IsCountingDown = true;
        m_CountDownTimer = 3f;
        m_CountDownTimerInt = 3;
        m_CountDownText.text = m_CountDownTimerInt.ToString();

        // Any slide or fade tween still running, including a hide from an earlier stop, is aborted
        // so that two tweens never drive the panel at once. Each tween's completion callback
        // clears its own field.
        if (m_CountDownPanelMoveTwner != null)
        {
            m_CountDownPanelMoveTwner.Abort();
            m_CountDownPanelMoveTwner = null;
        }

        if (m_CountDownPanelFadeTwner != null)
        {
            m_CountDownPanelFadeTwner.Abort();
            m_CountDownPanelFadeTwner = null;
        }

        // LerpUnclamped in the workers passes eased progress outside 0 to 1 straight through to
        // the position.
        m_CountDownPanelMoveTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBackDouble, 2.5f,
            showCounterSetWorker,
            () => { m_CountDownPanelMoveTwner = null; });

        m_CountDownPanelFadeTwner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3.5f,
            fadeInCounterSetWorker,
            () => { m_CountDownPanelFadeTwner = null; });

        popCounterSet(0.8f);
    }

    private void resetCountingDown()
    {
        // Restarts the number at 3 and pops it again, but leaves the panel's slide and fade tweens
        // as they are.
        m_CountDownTimer = 3f;
        m_CountDownTimerInt = 3;
        m_CountDownText.text = m_CountDownTimerInt.ToString();
        popCounterSet(0.8f);
    }

    public void ChkTerminateCountingDown()
    {
        // Also clears m_IsAllReady, so the next all-ready check starts a fresh countdown instead
        // of only resetting it.
        if (IsCountingDown == false) return;
        terminateCountingDown();
        m_IsAllReady = false;
    }

    private void terminateCountingDown()
    {
        IsCountingDown = false;

        if (m_CountDownPanelMoveTwner != null)
        {
            m_CountDownPanelMoveTwner.Abort();
            m_CountDownPanelMoveTwner = null;
        }

        if (m_CountDownPanelFadeTwner != null)
        {
            m_CountDownPanelFadeTwner.Abort();
            m_CountDownPanelFadeTwner = null;
        }

        // The hide and fade-out tweens start from the fully shown position and alpha 1, whatever
        // point the show tweens had reached.
        m_CountDownPanelMoveTwner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3.5f,
            hideCounterSetWorker,
            () => { m_CountDownPanelMoveTwner = null; });

        m_CountDownPanelFadeTwner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 4f,
            fadeOutCounterSetWorker,
            () => { m_CountDownPanelFadeTwner = null; });

        // Aborting the pop tween leaves the counter at whatever scale it had reached.
        if (m_CounterSetTwner != null)
        {
            m_CounterSetTwner.Abort();
            m_CounterSetTwner = null;
        }
    }

    private void popCounterSet(float audioPitch)
    {
        if (m_CounterSetTwner != null)
        {
            m_CounterSetTwner.Abort();
            m_CounterSetTwner = null;
        }

        // Each step scales the counter from 1.8 down to 1 over a duration of 2. A new pop aborts
        // the previous one, so a quick next step cuts the old scale short.
        m_CounterSetTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuad, 2f,
            popCounterSetWorker, null);

        AudioManager.Play3dSoundAtCamera("CountDown0", audioPitch, false);
    }

    private void popCounterSetWorker(float progress)
    {
        m_CountDownSet.localScale = Vector3.one * Mathf.LerpUnclamped(1.8f, 1f, progress);
    }

    private void showCounterSetWorker(float progress)
    {
        (m_CountDownCanvasGroup.transform as RectTransform).anchoredPosition =
            Vector2.LerpUnclamped(m_CountDownPanelHiddenPosition, m_CountDownPanelShownPosition, progress);
    }

    private void hideCounterSetWorker(float progress)
    {
        (m_CountDownCanvasGroup.transform as RectTransform).anchoredPosition =
            Vector2.LerpUnclamped(m_CountDownPanelShownPosition, m_CountDownPanelHiddenPosition, progress);
    }

    private void fadeInCounterSetWorker(float progress)
    {
        m_CountDownCanvasGroup.alpha = progress;
    }

    private void fadeOutCounterSetWorker(float progress)
    {
        m_CountDownCanvasGroup.alpha = 1 - progress;
    }

    /// <summary>
    /// Per-slot lobby flags. The events start with empty delegates, so Ready and NotReady can
    /// invoke them with no subscribers. Both fire even when IsReady does not change, so every call
    /// reruns the readiness check.
    /// </summary>
    public class PlayerPreStartState
    {
        public event Action OnReady = () => { };
        public event Action OnNotReady = () => { };

        private bool m_IsHost;
        private int m_Identity;

        public bool IsHost => m_IsHost;

        public int Identity => m_Identity;

        public bool IsOccupied { get; set; }

        public bool IsReady { get; private set; }

        public PlayerPreStartState(bool isHost, int identity)
        {
            m_IsHost = isHost;
            m_Identity = identity;

            IsReady = false;
        }

        public void Ready()
        {
            IsReady = true;
            OnReady();
        }

        public void NotReady()
        {
            IsReady = false;
            OnNotReady();
        }
    }

    public override void OnEnter(PreStartStateMachine fsm, PreStartState prevState)
    {
        base.OnEnter(fsm, prevState);

        // prevState is null on the first entry; any later entry plays a sound and sets the pages
        // animator to page 1.
        if (prevState != null)
        {
            AudioManager.Play2dSound("BackToMain0");
            m_StateMachine.PagesAnimator.SetInteger("page", 1);
        }

        if (MatchManager.Instance.IsRoundMatch == false)
        {
            // Removing before adding keeps exactly one subscription across repeated entries.
            m_CustomMatchPageHeadSelector.OnSelectorSelected -= onSelectCustomMatchPageFirstSelector;
            m_CustomMatchPageHeadSelector.OnSelectorSelected += onSelectCustomMatchPageFirstSelector;
            if (m_IsAllReady)
            {
                m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.CustomMatch_CanMoveToNextPage);
            }
            else
            {
                m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.CustomMatch_NeedMorePlayers);
            }
        }
        else
        {
            if (m_IsAllReady)
            {
                m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.RoundMatch_Begin);
            }
            else
            {
                m_PlayerStatesHintText.ChangeText((int)HintText.HintTextType.CustomMatch_NeedMorePlayers);
            }
        }
        // Online, only the panel at the local PlayerNum reads Rewired player 0 and the others get
        // -1; offline, panel i reads player i.
        if (NetworkMgr.Ins.InRoom)
        {
            for (int i = 0, length = m_PlayerSettingsUIs.Count; i < length; ++i)
            {
                PlayerSettingsPanelUI ui = m_PlayerSettingsUIs[i];
                if (i == NetworkMgr.Ins.PlayerNum)
                {
                    ui.EventSystem.GetComponent<PlayerInputModule>().PlayerIdentity = 0;
                }
                else
                {
                    ui.EventSystem.GetComponent<PlayerInputModule>().PlayerIdentity = -1;
                }
                ui.EventSystem.enabled = true;
            }
            // Points the page tail at the host's panel and reruns the readiness check.
            ChkHostPlayer();
        }
        else
        {
            for (int i = 0, length = m_PlayerSettingsUIs.Count; i < length; ++i)
            {
                PlayerSettingsPanelUI ui = m_PlayerSettingsUIs[i];
                ui.EventSystem.GetComponent<PlayerInputModule>().PlayerIdentity = i;
                ui.EventSystem.enabled = true;
            }
        }
    }

    public override void OnExit(PreStartState nextState)
    {
        // The selector stays hooked when leaving for any other state and is unhooked only on the
        // way to the custom match settings.
        if (nextState is CustomMatchSettingsState)
        {
            m_CustomMatchPageHeadSelector.OnSelectorSelected -= onSelectCustomMatchPageFirstSelector;
        }

        // Only one event system stays enabled: the room host's panel online, panel 0 offline. If
        // GetHostPlayerNum returns -1, none does.
        int hostNum = NetworkMgr.Ins.InRoom ? NetworkMgr.Ins.GetHostPlayerNum() : 0;
        for (int i = 0, length = m_PlayerSettingsUIs.Count; i < length; ++i)
        {
            m_PlayerSettingsUIs[i].EventSystem.enabled = (i == hostNum);
        }
    }

    /// <summary>
    /// On each tick, the invite and AI hotkeys are read from Rewired player 0, then every panel
    /// updates, then the round-match countdown advances.
    /// </summary>
    protected override void doAction(float timeStep)
    {
        if (MatchManager.Instance.IsOnlineMatch && NetworkMgr.Ins.InRoom)
        {
            if (ReInput.players.GetPlayer(0).GetButtonDown("InviteFriend"))
            {
                Debug.Log("Invite");
                SteamLobbyController.Ins.DoSendInviteSteamFriend(NetworkMgr.Ins.SelectServerValue, NetworkMgr.Ins.RoomName);
            }
        }
        // AI slots can be added or removed offline, or by the room host.
        if (!NetworkMgr.Ins.InRoom || NetworkMgr.Ins.IsActorHost())
        {
            if (ReInput.players.GetPlayer(0).GetButtonDown("AddAI"))
            {
                MatchManager.Instance.JoinPlayer(-1, true);
            }
            else if (ReInput.players.GetPlayer(0).GetButtonDown("RemoveAI"))
            {
                List<PlayerMatchSettings> settingsList = MatchManager.Instance.PlayerSettings;
                // Walks the list backwards so that the last AI in it is removed, and stops after
                // one.
                for (int i = settingsList.Count - 1; i >= 0; --i)
                {
                    PlayerMatchSettings settings = settingsList[i];
                    if (settings.IsAI)
                    {
                        int aiIdentity = settings.Identity;
                        MatchManager.Instance.LeavePlayer(aiIdentity);
                        if (NetworkMgr.Ins.InRoom)
                        {
                            // Online, the host also clears the AI flag in the shared player data
                            // and sends the leave message.
                            NetworkMgr.Ins.PlayerData[aiIdentity].isAI = false;
                            SendRevMessage.SendAIPlayerLeave(-1, aiIdentity);
                        }
                        break;
                    }
                }
            }
        }
        foreach (PlayerSettingsPanelUI ui in m_PlayerSettingsUIs)
        {
            ui._Update(timeStep);
        }


        if (MatchManager.Instance.IsRoundMatch)
        {
            roundMatchUpdate(timeStep);
        }
    }

    private void roundMatchUpdate(float timeStep)
    {
        if (IsCountingDown)
        {
            m_CountDownTimer -= timeStep * m_CountDownSpeed;
            // Example: from 3, the timer reaches 2 after 0.8 units; CeilToInt gives 2, which is
            // below the stored 3, so the text shows 2 and pops at pitch 0.8. A tick from 0.1 to
            // -0.1 gives ceiling 0, so it shows 0 at pitch 1.3 and then ends in the same tick.
            int countDownInt = Mathf.CeilToInt(m_CountDownTimer);
            if (countDownInt < m_CountDownTimerInt)
            {
                m_CountDownTimerInt = countDownInt;
                m_CountDownText.text = m_CountDownTimerInt.ToString();
                popCounterSet((countDownInt == 0) ? 1.3f : 0.8f);
            }

            if (m_CountDownTimer < 0)
            {
                terminateCountingDown();
                // Online, only the room host sets the room state and sends the transition. Other
                // clients return without moving on, and since the countdown has stopped they do
                // not reach here again.
                if (MatchManager.Instance.IsOnlineMatch)
                {
                    if (NetworkMgr.Ins.IsActorHost())
                    {
                        NetworkMgr.Ins.SetRoomState(1);
                        SendRevMessage.SendTransitionToStateRoundMatch(-1);
                    }
                    else
                    {
                        // which mean not the host and you can't transit
                        return;
                    }
                }
                m_StateMachine.TransitionToState(m_StateMachine.RoundMatchSettingsState);
            }
        }
    }

    public void UpdateAllImgHost()
    {
        //each ui do it own
        foreach (PlayerSettingsPanelUI ui in m_PlayerSettingsUIs)
        {
            ui.UpdateImgHost();
        }

        // The AI hotkey tips show offline or for the host; the invite tip shows only for the host
        // in a room.
        bool isActive = (NetworkMgr.Ins.InRoom == false || NetworkMgr.Ins.IsActorHost() == true);
        m_RemoveAI_Tip.SetActive(isActive);
        m_AddAI_Tip.SetActive(isActive);
        m_Invite_Tip.SetActive(NetworkMgr.Ins.InRoom && NetworkMgr.Ins.IsActorHost());
    }

    public void ChkHostPlayer()
    {
        if (NetworkMgr.Ins.InRoom == false) return; //not online don't dealwith
        int hostNum = NetworkMgr.Ins.GetHostPlayerNum();
        // Clears downward navigation on every panel's ready selector, found at the child path
        // Join/ReadySelector, then keeps the host panel's selector as the page tail. The readiness
        // check sets that selector's navigation again, but if this page is not current it returns
        // early and all of them stay cleared.
        if (hostNum != -1 && hostNum < m_PlayerSettingsUIs.Count)
        {
            for (int i = 0, length = m_PlayerSettingsUIs.Count; i < length; ++i)
            {
                m_PageTailSelectable = m_PlayerSettingsUIs[i].transform.Find("Join/ReadySelector").GetComponent<Selectable>();
                Navigation pagetailNavigation = m_PageTailSelectable.navigation;
                pagetailNavigation.selectOnDown = null;
                m_PageTailSelectable.navigation = pagetailNavigation;
            }
            m_PageTailSelectable = m_PlayerSettingsUIs[hostNum].transform.Find("Join/ReadySelector").GetComponent<Selectable>();
            checkIfAllPlayersAreReady();
        }

    }

    public void onSelectCustomMatchPageFirstSelector()
    {
        // The online host seeds UnityEngine.Random from the clock ticks, sets the room state and
        // sends the same seed with the action. Every caller then moves to the custom match
        // settings.
        if (NetworkMgr.Ins.InRoom && NetworkMgr.Ins.IsActorHost()) //in an online room
        {
            int seed = (int)System.DateTime.Now.Ticks;
            Random.InitState(seed);
            NetworkMgr.Ins.SetRoomState(1);
            SendRevMessage.SendAction(-1, NetworkActionType.SelectCustomMatchPageFirstSelector, seed);

        }
        m_StateMachine.TransitionToState(m_StateMachine.CustomMatchSettingsState);
    }
}
