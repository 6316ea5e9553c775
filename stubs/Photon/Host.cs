// HOST'S PART of the Photon stand-in (called by tests and the start, never by the game): drives the in-process server
// (Server.cs) from outside the game. Not part of PUN.
//
//   PhotonHost.Reset()                          (also run by EngineHost.Reset, after the scene objects are destroyed)
//                                               empty server; a fresh client (LoadBalancingClient.Ins) in PeerCreated.
//                                               Callback targets and OnAuthenticate handlers that are not
//                                               UnityEngine.Objects (the game's NetworkMgr, registered once per process)
//                                               stay registered; those of scene objects are dropped.
//   PhotonHost.AuthenticationCheck              Func<string,int>: the server's answer to an auth ticket (0 = accepted).
//                                               null (the default) accepts every ticket, the empty one included.
//   PhotonHost.DropConnection(cause)            the client's connection is lost: the server lets go of it at once (the
//                                               others see it leave its room); the client gets OnLeftRoom (if in a room)
//                                               and OnDisconnected(cause) on its next DoRevUpdate. False if not connected.
//   PhotonHost.GetRooms(region)                 the server's rooms of a region with all their properties.
//   PhotonHost.AddRemoteActor(nick[, region])   another player, connected to the region (default "asia"):
//       .CreateRoom(name[, options])            creates a room and becomes its first actor and master.
//       .JoinRoom(name[, playerProperties])     joins; the client in that room gets OnPlayerEnteredRoom. Set the game's
//                                               "player-identity" (a boxed int) here or with SetCustomProperties: the
//                                               game reads it from every other player when it joins.
//       .RaiseEvent(code, content[, options])   relays an event (byte[] of the game's messages, or any object) to the
//                                               other actors (options == null) or to options.TargetActors.
//       .ReceivedEvents                         the events relayed to this actor, in order (Code, Sender, CustomData).
//       .SetCustomProperties(props)             player properties (null value removes a key); others get
//                                               OnPlayerPropertiesUpdate. .NickName = ... is passed on the same way.
//       .SetRoomProperties(props)               room properties; the room's members get OnRoomPropertiesUpdate and the
//                                               lobby's list is sent again when a lobby property changed.
//       .Leave()                                leaves the room (others get OnPlayerLeftRoom, master moves on).
//       .Disconnect()                           leaves the room and the server.
//       .ActorNumber, .InRoom, .RoomName, .IsMasterClient, .RoomPlayers, .RoomProperties, .Player
// The server answers operations of the host's actors at once; the process's client sees the results on its pumps.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public static class PhotonHost
    {
        static bool s_EngineResetHooked;

        // Called when the client or the server first comes into use: EngineHost.Reset then resets Photon too.
        internal static void HookEngineReset()
        {
            if (s_EngineResetHooked) return;
            s_EngineResetHooked = true;
            UnityEngine.EngineHost.AddResetHook(Reset);
        }

        /// <summary>The server's answer to an authentication ticket (0 = accepted). null accepts every ticket.</summary>
        public static Func<string, int> AuthenticationCheck { get; set; }

        public static void Reset()
        {
            PhotonServer.Reset();
            AuthenticationCheck = null;

            var old = LoadBalancingClient.Ins;
            var fresh = new LoadBalancingClient();
            foreach (var target in old.CallbackTargets)
            {
                if (!(target is UnityEngine.Object)) fresh.AddCallbackTarget(target);
            }
            fresh.TakeAuthenticateHandlers(old, handler => !(handler.Target is UnityEngine.Object));
            LoadBalancingClient.Ins = fresh;
            PhotonNetwork.GameVersion = null;
        }

        public static bool DropConnection(DisconnectCause cause)
        {
            return LoadBalancingClient.Ins.Drop(cause);
        }

        public static List<RoomInfo> GetRooms(string region)
        {
            return PhotonServer.Rooms(region);
        }

        public static RemoteActor AddRemoteActor(string nickName, string region = CloudRegionCode.asia)
        {
            return new RemoteActor(nickName, region);
        }
    }

    /// <summary>Another player inside the process, driven by the host. See the top of this file.</summary>
    public sealed class RemoteActor
    {
        ServerPeer m_Connection;
        readonly int m_ServerGeneration;

        internal RemoteActor(string nickName, string region)
        {
            Region = region;
            Player = new Player(-1, nickName, Guid.NewGuid().ToString(), null);
            Player.m_OnNickNameSet = name => PhotonServer.SetNickName(m_Peer, name);
            m_Connection = PhotonServer.AddRemote(this, region);
            m_ServerGeneration = PhotonServer.Generation;
        }

        // An actor made before PhotonHost.Reset is no longer connected.
        ServerPeer m_Peer { get { return m_ServerGeneration == PhotonServer.Generation ? m_Connection : null; } }

        /// <summary>This actor's own record: ActorNumber (-1 outside a room), NickName, UserId, CustomProperties.</summary>
        public Player Player { get; private set; }

        public string Region { get; private set; }

        public string NickName { get { return Player.NickName; } set { Player.NickName = value; } }

        public int ActorNumber { get { return Player.ActorNumber; } }

        public List<EventData> ReceivedEvents { get; } = new List<EventData>();

        public bool IsConnected { get { return m_Peer != null; } }

        public bool InRoom { get { return m_Peer != null && m_Peer.Room != null; } }

        public string RoomName { get { return InRoom ? m_Peer.Room.Name : null; } }

        public bool IsMasterClient { get { return InRoom && m_Peer.Room.MasterActor == ActorNumber; } }

        /// <summary>The room's actors as the server holds them (this one included), by actor number.</summary>
        public List<Player> RoomPlayers
        {
            get
            {
                var list = new List<Player>();
                if (!InRoom) return list;
                foreach (var member in m_Peer.Room.Members) list.Add(member.Actor);
                list.Sort((a, b) => a.ActorNumber.CompareTo(b.ActorNumber));
                return list;
            }
        }

        /// <summary>A copy of the room's properties as the server holds them (null outside a room).</summary>
        public Hashtable RoomProperties { get { return InRoom ? m_Peer.Room.Properties.Copy() : null; } }

        public bool CreateRoom(string name, RoomOptions options = null)
        {
            if (m_Peer == null || m_Peer.Room != null) return false;
            int maxPlayers = options == null ? 0 : options.MaxPlayers;
            var properties = options == null || options.CustomRoomProperties == null ? new Hashtable() : options.CustomRoomProperties.Copy();
            var lobbyKeys = options == null || options.CustomRoomPropertiesForLobby == null ? new string[0] : (string[])options.CustomRoomPropertiesForLobby.Clone();
            return PhotonServer.CreateRoom(m_Peer, name, maxPlayers, properties, lobbyKeys) == 0;
        }

        public bool JoinRoom(string name, Hashtable playerProperties = null)
        {
            if (m_Peer == null || m_Peer.Room != null) return false;
            if (playerProperties != null) Player.CustomProperties.Merge(playerProperties);
            return PhotonServer.JoinRoom(m_Peer, name) == 0;
        }

        public bool RaiseEvent(byte code, object content, RaiseEventOptions options = null)
        {
            if (!InRoom) return false;
            var bytes = content as byte[];
            PhotonServer.RaiseEvent(m_Peer, code, bytes != null ? bytes.Clone() : content,
                options == null || options.TargetActors == null ? null : (int[])options.TargetActors.Clone());
            return true;
        }

        public bool SetCustomProperties(Hashtable properties)
        {
            if (m_Peer == null || properties == null || properties.Count == 0) return false;
            if (InRoom) PhotonServer.SetPlayerProperties(m_Peer, properties.Copy());
            else Player.CustomProperties.Merge(properties);
            return true;
        }

        public bool SetRoomProperties(Hashtable properties)
        {
            if (!InRoom || properties == null || properties.Count == 0) return false;
            PhotonServer.SetRoomProperties(m_Peer, properties.Copy());
            return true;
        }

        public bool Leave()
        {
            if (!InRoom) return false;
            PhotonServer.RemoveMember(m_Peer);
            return true;
        }

        public void Disconnect()
        {
            if (m_Peer == null) return;
            PhotonServer.RemovePeer(m_Peer);
            m_Connection = null;
        }
    }
}
