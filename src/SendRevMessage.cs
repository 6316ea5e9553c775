/*
 * Encodes and decodes the game's multiplayer messages, all sent as Photon events with code 0. A
 * sender calls NewSend to start a fresh buffer whose first byte is the message kind, appends
 * fields through the shared static Writer, then calls a DoSend overload to flush and raise the
 * event; a NewSend before DoSend discards the unsent message. On receipt RevMsg records the
 * sender's actor ID and player number from NetworkMgr, reads the kind byte and hands the reader to
 * the matching _Rev handler, which must read fields in exactly the order its Send method wrote
 * them. Many handlers drop messages from senders without a player number, and several accept only
 * the host or only writes to the sender's own slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Photon.Realtime;
using UnityEngine.EventSystems;


public class SendRevMessage
{
    

    //send
    
    /// <summary>
    /// 傳訊&接收
    /// </summary>
    static MemoryStream FStream = null;
    /// <summary>
    /// Scratch list reused by _RevActorList, cleared at the start of each use.
    /// </summary>
    static List<int> FIntList = new List<int>();
    /// <summary>
    /// Replaced by every NewSend; it stays null until the first NewSend, so a DoSend before that
    /// throws.
    /// </summary>
    public static BinaryWriter Writer { get; private set; } = null;
    /// <summary>
    /// Identity of the sender of the message being decoded, copied in RevMsg; handlers treat a
    /// player number of -1 as no slot and ignore the message.
    /// </summary>
    public static int SendActorID { get; private set; }
    public static int SendPlayerNum { get; private set; }

    public static bool SendNetworkMessage(byte[] bytes)
    {
        // Reliable send with default event options; returns Photon's result, false when the event
        // was not sent.
        var SendMsg = PhotonNetwork.RaiseEvent(0, bytes, null, SendOptions.SendReliable);
        return SendMsg;
    }

    public static bool SendNetworkMessage(int aSendActorID, byte[] bytes)
    {
        // Same as above, but delivered only to the one actor given.
        RaiseEventOptions aOptions = new RaiseEventOptions();
        aOptions.TargetActors = new int[] { aSendActorID };
        var SendMsg = PhotonNetwork.RaiseEvent(0, bytes, aOptions, SendOptions.SendReliable);
        return SendMsg;
    }



    //===== Send =====

    /// <summary>
    /// 開始新訊息
    /// 傳送格式
    /// 0.資料kind
    /// </summary>
    public static void NewSend(NetworkMessageType aKind = NetworkMessageType.RevSendMsg)
    {
        // A new stream per message means a buffer is never written to again after its bytes were
        // handed to Photon; the kind byte written here is what RevMsg dispatches on.
        FStream = new MemoryStream();
        Writer = new BinaryWriter(FStream);
        Writer.Write((byte)aKind);
    }
    /// <summary>
    /// 傳送
    /// </summary>
    public static void DoSend()
    {
        // Flush moves buffered writer data into FStream before ToArray copies it; a failed send is
        // only logged.
        Writer.Flush();
        bool SendSucceeful = true;
        var SendMsg = PhotonNetwork.RaiseEvent(0, FStream.ToArray(), null, SendOptions.SendReliable);
        if (!SendMsg) SendSucceeful = false;

        if (!SendSucceeful) Debug.LogError("Send fail");
    }
    public static void DoSend(int ActorID)
    {
        // -1 is the broadcast convention every Send method passes through, handled by the
        // default-options overload.
        if (ActorID == -1)
        {
            DoSend();
            return;
        }
        Writer.Flush();
        RaiseEventOptions aOptions = new RaiseEventOptions();
        aOptions.TargetActors = new int[] { ActorID };
        if (aOptions.TargetActors.Length == 0) 
            return;
        var SendMsg = PhotonNetwork.RaiseEvent(0, FStream.ToArray(), aOptions, SendOptions.SendReliable);
    }
    public static void DoSend(int[] aTargetActors)
    {
        // Unlike the other overloads this uses SendUnreliable, so delivery and order are not
        // guaranteed.
        Writer.Flush();
        RaiseEventOptions aOptions = new RaiseEventOptions();
        aOptions.TargetActors = aTargetActors;
        var SendMsg = PhotonNetwork.RaiseEvent(0, FStream.ToArray(), aOptions, SendOptions.SendUnreliable);
    }



    //===== Receive =====

    /// <summary>
    /// 收到訊息 解碼&判斷類型
    /// </summary>
    public static void RevMsg(byte[] serializedNetworkMessage)
    {
        // Captured before decoding so handlers, and any replies they send, know who sent this
        // message.
        SendActorID = NetworkMgr.Ins.SendActorID;
        SendPlayerNum = NetworkMgr.Ins.SendPlayerNum;
        using (MemoryStream ms = new MemoryStream(serializedNetworkMessage))
        {
            using (BinaryReader reader = new BinaryReader(ms))
            {
                // A kind byte matching no branch falls through every test and the message is
                // ignored.
                byte By = reader.ReadByte();
                NetworkMessageType Kind = (NetworkMessageType)By;
                if (Kind == NetworkMessageType.RevSendMsg)
                {
                    _RevMsg(reader);
                }
                else if (By >= 10 && By <= 14)
                {
                    // The raw byte is passed on so _RevInputMsg can compare it with the Button
                    // kinds; because this range is tested before the later named kinds, any of
                    // them whose value lay in 10–14 would be handled as input.
                    _RevInputMsg(reader, By);
                }
                else if (Kind == NetworkMessageType.PlayerInfo)
                {
                    _RevPlayerInfo(reader);
                }
                else if (Kind == NetworkMessageType.ActorList)
                {
                    _RevActorList(reader);
                }
                else if (Kind == NetworkMessageType.ActorHost)
                {
                    _RevActorHost(reader);
                }
                else if (Kind == NetworkMessageType.SelectColor)
                {
                    _RevSelectColor(reader);
                }
                else if (Kind == NetworkMessageType.SelectSkin)
                {
                    _RevSelectSkin(reader);
                }
                else if (Kind == NetworkMessageType.SelectState)
                {
                    _RevSelectState(reader);
                }
                else if (Kind == NetworkMessageType.GetSelectData)
                {
                    _RevGetSelectData(reader);
                }
                else if (Kind == NetworkMessageType.PlayerData)
                {
                    _RevPlayerData(reader);
                }
                else if (Kind == NetworkMessageType.SelectLevelMoveDir)
                {
                    _RevSelectLevel(reader);
                }
                else if (Kind == NetworkMessageType.RandomSeed)
                {
                    _RevRandomSeed(reader);
                }
                else if (Kind == NetworkMessageType.Action)
                {
                    _RevAction(reader);
                }
                else if (Kind == NetworkMessageType.InputCount)
                {
                    _RevInputCount(reader);
                }
                else if (Kind == NetworkMessageType.AIPlayerLeave)
                {
                    _RevAIPlayerLeave(reader);
                }
                else if (Kind == NetworkMessageType.RoundMatchLevelList)
                {
                    _RevRoundMatchLevelList(reader);
                }
                else if (Kind == NetworkMessageType.GameState)
                {
                    _RevGameState(reader);
                }
                else if (Kind == NetworkMessageType.SelectAction)
                {
                    _RevSelectAction(reader);
                }
                else if (Kind == NetworkMessageType.LeaveRoom)
                {
                    _RevLeaveRoom(reader);
                }
                else if (Kind == NetworkMessageType.TransitionToStateRoundMatch)
                {
                    _RevTransitionToStateRoundMatch(reader);
                }
                else if (Kind == NetworkMessageType.LevelIdxList)
                {
                    _RevLevelIdxList(reader);
                }

            }
        }
    }
    static void _RevMsg(BinaryReader reader)
    {
        
    }

    static bool IsValidPlayerNum(int aPlayerNum)
    {
        // Guards wire bytes before they index PlayerData; rejects negatives and values past the
        // array.
        return aPlayerNum >= 0 && aPlayerNum < NetworkMgr.Ins.PlayerData.Length;
    }

    static bool CanWritePlayerNum(int aPlayerNum)
    {
        if (!IsValidPlayerNum(aPlayerNum))
            return false;
        // A sender may change only its own slot unless it is the host. Example: the sender in slot
        // 1 writing slot 2 is rejected unless its actor ID equals ActorHostID.
        return aPlayerNum == SendPlayerNum || SendActorID == NetworkMgr.Ins.ActorHostID;
    }


    //===== InputMsg =====

    public static void SendInputMsg(int ActorID, Vector2Int aDirection)
    {
        // The kind byte alone carries the direction, so there is no payload. Horizontal wins: (1,
        // 1) becomes Button_Right, and (0, 0) stays Button_None.
        NetworkMessageType aKind = NetworkMessageType.Button_None;
        if      (aDirection.x <  0) aKind = NetworkMessageType.Button_Left;
        else if (aDirection.x >  0) aKind = NetworkMessageType.Button_Right;
        else if (aDirection.y >  0) aKind = NetworkMessageType.Button_Up;
        else if (aDirection.y <  0) aKind = NetworkMessageType.Button_Down;
        NewSend(aKind);
        DoSend(ActorID);
    }
    static void _RevInputMsg(BinaryReader reader, byte aKind)
    {
        if (SendPlayerNum == -1) 
            return;

        // A kind with no case here, such as Button_None, leaves a zero vector, which is still
        // passed to the input buffer.
        Vector2Int aDirection = new Vector2Int();
        switch (aKind)
        {
            case (int)NetworkMessageType.Button_Left:   aDirection.x = -1; break;
            case (int)NetworkMessageType.Button_Right:  aDirection.x =  1; break;
            case (int)NetworkMessageType.Button_Up:     aDirection.y =  1; break;
            case (int)NetworkMessageType.Button_Down:   aDirection.y = -1; break;
        }
        InputBufferMgr.Ins.RevDirection(SendPlayerNum, aDirection);
    }


    //===== PlayerInfo =====

    public static void SendPlayerInfo(int ActorID, string aSteamID, byte[] aImgData)
    {
        NewSend(NetworkMessageType.PlayerInfo);
        // Layout: length-prefixed string, an Int32 image length with -1 meaning no image, then the
        // raw image bytes.
        Writer.Write(aSteamID);

        if (aImgData == null)
        {
            Writer.Write(-1);
        }
        else
        {
            Writer.Write(aImgData.Length);
            Writer.Write(aImgData);
        }
        DoSend(ActorID);
    }
    static void _RevPlayerInfo(BinaryReader reader)
    {
        string aSteamID = reader.ReadString();
        int aImgDataLength = reader.ReadInt32();
        byte[] aImgData = null;
        // Any negative length gives a null image; the result is stored under the sender's actor
        // ID.
        if (aImgDataLength >= 0)
        {
            aImgData = reader.ReadBytes(aImgDataLength);
        }
        NetworkMgr.Ins.AddActorName(SendActorID, aSteamID, aImgData);
    }

    //===== ActorHost =====

    public static void SendActorHost(int ActorID)
    {
        NewSend(NetworkMessageType.ActorHost);
        // Payload is the Int32 host actor ID followed by the host name string.
        Writer.Write(NetworkMgr.Ins.ActorHostID);
        Writer.Write(NetworkMgr.Ins.HostName);
        DoSend(ActorID);
    }
    public static void _RevActorHost(BinaryReader reader)
    {
        NetworkMgr.Ins.ActorHostID = reader.ReadInt32();
        NetworkMgr.Ins.HostName = reader.ReadString();
        // The host values are stored either way; the UI refresh runs only while the
        // player-settings state exists.
        if (PlayerSettingsState.Ins != null)
        {
            PlayerSettingsState.Ins.UpdateAllImgHost();
            PlayerSettingsState.Ins.ChkHostPlayer();
        }
    }

    //===== ActorList =====

    public static void SendActorList(int ActorID)
    {
        NewSend(NetworkMessageType.ActorList);
        Writer.Write(NetworkMgr.Ins.ActorHostID);
        Writer.Write(NetworkMgr.Ins.HostName);
        // Count goes out as one byte to match ReadByte on the receiver, followed by one Int32 per
        // actor.
        Writer.Write((byte)NetworkMgr.Ins.ActorList.Count);
        foreach (var aActorID in NetworkMgr.Ins.ActorList)
        {
            Writer.Write(aActorID);
        }
        DoSend(ActorID);
    }
    static void _RevActorList(BinaryReader reader)
    {
        NetworkMgr.Ins.ActorHostID = reader.ReadInt32();
        NetworkMgr.Ins.HostName = reader.ReadString();
        FIntList.Clear();

        int aActorCount = reader.ReadByte();
        for (int i = 0; i < aActorCount; ++i)
        {
            FIntList.Add(reader.ReadInt32());
        }

        // Read before IsInitActorList is set below, so it is true only for the first actor list
        // this client receives; the stay-time reset, ready-state reset and pre-start scene load
        // then run just that once.
        bool IsRoomStateZero = !NetworkMgr.Ins.IsInitActorList;

        // On first receipt the client sets room state 0, adds its own actor ID if absent,
        // broadcasts its player info, and broadcasts a GetSelectData request that each receiver
        // answers with its player data.
        if (!NetworkMgr.Ins.IsInitActorList)
        {
            NetworkMgr.Ins.SetRoomState( 0 );
            NetworkMgr.Ins.IsInitActorList = true;
            if (!FIntList.Contains(NetworkMgr.Ins.MyActorID()))
                FIntList.Add(NetworkMgr.Ins.MyActorID());
            NetworkMgr.Ins.SendPlayerInfo(-1, true);
            SendGetSelectData(-1);
        }

        // Actor players are cleared and re-added in the order of the received list.
        NetworkMgr.Ins.ClearActorPlayer();
        for (int i = 0; i < FIntList.Count; ++i)
        {
            NetworkMgr.Ins.AddActorPlayer(FIntList[i], true);
        }
        //自己最後加
        NetworkMgr.Ins.ChkPlayerNum();

        if (IsRoomStateZero)
        {
            NetworkMgr.Ins.InitStayInRoomTime();
            NetworkMgr.Ins.ReadyState[0] = 0;
            NetworkMgr.Ins.ReadyState[1] = 0;
        }
        
        if (PlayerSettingsState.Ins != null)
        {
            PlayerSettingsState.Ins.UpdateAllImgHost();
        }
        if ((OnlineLobbyStateMachine.Ins != null) && IsRoomStateZero)
        {
            OnlineLobbyStateMachine.Ins.LoadPreStartScene();
        }
    }


    //===== SelectColor =====

    public static void SendSelectColor(int ActorID, int aColor, int aPlayerNum)
    {
        NewSend(NetworkMessageType.SelectColor);
        // Slot then color, one byte each, so values above 255 wrap.
        Writer.Write((byte)aPlayerNum);
        Writer.Write((byte)aColor);
        DoSend(ActorID);
    }
    static void _RevSelectColor(BinaryReader reader)
    {
        if (SendPlayerNum == -1) 
            return;
        int aPlayerNum = reader.ReadByte();
        int aColor = reader.ReadByte();
        // Messages for invalid or unauthorized slots, or repeating the stored color, stop here
        // with no UI change or sound.
        if (!CanWritePlayerNum(aPlayerNum))
            return;
        if (NetworkMgr.Ins.PlayerData[aPlayerNum].color == aColor) 
            return;
        if (PlayerSettingsState.Ins != null)
        {
            // The selector UI is moved first, then NetworkMgr applies the choice and a sound
            // plays.
            var aLoopSelectorCallback = PlayerSettingsState.Ins.PlayerSettingsUIs[aPlayerNum].ColorSelector.GetComponent<LoopSelectorCallback>();
            aLoopSelectorCallback.onValueChanged(aColor);
        }
        NetworkMgr.Ins.DoSelectColor(aPlayerNum, aColor);
        AudioManager.Play3dSoundAtCamera("UIPop0", 1.5f);
        // The host compares against its match settings; if they differ the host's color wins, is
        // rebroadcast to all clients and is the value stored below.
        if (NetworkMgr.Ins.IsActorHost())
        {
            var aPlayerMatchSettings = MatchManager.Instance.GetPlayerMatchSettings(aPlayerNum);
            if ((aPlayerMatchSettings != null))
            {
                if (aPlayerMatchSettings.ColorId != aColor)
                {
                    aColor = aPlayerMatchSettings.ColorId;
                    SendSelectColor(-1, aColor, aPlayerNum);
                }
            }
        }
        // Stored last so the equality check above sees it on the next message.
        NetworkMgr.Ins.PlayerData[aPlayerNum].color = aColor;
    }

    //===== SelectSkin =====

    public static void SendSelectSkin(int ActorID, int aSkin)
    {
        NewSend(NetworkMessageType.SelectSkin);
        // No slot is sent; the receiver applies the skin to the sender's own slot.
        Writer.Write((byte)aSkin);
        DoSend(ActorID);
    }
    static void _RevSelectSkin(BinaryReader reader)
    {
        if (SendPlayerNum == -1) 
            return;
        int aSkin = reader.ReadByte();
        // An unchanged skin returns early without sound; otherwise it is stored before
        // DoSelectSkin runs.
        if (NetworkMgr.Ins.PlayerData[SendPlayerNum].skin == aSkin) 
            return;
        NetworkMgr.Ins.PlayerData[SendPlayerNum].skin = aSkin;
        NetworkMgr.Ins.DoSelectSkin(SendPlayerNum, aSkin);
        AudioManager.Play3dSoundAtCamera("UIPop0", 1.0f);
    }

    //===== SelectState =====

    public static void SendSelectState(int ActorID, int aState)
    {
        NewSend(NetworkMessageType.SelectState);
        Writer.Write((byte)aState);
        DoSend(ActorID);
    }
    static void _RevSelectState(BinaryReader reader)
    {
        if (SendPlayerNum == -1) 
            return;
        // The byte is cast straight to SelectState and stored as its int value.
        PlayerSettingsPanelUI.SelectState aState = (PlayerSettingsPanelUI.SelectState)reader.ReadByte();
        NetworkMgr.Ins.PlayerData[SendPlayerNum].selectState = (int)aState;
        NetworkMgr.Ins.DoSelectState(SendPlayerNum, (int)aState, true);
    }

    //===== GetSelectData =====

    public static void SendGetSelectData(int ActorID)
    {
        // Request with no payload asking receivers to send their player data back.
        NewSend(NetworkMessageType.GetSelectData);
        DoSend(ActorID);
    }
    static void _RevGetSelectData(BinaryReader reader)
    {
        // Every receiver first answers with its own slot, sent only to the requester.
        SendPlayerData(SendActorID);

        // The host also seats the requester: a slot not available in MatchManager is vacated, then
        // rejoined and set to select state 1, and the requester gets its own slot back followed by
        // every AI slot.
        if (NetworkMgr.Ins.IsActorHost())
        {
            int aPlayerNum = SendPlayerNum;
            if (IsValidPlayerNum(aPlayerNum))
            {
                if (!MatchManager.Instance.IsIdAvailiable(aPlayerNum))
                {
                    MatchManager.Instance.LeavePlayer(aPlayerNum);
                }
                MatchManager.Instance.JoinPlayer(aPlayerNum, false);
                NetworkMgr.Ins.DoSelectState(aPlayerNum, 1, false);
                NetworkMgr.Ins.DoPlayerInAndOutEvent();

                SendPlayerData(SendActorID, SendPlayerNum); //只需發送給申請的ActorID，不用對所有人都送
            }

            for (int i = 0; i < NetworkMgr.Ins.PlayerData.Length; ++i)
            {
                if (NetworkMgr.Ins.PlayerData[i].isAI)
                    SendPlayerData(SendActorID, i);
            }
        }
    }


    //===== PlayerData =====

    public static void SendPlayerData(int ActorID)
    {
        // Sends the local player's own slot.
        SendPlayerData(ActorID, NetworkMgr.Ins.PlayerNum);
    }
    public static void SendPlayerData(int ActorID, int aPlayerNum)
    {
        // Nothing is sent while this client has no player number, even when another slot was
        // requested.
        if (NetworkMgr.Ins.PlayerNum == -1) return;
        NewSend(NetworkMessageType.PlayerData);
        // Layout: slot byte, isAI bool, color, skin and select-state bytes, then for human slots a
        // count byte and one byte per level index; AI slots end after the select state.
        var aSPS = NetworkMgr.Ins.PlayerData[aPlayerNum];
        Writer.Write((byte)aPlayerNum);
        Writer.Write((bool)aSPS.isAI);
        Writer.Write((byte)aSPS.color);
        Writer.Write((byte)aSPS.skin);
        Writer.Write((byte)aSPS.selectState);
        
        if (!aSPS.isAI)
        {
            Writer.Write((byte)aSPS.LevelIdxList.Count);
            for (int i = 0; i < aSPS.LevelIdxList.Count; ++i)
            {
                Writer.Write((byte)aSPS.LevelIdxList[i]);
            }
        }
        
        DoSend(ActorID);
    }

    static private void _RevPlayerData(BinaryReader reader)
    {

        if (SendPlayerNum == -1) 
            return;

        int aPlayerNum = reader.ReadByte();
        if (!CanWritePlayerNum(aPlayerNum))
            return;
        var aSPS = NetworkMgr.Ins.PlayerData[aPlayerNum];

        aSPS.isAI = reader.ReadBoolean();
        aSPS.color = reader.ReadByte();
        aSPS.skin = reader.ReadByte();
        aSPS.selectState = reader.ReadByte();
        
        // The list is read only for a human slot belonging to the sender; when the host sends
        // another human's slot, its list bytes stay unread at the end of the stream.
        if (!aSPS.isAI && (aPlayerNum == SendPlayerNum))
        {
            aSPS.LevelIdxList.Clear();
            int aCount = reader.ReadByte();
            for (int i = 0; i < aCount; ++i)
            {
                aSPS.LevelIdxList.Add(reader.ReadByte());
            }
        }
        
        // Human slots are marked ready and AI slots not ready on every update.
        aSPS.isReady = !aSPS.isAI;
        
        // For this client's own slot the received list is replaced by the local filtered list,
        // which is then broadcast so peers hold this client's version.
        if (aPlayerNum == NetworkMgr.Ins.PlayerNum)
        {
            aSPS.LevelIdxList = LevelDataManager.GetFilteredLevelListNo;
            SendLevelIdxList(-1);
        }

        NetworkMgr.Ins.ChkSelectCharacter();
        NetworkMgr.Ins.DoPlayerInAndOutEvent();
    }

    public static void SendAIPlayerLeave(int ActorID, int aPlayerNum)
    {
        NewSend(NetworkMessageType.AIPlayerLeave);
        Writer.Write((byte)aPlayerNum);
        DoSend(ActorID);
    }
    static private void _RevAIPlayerLeave(BinaryReader reader)
    {
        // Only the host may remove an AI player; the slot becomes non-AI and not ready.
        if (SendActorID != NetworkMgr.Ins.ActorHostID)
            return;
        
        int aPlayerNum = reader.ReadByte();
        if (!IsValidPlayerNum(aPlayerNum))
            return;
        var aSPS = NetworkMgr.Ins.PlayerData[aPlayerNum];
        aSPS.isAI = false;
        aSPS.isReady = false;
        NetworkMgr.Ins.ChkSelectCharacter();
    }

    public static void SendSelectLevel(int ActorID, int aMoveDir)
    {
        NewSend(NetworkMessageType.SelectLevelMoveDir);
        // The direction travels as one byte and is read back as EventSystems MoveDirection.
        Writer.Write((byte)aMoveDir);
        DoSend(ActorID);
    }
    static private void _RevSelectLevel(BinaryReader reader)
    {
        if (SendActorID != NetworkMgr.Ins.ActorHostID) 
            return;
        if (PreStartStateMachine.Ins == null) 
            return;
        if (PlayerSettingsState.Ins == null) 
            return;
        MoveDirection aMoveDir = (MoveDirection)reader.ReadByte();
        int aPlayerNum = NetworkMgr.Ins.GetActorPlayerNum(NetworkMgr.Ins.ActorHostID);
        // The move is replayed on the host's own panel through its PlayerInputModule, mirroring
        // the host's navigation; MoveDirection.None yields a zero vector.
        if (aPlayerNum < 0 || aPlayerNum >= PlayerSettingsState.Ins.PlayerSettingsUIs.Count)
            return;
        Vector2 aDirection = new Vector2();
        switch (aMoveDir)
        {
            case MoveDirection.Left:    aDirection.x = -1; break;
            case MoveDirection.Right:   aDirection.x =  1; break;
            case MoveDirection.Up:      aDirection.y =  1; break;
            case MoveDirection.Down:    aDirection.y = -1; break;
        }
        var aPlayerInputModule = PlayerSettingsState.Ins.PlayerSettingsUIs[aPlayerNum].EventSystem.GetComponent<PlayerInputModule>();
        aPlayerInputModule.DoExecuteEvents(aDirection);
    }


    //===== RandomSeed =====

    public static void SendRandomSeed(int ActorID, int aRandomSeed)
    {
        NewSend(NetworkMessageType.RandomSeed);
        Writer.Write(aRandomSeed);
        DoSend(ActorID);
    }
    static void _RevRandomSeed(BinaryReader reader)
    {
        // Reseeds Unity's global generator, so clients that draw from Random in the same order get
        // the same values.
        UnityEngine.Random.InitState(reader.ReadInt32());
    }

    //===== Action =====

    public static void SendAction(int ActorID, NetworkActionType aAction, int aRandomSeed)
    {
        NewSend(NetworkMessageType.Action);
        // Action byte, then Int32 seed; the seed is written even for actions that ignore it.
        Writer.Write((byte)aAction);
        Writer.Write(aRandomSeed);
        DoSend(ActorID);
    }
    static void _RevAction(BinaryReader reader)
    {
        // Only the host's actions count; both fields are read even for an unknown action, which is
        // then ignored.
        if (SendActorID != NetworkMgr.Ins.ActorHostID) 
            return;

        NetworkActionType aAction = (NetworkActionType)reader.ReadByte();
        int aRandomSeed = reader.ReadInt32();
        switch (aAction)
        {
            default:
                break;
            case NetworkActionType.GameStartLoadScene:
                NetworkMgr.Ins.RandomSeed_GameStartLoadScene = aRandomSeed;
                break;

            case NetworkActionType.SelectCustomMatchPageFirstSelector:
                // Sets room state 1, reseeds, and simulates a downward press on the sender's
                // panel, which the host check makes the host's panel.
                NetworkMgr.Ins.SetRoomState(1);
                UnityEngine.Random.InitState(aRandomSeed);
                PlayerSettingsState.Ins.PlayerSettingsUIs[SendPlayerNum].EventSystem.GetComponent<PlayerInputModule>().DoExecuteEvents(new Vector2(0, -1));
                break;
                
            case NetworkActionType.GameCustomStartLoadScene:
                // Stores and applies the seed, then starts the custom match if its settings state
                // exists.
                NetworkMgr.Ins.RandomSeed_GameStartLoadScene = aRandomSeed;
                UnityEngine.Random.InitState(aRandomSeed);
                if (CustomMatchSettingsState.Ins != null)
                {
                    CustomMatchSettingsState.Ins.gameStart();
                }
                break;

        }
    }

    //===== InputCount =====

    public static int[] InputCount = new int[4];

    public static int SendInputNum = 0;
    public static int RevInputNum = 0;
    public static void SendInputCount(int ActorID, int aInputCount)
    {
        
        NewSend(NetworkMessageType.InputCount);
        Writer.Write(aInputCount);
        DoSend(ActorID);
    }
    static void _RevInputCount(BinaryReader reader)
    {
        // InputCount holds the latest count each player reported, indexed by the sender's player
        // number; its four entries cover numbers 0 to 3.
        if (SendPlayerNum == -1) return;
        int aLastInputCount = InputCount[SendPlayerNum];
        InputCount[SendPlayerNum] = reader.ReadInt32();
    }

    //===== RoundMatchLevelList =====

    public static void SendRoundMatchLevelList(int ActorID, int aPlayerNum)
    {
        NewSend(NetworkMessageType.RoundMatchLevelList);
        Writer.Write((byte)aPlayerNum);
        // Each level's No is written as one byte; the receiver treats it as a position in
        // AllLevelIdsList, so No must match that position.
        List<Level> aRoundMatchLevelList = NetworkMgr.Ins.PlayerData[aPlayerNum].RoundMatchLevelList;
        Writer.Write((byte)aRoundMatchLevelList.Count);
        foreach (var aData in aRoundMatchLevelList)
        {
            Writer.Write((byte)aData.No);
        }
        DoSend(ActorID);
    }
    static void _RevRoundMatchLevelList(BinaryReader reader)
    {
        if (SendPlayerNum == -1) 
            return;
        int aPlayerNum = reader.ReadByte();
        if (!CanWritePlayerNum(aPlayerNum))
            return;
        List<Level> aRoundMatchLevelList = NetworkMgr.Ins.PlayerData[aPlayerNum].RoundMatchLevelList;
        aRoundMatchLevelList.Clear();
        int aCount = reader.ReadByte();
        for (int i = 0; i < aCount; ++i)
        {
            int aLevelIdx = reader.ReadByte();
            // Positions past the list are skipped, so the rebuilt list can be shorter than the
            // count sent.
            if (aLevelIdx >= LevelDataManager.AllLevelIdsList.Count())
                continue;
            aRoundMatchLevelList.Add( LevelDataManager.AllLevels[LevelDataManager.AllLevelIdsList[aLevelIdx].Key] );
        }
        NetworkMgr.Ins.ChkGameStartLoadScene();
    }


    //===== GameState =====

    public static void SendGameState(int ActorID)
    {
        // The sender records and rechecks its own state locally because the broadcast, sent with
        // default options, goes to the other players.
        NetworkMgr.Ins.PlayerData[NetworkMgr.Ins.PlayerNum].GameState = GameUpdater.Instance.GameState;
        NetworkMgr.Ins.ChkNowAllGameState();
        NewSend(NetworkMessageType.GameState);
        Writer.Write((byte)GameUpdater.Instance.GameState);
        DoSend(ActorID);
    }
    static void _RevGameState(BinaryReader reader)
    {
        if (SendPlayerNum == -1) return;
        NetworkMgr.Ins.PlayerData[SendPlayerNum].GameState = (InGameState)reader.ReadByte();
        NetworkMgr.Ins.ChkNowAllGameState();
    }

    //===== SelectAction =====

    public static void SendSelectAction(int ActorID, int aKind, int aNo, float aValue = 0f)
    {
        NewSend(NetworkMessageType.SelectAction);
        Writer.Write((byte)aKind);
        Writer.Write((byte)aNo);
        // Only kind 2 carries a float, and the receiver reads it only for kind 2, so both sides
        // must keep that rule.
        if (aKind == 2)
        {
            Writer.Write(aValue);
        }
        DoSend(ActorID);
    }
    static void _RevSelectAction(BinaryReader reader)
    {
        // Ignored unless the custom match settings state exists and the sender is the host.
        if (CustomMatchSettingsState.Ins == null)
            return;
        if (SendActorID != NetworkMgr.Ins.ActorHostID)
            return;
        int aKind = reader.ReadByte();
        int aNo = reader.ReadByte();
        switch (aKind)
        {
            default: break;
            case 1:
                CustomMatchSettingsState.Ins.SetSelectorNo(aNo);
                break;
            case 2:
                CustomMatchSettingsState.Ins.SetSelectorValueChanged(aNo, reader.ReadSingle());
                break;

        }
    }

    //===== LeaveRoom =====

    public static void SendLeaveRoom(int ActorID)
    {
        NewSend(NetworkMessageType.LeaveRoom);
        DoSend(ActorID);
    }
    static void _RevLeaveRoom(BinaryReader reader)
    {
        // Accepted from any sender; this client then leaves the room.
        NetworkMgr.Ins.LeaveRoom();
    }

    //===== TransitionToStateRoundMatch =====

    public static void SendTransitionToStateRoundMatch(int ActorID)
    {
        NewSend(NetworkMessageType.TransitionToStateRoundMatch);
        DoSend(ActorID);
    }
    static void _RevTransitionToStateRoundMatch(BinaryReader reader)
    {
        // Sets room state 1, stops the countdown and switches to round-match settings; accepted
        // from any sender.
        NetworkMgr.Ins.SetRoomState(1);
        PlayerSettingsState.Ins.ChkTerminateCountingDown();
        PreStartStateMachine.Ins.TransitionToState(PreStartStateMachine.Ins.RoundMatchSettingsState);
    }

    //===== LevelIdxList =====

    public static void SendLevelIdxList(int ActorID)
    {
        NewSend(NetworkMessageType.LevelIdxList);
        // Sends this client's own list as a count byte followed by one byte per index.
        var aSPS = NetworkMgr.Ins.PlayerData[NetworkMgr.Ins.PlayerNum];
        Writer.Write((byte)aSPS.LevelIdxList.Count);
        for (int i = 0; i < aSPS.LevelIdxList.Count; ++i)
        {
            Writer.Write((byte)aSPS.LevelIdxList[i]);
        }
        DoSend(ActorID);
    }
    static private void _RevLevelIdxList(BinaryReader reader)
    {
        if (SendPlayerNum == -1) 
            return;

        // Replaces the sender's list wholesale with the received indices.
        var aSPS = NetworkMgr.Ins.PlayerData[SendPlayerNum];

        aSPS.LevelIdxList.Clear();
        int aCount = reader.ReadByte();
        for (int i = 0; i < aCount; ++i)
        {
            aSPS.LevelIdxList.Add(reader.ReadByte());
        }
    }


}
