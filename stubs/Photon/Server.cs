// Stand-in for the Photon Cloud (name, master and game servers; not reachable here): the server held in this process
// that the process's one client (LoadBalancingClient) and the host's actors (Host.cs) use. Each region has its own
// lobby and rooms; a room holds its properties and actors, picks the master client and relays events. Messages for
// the client go to its incoming queue; the host's actors see this server's state directly.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>The server's record of one connection.</summary>
    internal sealed class ServerPeer
    {
        internal LoadBalancingClient Client;   // the process's client, or null for a host actor
        internal RemoteActor Remote;           // the host actor, or null
        internal string UserId;
        internal string Region;                // set once authenticated
        internal bool InLobby;
        internal ServerRoom Room;
        internal Player Actor;                 // the record the room shows: number, name, properties
    }

    internal sealed class ServerRoom
    {
        internal string Name;
        internal string Region;
        internal int MaxPlayers;
        internal Hashtable Properties;
        internal string[] LobbyKeys;
        internal readonly List<ServerPeer> Members = new List<ServerPeer>();
        internal int NextActorNumber = 1;
        internal int MasterActor;
    }

    internal sealed class ServerRegion
    {
        internal readonly List<ServerRoom> Rooms = new List<ServerRoom>();
        internal readonly List<ServerPeer> Peers = new List<ServerPeer>();
    }

    internal static class PhotonServer
    {
        // Return codes of failed matchmaking operations.
        internal const short GameIdAlreadyExists = 32766;
        internal const short GameFull = 32765;
        internal const short GameDoesNotExist = 32758;

        static readonly Dictionary<string, ServerRegion> s_Regions = new Dictionary<string, ServerRegion>();

        static PhotonServer() { PhotonHost.HookEngineReset(); }

        /// <summary>Counts the resets, so that the host's actors of an earlier server know they are gone.</summary>
        internal static int Generation { get; private set; }

        internal static void Reset()
        {
            s_Regions.Clear();
            ++Generation;
        }

        static ServerRegion regionOf(string name)
        {
            ServerRegion region;
            if (!s_Regions.TryGetValue(name, out region))
            {
                region = new ServerRegion();
                s_Regions.Add(name, region);
            }
            return region;
        }

        internal static ServerRoom FindRoom(string region, string name)
        {
            ServerRegion r;
            if (region == null || name == null || !s_Regions.TryGetValue(region, out r)) return null;
            return r.Rooms.Find(room => room.Name == name);
        }

        internal static int CountPlayers(string region)
        {
            ServerRegion r;
            return region != null && s_Regions.TryGetValue(region, out r) ? r.Peers.Count : 0;
        }

        static string errorText(short code)
        {
            switch (code)
            {
                case GameIdAlreadyExists: return "A room with this name already exists.";
                case GameFull: return "The room is full.";
                case GameDoesNotExist: return "The room does not exist.";
            }
            return "Operation failed.";
        }

        // ---- connections ---------------------------------------------------------------------------------------

        internal static void Connect(LoadBalancingClient client)
        {
            // Every connection gets a fresh random user id here, whereas Photon keeps a user id
            // that the client sets in its authentication values and makes one up only when none is
            // set.
            client.m_Peer = new ServerPeer { Client = client, UserId = Guid.NewGuid().ToString() };
            client.Receive(client.OnNameServerConnected);
        }

        internal static void Authenticate(LoadBalancingClient client, string ticket, string region)
        {
            var peer = client.m_Peer;
            if (peer == null) return;

            var check = PhotonHost.AuthenticationCheck;
            int code = check == null ? 0 : check(ticket);
            if (code != 0)
            {
                client.m_Peer = null;
                client.Receive(() => client.OnAuthenticationAnswer(code, null));
                return;
            }
            peer.Region = region;
            regionOf(region).Peers.Add(peer);
            string userId = peer.UserId;
            client.Receive(() => client.OnAuthenticationAnswer(0, userId));
        }

        internal static ServerPeer AddRemote(RemoteActor remote, string region)
        {
            var peer = new ServerPeer { Remote = remote, UserId = remote.Player.UserId, Region = region, Actor = remote.Player };
            regionOf(region).Peers.Add(peer);
            return peer;
        }

        internal static void EnterMaster(LoadBalancingClient client)
        {
            if (client.m_Peer == null) return;
            client.Receive(client.OnMasterConnected);
        }

        internal static void JoinLobby(LoadBalancingClient client)
        {
            var peer = client.m_Peer;
            if (peer == null) return;
            peer.InLobby = true;
            client.Receive(client.OnLobbyJoined);
        }

        /// <summary>Ends a client's connection: it leaves its room and region, and learns of it on its next pump.</summary>
        internal static void Disconnect(LoadBalancingClient client, DisconnectCause cause)
        {
            if (client.m_Peer != null)
            {
                RemovePeer(client.m_Peer);
                client.m_Peer = null;
            }
            client.ReceiveDisconnect(cause);
        }

        internal static void RemovePeer(ServerPeer peer)
        {
            RemoveMember(peer);
            peer.InLobby = false;
            ServerRegion region;
            if (peer.Region != null && s_Regions.TryGetValue(peer.Region, out region))
                region.Peers.Remove(peer);
        }

        // ---- lobby -------------------------------------------------------------------------------------------------

        /// <summary>The full list a lobby shows: every room of the region with its lobby properties only.</summary>
        internal static List<RoomInfo> LobbyList(string region)
        {
            var list = new List<RoomInfo>();
            ServerRegion r;
            if (region == null || !s_Regions.TryGetValue(region, out r)) return list;
            foreach (var room in r.Rooms)
            {
                var shown = new Hashtable();
                foreach (var key in room.LobbyKeys)
                {
                    if (key != null && room.Properties.ContainsKey(key)) shown[key] = room.Properties[key];
                }
                list.Add(new RoomInfo(room.Name, room.Members.Count, room.MaxPlayers, shown));
            }
            return list;
        }

        static void lobbyChanged(string region)
        {
            ServerRegion r;
            if (region == null || !s_Regions.TryGetValue(region, out r)) return;
            foreach (var peer in r.Peers)
            {
                if (peer.InLobby && peer.Client != null) peer.Client.ReceiveRoomListChanged();
            }
        }

        // ---- rooms -------------------------------------------------------------------------------------------------

        /// <summary>Creates a room in the peer's region with the peer as its first actor and master. Returns 0 or an error code.</summary>
        internal static short CreateRoom(ServerPeer peer, string name, int maxPlayers, Hashtable properties, string[] lobbyKeys)
        {
            if (name == null) name = Guid.NewGuid().ToString();
            if (FindRoom(peer.Region, name) != null) return GameIdAlreadyExists;

            var room = new ServerRoom
            {
                Name = name,
                Region = peer.Region,
                MaxPlayers = maxPlayers,
                Properties = properties ?? new Hashtable(),
                LobbyKeys = lobbyKeys ?? new string[0],
            };
            regionOf(peer.Region).Rooms.Add(room);
            addMember(room, peer);
            room.MasterActor = peer.Actor.ActorNumber;
            lobbyChanged(room.Region);
            return 0;
        }

        /// <summary>Adds the peer to a room of its region. Returns 0 or an error code.</summary>
        internal static short JoinRoom(ServerPeer peer, string name)
        {
            var room = FindRoom(peer.Region, name);
            if (room == null) return GameDoesNotExist;
            if (room.MaxPlayers > 0 && room.Members.Count >= room.MaxPlayers) return GameFull;
            addMember(room, peer);
            lobbyChanged(room.Region);
            return 0;
        }

        static void addMember(ServerRoom room, ServerPeer peer)
        {
            peer.Actor.ActorNumber = room.NextActorNumber++;
            peer.InLobby = false;
            foreach (var other in room.Members)
            {
                if (other.Client == null) continue;
                var client = other.Client;
                var seen = peer.Actor.Copy();
                client.Receive(() => client.OnPlayerEntered(seen));
            }
            room.Members.Add(peer);
            peer.Room = room;
        }

        /// <summary>Takes the peer out of its room; the lowest actor number left becomes master if the master went.</summary>
        internal static void RemoveMember(ServerPeer peer)
        {
            var room = peer.Room;
            if (room == null) return;

            int number = peer.Actor.ActorNumber;
            room.Members.Remove(peer);
            peer.Room = null;
            peer.Actor.ActorNumber = -1;

            if (room.Members.Count == 0)
            {
                regionOf(room.Region).Rooms.Remove(room);
            }
            else
            {
                if (room.MasterActor == number)
                {
                    int lowest = int.MaxValue;
                    foreach (var member in room.Members) lowest = Math.Min(lowest, member.Actor.ActorNumber);
                    room.MasterActor = lowest;
                }
                int master = room.MasterActor;
                foreach (var other in room.Members)
                {
                    if (other.Client == null) continue;
                    var client = other.Client;
                    client.Receive(() => client.OnPlayerLeft(number, master));
                }
            }
            lobbyChanged(room.Region);
        }

        // The client's own room operations: the answer goes to its incoming queue.

        internal static void ClientCreateRoom(LoadBalancingClient client, string name, int maxPlayers, Hashtable properties,
            string[] lobbyKeys, string nickName, Hashtable playerProperties, ClientState stateBefore)
        {
            var peer = client.m_Peer;
            if (peer == null) return;
            peer.Actor = new Player(-1, nickName, peer.UserId, playerProperties);
            short code = CreateRoom(peer, name, maxPlayers, properties, lobbyKeys);
            answerEnterRoom(client, peer, code, true, stateBefore);
        }

        internal static void ClientJoinRoom(LoadBalancingClient client, string name, string nickName, Hashtable playerProperties,
            ClientState stateBefore)
        {
            var peer = client.m_Peer;
            if (peer == null) return;
            peer.Actor = new Player(-1, nickName, peer.UserId, playerProperties);
            short code = JoinRoom(peer, name);
            answerEnterRoom(client, peer, code, false, stateBefore);
        }

        static void answerEnterRoom(LoadBalancingClient client, ServerPeer peer, short code, bool creating, ClientState stateBefore)
        {
            if (code != 0)
            {
                string message = errorText(code);
                client.Receive(() => client.OnEnterRoomFailed(creating, code, message, stateBefore));
                return;
            }
            // The room as it is now: later changes follow as their own messages.
            var room = peer.Room;
            var view = new Room(client, room.Name, room.MaxPlayers, room.Properties.Copy());
            view.m_MasterActor = room.MasterActor;
            foreach (var member in room.Members)
            {
                if (member != peer) view.Players[member.Actor.ActorNumber] = member.Actor.Copy();
            }
            int actorNumber = peer.Actor.ActorNumber;
            client.Receive(() => client.OnRoomEntered(view, actorNumber, creating));
        }

        internal static void ClientLeaveRoom(LoadBalancingClient client)
        {
            var peer = client.m_Peer;
            if (peer == null) return;
            RemoveMember(peer);
            client.Receive(client.OnRoomLeft);
        }

        // ---- properties and events -----------------------------------------------------------------------------

        internal static void SetRoomProperties(ServerPeer peer, Hashtable changes)
        {
            var room = peer == null ? null : peer.Room;
            if (room == null) return;

            room.Properties.Merge(changes);
            foreach (var member in room.Members)
            {
                if (member.Client == null) continue;
                var client = member.Client;
                var seen = changes.Copy();
                client.Receive(() => client.OnRoomPropertiesChanged(seen));
            }
            foreach (var key in changes.Keys)
            {
                if (key is string && Array.IndexOf(room.LobbyKeys, (string)key) >= 0)
                {
                    lobbyChanged(room.Region);
                    break;
                }
            }
        }

        internal static void SetPlayerProperties(ServerPeer peer, Hashtable changes)
        {
            var room = peer == null ? null : peer.Room;
            if (room == null) return;

            peer.Actor.CustomProperties.Merge(changes);
            int number = peer.Actor.ActorNumber;
            foreach (var member in room.Members)
            {
                if (member.Client == null) continue;
                var client = member.Client;
                var seen = changes.Copy();
                client.Receive(() => client.OnPlayerPropertiesChanged(number, seen));
            }
        }

        internal static void SetNickName(ServerPeer peer, string nickName)
        {
            var room = peer == null ? null : peer.Room;
            if (room == null) return;

            peer.Actor.SetNickNameQuietly(nickName);
            int number = peer.Actor.ActorNumber;
            foreach (var member in room.Members)
            {
                if (member.Client == null) continue;
                var client = member.Client;
                client.Receive(() => client.OnPlayerNameChanged(number, nickName));
            }
        }

        /// <summary>Relays an event: with no targets to every other actor of the room, otherwise only to the listed actors.</summary>
        internal static void RaiseEvent(ServerPeer sender, byte code, object content, int[] targetActors)
        {
            var room = sender == null ? null : sender.Room;
            if (room == null) return;

            int from = sender.Actor.ActorNumber;
            foreach (var member in room.Members.ToArray())
            {
                int number = member.Actor.ActorNumber;
                bool wanted = targetActors == null ? member != sender : Array.IndexOf(targetActors, number) >= 0;
                if (!wanted) continue;

                var bytes = content as byte[];
                // Only a byte array is copied for each receiver here. Any other content object
                // reaches every receiver as the sender's own instance, whereas Photon serializes
                // the event so that each receiver gets a separate copy.
                var photonEvent = new EventData { Code = code, Sender = from, CustomData = bytes != null ? bytes.Clone() : content };
                if (member.Client != null)
                {
                    var client = member.Client;
                    client.Receive(() => client.OnEventReceived(photonEvent));
                }
                else if (member.Remote != null)
                {
                    member.Remote.ReceivedEvents.Add(photonEvent);
                }
            }
        }

        /// <summary>Snapshots of a region's rooms with all their properties (the host's view).</summary>
        internal static List<RoomInfo> Rooms(string region)
        {
            var list = new List<RoomInfo>();
            ServerRegion r;
            if (region == null || !s_Regions.TryGetValue(region, out r)) return list;
            foreach (var room in r.Rooms)
                list.Add(new RoomInfo(room.Name, room.Members.Count, room.MaxPlayers, room.Properties.Copy()));
            return list;
        }
    }
}
