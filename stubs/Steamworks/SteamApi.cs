// Stand-in for Steamworks.NET's API classes (SteamUser, SteamFriends, SteamUtils, SteamUserStats,
// SteamMatchmaking; Steam client not available here): they act on the in-process client that
// SteamHost runs. While it is not running, every call returns a neutral value (false, "", Nil, 0).
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return SteamHost.IsRunning ? SteamHost.LocalUser : CSteamID.Nil;
        }

        /// <summary>
        /// Fills pTicket with a new ticket of random bytes and returns its handle. Returns handle 0 and
        /// size 0 when Steam is not running or the buffer is too small.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            if (!SteamHost.IsRunning)
            {
                pcbTicket = 0;
                return new HAuthTicket(0);
            }
            return SteamHost.IssueAuthTicket(pTicket, cbMaxTicket, out pcbTicket);
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
            SteamHost.CancelAuthTicket(hAuthTicket);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamHost.IsRunning ? SteamHost.s_PersonaName : "";
        }

        /// <summary>
        /// The name of a friend or of the local user; "" for anyone else.
        /// </summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return SteamHost.IsRunning ? SteamHost.PersonaNameOf(steamIDFriend) : "";
        }

        /// <summary>
        /// Opens the overlay's invite dialog for a lobby: recorded in SteamHost.OverlayInviteLobbies.
        /// </summary>
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            if (SteamHost.IsRunning)
            {
                SteamHost.RecordOverlayInvite(steamIDLobby);
            }
        }

        /// <summary>
        /// Sends a chat message to a friend. False when the ID is not a friend.
        /// </summary>
        public static bool ReplyToFriendMessage(CSteamID steamIDFriend, string pchMsgToSend)
        {
            SteamHost.Friend friend = SteamHost.IsRunning ? SteamHost.FindFriend(steamIDFriend) : null;
            if (friend == null)
            {
                return false;
            }
            friend.ReceiveFriendMessage(pchMsgToSend ?? "");
            return true;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(SteamHost.IsRunning ? SteamHost.s_AppId : 0);
        }

        public static string GetSteamUILanguage()
        {
            return SteamHost.IsRunning ? SteamHost.s_UILanguage : "";
        }
    }

    /// <summary>
    /// Achievements of the app (declared by SteamHost.AddAchievement), kept in memory. They can be
    /// read and changed once RequestCurrentStats' result has arrived (UserStatsReceived_t).
    /// </summary>
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            if (!SteamHost.IsRunning)
            {
                return false;
            }
            ulong gameId = new CGameID(new AppId_t(SteamHost.s_AppId)).m_GameID;
            CallbackDispatcher.PostAction(() =>
            {
                SteamHost.s_StatsReceived = true;
                Callback<UserStatsReceived_t>.Dispatch(new UserStatsReceived_t
                {
                    m_nGameID = gameId,
                    m_eResult = EResult.k_EResultOK,
                });
            });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!isKnown(pchName))
            {
                return false;
            }
            pbAchieved = SteamHost.s_Achieved.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!isKnown(pchName))
            {
                return false;
            }
            SteamHost.s_Achieved.Add(pchName);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (!isKnown(pchName))
            {
                return false;
            }
            SteamHost.s_Achieved.Remove(pchName);
            return true;
        }

        /// <summary>
        /// Stores the changed achievements; UserStatsStored_t follows, then UserAchievementStored_t
        /// for each newly unlocked one.
        /// </summary>
        public static bool StoreStats()
        {
            if (!SteamHost.IsRunning || !SteamHost.s_StatsReceived)
            {
                return false;
            }
            List<string> newlyUnlocked = SteamHost.StoreAchievements();
            CallbackDispatcher.Post(new UserStatsStored_t { m_eResult = EResult.k_EResultOK });
            foreach (string id in newlyUnlocked)
            {
                CallbackDispatcher.Post(new UserAchievementStored_t { m_rgchAchievementName = id });
            }
            return true;
        }

        private static bool isKnown(string pchName)
        {
            return SteamHost.IsRunning && SteamHost.s_StatsReceived && pchName != null && SteamHost.s_Achievements.Contains(pchName);
        }
    }

    /// <summary>
    /// Lobbies and lobby chat held in process by SteamHost; the local user's entries and messages
    /// come back as callbacks and call results on SteamAPI.RunCallbacks.
    /// </summary>
    public static class SteamMatchmaking
    {
        /// <summary>
        /// Creates a lobby owned by the local user and enters it: the call's result is LobbyCreated_t,
        /// followed by the LobbyEnter_t callback.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (!SteamHost.IsRunning || cMaxMembers < 1)
            {
                return new SteamAPICall_t();
            }
            SteamHost.Lobby lobby = SteamHost.CreateLobbyFor(SteamHost.LocalUser, eLobbyType, cMaxMembers);
            SteamAPICall_t call = CallbackDispatcher.NewAPICall();
            CallbackDispatcher.PostCallResult(call, new LobbyCreated_t { m_ulSteamIDLobby = lobby.Id.m_SteamID }, false);
            CallbackDispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.Id.m_SteamID });
            return call;
        }

        /// <summary>
        /// Enters a lobby: the call's result and the LobbyEnter_t callback. When the lobby cannot be
        /// entered (gone, full, not open to the user) only the call result comes, with bIOFailure set.
        /// </summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            if (!SteamHost.IsRunning)
            {
                return new SteamAPICall_t();
            }
            SteamAPICall_t call = CallbackDispatcher.NewAPICall();
            LobbyEnter_t enter = new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID };
            if (SteamHost.JoinLobbyAs(steamIDLobby, SteamHost.LocalUser))
            {
                CallbackDispatcher.PostCallResult(call, enter, false);
                CallbackDispatcher.Post(enter);
            }
            else
            {
                CallbackDispatcher.PostCallResult(call, enter, true);
            }
            return call;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            if (SteamHost.IsRunning)
            {
                SteamHost.LeaveLobbyAs(steamIDLobby, SteamHost.LocalUser);
            }
        }

        /// <summary>
        /// 0 unless the local user is in the lobby.
        /// </summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamHost.Lobby lobby = localLobby(steamIDLobby);
            return lobby == null ? 0 : lobby.Members.Count;
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            SteamHost.Lobby lobby = localLobby(steamIDLobby);
            return lobby == null ? CSteamID.Nil : lobby.Members[0];
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            SteamHost.Lobby lobby = localLobby(steamIDLobby);
            if (lobby == null || iMember < 0 || iMember >= lobby.Members.Count)
            {
                return CSteamID.Nil;
            }
            return lobby.Members[iMember];
        }

        /// <summary>
        /// Sends cubMsgBody bytes of pvMsgBody to the lobby chat. False unless the local user is in it.
        /// </summary>
        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            return SteamHost.IsRunning && SteamHost.SendLobbyChatAs(steamIDLobby, SteamHost.LocalUser, pvMsgBody, cubMsgBody);
        }

        /// <summary>
        /// Copies chat entry iChatID (up to cubData bytes) into pvData and returns the number of bytes
        /// copied; 0 when the local user is not in the lobby or there is no such entry.
        /// </summary>
        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            pSteamIDUser = CSteamID.Nil;
            peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
            SteamHost.Lobby lobby = localLobby(steamIDLobby);
            if (lobby == null || iChatID < 0 || iChatID >= lobby.Chat.Count || pvData == null)
            {
                return 0;
            }
            KeyValuePair<CSteamID, byte[]> entry = lobby.Chat[iChatID];
            int count = System.Math.Min(entry.Value.Length, System.Math.Min(cubData, pvData.Length));
            System.Buffer.BlockCopy(entry.Value, 0, pvData, 0, count);
            pSteamIDUser = entry.Key;
            peChatEntryType = EChatEntryType.k_EChatEntryTypeChatMsg;
            return count;
        }

        private static SteamHost.Lobby localLobby(CSteamID steamIDLobby)
        {
            return SteamHost.IsRunning ? SteamHost.FindLobbyOf(steamIDLobby, SteamHost.LocalUser) : null;
        }
    }
}
