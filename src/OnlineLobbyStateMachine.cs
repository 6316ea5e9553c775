/*
 * Drives the online lobby. It owns the current state, ticks it each frame, and reacts to Photon
 * callbacks to move between the server select, room list and password panels. Choosing a region
 * opens a five-second reconnect window, which the update loop turns into a Photon connection once
 * the old one has closed; reaching the master server then opens the room list. Room list updates
 * are cached by name so that JoinOnlineRoom can check a room before joining, and on joining the
 * client claims a free player identity from 0 to 3. Start sets the static Ins reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Rewired.Integration.UnityUI;
using Random = UnityEngine.Random;

public class OnlineLobbyStateMachine : MonoBehaviourPunCallbacks
{
    #region const
    /// <summary>
    /// Keys for room and player custom properties; any code that reads or writes these properties
    /// must use the same strings.
    /// </summary>
    public const string c_RoomStateKey = "state";
    public const string c_MatchTypeKey = "match-type";
    public const string c_RoundMatchGoalKey = "roundmatch-goal";
    public const string c_RoomHasPasswardKey = "has-passward";
    public const string c_RoomPasswardKey = "passward";
    public const string c_RoomNameKey = "roomName";
    public const string c_PlayerIdentityKey = "player-identity";
    #endregion

    public static OnlineLobbyStateMachine Ins;

    #region Reference
    [Header("Reference")]
    [SerializeField]
    PlayOnlineMatchHelper m_PlayMatchHelper;
    #endregion

    #region State Reference
    [Header("State Reference")]
    [SerializeField]
    RoomCreationState m_RoomCreationState;
    [SerializeField]
    RoomListViewState m_RoomListViewState;
    [SerializeField]
    ChangeServerState m_ChangeServerState;
    [SerializeField]
    PasswordState m_PasswordState;

    RewiredStandaloneInputModule m_RewiredStandaloneInputModule;
    #endregion

    #region Property
    public RoomCreationState RoomCreationState => m_RoomCreationState;
    public RoomListViewState RoomListViewState => m_RoomListViewState;
    public ChangeServerState ChangeServerState => m_ChangeServerState;
    public PasswordState PasswordState => m_PasswordState;
    public RewiredStandaloneInputModule RewiredStandaloneInput => m_RewiredStandaloneInputModule;

    #endregion

    #region UI Element
    [Header("UI Reference")]
    [SerializeField]
    GameObject m_LoadingHint;

    #endregion

    /// <summary>
    /// Photon region codes indexed by the value chosen in ChangeServerState, whose label array must
    /// keep the same order.
    /// </summary>
    readonly string[] c_SelectRegion = new string[] {
      CloudRegionCode.asia,
      CloudRegionCode.jp,
      CloudRegionCode.eu,
      CloudRegionCode.us,
      CloudRegionCode.usw
   };

    public void ToggleLoadingHint (bool active)
    {
        m_LoadingHint.SetActive(active);
    }

    #region Property
    /// <summary>
    /// Write-only; mirrors the choice into NetworkMgr so both hold the same region index.
    /// </summary>
    public int SelectServerValue
    {
        set
        {
            m_SelectServerValue = value;
            NetworkMgr.Ins.SelectServerValue = m_SelectServerValue;
        }
    }
    public float WaitToConnectTime { set { m_WaitToConnectTime = value; } }

    public OnlineLobbyState CurrState => m_CurrState;

    /// <summary>
    /// Cleared by DoDisconnect and set again by Pho_Init. As a result, disconnects the code asks
    /// for show no message, while other disconnects do.
    /// </summary>
    bool m_IsShowDisconnectMsg = true;
    #endregion

    #region NetworkStatus

    string m_RandomSteamId = "";

    private Dictionary<string, RoomInfo> m_CurrentAvailableRoomList = new Dictionary<string, RoomInfo>();
    #endregion

    #region Event

    public delegate void JoinOnlineRoomAction (string name, bool force = false);

    #endregion

    #region Variable
    int            m_SelectServerValue;
    float          m_WaitToConnectTime;

    bool m_IsRunning = false;

    OnlineLobbyState m_CurrState;
    OnlineLobbyState m_DefaultState;
    #endregion

    #region Unity Standard Method
    // Start is called before the first frame update
    void Start ()
    {
        Ins = this;

        m_DefaultState = m_ChangeServerState;

        NetworkMgr.Ins.Init();
        NetworkMgr.Ins.InitState();

        m_RewiredStandaloneInputModule = FindObjectOfType<RewiredStandaloneInputModule>();

        onlineLobbySceneSetup();

        // m_IsRunning is set before the first transition so that the update loop starts ticking
        // the default state on the next frame.
        m_IsRunning = true;
        TransitionToState(m_DefaultState);

        ToggleLoadingHint(false);
    }

    // Update is called once per frame
    void Update ()
    {
        // While a message box is open, no state ticks and the reconnect countdown pauses.
        if (MessageMgr.Ins.IsShow())
            return;

        updateStateMachine(Time.deltaTime);
    }

    #endregion

    #region Core Method

    /// <summary>
    /// do some scene updateing tasks.
    /// </summary>
    void onlineLobbySceneSetup ()
    {
        // Title music restarts only when the previous scene was the in-game scene.
        if (SceneLoadingManager.PrevSceneID == SceneLoadingManager.SceneID.InGame)
        {
            AudioManager.PlayTitleSceneMusic();
        }
    }

    #region State Machine
    /// <summary>
    /// Use CurrState and doing something what it called so.
    /// </summary>
    /// <param name="timestamp">Time.deltaTime</param>
    void updateStateMachine (float timestamp)
    {
        if (m_IsRunning)
        {
            if (m_CurrState != null)
                m_CurrState.OnUpdate(timestamp);
            else
                Debug.LogWarning("CurrState is null");

            // After DoConnectServer sets five seconds, each frame checks whether the old
            // connection has closed. As soon as it has, Pho_Init connects to the chosen region and
            // the countdown stops. If the client is still connected after five seconds, the window
            // lapses and no new connection is started.
            if (m_WaitToConnectTime > 0)
            {
                m_WaitToConnectTime -= Time.deltaTime;
                if (!PhotonNetwork.IsConnected)
                {
                    Pho_Init(m_SelectServerValue);
                    m_WaitToConnectTime = 0;
                }
            }
        }
    }

    /// <summary>
    /// Make sure state machine run.
    /// </summary>
    /// <param name="nextState">presume state</param>
    public void TransitionToState (OnlineLobbyState nextState)
    {
        if (nextState != null)
        {
            // The new state is stored before the old one exits, so code running in OnExit already
            // sees CurrState as the next state.
            var currState = m_CurrState;
            m_CurrState = nextState;

            if (currState != null)
            {
                currState.OnExit(nextState);
            }

            // The input module receives the entering menu's dummy selectable before OnEnter runs.
            if (RewiredStandaloneInput != null && m_CurrState as OnlineLobbyMenuState)
            {
                RewiredStandaloneInput.DummySelectable = ((OnlineLobbyMenuState)m_CurrState).DummySelectable;
            }

            m_CurrState.OnEnter(this, currState);
        }
        else
        {
            Debug.LogWarning("TitleStateMachine: Try to enter a null state.");
        }
    }

#endregion

#region Check Method
    public bool IsNetworkJoinedLobbyState ()
    {
        return PhotonNetwork.NetworkingClient.State == ClientState.JoinedLobby;
    }
#endregion

#region Button Callback
    /// <summary>
    /// Connect to Photon Server
    /// </summary>
    /// <param name="regionIndex">The index with the server list</param>
    public bool Pho_Init (int regionIndex)
    {
        DoDisconnect();

        GameCore.Ins.ChkNetwork();

        // Re-enabled after the DoDisconnect call above, so a drop of this new connection is
        // reported to the player.
        m_IsShowDisconnectMsg = true;
        // regionIndex must be between 0 and 4 to index c_SelectRegion.
        var connectResult = PhotonNetwork.ConnectUsingSettings(c_SelectRegion[regionIndex], "YOUR_PHOTON_APP_ID", GameCore.Ins.GetSteamAuthTicket());

        PhotonNetwork.GameVersion = "1";

        return connectResult;
    }
    /// <summary>
    /// Disconnect Photon Server
    /// </summary>
    public void DoDisconnect ()
    {
        m_IsShowDisconnectMsg = false;
        if (NetworkMgr.Ins.IsConnect())
        {
            NetworkMgr.Ins.Disconnect();
        }
    }

    /// <summary>
    /// Do connect
    /// </summary>
    public void DoConnectServer()
    {
        // No connection is started here; updateStateMachine starts it once PhotonNetwork reports
        // that it is no longer connected.
        DoDisconnect();
        m_WaitToConnectTime = 5f;
    }
#endregion

#region Token
    public void CreateConnectionRoom (string name, RoomOptions options)
    {
        PhotonNetwork.CreateRoom(name, options);
    }

    public void LeaveConnectionRoom ()
    {
        PhotonNetwork.LeaveRoom();
    }

    public void RefreshRooms ()
    {
        // Outside a lobby, the cached room list is left unchanged.
        if (!IsNetworkJoinedLobbyState())
        {
            return;
        }

        OnRoomListUpdate(LoadBalancingClient.Ins.RoomInfoList);
    }
#endregion

#region ServerSelect

    public void OnServerSelectApply (int value)
    {
        m_SelectServerValue = value;
        NetworkMgr.Ins.SelectServerValue = value;
        DoConnectServer();
    }
#endregion

#region Photon Callbacks
    public override void OnRoomListUpdate (List<RoomInfo> roomList)
    {
        Debug.Log("OnRoomListUpdate count player " + PhotonNetwork.CountOfPlayers);
        // The cache is rebuilt from scratch on every update; Dictionary.Add throws if two rooms in
        // the list share a name.
        m_CurrentAvailableRoomList.Clear();

        foreach (var r in roomList)
        {
            m_CurrentAvailableRoomList.Add(r.Name, r);
        }

        m_RoomListViewState.OnRoomItemsUpdate(roomList);

        ToggleLoadingHint(false);
    }


    public override void OnCreateRoomFailed (short returnCode, string message)
    {
        ToggleLoadingHint(false);
        Debug.Log("PunCockpit:OnCreateRoomFailed(" + returnCode + "," + message + ")");
        // Any failure to create a room triggers a full reconnect through the delayed-connect path.
        DoConnectServer();
    }
    public override void OnCreatedRoom ()
    {
        Debug.Log("OnCreatedRoom");
    }

    public override void OnJoinRoomFailed (short returnCode, string message)
    {
        ToggleLoadingHint(false);
        Debug.Log("OnJoinRoomFailed");
        //any time callback fail, do connect
        DoConnectServer();

        // Dismissing the message returns the lobby to the server select state.
        MessageMgr.Ins.ShowMessageKey("JoinRoomFailed", BackToDefaultState);

        EventSystem.current.SetSelectedGameObject(null);
    }

    public override void OnJoinedRoom ()
    {
        Debug.Log("OnJoinedRoom");
        var customHash = new ExitGames.Client.Photon.Hashtable();
        // The chosen identity is stored as a player custom property so that other clients skip it
        // when they join.
        var playerId = findAvailablePlayerIdentityInRoom(PhotonNetwork.CurrentRoom.Players);
        customHash.Add(c_PlayerIdentityKey, playerId);
        PhotonNetwork.SetPlayerCustomProperties(customHash);
    }

    public void JoinOnlineRoom (string roomname, bool isForce = false)
    {
        ToggleLoadingHint(true);

        // A forced join skips the cached-list and room-state checks but still requires a ready
        // master server connection.
        if (!isForce)
        {
            if (!m_CurrentAvailableRoomList.ContainsKey(roomname))
            {
                Debug.LogError("Available room list contains no " + roomname);
                foreach (var r in m_CurrentAvailableRoomList)
                {
                    Debug.Log(r.Key);
                }
                ToggleLoadingHint(false);
                return;
            }

            // Rooms advertise a state property, and only 0 counts as joinable here.
            var state = (int)m_CurrentAvailableRoomList[roomname].CustomProperties[c_RoomStateKey];
            if (state != 0)
            {
                Debug.LogError("Room status is no available: " + state);
                ToggleLoadingHint(false);
                return;
            }
        }

        // Joining needs a ready connection to the master server. Every early return in this method
        // hides the loading hint again.
        if (PhotonNetwork.NetworkingClient.Server != ServerConnection.MasterServer || !PhotonNetwork.IsConnectedAndReady)
        {
            Debug.LogError("Phton Server" + PhotonNetwork.NetworkingClient.Server + " with connection state ready " + PhotonNetwork.IsConnectedAndReady);
            ToggleLoadingHint(false);
            return;
        }

        NetworkMgr.Ins.RoomName = roomname;
        // The nickname is the Steam persona name, or a random name when Steam is not initialized.
        PhotonNetwork.LocalPlayer.NickName = GetSteamId();
        PhotonNetwork.JoinRoom(roomname);
    }

    public void LoadPreStartScene ()
    {
        // The match type and, for round matches, the goal come from room properties. The pre-start
        // scene loads even if neither match type applies.
        if ((MatchManager.MatchType)PhotonNetwork.CurrentRoom.CustomProperties[c_MatchTypeKey] == MatchManager.MatchType.CustomMatch)
        {
            m_PlayMatchHelper.PlayOnlineCustomMatch();
        }
        else if ((MatchManager.MatchType)PhotonNetwork.CurrentRoom.CustomProperties[c_MatchTypeKey] == MatchManager.MatchType.RoundMatch)
        {
            m_PlayMatchHelper.PlayOnlineRoundMatch(Convert.ToInt32(PhotonNetwork.CurrentRoom.CustomProperties[c_RoundMatchGoalKey]));
        }

        AudioManager.Play2dSound("GameStart0");
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.PreStart, 0.5f, null, false);
    }

    #endregion

    #region Photon Callback

    public override void OnConnectedToMaster ()
    {
        Debug.Log("OnConnectedToMaster");

        // Connecting from the server select panel moves on to the room list; in any other state,
        // only the loading hint is cleared.
        if (m_CurrState == m_ChangeServerState)
        {
            TransitionToState(m_RoomListViewState);
        }
        else
        {
            ToggleLoadingHint(false);
        }
    }

    /// <summary>
    /// The Steam auth ticket is cancelled once a connection is made and again on disconnect.
    /// </summary>
    public override void OnConnected () => GameCore.Ins.CancelSteamAuthTicket();

    public override void OnDisconnected (DisconnectCause cause)
    {
        Debug.Log("OnDisconnected: " + cause);
        GameCore.Ins.CancelSteamAuthTicket();

        string titleTag = "Disconnect";
        string MessageAppend = " " + cause;

        // Capacity limits map to NumberFull and an expired ticket maps to AuthenticationFailed.
        // Every other cause keeps the Disconnect title, and the cause is appended to the message.
        switch (cause)
        {
            case DisconnectCause.MaxCcuReached:
            case DisconnectCause.ServerLimitReached:
                titleTag = "NumberFull";
                break;
            case DisconnectCause.AuthenticationTicketExpired:
                titleTag = "AuthenticationFailed";
                break;
        }

        if (m_IsShowDisconnectMsg && !titleTag.Equals(""))
        {
            MessageMgr.Ins.ShowMessageKey(titleTag, BackToDefaultState, MessageAppend);
        }
    }

    public void OnPhotonPlayerConnected (Player newPlayer)
    {
        Debug.Log(newPlayer.NickName + "Join.");
        Debug.Log("ID : " + newPlayer.UserId);
    }
    #endregion
#endregion

#region Function

    public string GetSteamId ()
    {
        if (SteamManager.Initialized) { return Steamworks.SteamFriends.GetPersonaName(); }
        else return getRandomSteamID();
    }

    string getRandomSteamID ()
    {
        // The generated name is cached, so this instance keeps the same name for later joins.
        if (!m_RandomSteamId.Equals(""))
        {
            return m_RandomSteamId;
        }
        else
        {
            string alphabet = "";

            // Letters run from 'a' to 'x' because the integer Random.Range excludes its upper
            // bound, and the suffix is 0 to 999, giving names such as "kqd417".
            for (int i = 0; i <= Random.Range(0, 5); ++i)
            {
                char c = (char)Random.Range((int)'a', (int)'y');
                alphabet += char.ToString(c);
            }

            m_RandomSteamId = alphabet + Random.Range(0, 1000).ToString();
            return m_RandomSteamId;
        }
    }

    int findAvailablePlayerIdentityInRoom (Dictionary<int, Player> playerList)
    {
        var availableList = new bool[] { true, true, true, true };
        // Identities held by other players are marked as used. The local player is skipped, so its
        // own property never blocks a slot.
        foreach (var player in playerList.Values)
        {
            if (player.UserId != PhotonNetwork.LocalPlayer.UserId)
            {
                if (player.CustomProperties[c_PlayerIdentityKey] is int identity)
                    availableList[identity] = false;
            }
        }
        // Scans up from 0 for the first free slot; if other players hold 0 and 2, the result is 1.
        int playerIdentity = 0;
        while (true)
        {
            if (availableList[playerIdentity])
            {
                return playerIdentity;
            }
            playerIdentity++;
        }
    }
    #endregion

    #region Public Method
    public void ForceSelect (GameObject selectable)
    {
        EventSystem.current.SetSelectedGameObject(selectable);
    }

    /// <summary>
    /// Used as the dismiss callback for message boxes, returning the lobby to the server select
    /// state.
    /// </summary>
    public void BackToDefaultState ()
    {
        TransitionToState(m_DefaultState);
    }
    #endregion
}
