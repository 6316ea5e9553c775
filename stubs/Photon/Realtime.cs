// Stand-in for Photon Realtime's Photon.Realtime types (not available here): players, rooms, room options, client
// states, disconnect causes and the callback interfaces, as the in-process server (Server.cs) fills them.
// CloudRegionCode is the project's own list of region names passed to PhotonNetwork.ConnectUsingSettings.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>The project's region names; each is a separate server region with its own lobby and rooms.</summary>
    public static class CloudRegionCode
    {
        public const string asia = "asia";
        public const string jp = "jp";
        public const string eu = "eu";
        public const string us = "us";
        public const string usw = "usw";
    }

    public enum ClientState
    {
        PeerCreated,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected,
    }

    public enum ServerConnection
    {
        MasterServer,
        GameServer,
        NameServer,
    }

    public enum DisconnectCause
    {
        ExceptionOnConnect,
        DisconnectByServerLogic,
        DisconnectByClientLogic,
        CustomAuthenticationFailed,
        AuthenticationTicketExpired,
        MaxCcuReached,
        ServerLimitReached,
    }

    /// <summary>An actor of a room as one client sees it. Actor numbers start at 1 in each room; -1 outside a room.</summary>
    public class Player
    {
        string m_NickName;
        // Set on the players a client owns (its LocalPlayer, a host actor's own record): forwards a new name to the server.
        internal Action<string> m_OnNickNameSet;

        internal Player(int actorNumber, string nickName, string userId, Hashtable properties)
        {
            ActorNumber = actorNumber;
            m_NickName = nickName ?? "";
            UserId = userId;
            CustomProperties = properties ?? new Hashtable();
        }

        public int ActorNumber { get; internal set; }

        public string UserId { get; internal set; }

        public Hashtable CustomProperties { get; internal set; }

        public string NickName
        {
            get { return m_NickName; }
            set
            {
                value = value ?? "";
                if (m_NickName == value) return;
                m_NickName = value;
                m_OnNickNameSet?.Invoke(value);
            }
        }

        internal void SetNickNameQuietly(string nickName) { m_NickName = nickName ?? ""; }

        internal Player Copy() { return new Player(ActorNumber, m_NickName, UserId, CustomProperties.Copy()); }
    }

    /// <summary>A room as listed in a lobby: its name, player count and the properties shown to the lobby.</summary>
    public class RoomInfo
    {
        int m_PlayerCount;

        internal RoomInfo(string name, int playerCount, int maxPlayers, Hashtable properties)
        {
            Name = name;
            m_PlayerCount = playerCount;
            MaxPlayers = maxPlayers;
            CustomProperties = properties ?? new Hashtable();
        }

        public string Name { get; private set; }

        /// <summary>0 means no limit.</summary>
        public int MaxPlayers { get; private set; }

        public Hashtable CustomProperties { get; private set; }

        public int PlayerCount { get { return CountPlayers(); } }

        /// <summary>Lists handed out here are full lists, so no entry is ever a removal.</summary>
        public bool RemovedFromList { get; }

        internal virtual int CountPlayers() { return m_PlayerCount; }
    }

    /// <summary>The room the client is in (PhotonNetwork.CurrentRoom), kept up to date by the server's messages.</summary>
    public class Room : RoomInfo
    {
        readonly LoadBalancingClient m_Client;
        internal int m_MasterActor;

        internal Room(LoadBalancingClient client, string name, int maxPlayers, Hashtable properties)
            : base(name, 0, maxPlayers, properties)
        {
            m_Client = client;
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        internal override int CountPlayers() { return Players.Count; }

        /// <summary>Sends the changed room properties; they apply (and OnRoomPropertiesUpdate fires) when the server answers.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            return m_Client.SendRoomProperties(this, propertiesToSet);
        }
    }

    public class RoomOptions
    {
        /// <summary>0 means no limit.</summary>
        public int MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class RaiseEventOptions
    {
        /// <summary>null: every other actor of the room. Otherwise only these actors (unknown numbers are dropped).</summary>
        public int[] TargetActors;
    }

    // Types that only appear in callback signatures: this stand-in never sends them.
    public class FriendInfo { }
    public class RegionHandler { }
    public class TypedLobbyInfo { }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
        void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
    }
}
