/*
 * Lobby menu state that lists online rooms one page at a time. Refresh asks the state machine for
 * rooms, and OnRoomItemsUpdate turns the Photon RoomInfo list into RoomItemData entries and
 * redraws page zero. Each page fills the panels in m_RoomItemPanels in order and hides the unused
 * ones. Creating a room, refreshing and opening the password state each play a rejection sound and
 * stop unless the network is in the joined-lobby state.
 */
using UnityEngine;

using System.Collections.Generic;

using Photon.Realtime;

public class RoomListViewState : OnlineLobbyMenuState
{
    [Header("State UI Reference")]
    [SerializeField] private UnityEngine.UI.Button m_RefeshRoomList_Button;
    [SerializeField] private UnityEngine.UI.Button m_CreateHostRoom_Button;
    [SerializeField] private UnityEngine.UI.Button m_ChangeServer_Button;
    [SerializeField] private UnityEngine.UI.Button m_PrevPage_Button;
    [SerializeField] private UnityEngine.UI.Button m_NextPage_Button;
    [SerializeField] private UnityEngine.UI.Text m_PageIndexText;
    [SerializeField] private List<RoomItemUI> m_RoomItemPanels;

    private List<RoomItemData> m_RoomItems;
    private int currentPage;

    private void Awake()
    {
        m_CreateHostRoom_Button.onClick.AddListener(gotoRoomCreationState);
        m_ChangeServer_Button.onClick.AddListener(gotoChangeServerState);
        m_PrevPage_Button.onClick.AddListener(gotoPrevPage);
        m_NextPage_Button.onClick.AddListener(gotoNextPage);
        m_RefeshRoomList_Button.onClick.AddListener(onButtonRefresh);

        AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerEnter, (eventData) => OnButtonHovered(),
            m_CreateHostRoom_Button,
            m_ChangeServer_Button,
            m_PrevPage_Button,
            m_NextPage_Button,
            m_RefeshRoomList_Button);

