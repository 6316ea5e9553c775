/*
 * Lobby menu state for hosting an online room. Awake wires up the buttons and selectors and builds
 * a random match name. The privacy selector shows or hides the password panel and reroutes UI
 * navigation, and the match-mode selector chooses between a custom match and a round match with a
 * point goal. Start turns on the loading hint and asks the state machine to create a Photon room
 * for up to four players, with custom properties for state, privacy, password, match type, goal
 * and the host's Steam ID.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using System;

using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Pun;

public class RoomCreationState : OnlineLobbyMenuState
{
    [Serializable]
    private struct SelectorCursorPair
    {
        public ConfigSelector Selector;
        public Text SelectorText;
    }

    [Header("State UI Reference")]
    [SerializeField] private Text m_HostRoomNameText;
    [SerializeField] private SelectorCursorPair m_Privacy_Selector;
    [SerializeField] private GameObject m_PasswordOptionPanel;
    [SerializeField] private List<ConfigSelector> m_HostRoomPasswordBits;
    [SerializeField] private SelectorCursorPair m_MatchMode_Selector;
    [SerializeField] private Button m_StartButton;
    [SerializeField] private Button m_ReturnButton;

    private string m_RoomName;
    private string m_MatchName;

    private bool m_PasswordToggle;

    /// <summary>
    /// Maps the match-mode selector index to a round-match goal, where 0 means a custom match; for
    /// example, index 2 gives 15, which creates a round match with goal 15.
    /// </summary>
    private Dictionary<int, int> c_MatchModeMapping = new Dictionary<int, int>
    {
        { 0, 0 },
        { 1, 10 },
        { 2, 15 },
        { 3, 20 }
    };

    public RoomCreationState()
    {
        m_RoomName = "My Room";
        m_MatchName = "";
    }

    private void Awake()
    {
        m_StartButton.onClick.AddListener(gotoOnlineMatch);
        m_ReturnButton.onClick.AddListener(() => returnToParentMenu());

        AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerEnter, (eventData) => OnButtonHovered(), m_StartButton, m_ReturnButton);

        m_Privacy_Selector.Selector.onValueChanged.AddListener(updatePrivacyPanel);
        m_MatchMode_Selector.Selector.onValueChanged.AddListener(updateMatchModeText);

        // The header shows the host's Steam ID inside the localized "RoomNamePostfix" format.
        m_HostRoomNameText.text = string.Format(LocalizationManager.GetText("RoomNamePostfix"), m_StateMachine.GetSteamId());

        // The match name is generated only here, so every room created by this instance gets the
        // same name.
        m_MatchName = generateMatchName();

        // Runs both handlers once so the labels, the panel and the navigation match the selectors'
        // starting values.
        updatePrivacyPanel(m_Privacy_Selector.Selector.value);
        updateMatchModeText(m_MatchMode_Selector.Selector.value);
    }

    protected override void onEnter(OnlineLobbyStateMachine fsm, OnlineLobbyState prevState)
    {
        base.onEnter(fsm, prevState);

        m_StateMachine.ToggleLoadingHint(false);
    }

    private void gotoOnlineMatch()
    {
        m_StateMachine.ToggleLoadingHint(true);

        // Selector value 0 means public; any other value means private.
        bool privacy = m_Privacy_Selector.Selector.value == 0 ? false : true;

        AudioManager.Play2dSound("AddPoint1");

        // The dictionary indexer throws if the selector value has no entry in the mapping.
        int matchMode = c_MatchModeMapping[m_MatchMode_Selector.Selector.value];

        if (matchMode == 0)
        {
            createOnlineRoomHost(privacy, MatchManager.MatchType.CustomMatch);
        }
        else
        {
            createOnlineRoomHost(privacy, MatchManager.MatchType.RoundMatch, matchMode);
        }
    }

    private void updatePrivacyPanel(int privacy)
    {
        if (privacy == 1)
        {
            m_Privacy_Selector.SelectorText.text = LocalizationManager.GetText("PrivateRoom");
            m_PasswordOptionPanel.SetActive(true);

            // Navigation is a struct, so it is copied, edited and assigned back. With the panel
            // shown, moving down from privacy and up from match mode both land on the first
            // password selector, so the list must not be empty.
            var op = m_Privacy_Selector.Selector.navigation;
            op.selectOnDown = m_HostRoomPasswordBits[0];
            m_Privacy_Selector.Selector.navigation = op;

            op = m_MatchMode_Selector.Selector.navigation;
            op.selectOnUp = m_HostRoomPasswordBits[0];
            m_MatchMode_Selector.Selector.navigation = op;
        }
        else
        {
            m_Privacy_Selector.SelectorText.text = LocalizationManager.GetText("PublicRoom");
            m_PasswordOptionPanel.SetActive(false);

            var op = m_Privacy_Selector.Selector.navigation;
            op.selectOnDown = m_MatchMode_Selector.Selector;
            m_Privacy_Selector.Selector.navigation = op;

            op = m_MatchMode_Selector.Selector.navigation;
            op.selectOnUp = m_Privacy_Selector.Selector;
            m_MatchMode_Selector.Selector.navigation = op;
        }
    }

    private void updateMatchModeText(int value)
    {
        int point = 0;

        // Values outside the mapping leave the label unchanged.
        if (!c_MatchModeMapping.TryGetValue(value, out point)) { return; }

        if (point == 0)
        {
            m_MatchMode_Selector.SelectorText.text = LocalizationManager.GetText("CustomMatchBtn");
            return;
        }

        // For a goal of 20, this gives the localized round-match label followed by " 20".
        var text = string.Format(LocalizationManager.GetText("RoundMatchBtn") + " {0}", point);

        m_MatchMode_Selector.SelectorText.text = text;
    }

    private void createOnlineRoomHost(bool privacy, MatchManager.MatchType aMatchType, int goal = 0)
    {
        // Returns without creating a room unless the network is in the joined-lobby state.
        if (!m_StateMachine.IsNetworkJoinedLobbyState()) { return; }

        var password = PasswordState.ParsePassword(m_HostRoomPasswordBits);
        // The Steam ID becomes both the local nickname and the "roomName" property shown in room
        // lists, while the Photon room itself is named with the random match name.
        var roomName = m_StateMachine.GetSteamId();
        PhotonNetwork.LocalPlayer.NickName = roomName;
        m_RoomName = m_MatchName;

        RoomOptions arg = new RoomOptions
        {
            MaxPlayers = 4,
            CustomRoomProperties = new Hashtable() { { "state", 0 }, { "has-passward", privacy ? 1 : 0 }, { "passward", password }, { "match-type", aMatchType }, { "roundmatch-goal", goal }, { "roomName", roomName } },
            CustomRoomPropertiesForLobby = new string[] { "state", "has-passward", "passward", "match-type", "roundmatch-goal", "roomName" }
        };

        NetworkMgr.Ins.RoomName = m_RoomName;
        m_StateMachine.CreateConnectionRoom(m_RoomName, arg);
    }

    private bool validatePassword(string password)
    {
        return password != "";
    }

    private string generateMatchName()
    {
        string roomName = "";

        // Builds 30 characters from '0' inclusive to '~' exclusive, because the integer form of
        // Random.Range excludes its maximum.
        for (int i = 0; i < 30; ++i)
        {
            char roomChar = (char)UnityEngine.Random.Range(((int)('0')), ((int)('~')));
            roomName += roomChar;
        }

        return roomName;
    }
}
