// Stand-in for Steamworks.NET's value types, enums and callback structs (Steam client not available
// here): plain data carriers with the fields the game's scripts read.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>, IComparable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public static explicit operator CSteamID(ulong value)
        {
            return new CSteamID(value);
        }

        public static bool operator ==(CSteamID x, CSteamID y)
        {
            return x.m_SteamID == y.m_SteamID;
        }

        public static bool operator !=(CSteamID x, CSteamID y)
        {
            return x.m_SteamID != y.m_SteamID;
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object obj)
        {
            return obj is CSteamID && Equals((CSteamID)obj);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public int CompareTo(CSteamID other)
        {
            return m_SteamID.CompareTo(other.m_SteamID);
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    /// <summary>
    /// A game ID; for a plain Steam app it is the app ID.
    /// </summary>
    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId;
        }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }
    }

    /// <summary>
    /// Handle of an asynchronous call; 0 is an invalid call.
    /// </summary>
    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public enum EResult
    {
        k_EResultOK = 1,
    }

    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1,
    }

    public enum EChatEntryType
    {
        k_EChatEntryTypeInvalid = 0,
        k_EChatEntryTypeChatMsg = 1,
    }

    /// <summary>
    /// Sent when this user enters a lobby (also the result of CreateLobby's entry and of JoinLobby).
    /// </summary>
    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>
    /// Result of CreateLobby.
    /// </summary>
    public struct LobbyCreated_t
    {
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>
    /// Sent when the user accepts a friend's lobby invite in the overlay.
    /// </summary>
    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    /// <summary>
    /// Sent to every member of a lobby, the sender included, when a chat message arrives. Read the
    /// message with SteamMatchmaking.GetLobbyChatEntry.
    /// </summary>
    public struct LobbyChatMsg_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUser;
        public uint m_iChatID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public EResult m_eResult;
    }

    /// <summary>
    /// Sent by StoreStats for each achievement it newly stored as unlocked.
    /// </summary>
    public struct UserAchievementStored_t
    {
        public string m_rgchAchievementName;
    }
}
