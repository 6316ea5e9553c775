/*
 * Keeps one shared session for a Photon room of up to four player slots, and mirrors its players
 * into the game's match and lobby state. Photon callbacks never act directly: each one queues a
 * handler, and DoFixedUpdate runs the queued handlers later in arrival order. ActorList maps slot
 * numbers to Photon actor numbers, and the host is tracked in ActorHostID. Joins, leaves and host
 * changes update that list, the per-slot PlayerData and MatchManager. Level choices and a shared
 * random seed then decide when every client starts loading the same round match. Init must run
 * before anything else, because IsReady, InRoom and DoFixedUpdate all stay inactive until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Pun;
using Steamworks;

using UnityEngine;





/// <summary>
/// Registered with Photon as a callback target by Init. The callbacks it gets are only buffered in
/// ActionList, and their side effects happen when DoFixedUpdate drains that list.
/// </summary>
public class NetworkMgr : IOnEventCallback, IMatchmakingCallbacks, IInRoomCallbacks, IConnectionCallbacks, ILobbyCallbacks
{
    static NetworkMgr _ins;
    /// <summary>
    /// Created lazily on first access, with no locking. _isReady is static, so once Init runs, a
    /// second instance would not re-register.
    /// </summary>
    public static NetworkMgr Ins
    {
        get {if (_ins == null) _ins = new NetworkMgr();return _ins; }
    }
    static bool _isReady = false;
    public static bool IsReady { get { return _isReady; } }


    /// <summary>
    /// Pending work from Photon callbacks, as (handler, payload) pairs. It is drained front-first
    /// so handlers run in the order Photon reported them.
    /// </summary>
    List<ActionData> ActionList = new List<ActionData>();
    public int SendActorID { get; private set; }//发送的玩家
    public int SendPlayerNum { get; private set; }//发送的玩家
    /// <summary>
    /// Slot table in which the index is the player number and the value is the Photon actor number.
    /// A value of -1 marks a vacated slot kept so that later players keep their numbers. Example:
    /// [5,7,9] with actor 7 leaving becomes [5,-1,9].
    /// </summary>
    public List<int> ActorList = new List<int>();
    /// <summary>
    /// Reverse lookup from actor number to slot index. RemoveActorPlayer rebuilds it completely,
    /// and -1 slots are never stored.
    /// </summary>
    public Dictionary<int,int> ActorIndexList = new Dictionary<int,int>();
    public Dictionary<int,string> ActorName = new Dictionary<int,string>();//本次在游戏里的玩家名字
    public Dictionary<int,byte[]> ActorImgData = new Dictionary<int,byte[]>();//本次在游戏里的玩家头像
    /// <summary>
    /// Actors already present here are skipped by SendPlayerInfo. This class only reads and clears
    /// it.
    /// </summary>
    public Dictionary<int,bool> HaveSendPlayerInfo = new Dictionary<int,bool>();//确认房间链接用
    //local player data
    public bool IsAwakeLeave { get; set; }//主场景醒来后，离开了回到初始场景
    public bool IsInitActorList { get; set; }//主场景醒来后，初始化房间用的列表
    public string SteamID { get; set; }
    public Sprite ImgHead { get; set; }
    public byte[] ImgHeadData { get; set; }
    public int AreaID { get; set; }
    public int QualityID { get; set; }
    public bool IsLock { get; set; } = false;
    public string Password { get; set; } = null;
    public string MatchName { get; set; } = null;
    public string HostName { get; set; } 
    public int RoomRule { get; set; } = 0;//0，普通，1无伤
    public int PlayerNum { get; private set; } = -1;//玩家编号
    public int FightPlayerNum { get; set; } = -1;//在游戏中玩家编号
    public bool InRoom { get { return _isReady && PhotonNetwork.InRoom; } }
    /// <summary>
    /// Treats both the in-room Joined state and JoinedLobby as being "in lobby".
    /// </summary>
    public bool InLobby { get { return _isReady && (PhotonNetwork.NetworkingClient.State == Photon.Realtime.ClientState.Joined || PhotonNetwork.NetworkingClient.State == Photon.Realtime.ClientState.JoinedLobby); } }
    public int ActorHostID { get; set; }
    /// <summary>
    /// Counts vacated -1 slots too, so it can be larger than the number of connected players.
    /// </summary>
    public int PlayerCount { get { return ActorList.Count; } }
    //房间状态
    public int[] ReadyState = new int[2]; // 0未准备，1准备胜利方，2挑角色，3挑关卡，4挑颜色，5准备完成
    public int[] PlayerCharacterIndex = new int[2];
    public int[] PlayerColorSelect = new int[2];
    public int SelectStageIndex = -1;
    public int SelectStageRandomSeed = -1;
    public int[] PlayerWinNum = new int[2];
    public float P1CurrentGaugePoints = -1f;
    public float P2CurrentGaugePoints = -1f;
    //倒计时
    public float StayInRoomTime { get; set; }//服务器静置30秒
    /// <summary>
    /// Starting value, in seconds, that InitStayInRoomTime loads into StayInRoomTime.
    /// </summary>
    const int MaxStayInRoomTime = 30;
    public bool IsMute { get; set; }//服务器静音

    public int P1RoundsWon;
    public int P2RoundsWon;
    public int currentRound;
    public InGameState NowAllGameState { get; private set; }
    public int RandomSeed_GameStartLoadScene { get; set; } = -1;
    
    /// <summary>
    /// 0 means players may still join. Any other value makes OnPlayerConnectedToMatch turn
    /// newcomers away, and makes leavers become AI slots.
    /// </summary>
    public int RoomState { get; private set; } = 0;
    public bool IsGetStageInfo = false;

    public ReadOnlyCollection<KeyValuePair<Guid, string>> filteredLevelIds { get; set; }

    /// <summary>
    /// One entry per slot, matching the four-slot loop in ChkSelectCharacter. The entries are
    /// created by Init, so methods that index this array need Init to have run first.
    /// </summary>
    public NetworkPlayerData[] PlayerData = new NetworkPlayerData[4];
    /// <summary>
    /// Starts with an empty delegate so it can be invoked without a null check. InitSelectCharacter
    /// resets it to an empty delegate, which removes every subscriber.
    /// </summary>
    public event Action OnPlayerInAndOutEvent = delegate{};

    public void DoPlayerInAndOutEvent() 
    { OnPlayerInAndOutEvent(); }
    public int SelectServerValue { get; set; }
    public string RoomName { get; set; }

    /// <summary>
    /// Set when this client created the room, so that the OnJoined callback Photon also raises for
    /// the creator does nothing. It is cleared on joining a lobby.
    /// </summary>
    bool IsCreateRoom = false;
    /// <summary>
    /// Runs only once. Later calls return at once because _isReady is already true.
    /// </summary>
    public void Init()
    {
        if (_isReady)
            return;

        #region  + //1.注册服务端的消息重载

        PhotonNetwork.AddCallbackTarget(this);//Photon

        #endregion

        #region + //2.创建源数据及的回旋数组

        for (int i = 0; i < PlayerData.Length; ++i)
        {
            PlayerData[i] = new NetworkPlayerData();
        }

        #endregion

        // Set last, so IsReady only reports true after callbacks are registered and every
        // PlayerData entry exists.
        _isReady = true;
    }
    /// <summary>
    /// Only custom event code 0 is handled, and it is queued like the other callbacks. Every other
    /// code is ignored.
    /// </summary>
    public void OnEvent(EventData photonEvent)
    {
        byte eventCode = photonEvent.Code;//自定义的code
        if (eventCode == 0)
        {
            ActionList.Add(new ActionData(OnNetworkMessage, photonEvent));
        }
    }

    /// <summary>
    /// Records who sent the message before decoding it. That way, code reached from RevMsg can read
    /// SendActorID and SendPlayerNum for this message. SendPlayerNum is -1 if the sender has no
    /// slot yet.
    /// </summary>
    void OnNetworkMessage(object tObj)
    {
        EventData photonEvent = (EventData)tObj;
        SendActorID = photonEvent.Sender;
        SendPlayerNum = GetActorPlayerNum(SendActorID);
        SendRevMessage.RevMsg((byte[])photonEvent.CustomData);
    }
    
    /// <summary>
    /// Meant to be called every fixed step. Nothing runs before Init.
    /// </summary>
    public void DoFixedUpdate()
    {
        if (!_isReady)
            return;


        // The count is taken before the loop. Handlers that queue new actions while running are
        // left for the next call instead of running in this pass.
        int count = ActionList.Count;
        for (int i = 0; i < count; ++i)
        {
            // Runs the front item, then removes it. If a handler throws, the item stays queued and
            // the rest of this pass is skipped.
            ActionList[0].action(ActionList[0].obj);
            ActionList.RemoveAt(0);
        }
    }

    
    public bool IsConnect()
    {
        return _isReady && PhotonNetwork.IsConnected;
    }

    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    public void LeaveRoom()
    {
        PhotonNetwork.LeaveRoom();
    }

    public int MyActorID()
    {
        return PhotonNetwork.LocalPlayer.ActorNumber;
    }

    /// <summary>
    /// Compares against the locally tracked ActorHostID, not Photon's master client.
    /// </summary>
    public bool IsActorHost()
    {
        return PhotonNetwork.LocalPlayer.ActorNumber == ActorHostID;
    }

    /// <summary>
    /// Resets slot mapping and own slot numbers. Names, avatars and PlayerData are left as they
    /// are.
    /// </summary>
    public void ClearActorPlayer()
    {
        ActorList.Clear();
        ActorIndexList.Clear();
        PlayerNum = -1;
        FightPlayerNum = -1;
        HaveSendPlayerInfo.Clear();
    }

    /// <summary>
    /// Unless isAddLast is set, the first vacated -1 slot is reused, so a rejoining player gets the
    /// lowest free number. Example: [5,-1,9] plus actor 11 gives [5,11,9] and returns 1. Adding an
    /// actor that is already indexed makes Dictionary.Add throw.
    /// </summary>
    public int AddActorPlayer(int aActorID, bool isAddLast = false)
    {
        if (!isAddLast)
        {
            for (int i = 0; i < ActorList.Count; ++i)
            {
                if (ActorList[i] == -1)
                {
                    ActorList[i] = aActorID;
                    ActorIndexList.Add(aActorID, i);
                    return i;
                }
            }
        }
        // With no free slot, or with isAddLast set, the actor is appended and the new last index
        // is returned.
        ActorList.Add(aActorID);
        ActorIndexList.Add(aActorID, ActorList.Count - 1);
        return ActorList.Count - 1;
    }
    /// <summary>
    /// Removing the last slot shrinks the list. Removing an earlier slot leaves -1 in its place.
    /// Example: [5,-1,9] without 9 becomes [5,-1], and the trailing -1 stays. An unknown actor that
    /// is not last changes nothing.
    /// </summary>
    public void RemoveActorPlayer(int aActorID)
    {
        if (ActorList.Count > 0 && ActorList[ActorList.Count - 1] == aActorID)
            ActorList.Remove(aActorID);
        else
        {
            int index = ActorList.IndexOf(aActorID);
            if (index == -1)
                return;
            ActorList[index] = -1;
        }
        // The index is rebuilt from scratch, so every remaining actor keeps a correct slot after
        // the list shrinks.
        ActorIndexList.Clear();
        for (int j = 0; j < ActorList.Count; ++j)
        {
            if (ActorList[j] != -1)
                ActorIndexList.Add(ActorList[j], j);
        }
    }
    /// <summary>
    /// Returns -1 for actors without a slot. Callers use this to ignore unknown senders and
    /// leavers.
    /// </summary>
    public int GetActorPlayerNum(int aActorID)
    {
        if (!ActorIndexList.ContainsKey(aActorID))
            return -1;
        return ActorIndexList[aActorID];
    }
    public int GetHostPlayerNum()
    {
        return GetActorPlayerNum(ActorHostID);
    }









    public void ClearActorName()
    {
        ActorName.Clear();
        ActorImgData.Clear();
    }
    public void AddActorName(int aActorID, string aName, byte[] aImgData)
    {
        ActorName[aActorID] = aName;
        ActorImgData[aActorID] = aImgData;
    }

    /// <summary>
    /// Must be called again after ActorList changes, because PlayerNum is a cached slot index for
    /// the local actor.
    /// </summary>
    public void ChkPlayerNum()
    {
        PlayerNum = GetActorPlayerNum(PhotonNetwork.LocalPlayer.ActorNumber);
    }




    /// <summary>
    /// identity is a slot index. The room nickname is used only when that slot holds an actor still
    /// present in the room.
    /// </summary>
    public string GetPlayerName(int identity)
    {
        if (Ins.InRoom)
        {
            var tPlayers = PhotonNetwork.CurrentRoom.Players;
            var tList = Ins.ActorList;
            if (identity < tList.Count && tList[identity] != -1)
            {
                var tActorID = tList[identity];
                if(tPlayers.ContainsKey(tActorID))
                {
                    return tPlayers[tActorID].NickName;
                }
            }
        }
        // Fallback localization key numbered from 1. Example: slot 0 looks up
        // "LocalPlayerDefaultName1".
        return LocalizationManager.GetText("LocalPlayerDefaultName"+(identity+1),"",null);
    }



    public bool IsFighter() { return FightPlayerNum >= 0 && FightPlayerNum < 2; }




    /// <summary>
    /// Gives a placeholder identity of "a" followed by 0–999, since Unity's integer Random.Range
    /// excludes the upper bound.
    /// </summary>
    public void InitState()
    {
        PlayerNum = -1;
        SteamID = "a" + UnityEngine.Random.Range(0, 1000);
    }

    /// <summary>
    /// Full reset for a new room: characters, colours, win counts, stage, seed, each slot's ready,
    /// AI and level state, and the event subscribers.
    /// </summary>
    public void InitSelectCharacter()
    {
        for (int i = 0; i < 2; ++i)
        {
            PlayerCharacterIndex[i] = -1;
            PlayerColorSelect[i] = -1;
            PlayerWinNum[i] = 0;
        }
        SelectStageIndex = -1;
        RandomSeed_GameStartLoadScene = -1;
        for (int i = 0; i < PlayerData.Length; ++i)
        {
            PlayerData[i].isReady = false;
            PlayerData[i].isAI = false;
            PlayerData[i].RoundMatchLevelList.Clear();
        }

        filteredLevelIds = null;
        OnPlayerInAndOutEvent = delegate { };
    }

    /// <summary>
    /// Lighter reset that keeps ready and AI flags, but returns each slot to selection state 1 and
    /// the Initial game state.
    /// </summary>
    public void ClearSelectCharacter()
    {
        for (int i = 0; i < PlayerData.Length; ++i)
        {
            PlayerData[i].RoundMatchLevelList.Clear();
            PlayerData[i].selectState = 1;
            PlayerData[i].GameState = InGameState.Initial;
        }
        NowAllGameState = InGameState.Initial;
        filteredLevelIds = null;
    }













    /// <summary>
    /// Realtime clock value captured when the stay timer was last restarted.
    /// </summary>
    float StartStayInRoomTime;
    public void InitStayInRoomTime()
    {
        StayInRoomTime = MaxStayInRoomTime;
        StartStayInRoomTime = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// Drops every queued callback that has not run yet.
    /// </summary>
    public void ChkInit()
    {
        ActionList.Clear();
    }
    public void DoUpdate()
    {
    }
    public void DoEventSytemInputMoveDir(int aMoveDir)
    {
    }
    /// <summary>
    /// Updates NowAllGameState only when every ready slot reports the same GameState. Example:
    /// ready slots in states 2 and 2 set it to 2. States 2 and 3 leave it unchanged, and so does
    /// having no ready slot.
    /// </summary>
    public void ChkNowAllGameState()
    {
        int tNowAllGameState = -1;
        for (int i = 0; i < PlayerData.Length; ++i)
        {
            if (PlayerData[i].isReady)
            {
                if (tNowAllGameState == -1)
                    tNowAllGameState = (int)PlayerData[i].GameState;
                else
                    if ((int)PlayerData[i].GameState != tNowAllGameState)
                    return;
            }
        }
        if (tNowAllGameState != -1)
            NowAllGameState = (InGameState)tNowAllGameState;
    }
    /// <summary>
    /// Turns a slot into an AI under the departed player's name, both in MatchManager's first
    /// setting with that identity and in PlayerData.
    /// </summary>
    public void SetPlayerDisconnectSettings(int index)
    {
        string tPlayerName = Ins.GetPlayerName(index);
        if (MatchManager.Instance.PlayerSettings != null)
        {
            foreach (var tPlayer in MatchManager.Instance.PlayerSettings)
            {
                if (tPlayer.Identity == index)
                {
                    tPlayer.IsAI = true;
                    tPlayer.Name = tPlayerName;
                    break;
                }

            }
        }
        Ins.PlayerData[index].isAI = true;
    }
    /// <summary>
    /// The local RoomState always changes. Only the host publishes it to the room as the "state"
    /// custom property.
    /// </summary>
    public void SetRoomState(int aState)
    {
        RoomState = aState;
        if ( IsActorHost() )
        {
            var props = new ExitGames.Client.Photon.Hashtable();
            props["state"] = aState;
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);
        }
    }
    private void ClearSteamLobbyWaitSendMsg()
    {
        if (SteamLobbyController.Ins != null)
            SteamLobbyController.Ins.ClearWaitSendMsg();
    }

    #region + //服务器回调

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    {
    }

    /// <summary>
    /// These callbacks only queue a handler, and the handlers run inside DoFixedUpdate.
    /// </summary>
    public void OnCreatedRoom()
    {
        ActionList.Add(new ActionData(OnMatchCreated, null));
    }

    public void OnCreateRoomFailed(short returnCode, string message)
    {
        ActionList.Add(new ActionData(OnMatchCreationError, returnCode));
    }

    public void OnJoinedRoom()
    {
        ActionList.Add(new ActionData(OnJoined, null));
    }

    public void OnJoinRoomFailed(short returnCode, string message)
    {
        ActionList.Add(new ActionData(OnJoinError, returnCode));
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
        ActionList.Add(new ActionData(OnJoinError, returnCode));
    }

    public void OnLeftRoom()
    {
    }

    public void OnPlayerEnteredRoom(Player newPlayer)
    {
        ActionList.Add(new ActionData(OnPlayerConnectedToMatch, newPlayer));
    }

    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        ActionList.Add(new ActionData(OnPlayerDisconnectedFromMatch, otherPlayer));
    }

    public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
    }

    public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
    }

    public void OnMasterClientSwitched(Player newMasterClient)
    {
    }

    public void OnConnected()
    {
    }

    public void OnConnectedToMaster()
    {
    }

    public void OnDisconnected(DisconnectCause cause)
    {
        ActionList.Add(new ActionData(OnPhotonDisconnected, cause));
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
    }

    public void OnJoinedLobby()
    {
        ActionList.Add(new ActionData(OnPlayerJoinedLobby, null));
    }

    public void OnLeftLobby()
    {
    }

    public void OnRoomListUpdate(List<RoomInfo> roomList)
    {
    }

    public void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
    {
    }
    


    #endregion


    /// <summary>
    /// The room creator becomes host in slot 0. Its own name and avatar are registered, all
    /// selection, ready and timer state is reset, and the pre-start scene loads if the lobby state
    /// machine exists.
    /// </summary>
    void OnMatchCreated(object tObj)
    {
        ClearSteamLobbyWaitSendMsg();
        // Set before the queued OnJoined runs, so that handler skips its joiner-side reset for the
        // creator.
        IsCreateRoom = true;
        IsInitActorList = true;//房间里的，自动给这个玩家赋值
        int tHostID = MyActorID();

        // Clearing first guarantees that AddActorPlayer puts the host in slot 0.
        ClearActorPlayer();
        AddActorPlayer(tHostID, false);
        PlayerNum = 0;
        ActorHostID = tHostID;
        HostName = SteamID;//第一个登入的，为房主

        ClearReadyState();
        InitSelectCharacter();
        InitStayInRoomTime();
        ClearActorName();
        AddActorName(tHostID, SteamID, ImgHeadData);//房主

        ClearSelectCharacter();
        IsCreateRoom = true;

        RoomState = 0;
        if (OnlineLobbyStateMachine.Ins != null)
            OnlineLobbyStateMachine.Ins.LoadPreStartScene();
    }





    void OnMatchCreationError(object tObj)
    {
        short tip = (short)tObj;
    }

    /// <summary>
    /// A newcomer gets a slot, the host sends it the slot table, every client sends its own info,
    /// and the new slot is reset to a fresh human player.
    /// </summary>
    void OnPlayerConnectedToMatch(object tObj)
    {
        int tActorSN = ((Player)tObj).ActorNumber;
        Debug.Log("OnPlayerConnectedToMatch " + tActorSN);
        // While a game is running, no slot is given. The host alone tells the newcomer to leave,
        // and other clients just ignore it.
        if (RoomState != 0)
        {
            if (IsActorHost())
                SendRevMessage.SendLeaveRoom(tActorSN);
            return;
        }
        int tPlayerNum = AddActorPlayer(tActorSN);
        if (IsActorHost())
        {
            SendRevMessage.SendActorList(tActorSN);
        }
        SendPlayerInfo(tActorSN);
        PlayerData[tPlayerNum].RoundMatchLevelList.Clear();
        PlayerData[tPlayerNum].selectState = 1;
        PlayerData[tPlayerNum].GameState = InGameState.Initial;
        PlayerData[tPlayerNum].isAI = false;
    }
    /// <summary>
    /// isSendImg is not read. The message always carries the SteamID, with null in place of an
    /// image.
    /// </summary>
    public void SendPlayerInfo(int ActorID, bool isSendImg = false)
    {
        if(HaveSendPlayerInfo.ContainsKey(ActorID))
        {
            return;
        }
        SendRevMessage.SendPlayerInfo(ActorID, SteamID, null);
    }

    public void ClearReadyState()
    {
        Array.Clear(ReadyState, 0, ReadyState.Length);
    }
    /// <summary>
    /// Order matters here. The slot is freed and PlayerNum recomputed before host migration,
    /// because migration reads the updated ActorList.
    /// </summary>
    void OnPlayerDisconnectedFromMatch(object tObj)
    {

        int tActorSN = ((Player)tObj).ActorNumber;
        int tPlayerNum = Ins.GetActorPlayerNum(tActorSN);

        bool IsSwitchState = false;

        Debug.Log("OnPlayerDisconnectedFromMatch " + tActorSN + " " + tPlayerNum + " " +
            (PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.PlayerCount.ToString() : "null"));

        // An actor without a slot needs no cleanup. If this client is then alone in the room with
        // an empty slot table, it reconnects through the lobby state machine.
        if (tPlayerNum == -1)
        {
            if (OnlineLobbyStateMachine.Ins != null && ActorList.Count == 0
                && PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                OnlineLobbyStateMachine.Ins.DoConnectServer();
            }
            return;
        }


        InputBufferMgr.Ins.OnPlayerDisconnected(tPlayerNum);
        
        
        // The leaver's slot number in tPlayerNum is still used after this, to update PlayerData.
        RemoveActorPlayer(tActorSN);//已经退出了。

        ChkPlayerNum();
        
        if (RoomState != 0)
        {
            // During a game, the slot is handed to AI. The one exception is a host leaving during
            // custom match settings, which is handled by the host branch below.
            if (PreStartStateMachine.Ins == null || !(PreStartStateMachine.Ins.CurrState is CustomMatchSettingsState) || tActorSN != ActorHostID)
            {
                Ins.SetPlayerDisconnectSettings(tPlayerNum);
            }
        }

        // The new host is the actor in the first non-empty slot. Only that client promotes itself,
        // and other clients stop at that slot without changing ActorHostID here.
        if (tActorSN == ActorHostID)//移动列表在先，重新判断是不是房主
        {
            IsSwitchState = true;
            for (int i = 0; i < ActorList.Count; ++i) 
            {
                if (ActorList[i] != -1)
                {
                    if (ActorList[i] != MyActorID())
                        break;
                    ActorHostID = MyActorID();
                    HostName = SteamID;
                    SendRevMessage.SendActorHost(-1);

                    // The room's "roomName" property is renamed to the new host's nickname.
                    var props = new ExitGames.Client.Photon.Hashtable();
                    props["roomName"] = PhotonNetwork.LocalPlayer.NickName;
                    PhotonNetwork.CurrentRoom.SetCustomProperties(props);
                    break;
                }
                
            }

            // If the host leaves during custom match settings, the room reopens for joining and
            // goes back to player settings.
            if (PreStartStateMachine.Ins != null && PreStartStateMachine.Ins.CurrState is CustomMatchSettingsState
    && CustomMatchSettingsState.Ins != null)
            {
                SetRoomState(0);

                CustomMatchSettingsState.Ins.DoGoToPlayerSettingsState();
            }



        }


        // Always true at this point, because the -1 case returned earlier.
        if (tPlayerNum != -1)
            PlayerData[tPlayerNum].isReady = false;

        ChkSelectCharacter();
        ChkNowAllGameState();
        OnPlayerInAndOutEvent();

        if (PlayerSettingsState.Ins != null)
        {
            PlayerSettingsState.Ins.UpdateAllImgHost();
            PlayerSettingsState.Ins.ChkHostPlayer();
            
        }


        // Only during round-match level selection, and only on the host: the departed slot, now an
        // AI, gets random levels. The count matches the host's own list, which must already hold
        // levels.
        if (PreStartStateMachine.Ins != null && PreStartStateMachine.Ins.CurrState is RoundMatchSettingsState
            && PlayerData[tPlayerNum].isAI && 
            IsActorHost() && PlayerData[PlayerNum].RoundMatchLevelList.Count > 0)
        {
            // Example: if the host picked 3 levels, the departed slot gets 3 levels drawn at
            // random, with repeats allowed, from the filtered pool.
            int tSize = PlayerData[PlayerNum].RoundMatchLevelList.Count;
            var tIDList = LevelDataManager.FilteredLevelIds;
            var tPlayerData = PlayerData[tPlayerNum];
            tPlayerData.RoundMatchLevelList.Clear();
            for (int i = 0; i < tSize; ++i)
            {
                tPlayerData.RoundMatchLevelList.Add(
                    LevelDataManager.AllLevels[tIDList[UnityEngine.Random.Range(0, tIDList.Count)].Key]);
            }
            SendRevMessage.SendRoundMatchLevelList(-1, tPlayerNum);
            if (IsSwitchState)//房主要关卡数据
            {
                // A newly promoted host sends a fresh start seed and fills any AI slot that still
                // has no levels, because no host had done that yet.
                Ins.SetAndSendRandomSeed_GameStartLoadScene();
                for (int i = 0; i < PlayerData.Length; ++i)
                {
                    var staffData = PlayerData[i];
                    if (staffData.isAI && staffData.RoundMatchLevelList.Count == 0)
                    {
                        staffData.RoundMatchLevelList.Clear();
                        for (int j = 0; j < tSize; ++j)
                        {
                            staffData.RoundMatchLevelList.Add(
                                LevelDataManager.AllLevels[tIDList[UnityEngine.Random.Range(0, tIDList.Count)].Key]);
                        }
                        SendRevMessage.SendRoundMatchLevelList(-1, i);
                    }
                }
            }
            
            ChkGameStartLoadScene();
        }
    }

    /// <summary>
    /// Photon also raises this for the room creator, so it returns when IsCreateRoom is set. A
    /// joiner clears its slot table without adding itself, and PlayerNum stays -1 until
    /// ChkPlayerNum finds it in a populated ActorList.
    /// </summary>
    void OnJoined(object tObj)
    {
        if (IsCreateRoom)
            return;
        ClearSteamLobbyWaitSendMsg();
        Debug.Log("Onjoined " + PhotonNetwork.CurrentRoom.PlayerCount);
        RoomState = 0;

        IsInitActorList = false;
        int tMyActorID = MyActorID();


        ClearReadyState();
        InitSelectCharacter();
        InitStayInRoomTime();
        ClearActorPlayer();

        ClearActorName();    
        AddActorName(tMyActorID, SteamID, ImgHeadData);

        ClearSelectCharacter();
    }

    void OnJoinError(object tObj)
    {
        short tip = (short)tObj;
    }

   

    /// <summary>
    /// Connection loss clears slots, names and avatars, then refreshes host avatars if the player
    /// settings screen exists.
    /// </summary>
    void OnPhotonDisconnected(object tObj)
    {
        DisconnectCause tCouse = (DisconnectCause)tObj;

        ClearActorPlayer();
        
        ClearActorName();
        if (PlayerSettingsState.Ins != null)
        {
            PlayerSettingsState.Ins.UpdateAllImgHost();
        }
    }


    /// <summary>
    /// Entering a lobby ends the creator phase, so the next OnJoined is handled as a joiner.
    /// </summary>
    void OnPlayerJoinedLobby(object tObj)
    {
        IsCreateRoom = false;
    }
    #region //检查选择结果，界面有改变调这个

    /// <summary>
    /// Only in the player settings state, this makes MatchManager's four slots match the network
    /// slots. Empty network slots lose human players and regain AI. Ready network players replace
    /// AI or fill free slots. The in/out event fires in every state.
    /// </summary>
    public void ChkSelectCharacter()
    {
        if (PreStartStateMachine.Ins != null && PreStartStateMachine.Ins.CurrState != null
            && PreStartStateMachine.Ins.CurrState is PlayerSettingsState)
        {
            for (int i = 0; i < 4; ++i)
            {
                var tData = PlayerData[i];
                // An empty network slot keeps an AI if it has one. A human left in MatchManager is
                // removed, and a free MatchManager slot marked AI in PlayerData is rejoined as AI.
                if (i >= ActorList.Count || ActorList[i] == -1)
                {
                    if (!MatchManager.Instance.IsIdAvailiable(i))
                    {
                        if (!tData.isAI)
                        {
                            MatchManager.Instance.LeavePlayer(i);
                        }
                    }
                    else 
                    {
                        if (tData.isAI)
                        {
                            MatchManager.Instance.JoinPlayer(i, true);
                        }
                    }
                }
                else if (ActorList[i] != -1 && tData.isReady)
                {
                    // A ready network player takes a free MatchManager slot as a human. If an AI
                    // holds the slot, the AI leaves and the human joins in its place.
                    if (MatchManager.Instance.IsIdAvailiable(i))
                    {
                        MatchManager.Instance.JoinPlayer(i, false);
                    }
                    else
                    {
                        if ( MatchManager.Instance.GetPlayerMatchSettings(i).IsAI)
                        {
                            MatchManager.Instance.LeavePlayer(i);
                            MatchManager.Instance.JoinPlayer(i, false);
                        }

                    }
                }
                // Every occupied slot then has its selection screen moved to the networked
                // selectState without marking it selected.
                if (!MatchManager.Instance.IsIdAvailiable(i))
                    DoSelectState(i, tData.selectState, false);


            }
        }

        OnPlayerInAndOutEvent();
    }

    /// <summary>
    /// Ignored for slots with no joined player.
    /// </summary>
    public void DoSelectColor(int aPlayerNum, int aColor)
    {
        if (MatchManager.Instance.IsIdAvailiable(aPlayerNum))
            return ;

        // The third argument is the direction of the change. Example: colour 2 changing to 5 gives
        // +1, and 5 changing to 2 gives -1.
        MatchManager.Instance.ChangePlayerColor(aPlayerNum, aColor, Math.Sign(aColor - PlayerData[aPlayerNum].color), !IsActorHost());
    }

    public void DoSelectSkin(int aPlayerNum, int aSkin)
    {
        if (MatchManager.Instance.IsIdAvailiable(aPlayerNum))
            return;

        MatchManager.Instance.ChangePlayerSkin(aPlayerNum, aSkin);
    }


    /// <summary>
    /// Ignored for unoccupied slots, or when no pre-start state machine exists. An unchanged state
    /// is not applied again.
    /// </summary>
    public void DoSelectState(int aPlayerNum, int tState, bool isSetSelected = true)
    {
        if (MatchManager.Instance.IsIdAvailiable(aPlayerNum))
            return;

        if (PreStartStateMachine.Ins == null)
            return;

        PlayerSettingsPanelUI.SelectState tSelectState = (PlayerSettingsPanelUI.SelectState)tState;
        PlayerSettingsPanelUI tUI = PreStartStateMachine.Ins.PlayerSettingsState.PlayerSettingsUIs[aPlayerNum];
        if (tUI.State == tSelectState)
            return ;
        tUI.SetSelectGameObjectState(tState, isSetSelected);
    }
    /// <summary>
    /// Stores the seed locally and broadcasts it to all players. ChkGameStartLoadScene treats -1 as
    /// not yet sent.
    /// </summary>
    public void SetAndSendRandomSeed_GameStartLoadScene(NetworkActionType aActionType = NetworkActionType.GameStartLoadScene)
    {
        // The 64-bit tick count is narrowed to int.
        int tRandom = (int)DateTime.Now.Ticks;
        RandomSeed_GameStartLoadScene = tRandom;
        SendRevMessage.SendAction(-1, aActionType, tRandom);
    }
    /// <summary>
    /// Every client stores and broadcasts its own chosen levels. The host also sends the start seed
    /// and gives each AI slot random levels, as many as it chose itself. Each path ends by checking
    /// whether loading can begin.
    /// </summary>
    public void DoSelectLevelReady(List<RoundMatchLevelInfo> aRoundMatchLevelList)
    {
        if (IsActorHost())
        {
            SetAndSendRandomSeed_GameStartLoadScene();
            var tIDList = LevelDataManager.FilteredLevelIds;
            //判断其它玩家的关卡数据
            for (int i = 0; i < PlayerData.Length; ++i)
            {
                var tData = PlayerData[i];
                if(tData.isAI)
                {
                    tData.RoundMatchLevelList.Clear();
                    for (int j = 0; j < aRoundMatchLevelList.Count; ++j)
                    {
                        tData.RoundMatchLevelList.Add(
                            LevelDataManager.AllLevels[tIDList[UnityEngine.Random.Range(0, tIDList.Count)].Key]);
                    }
                    SendRevMessage.SendRoundMatchLevelList(-1, i);
                }
                

            }
        }
        //设置自己的关卡数据
        var tMyData = PlayerData[PlayerNum];
        // Levels are looked up by unique id in LevelDataManager.AllLevels.
        tMyData.RoundMatchLevelList.Clear();
        foreach (var tLevel in aRoundMatchLevelList)
        {
            tMyData.RoundMatchLevelList.Add(LevelDataManager.AllLevels[tLevel.LevelUniqueId]);
        }
        SendRevMessage.SendRoundMatchLevelList(-1, PlayerNum);
        ChkGameStartLoadScene();
    }
    #endregion
    #region //检查


    /// <summary>
    /// Loading waits for the seed and for a non-empty level list from every ready or AI slot.
    /// Whichever client gets the last missing piece starts the game.
    /// </summary>
    public void ChkGameStartLoadScene()
    {
        //加载终止条件
        if (RandomSeed_GameStartLoadScene == -1)
            return;
        // Slots that are neither ready nor AI do not hold up the start.
        foreach (var tData in PlayerData)
        {
            if ((tData.isReady || tData.isAI) && tData.RoundMatchLevelList.Count == 0)
                return;
        }
        //加载
        List<RoundMatchLevelInfo> tRoundMatch = MatchManager.Instance.GetRoundMatch().RoundMatchLevelList;
        // The round match is rebuilt in slot order. Example: slot 0 with levels A,B and slot 1
        // with C gives A,B,C.
        tRoundMatch.Clear();
        foreach (var tData in PlayerData)
        {
            if (tData.isReady || tData.isAI)
            {
                foreach (var tLevel in tData.RoundMatchLevelList)
                {
                    tRoundMatch.Add(new RoundMatchLevelInfo(tLevel.UniqueId, false));
                }
            }
        }
        // Each client seeds Unity's random generator with the shared seed before starting, so
        // random choices made later follow the same sequence on every client.
        UnityEngine.Random.InitState(RandomSeed_GameStartLoadScene);
        PreStartStateMachine.Ins.RoundMatchSettingsState.gameStart(true);
    }
    #endregion

    /// <summary>
    /// A queued handler and its payload. Payloads are the Photon event, a return code, a Player, a
    /// disconnect cause, or null.
    /// </summary>
    class ActionData
    {
        public Action<object> action;
        public object obj;
        public ActionData(Action<object> aAction, object aObj)
        {
            action = aAction;
            obj = aObj;
        }
    }
}