        m_RoomItems = new List<RoomItemData>();
    }

    protected override void onEnter(OnlineLobbyStateMachine fsm, OnlineLobbyState prevState)
    {
        base.onEnter(fsm, prevState);

        m_StateMachine.ToggleLoadingHint(false);
    }

    private void Start()
    {
        // Requests the first room list as soon as the state starts.
        onButtonRefresh();
    }

    private void gotoRoomCreationState()
    {
        if (!m_StateMachine.IsNetworkJoinedLobbyState()) { AudioManager.Play2dSound("HidePanel"); return; }

        AudioManager.Play2dSound("AddPoint1");
        m_StateMachine.TransitionToState(m_StateMachine.RoomCreationState);
    }

    private void gotoChangeServerState()
    {
        AudioManager.Play2dSound("AddPoint1");
        m_StateMachine.TransitionToState(m_StateMachine.ChangeServerState);
    }

    private void gotoPasswordState(string id, string name, string password)
    {
        if (!m_StateMachine.IsNetworkJoinedLobbyState()) { AudioManager.Play2dSound("HidePanel"); return; }
        AudioManager.Play2dSound("AddPoint1");

        // Passes the chosen room's ID, name and password to the password state before switching to
        // it.
        m_StateMachine.PasswordState.SetPassword(id, name, password);
        m_StateMachine.TransitionToState(m_StateMachine.PasswordState);
    }

    private void onButtonRefresh()
    {
        if (!m_StateMachine.IsNetworkJoinedLobbyState())
        {
            AudioManager.Play2dSound("HidePanel");
            return;
        }

        m_StateMachine.ToggleLoadingHint(true);

        AudioManager.Play2dSound("AddPoint1");
        m_StateMachine.RefreshRooms();
    }

    private void gotoPrevPage()
    {
        if (currentPage == 0) { AudioManager.Play2dSound("HidePanel"); return; }

        AudioManager.Play2dSound("AddPoint1");
        currentPage -= 1;

        updatePaginatedRoomItems(currentPage);
    }

    private void gotoNextPage()
    {
        // There is no next page once the following page would start past the last room. With 4
        // panels and 9 rooms, pages 0, 1 and 2 exist, and the check refuses at page 2 because 3 ×
        // 4 = 12 ≥ 9.
        if ((currentPage + 1) * m_RoomItemPanels.Count >= m_RoomItems.Count) { AudioManager.Play2dSound("HidePanel"); return; }

        AudioManager.Play2dSound("AddPoint1");
        currentPage += 1;

        updatePaginatedRoomItems(currentPage);
    }

    private void updatePaginatedRoomItems(int page)
    {
        for (int panelIndex = 0; panelIndex < m_RoomItemPanels.Count; ++panelIndex)
        {
            // Maps panel slots to list positions; on page 1 with 4 panels, slots 0–3 show rooms
            // 4–7.
            int uiIndex = (page * m_RoomItemPanels.Count) + panelIndex;
            if (uiIndex < m_RoomItems.Count)
            {
                // SetupUI runs after ToggleActive and sets its own alpha, so its value is the one
                // that remains.
                m_RoomItemPanels[panelIndex].ToggleActive(true);
                m_RoomItemPanels[panelIndex].SetupUI(m_RoomItems[uiIndex], gotoPasswordState, m_StateMachine.JoinOnlineRoom);
            }
            else
            {
                m_RoomItemPanels[panelIndex].ToggleActive(false);
            }
        }

        // This is rooms divided by panels, rounded up and never below 1: 9 rooms on 4 panels gives
        // 3. An empty list gives (-1 / 4) + 1 = 1, because integer division truncates toward zero,
        // so the text reads "1/1".
        int totalIndex = ((m_RoomItems.Count - 1) / m_RoomItemPanels.Count) + 1;

        m_PageIndexText.text = string.Format("{0}/{1}", page + 1, totalIndex);
    }

    public void OnRoomItemsUpdate(List<RoomInfo> roomList)
    {
        m_RoomItems.Clear();

        foreach (var room in roomList)
        {
            // Rooms that Photon marks as removed are skipped.
            if (!room.RemovedFromList)
            {
                var roomName = room.CustomProperties["roomName"].ToString();
                var matchName = getMatchTypeName(room);
                var playerCount = room.PlayerCount;

                // Any nonzero room state collapses to 1, the in-game bit, and a private room then
                // adds 2, matching the RoomItemData.RoomStatus layout.
                var stateByte = (int)room.CustomProperties["state"];
                if (stateByte != 0) stateByte = 1;

                var matchType = (MatchManager.MatchType)room.CustomProperties["match-type"];

                if (room.CustomProperties["has-passward"].ToString() == "1")
                {
                    stateByte = stateByte | 2;
                    var password = room.CustomProperties["passward"].ToString();
                    m_RoomItems.Add(new RoomItemData(room.Name, playerCount, (RoomItemData.RoomStatus)stateByte, roomName, matchType, matchName, password));
                }
                else
                {
                    m_RoomItems.Add(new RoomItemData(room.Name, playerCount, (RoomItemData.RoomStatus)stateByte, roomName, matchType, matchName));
                }
            }
        }

        // A new list always returns to the first page.
        currentPage = 0;
        updatePaginatedRoomItems(currentPage);
    }

    private string getMatchTypeName(RoomInfo roominfo)
    {
        var matchType = (MatchManager.MatchType)roominfo.CustomProperties["match-type"];

        if (matchType == MatchManager.MatchType.CustomMatch)
        {
            return LocalizationManager.GetText("CustomGame");
        }
        else if (matchType == MatchManager.MatchType.RoundMatch)
        {
            // The value stored under "roundmatch-goal" is placed into the localized round-match
            // format.
            return string.Format(LocalizationManager.GetText("RoundMatch"), roominfo.CustomProperties["roundmatch-goal"].ToString());
        }

        // Any other match type gets the literal label "ERROR".
        return "ERROR";
    }
}
