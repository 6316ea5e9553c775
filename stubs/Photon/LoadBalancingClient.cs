// Stand-in for Photon Realtime's LoadBalancingClient (not available here), with the project's own additions (static
// Ins, the OnAuthenticate event, RoomInfoList): the one client of this process. Its operations and events wait in an
// outgoing queue until PhotonHandler.DoSendUpdate hands them to the in-process server (Server.cs). What the server
// answers (connection steps, room entries, properties, events, room lists) waits in an incoming queue until
// PhotonHandler.DoRevUpdate applies it and calls the registered callback targets.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        /// <summary>The process's client; PhotonNetwork.NetworkingClient is this same object.</summary>
        public static LoadBalancingClient Ins { get; internal set; }

        static LoadBalancingClient()
        {
            Ins = new LoadBalancingClient();
            PhotonHost.HookEngineReset();
        }

        /// <summary>Raised with the server's answer to the authentication ticket: 0 accepted, anything else refused.</summary>
        public event Action<int> OnAuthenticate;

        /// <summary>The full room list of the lobby, as last received (empty outside the lobby).</summary>
        public List<RoomInfo> RoomInfoList { get; private set; } = new List<RoomInfo>();

        public ClientState State { get; private set; } = ClientState.PeerCreated;

        public ServerConnection Server { get; private set; } = ServerConnection.NameServer;

        internal Player LocalPlayer { get; private set; }
        internal Room CurrentRoom { get; private set; }
        internal string Region { get; private set; }

        // The server's record of this client's connection (null while not connected).
        internal ServerPeer m_Peer;

        readonly List<object> m_Targets = new List<object>();
        readonly Queue<Action> m_Incoming = new Queue<Action>();
        readonly Queue<Action> m_Outgoing = new Queue<Action>();
        string m_AuthTicket = "";
        // The connection is ending: nothing but its final message arrives any more.
        bool m_Closing;
        bool m_RoomListQueued;

        internal LoadBalancingClient()
        {
            LocalPlayer = new Player(-1, "", null, null);
            LocalPlayer.m_OnNickNameSet = sendNickName;
        }

        internal bool IsConnected { get { return State != ClientState.PeerCreated && State != ClientState.Disconnected; } }

        internal bool IsConnectedAndReady
        {
            get
            {
                return State == ClientState.ConnectedToNameServer || State == ClientState.ConnectedToMasterServer
                    || State == ClientState.JoinedLobby || State == ClientState.Joined;
            }
        }

        internal bool InRoom { get { return State == ClientState.Joined && CurrentRoom != null; } }

        internal int CountOfPlayers { get { return m_Peer == null ? 0 : PhotonServer.CountPlayers(m_Peer.Region); } }

        // ---- callback targets ------------------------------------------------------------------------------------

        internal void AddCallbackTarget(object target)
        {
            // Registration takes effect at once here; Photon's own client queues each added or
            // removed target and applies the change just before it next dispatches callbacks.
            if (target == null || indexOfTarget(target) >= 0) return;
            m_Targets.Add(target);
        }

        internal void RemoveCallbackTarget(object target)
        {
            int index = indexOfTarget(target);
            if (index >= 0) m_Targets.RemoveAt(index);
        }

        internal List<object> CallbackTargets { get { return m_Targets; } }

        internal void TakeAuthenticateHandlers(LoadBalancingClient other, Predicate<Action<int>> keep)
        {
            if (other.OnAuthenticate == null) return;
            foreach (Action<int> handler in other.OnAuthenticate.GetInvocationList())
            {
                if (keep(handler)) OnAuthenticate += handler;
            }
        }

        int indexOfTarget(object target)
        {
            for (int i = 0; i < m_Targets.Count; ++i)
                if (ReferenceEquals(m_Targets[i], target)) return i;
            return -1;
        }

        /// <summary>Calls every target of type T that is still registered; an exception in one is logged and the others still run.</summary>
        void call<T>(Action<T> callback) where T : class
        {
            foreach (var target in m_Targets.ToArray())
            {
                var typed = target as T;
                if (typed == null || indexOfTarget(target) < 0) continue;
                try { callback(typed); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        // ---- pumps -----------------------------------------------------------------------------------------------

        internal void DispatchIncoming()
        {
            int count = m_Incoming.Count;
            for (int i = 0; i < count && m_Incoming.Count > 0; ++i)
                m_Incoming.Dequeue()();
        }

        internal void SendOutgoing()
        {
            int count = m_Outgoing.Count;
            for (int i = 0; i < count && m_Outgoing.Count > 0; ++i)
                m_Outgoing.Dequeue()();
        }

        void send(Action operation) { m_Outgoing.Enqueue(operation); }

        // ---- what the server sends (queued here, applied by DoRevUpdate) -----------------------------------------

        internal void Receive(Action message)
        {
            if (m_Closing || !IsConnected) return;
            m_Incoming.Enqueue(message);
        }

        /// <summary>The connection ends: whatever is still queued is lost, and the end arrives with the next pump.</summary>
        internal void ReceiveDisconnect(DisconnectCause cause)
        {
            m_Closing = true;
            m_RoomListQueued = false;
            m_Incoming.Clear();
            m_Incoming.Enqueue(() => onConnectionClosed(cause));
        }

        internal void ReceiveRoomListChanged()
        {
            if (m_RoomListQueued || m_Closing || !IsConnected) return;
            m_RoomListQueued = true;
            m_Incoming.Enqueue(deliverRoomList);
        }

        internal void OnNameServerConnected()
        {
            State = ClientState.ConnectedToNameServer;
            call<IConnectionCallbacks>(c => c.OnConnected());
            if (State != ClientState.ConnectedToNameServer) return;

            State = ClientState.Authenticating;
            string ticket = m_AuthTicket, region = Region;
            send(() => PhotonServer.Authenticate(this, ticket, region));
        }

        internal void OnAuthenticationAnswer(int code, string userId)
        {
            if (code == 0) LocalPlayer.UserId = userId;
            try { OnAuthenticate?.Invoke(code); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }

            if (code != 0)
            {
                call<IConnectionCallbacks>(c => c.OnCustomAuthenticationFailed("The authentication ticket was refused (code " + code + ")."));
                onConnectionClosed(DisconnectCause.CustomAuthenticationFailed);
                return;
            }
            if (State != ClientState.Authenticating) return;
            connectToMaster();
        }

        void connectToMaster()
        {
            State = ClientState.ConnectingToMasterServer;
            Server = ServerConnection.MasterServer;
            send(() => PhotonServer.EnterMaster(this));
        }

        internal void OnMasterConnected()
        {
            State = ClientState.ConnectedToMasterServer;
            Server = ServerConnection.MasterServer;
            call<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            if (State != ClientState.ConnectedToMasterServer) return;

            // The lobby is joined by itself: nothing in the game asks for it.
            State = ClientState.JoiningLobby;
            send(() => PhotonServer.JoinLobby(this));
        }

        internal void OnLobbyJoined()
        {
            State = ClientState.JoinedLobby;
            call<ILobbyCallbacks>(c => c.OnJoinedLobby());
            if (State == ClientState.JoinedLobby) deliverRoomList();
        }

        void deliverRoomList()
        {
            m_RoomListQueued = false;
            if (State != ClientState.JoinedLobby || m_Peer == null) return;
            var list = PhotonServer.LobbyList(m_Peer.Region);
            RoomInfoList = list;
            // The lobby's whole current list is handed over each time; Photon's OnRoomListUpdate
            // carries only the entries that changed since the last update, with removed rooms
            // flagged, and leaves it to the receiver to keep the full list.
            call<ILobbyCallbacks>(c => c.OnRoomListUpdate(list));
        }

        internal void OnEnterRoomFailed(bool creating, short code, string message, ClientState stateBefore)
        {
            State = stateBefore;
            if (creating) call<IMatchmakingCallbacks>(c => c.OnCreateRoomFailed(code, message));
            else call<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(code, message));
        }

        internal void OnRoomEntered(Room room, int actorNumber, bool created)
        {
            LocalPlayer.ActorNumber = actorNumber;
            room.Players[actorNumber] = LocalPlayer;
            CurrentRoom = room;
            RoomInfoList = new List<RoomInfo>();
            Server = ServerConnection.GameServer;
            State = ClientState.Joined;
            if (created) call<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
            call<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
        }

        internal void OnPlayerEntered(Player player)
        {
            if (CurrentRoom == null) return;
            CurrentRoom.Players[player.ActorNumber] = player;
            call<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(player));
        }

        internal void OnPlayerLeft(int actorNumber, int masterActor)
        {
            var room = CurrentRoom;
            Player player;
            if (room == null || !room.Players.TryGetValue(actorNumber, out player)) return;
            room.Players.Remove(actorNumber);
            call<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(player));

            Player master;
            if (masterActor != room.m_MasterActor && room.Players.TryGetValue(masterActor, out master))
            {
                room.m_MasterActor = masterActor;
                call<IInRoomCallbacks>(c => c.OnMasterClientSwitched(master));
            }
        }

        internal void OnRoomPropertiesChanged(Hashtable changes)
        {
            if (CurrentRoom == null) return;
            CurrentRoom.CustomProperties.Merge(changes);
            call<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(changes));
        }

        internal void OnPlayerPropertiesChanged(int actorNumber, Hashtable changes)
        {
            Player player;
            if (CurrentRoom == null || !CurrentRoom.Players.TryGetValue(actorNumber, out player)) return;
            player.CustomProperties.Merge(changes);
            call<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, changes));
        }

        internal void OnPlayerNameChanged(int actorNumber, string nickName)
        {
            Player player;
            if (CurrentRoom == null || !CurrentRoom.Players.TryGetValue(actorNumber, out player)) return;
            player.SetNickNameQuietly(nickName);
            // The name travels as the well-known player property 255.
            var changes = new Hashtable { { (byte)255, nickName } };
            call<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, changes));
        }

        internal void OnEventReceived(EventData photonEvent)
        {
            call<IOnEventCallback>(c => c.OnEvent(photonEvent));
        }

        internal void OnRoomLeft()
        {
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            State = ClientState.ConnectingToMasterServer;
            Server = ServerConnection.MasterServer;
            call<IMatchmakingCallbacks>(c => c.OnLeftRoom());
            if (State == ClientState.ConnectingToMasterServer)
                send(() => PhotonServer.EnterMaster(this));
        }

        void onConnectionClosed(DisconnectCause cause)
        {
            bool wasInRoom = CurrentRoom != null;
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            RoomInfoList = new List<RoomInfo>();
            m_Peer = null;
            m_Outgoing.Clear();
            m_Closing = false;
            m_RoomListQueued = false;
            State = ClientState.Disconnected;
            if (wasInRoom) call<IMatchmakingCallbacks>(c => c.OnLeftRoom());
            call<IConnectionCallbacks>(c => c.OnDisconnected(cause));
        }

        // ---- operations (queued, handed to the server by DoSendUpdate) --------------------------------------------

        internal bool ConnectUsingSettings(string region, string appId, string authTicket)
        {
            if (string.IsNullOrEmpty(appId))
            {
                UnityEngine.Debug.LogError("ConnectUsingSettings failed: an AppId is required.");
                return false;
            }
            if (string.IsNullOrEmpty(region))
            {
                UnityEngine.Debug.LogError("ConnectUsingSettings failed: a region is required.");
                return false;
            }
            if (IsConnected)
            {
                UnityEngine.Debug.LogWarning("ConnectUsingSettings failed: the client is still connected (State: " + State + ").");
                return false;
            }

            m_Incoming.Clear();
            m_Outgoing.Clear();
            m_Closing = false;
            m_RoomListQueued = false;
            Region = region;
            m_AuthTicket = authTicket ?? "";
            Server = ServerConnection.NameServer;
            State = ClientState.ConnectingToNameServer;
            send(() => PhotonServer.Connect(this));
            return true;
        }

        internal void Disconnect()
        {
            if (!IsConnected || State == ClientState.Disconnecting) return;
            State = ClientState.Disconnecting;
            // A dropped connection's end is already on its way.
            if (m_Closing) return;

            m_Closing = true;
            m_RoomListQueued = false;
            m_Incoming.Clear();
            send(() => PhotonServer.Disconnect(this, DisconnectCause.DisconnectByClientLogic));
        }

        /// <summary>The host's lost connection: the server lets go of this client now, the client notices on its next pump.</summary>
        internal bool Drop(DisconnectCause cause)
        {
            if (!IsConnected) return false;
            m_Outgoing.Clear();
            PhotonServer.Disconnect(this, cause);
            return true;
        }

        bool canMatchmake(string operation)
        {
            if (Server == ServerConnection.MasterServer
                && (State == ClientState.ConnectedToMasterServer || State == ClientState.JoinedLobby))
                return true;
            UnityEngine.Debug.LogError(operation + " failed: the client is not on the Master Server or not ready (State: " + State + ").");
            return false;
        }

        internal bool CreateRoom(string roomName, RoomOptions options)
        {
            if (!canMatchmake("CreateRoom")) return false;

            ClientState before = State;
            string nickName = LocalPlayer.NickName;
            Hashtable playerProperties = LocalPlayer.CustomProperties.Copy();
            int maxPlayers = options == null ? 0 : options.MaxPlayers;
            Hashtable roomProperties = options == null || options.CustomRoomProperties == null ? new Hashtable() : options.CustomRoomProperties.Copy();
            string[] lobbyKeys = options == null || options.CustomRoomPropertiesForLobby == null ? new string[0] : (string[])options.CustomRoomPropertiesForLobby.Clone();

            State = ClientState.Joining;
            send(() => PhotonServer.ClientCreateRoom(this, roomName, maxPlayers, roomProperties, lobbyKeys, nickName, playerProperties, before));
            return true;
        }

        internal bool JoinRoom(string roomName)
        {
            if (!canMatchmake("JoinRoom")) return false;

            ClientState before = State;
            string nickName = LocalPlayer.NickName;
            Hashtable playerProperties = LocalPlayer.CustomProperties.Copy();

            State = ClientState.Joining;
            send(() => PhotonServer.ClientJoinRoom(this, roomName, nickName, playerProperties, before));
            return true;
        }

        internal bool LeaveRoom()
        {
            if (!InRoom)
            {
                UnityEngine.Debug.LogWarning("LeaveRoom ignored: the client is not in a room (State: " + State + ").");
                return false;
            }
            State = ClientState.Leaving;
            send(() => PhotonServer.ClientLeaveRoom(this));
            return true;
        }

        internal bool SetPlayerCustomProperties(Hashtable properties)
        {
            if (properties == null || properties.Count == 0) return false;
            if (!InRoom)
            {
                // Outside a room the properties are only kept; they go to the server with the next create or join.
                LocalPlayer.CustomProperties.Merge(properties);
                return true;
            }
            var changes = properties.Copy();
            send(() => PhotonServer.SetPlayerProperties(m_Peer, changes));
            return true;
        }

        internal bool SendRoomProperties(Room room, Hashtable properties)
        {
            if (!InRoom || !ReferenceEquals(room, CurrentRoom)) return false;
            var changes = properties.Copy();
            send(() => PhotonServer.SetRoomProperties(m_Peer, changes));
            return true;
        }

        void sendNickName(string nickName)
        {
            if (InRoom) send(() => PhotonServer.SetNickName(m_Peer, nickName));
        }

        internal bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options)
        {
            if (!InRoom)
            {
                UnityEngine.Debug.LogWarning("RaiseEvent(" + eventCode + ") failed: the client is not in a room.");
                return false;
            }
            // The content is taken as it is now, like a serialised message.
            var bytes = eventContent as byte[];
            object content = bytes != null ? bytes.Clone() : eventContent;
            // Of the options only TargetActors is read, and PhotonNetwork.RaiseEvent drops its
            // SendOptions; Photon's client also applies the options' Receivers, caching and
            // interest group settings and sends reliably or not as the SendOptions ask.
            int[] targets = options == null || options.TargetActors == null ? null : (int[])options.TargetActors.Clone();
            send(() => PhotonServer.RaiseEvent(m_Peer, eventCode, content, targets));
            return true;
        }
    }
}
