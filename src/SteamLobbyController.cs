/*
 * Uses Steam lobbies as an invite channel for an online room. The host creates a friends-only
 * lobby for two and opens the Steam invite overlay. When the friend announces itself, the host
 * sends the room details over lobby chat. On the invited side, an accepted invite or a
 * +connect_lobby launch argument joins the lobby. A received RoomInfo message is then stored and
 * the lobby is left, and Update shows a prompt once the menu allows it. OnSteamJoinRoom later
 * loads the online lobby scene if needed, applies the server and joins the named room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class SteamLobbyController : MonoBehaviour
{
    /// <summary>
    /// Set in Start even when Steam is not initialized.
    /// </summary>
    public static SteamLobbyController Ins;

    protected Callback<LobbyEnter_t> m_LobbyEnter;
    protected Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;
    protected Callback<LobbyChatMsg_t> m_LobbyChatMsg;
    private CallResult<LobbyEnter_t> OnLobbyEnterCallResult;
    private CallResult<LobbyCreated_t> OnLobbyCreatedCallResult;

    /// <summary>
    /// Nil means not in a lobby. CreateLobby and DelayShowInviteDialog test this, and
    /// LeaveSteamLobby resets it.
    /// </summary>
    private CSteamID m_Lobby = CSteamID.Nil;
    private CSteamID m_steamID;
    private CSteamID m_friendID;
    /// <summary>
    /// Room details to send as "RoomInfo," plus this string when the friend reports joining; empty
    /// means there is nothing to send.
    /// </summary>
    private string waitSendMsg = "";
    private string[] getArgs;
    private string[] DelayJoinRoomData = new string[4];
    /// <summary>
    /// Last received room details without the RoomInfo header: a server value, a comma and then the
    /// room name, read by OnSteamJoinRoom.
    /// </summary>
    private string FContent = "";

    //就是我需要判斷是否有收到加入的請求,以及因為此次被觸發而不是主動登入遊戲而產生流程變化
    private bool DelayJoinRoom = false;
    /// <summary>
    /// Marks a lobby this client created, so that entering it is not announced with IamJoin;
    /// OnLobbyEnter clears it.
    /// </summary>
    private bool selfCreateLobby = false;
    private bool WaitShowNoticeUI = false;
    private bool AcceptJoinLobby = false;
    private bool FJoinRequested = false;
    /// <summary>
    /// The menu counts as ready whenever MessageMgr reports that an invite prompt can be shown.
    /// </summary>
    private bool IsInMenu()
    {
        return MessageMgr.Ins.ChkCanShowInviteAsk();
    }
    private bool IsSteamLobbyCanUse()
    {
        return true;
    }
    private void DoShowSteamNoticeUI()
    {
        MessageMgr.Ins.ShowInviteAsk();
    }
    /// <summary>
    /// int.Parse throws if the first field of FContent is not an integer.
    /// </summary>
    public void OnSteamJoinRoom()
    {
        string[] Data = FContent.Split(',');
        int selectServerValue = int.Parse(Data[0]);
        string roomName = Data[1];
        StartCoroutine(WaitJoinRoom(selectServerValue, roomName));
    }
    public void DoSendInviteSteamFriend(int aSelectServerValue, string aRoomName)
    {
        // For example, server 2 and room "abc" give "2,abc", which the friend receives as
        // "RoomInfo,2,abc".
        string content = aSelectServerValue.ToString() + "," + aRoomName;
        DoSendInviteSteamFriend(content);
    }
    private IEnumerator WaitJoinRoom(int aSelectServerValue, string aRoomName)
    {
        if (OnlineLobbyStateMachine.Ins == null)
        {
            SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.OnlineLobby);
        }
        // Each of the two waits gives up silently after 20 seconds of game time, and the room is
        // then not joined.
        float time = UnityEngine.Time.time;
        while (OnlineLobbyStateMachine.Ins == null)
        {
            yield return null;
            if (Mathf.Abs(UnityEngine.Time.time - time) > 20f)
            {
                yield break;
            }
        }
        // The room is joined only after NetworkMgr reports InLobby, which is awaited after
        // applying the server selection.
        OnlineLobbyStateMachine.Ins.OnServerSelectApply(aSelectServerValue);
        time = UnityEngine.Time.time;
        while (!NetworkMgr.Ins.InLobby)
        {
            yield return null;
            if (Mathf.Abs(UnityEngine.Time.time - time) > 20f)
            {
                yield break;
            }
        }
        OnlineLobbyStateMachine.Ins.JoinOnlineRoom(aRoomName, true);
        yield return null;
    }
    private void Start()
    {
        Ins = this;
        // Without Steam no callbacks are created and FIsInit stays false, so Update and the string
        // overload of DoSendInviteSteamFriend do nothing.
        if (!SteamManager.Initialized)
        {
            return;
        }
        getArgs = Environment.GetCommandLineArgs();
        ArgsReader(getArgs);
        //取得目前steam user id
        m_steamID = SteamUser.GetSteamID();
        //當自己加入Lobby時觸發
        m_LobbyEnter = Callback<LobbyEnter_t>.Create(new Callback<LobbyEnter_t>.DispatchDelegate(this.OnLobbyEnter));
        //收到訊息時
        m_LobbyChatMsg = Callback<LobbyChatMsg_t>.Create(new Callback<LobbyChatMsg_t>.DispatchDelegate(this.OnLobbyChatMsg));
        //點擊Join時
        m_GameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(new Callback<GameLobbyJoinRequested_t>.DispatchDelegate(this.OnGameLobbyJoinRequested));
        //進入lobby時
        OnLobbyEnterCallResult = CallResult<LobbyEnter_t>.Create(OnLobbyEnter);
        //創建lobby時
        OnLobbyCreatedCallResult = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        FIsInit = true;
    }
    private bool FIsInit = false;
    void Update()
    {
        if (!FIsInit)
        {
            return;
        }
        // The prompt appears only after room details have arrived and once the menu can show it,
        // and the flag is cleared so it shows once.
        if (DelayJoinRoom && IsSteamLobbyCanUse() && IsInMenu())
        {
            DoShowSteamNoticeUI();
            DelayJoinRoom = false;
        }
    }
    private void ArgsReader(string[] args)
    {
        if (args.Length != 0)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // The lobby id is the next argument, converted from decimal text.
                if (args[i] == "+connect_lobby")
                {
                    DoJoinLobby((CSteamID)Convert.ToUInt64(args[i + 1]));
                    return;
                }
            }
        }
    }
    private void DoJoinLobby(CSteamID lobbyID)
    {
        SteamMatchmaking.JoinLobby(lobbyID);
    }
    public void ClearWaitSendMsg()
    {
        waitSendMsg = "";
    }
    public void DoSendInviteSteamFriend(string msg)
    {
        if (!FIsInit)
        {
            return;
        }
        // Stores the room details, creates a lobby if there is none, and 0.4 seconds later opens
        // the invite overlay if a lobby id has arrived by then.
        waitSendMsg = msg;
        CreateLobby();
        StartCoroutine(DelayShowInviteDialog());
    }
    private IEnumerator DelayShowInviteDialog()
    {
        yield return new WaitForSeconds(0.4f);
        if (m_Lobby != CSteamID.Nil)
        {
            ShowSteamInviteFriendDialog();
        }
    }
    public void CreateLobby()
    {
        if (m_Lobby != CSteamID.Nil)
        {
            return;
        }
        // Friends-only with room for two members: the host and one invited friend.
        SteamAPICall_t steamAPICall = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 2);
        OnLobbyCreatedCallResult.Set(steamAPICall);
        selfCreateLobby = true;
    }
    //切換到steam打開好友視窗
    public void ShowSteamInviteFriendDialog()
    {
        SteamFriends.ActivateGameOverlayInviteDialog(m_Lobby);
    }
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
    {
        // Any current lobby is left before joining the invited one. If the menu cannot show the
        // prompt, a NotInMenu message is sent one second later so the host can reply to the
        // friend.
        FJoinRequested = true;
        LeaveSteamLobby();
        DoJoinLobby(pCallback.m_steamIDLobby);
        if (!IsInMenu())
        {
            StartCoroutine(DelaySendMsg(1, "NotInMenu"));
        }
    }
    private void OnLobbyEnter(LobbyEnter_t pCallback)
    {
        // Both creator and joiner arrive here. Only a joiner that is in the menu announces itself
        // with IamJoin after one second, which makes the host send RoomInfo.
        m_Lobby = (CSteamID)pCallback.m_ulSteamIDLobby;
        RefreshFriendData();
        if (!selfCreateLobby && IsInMenu())
        {
            StartCoroutine(DelaySendMsg(1, "IamJoin"));
        }
        else
        {
            selfCreateLobby = false;
        }
    }
    private void OnLobbyEnter(LobbyEnter_t pCallback, bool bIOFailure)
    {
        m_Lobby = (CSteamID)pCallback.m_ulSteamIDLobby;
        RefreshFriendData();
    }
    private void RefreshFriendData()
    {
        // With two or more members, the friend is the lobby owner, or member index 1 when this
        // user is the owner.
        if (SteamMatchmaking.GetNumLobbyMembers(m_Lobby) > 1)
        {
            CSteamID oid = SteamMatchmaking.GetLobbyOwner(m_Lobby);
            if (oid == m_steamID)
            {
                m_friendID = SteamMatchmaking.GetLobbyMemberByIndex(m_Lobby, 1);
            }
            else
            {
                m_friendID = oid;
            }
        }
    }
    private void OnLobbyChatMsg(LobbyChatMsg_t pCallback)
    {
        // Own messages are ignored, and any other sender becomes the friend.
        if (((CSteamID)pCallback.m_ulSteamIDUser).CompareTo(m_steamID) == 0)
        {
            return;
        }
        if (((CSteamID)pCallback.m_ulSteamIDUser).CompareTo(m_friendID) != 0)
        {
            m_friendID = (CSteamID)pCallback.m_ulSteamIDUser;
        }
        CSteamID steamIDUser;
        byte[] buffer = new byte[0x1000];
        EChatEntryType lol;
        SteamMatchmaking.GetLobbyChatEntry((CSteamID)pCallback.m_ulSteamIDLobby, (int)pCallback.m_iChatID, out steamIDUser, buffer, buffer.Length, out lol);
        // The buffer holds up to 4096 bytes and the rest is zero-filled; the '&' appended by
        // DoSendLobbyMsg marks the end, so the first split part is the message.
        string[] msg = System.Text.Encoding.UTF8.GetString(buffer).Split('&');
        ReadChatMsg(msg[0]);
    }
    private void ReadChatMsg(string msg)
    {
        switch (msg)
        {
            case "IamJoin":
                // Room details are sent only if some are pending, the host is in a network room
                // and is its host.
                if (waitSendMsg != "" && NetworkMgr.Ins.InRoom && NetworkMgr.Ins.IsActorHost())
                {
                    DoSendLobbyMsg("RoomInfo," + waitSendMsg);
                }
                break;
            case "NotInMenu":
                // NotInMenu arrives at the host, which answers the invitee through Steam friend
                // chat.
                SteamFriends.ReplyToFriendMessage(m_friendID, "Please accept the invitation in main menu.");
                break;
            default:
                DoCheckInviteMsg(msg);
                break;
        }
    }
    private IEnumerator DelaySendMsg(float timer, string msg)
    {
        yield return new WaitForSeconds(timer);
        DoSendLobbyMsg(msg);
    }
    private void DoCheckInviteMsg(string content)
    {
        string[] contentData = content.Split(',');
        // Needs a header and at least two fields. "RoomInfo,2,abc" stores "2,abc" and arms the
        // prompt, while "RoomInfo,2" is ignored. The Steam lobby is then left, since joining the
        // room needs only FContent.
        if (contentData.Length >= 3)
        {
            if (contentData[0] == "RoomInfo")
            {
                string noHeadStr = "";
                for (int i = 1; i < contentData.Length; i++)
                {
                    if (noHeadStr == "")
                    {
                        noHeadStr = contentData[i];
                    }
                    else
                    {
                        noHeadStr += "," + contentData[i];
                    }
                }
                //收到邀請之後
                FContent = noHeadStr;
                DelayJoinRoom = true;
                WaitShowNoticeUI = false;
                FJoinRequested = false;
                LeaveSteamLobby();
            }
        }
    }
    private void DoConnectToPhotonRoom()
    {
        // Joins the room from the stored details and clears the prompt and accept flags.
        OnSteamJoinRoom();
        DelayJoinRoom = false;
        AcceptJoinLobby = false;
    }
    private void DoSendLobbyMsg(string msg)
    {
        // The '&' terminator lets the receiver cut off the unused part of its buffer.
        msg += "&";
        byte[] msgByte = System.Text.Encoding.UTF8.GetBytes(msg);
        bool bSend = SteamMatchmaking.SendLobbyChatMsg(m_Lobby, msgByte, msgByte.Length);
    }
    private void OnLobbyCreated(LobbyCreated_t pCallback, bool bIOFailure)
    {
        // Records the created lobby id, which DelayShowInviteDialog checks.
        m_Lobby = (CSteamID)pCallback.m_ulSteamIDLobby;
    }
    /**啟動Accept狀態**/
    public void AcceptJoinRoom()
    {
        AcceptJoinLobby = true;
    }
    //離開
    public void LeaveSteamLobby()
    {
        // Does nothing when not in a lobby.
        if (m_Lobby != CSteamID.Nil)
        {
            SteamMatchmaking.LeaveLobby(m_Lobby);
            m_Lobby = CSteamID.Nil;
        }
    }
    public string GetFriendName()
    {
        // Uses the last known friend, set by RefreshFriendData or by incoming chat.
        return SteamFriends.GetFriendPersonaName(m_friendID);
    }
}
