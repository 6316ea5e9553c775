// HOST'S PART of the Steamworks stand-in (not a Steamworks.NET API): the start program and tests use it
// to play the Steam client. Start(...) runs the client for one local user (SteamManager.Initialized is
// true from then on); AddFriend(...) adds a friend that can create, join and leave lobbies and send lobby
// chat; AddAchievement(...) declares the app's achievements; Reset() stops the client and forgets
// everything (handlers, queued callbacks, lobbies, friends, stats).
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
    public static class SteamHost
    {
        // Individual Steam IDs are this base plus an account number; lobby IDs use the chat range.
        private const ulong c_IndividualIdBase = 76561197960265728UL;
        private const ulong c_LobbyIdBase = 0x0186000000000000UL;
        private const int c_AuthTicketSize = 234;

        public static bool IsRunning { get; private set; }

        /// <summary>
        /// The local user's Steam ID (Nil until Start).
        /// </summary>
        public static CSteamID LocalUser { get; private set; }

        internal static string s_PersonaName = "";
        internal static string s_UILanguage = "";
        internal static uint s_AppId;

        private static ulong s_LastAccount;
        private static ulong s_LastLobby;
        private static uint s_LastAuthTicket;

        private static readonly Dictionary<ulong, Friend> s_Friends = new Dictionary<ulong, Friend>();
        private static readonly Dictionary<ulong, Lobby> s_Lobbies = new Dictionary<ulong, Lobby>();
        private static readonly Dictionary<uint, byte[]> s_AuthTickets = new Dictionary<uint, byte[]>();
        private static readonly List<CSteamID> s_OverlayInviteLobbies = new List<CSteamID>();

        internal static readonly List<string> s_Achievements = new List<string>();
        internal static readonly HashSet<string> s_Achieved = new HashSet<string>();
        private static readonly HashSet<string> s_StoredAchieved = new HashSet<string>();
        internal static bool s_StatsReceived;

        /// <summary>
        /// Runs the Steam client for the local user with this persona name, Steam UI language (as
        /// Steam names it, e.g. "english", "schinese") and app ID.
        /// </summary>
        public static void Start(string personaName, string uiLanguage, uint appId)
        {
            s_PersonaName = personaName ?? "";
            s_UILanguage = uiLanguage ?? "";
            s_AppId = appId;
            if (LocalUser == CSteamID.Nil)
            {
                LocalUser = newUserId();
            }
            IsRunning = true;
        }

        /// <summary>
        /// Stops the client and forgets every handler, queued callback, lobby, friend, ticket and stat.
        /// </summary>
        public static void Reset()
        {
            IsRunning = false;
            LocalUser = CSteamID.Nil;
            s_PersonaName = "";
            s_UILanguage = "";
            s_AppId = 0;
            s_LastAccount = 0;
            s_LastLobby = 0;
            s_LastAuthTicket = 0;
            s_Friends.Clear();
            s_Lobbies.Clear();
            s_AuthTickets.Clear();
            s_OverlayInviteLobbies.Clear();
            s_Achievements.Clear();
            s_Achieved.Clear();
            s_StoredAchieved.Clear();
            s_StatsReceived = false;
            CallbackDispatcher.Reset();
        }

        public static Friend AddFriend(string name)
        {
            Friend friend = new Friend(newUserId(), name ?? "");
            s_Friends.Add(friend.Id.m_SteamID, friend);
            return friend;
        }

        /// <summary>
        /// Declares an achievement of the app (initially locked). Only declared IDs can be read or set.
        /// </summary>
        public static void AddAchievement(string id)
        {
            if (!s_Achievements.Contains(id))
            {
                s_Achievements.Add(id);
            }
        }

        /// <summary>
        /// Whether StoreStats has stored this achievement as unlocked.
        /// </summary>
        public static bool IsAchievementStored(string id)
        {
            return s_StoredAchieved.Contains(id);
        }

        /// <summary>
        /// Lobbies the overlay's invite dialog was opened for, oldest first.
        /// </summary>
        public static IReadOnlyList<CSteamID> OverlayInviteLobbies { get { return s_OverlayInviteLobbies; } }

        /// <summary>
        /// Number of auth session tickets issued and not cancelled.
        /// </summary>
        public static int ActiveAuthTicketCount { get { return s_AuthTickets.Count; } }

        /// <summary>
        /// Members of a lobby, owner first (empty when the lobby does not exist).
        /// </summary>
        public static IReadOnlyList<CSteamID> GetLobbyMembers(CSteamID lobby)
        {
            Lobby l = findLobby(lobby);
            return l == null ? new List<CSteamID>() : new List<CSteamID>(l.Members);
        }

        /// <summary>
        /// A friend of the local user, played by the host.
        /// </summary>
        public sealed class Friend
        {
            private readonly List<string> m_ReceivedChat = new List<string>();
            private readonly List<string> m_FriendMessages = new List<string>();

            internal Friend(CSteamID id, string name)
            {
                Id = id;
                Name = name;
            }

            public CSteamID Id { get; private set; }
            public string Name { get; private set; }

            /// <summary>
            /// Texts of the lobby chat messages others sent to lobbies this friend was in, oldest first.
            /// </summary>
            public IReadOnlyList<string> ReceivedChat { get { return m_ReceivedChat; } }

            /// <summary>
            /// Texts the local user sent to this friend with SteamFriends.ReplyToFriendMessage.
            /// </summary>
            public IReadOnlyList<string> FriendMessages { get { return m_FriendMessages; } }

            /// <summary>
            /// Creates a friends-only lobby owned by this friend and enters it.
            /// </summary>
            public CSteamID CreateLobby(int maxMembers)
            {
                return CreateLobbyFor(Id, ELobbyType.k_ELobbyTypeFriendsOnly, maxMembers).Id;
            }

            /// <summary>
            /// False when the lobby does not exist, is full, or is not open to this friend.
            /// </summary>
            public bool JoinLobby(CSteamID lobby)
            {
                return JoinLobbyAs(lobby, Id);
            }

            public void LeaveLobby(CSteamID lobby)
            {
                LeaveLobbyAs(lobby, Id);
            }

            /// <summary>
            /// Sends the UTF-8 bytes of text to the lobby chat. False when this friend is not a member.
            /// </summary>
            public bool SendLobbyChat(CSteamID lobby, string text)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
                return SendLobbyChatAs(lobby, Id, bytes, bytes.Length);
            }

            /// <summary>
            /// As when the local user accepts this friend's invite to the lobby in the overlay: the game
            /// gets GameLobbyJoinRequested_t.
            /// </summary>
            public void SendJoinRequest(CSteamID lobby)
            {
                CallbackDispatcher.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = lobby });
            }

            internal void ReceiveChat(string text)
            {
                m_ReceivedChat.Add(text);
            }

            internal void ReceiveFriendMessage(string text)
            {
                m_FriendMessages.Add(text);
            }
        }

        // ---- the client's state, used by the Steamworks API stand-ins ----

        internal sealed class Lobby
        {
            public CSteamID Id;
            public ELobbyType Type;
            public int MaxMembers;
            public readonly List<CSteamID> Members = new List<CSteamID>();
            public readonly List<KeyValuePair<CSteamID, byte[]>> Chat = new List<KeyValuePair<CSteamID, byte[]>>();
        }

        private static CSteamID newUserId()
        {
            return new CSteamID(c_IndividualIdBase + (++s_LastAccount));
        }

        internal static Friend FindFriend(CSteamID id)
        {
            Friend friend;
            return s_Friends.TryGetValue(id.m_SteamID, out friend) ? friend : null;
        }

        internal static string PersonaNameOf(CSteamID id)
        {
            if (id == LocalUser && id != CSteamID.Nil)
            {
                return s_PersonaName;
            }
            Friend friend = FindFriend(id);
            return friend == null ? "" : friend.Name;
        }

        private static Lobby findLobby(CSteamID id)
        {
            Lobby lobby;
            return s_Lobbies.TryGetValue(id.m_SteamID, out lobby) ? lobby : null;
        }

        /// <summary>
        /// The lobby when user is one of its members, else null.
        /// </summary>
        internal static Lobby FindLobbyOf(CSteamID lobbyId, CSteamID user)
        {
            Lobby lobby = findLobby(lobbyId);
            return lobby != null && lobby.Members.Contains(user) ? lobby : null;
        }

        internal static void RecordOverlayInvite(CSteamID lobby)
        {
            s_OverlayInviteLobbies.Add(lobby);
        }

        internal static Lobby CreateLobbyFor(CSteamID owner, ELobbyType type, int maxMembers)
        {
            Lobby lobby = new Lobby
            {
                Id = new CSteamID(c_LobbyIdBase + (++s_LastLobby)),
                Type = type,
                MaxMembers = maxMembers,
            };
            lobby.Members.Add(owner);
            s_Lobbies.Add(lobby.Id.m_SteamID, lobby);
            return lobby;
        }

        internal static bool JoinLobbyAs(CSteamID lobbyId, CSteamID user)
        {
            Lobby lobby = findLobby(lobbyId);
            if (lobby == null)
            {
                return false;
            }
            if (lobby.Members.Contains(user))
            {
                return true;
            }
            // Friends-only: the joiner must be a friend of the owner, and every friend here is a
            // friend of the local user only.
            CSteamID owner = lobby.Members[0];
            if (lobby.Type == ELobbyType.k_ELobbyTypeFriendsOnly && owner != LocalUser && user != LocalUser)
            {
                return false;
            }
            if (lobby.Members.Count >= lobby.MaxMembers)
            {
                return false;
            }
            lobby.Members.Add(user);
            return true;
        }

        // The first remaining member owns the lobby; an empty lobby is gone.
        internal static void LeaveLobbyAs(CSteamID lobbyId, CSteamID user)
        {
            Lobby lobby = findLobby(lobbyId);
            if (lobby == null)
            {
                return;
            }
            lobby.Members.Remove(user);
            if (lobby.Members.Count == 0)
            {
                s_Lobbies.Remove(lobbyId.m_SteamID);
            }
        }

        /// <summary>
        /// Adds a chat entry and tells every member, the sender included: the local user through
        /// LobbyChatMsg_t, friends through their ReceivedChat (messages of others only).
        /// </summary>
        internal static bool SendLobbyChatAs(CSteamID lobbyId, CSteamID sender, byte[] body, int length)
        {
            Lobby lobby = FindLobbyOf(lobbyId, sender);
            if (lobby == null || body == null || length < 0 || length > body.Length)
            {
                return false;
            }
            byte[] copy = new byte[length];
            Buffer.BlockCopy(body, 0, copy, 0, length);
            uint chatId = (uint)lobby.Chat.Count;
            lobby.Chat.Add(new KeyValuePair<CSteamID, byte[]>(sender, copy));

            string text = Encoding.UTF8.GetString(copy);
            foreach (CSteamID member in lobby.Members)
            {
                if (member == LocalUser)
                {
                    CallbackDispatcher.Post(new LobbyChatMsg_t
                    {
                        m_ulSteamIDLobby = lobbyId.m_SteamID,
                        m_ulSteamIDUser = sender.m_SteamID,
                        m_iChatID = chatId,
                    });
                }
                else if (member != sender)
                {
                    Friend friend = FindFriend(member);
                    if (friend != null)
                    {
                        friend.ReceiveChat(text);
                    }
                }
            }
            return true;
        }

        internal static HAuthTicket IssueAuthTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            if (pTicket == null || cbMaxTicket < c_AuthTicketSize || pTicket.Length < c_AuthTicketSize)
            {
                pcbTicket = 0;
                return new HAuthTicket(0);
            }
            byte[] ticket = System.Security.Cryptography.RandomNumberGenerator.GetBytes(c_AuthTicketSize);
            Buffer.BlockCopy(ticket, 0, pTicket, 0, ticket.Length);
            pcbTicket = (uint)ticket.Length;
            uint handle = ++s_LastAuthTicket;
            s_AuthTickets.Add(handle, ticket);
            return new HAuthTicket(handle);
        }

        internal static void CancelAuthTicket(HAuthTicket ticket)
        {
            s_AuthTickets.Remove(ticket.m_HAuthTicket);
        }

        /// <summary>
        /// Stores the achievements set since the last store; returns the newly unlocked ones.
        /// </summary>
        internal static List<string> StoreAchievements()
        {
            List<string> newlyUnlocked = new List<string>();
            foreach (string id in s_Achievements)
            {
                if (s_Achieved.Contains(id) && !s_StoredAchieved.Contains(id))
                {
                    newlyUnlocked.Add(id);
                }
            }
            s_StoredAchieved.Clear();
            s_StoredAchieved.UnionWith(s_Achieved);
            return newlyUnlocked;
        }
    }
}
