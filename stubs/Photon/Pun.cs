// Stand-in for PUN 2's Photon.Pun types (not available here), with the project's own additions:
// PhotonNetwork.ConnectUsingSettings(region, appId, ticket) and PhotonHandler.DoRevUpdate/DoSendUpdate. PhotonNetwork
// works through the process's LoadBalancingClient and the in-process server (Server.cs). PhotonHandler is pumped by
// hand (GameCore.FixedUpdate): DoRevUpdate applies what the server sent and calls the callback targets, DoSendUpdate
// hands the client's queued operations and events to the server. It is a plain object here, not a MonoBehaviour.
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        // As in PUN, the handler comes into being with PhotonNetwork.
        static PhotonNetwork()
        {
            PhotonHandler.Instance = new PhotonHandler();
        }

        public static LoadBalancingClient NetworkingClient { get { return LoadBalancingClient.Ins; } }

        public static string GameVersion { get; set; }

        /// <summary>True from ConnectUsingSettings until OnDisconnected has been delivered.</summary>
        public static bool IsConnected { get { return NetworkingClient.IsConnected; } }

        public static bool IsConnectedAndReady { get { return NetworkingClient.IsConnectedAndReady; } }

        public static bool InRoom { get { return NetworkingClient.InRoom; } }

        /// <summary>Clients connected to the region of this client (on the master server or in rooms).</summary>
        public static int CountOfPlayers { get { return NetworkingClient.CountOfPlayers; } }

        public static Photon.Realtime.Player LocalPlayer { get { return NetworkingClient.LocalPlayer; } }

        public static Room CurrentRoom { get { return NetworkingClient.CurrentRoom; } }

        public static void AddCallbackTarget(object target) { NetworkingClient.AddCallbackTarget(target); }

        public static void RemoveCallbackTarget(object target) { NetworkingClient.RemoveCallbackTarget(target); }

        /// <summary>Starts connecting to the region; the states and callbacks follow on the next pumps, up to the joined lobby.</summary>
        public static bool ConnectUsingSettings(string region, string appId, string authTicket)
        {
            return NetworkingClient.ConnectUsingSettings(region, appId, authTicket);
        }

        /// <summary>State is Disconnecting at once; OnDisconnected(DisconnectByClientLogic) arrives on a later pump.</summary>
        public static void Disconnect() { NetworkingClient.Disconnect(); }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions) { return NetworkingClient.CreateRoom(roomName, roomOptions); }

        public static bool JoinRoom(string roomName) { return NetworkingClient.JoinRoom(roomName); }

        public static bool LeaveRoom() { return NetworkingClient.LeaveRoom(); }

        public static bool SetPlayerCustomProperties(Hashtable customProperties)
        {
            return NetworkingClient.SetPlayerCustomProperties(customProperties);
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            return NetworkingClient.RaiseEvent(eventCode, eventContent, raiseEventOptions);
        }
    }

    public class PhotonHandler
    {
        /// <summary>Null until PhotonNetwork is first used.</summary>
        public static PhotonHandler Instance { get; internal set; }

        internal PhotonHandler() { }

        /// <summary>Applies everything the server has sent so far and calls the callback targets.</summary>
        public void DoRevUpdate() { LoadBalancingClient.Ins.DispatchIncoming(); }

        /// <summary>Hands the client's queued operations and events to the server.</summary>
        public void DoSendUpdate() { LoadBalancingClient.Ins.SendOutgoing(); }
    }

    /// <summary>A MonoBehaviour that receives every callback while it is enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviour, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }

        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnRegionListReceived(RegionHandler regionHandler) { }
        public virtual void OnCustomAuthenticationResponse(System.Collections.Generic.Dictionary<string, object> data) { }
        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }

        public virtual void OnFriendListUpdate(System.Collections.Generic.List<FriendInfo> friendList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }

        public virtual void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient) { }

        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(System.Collections.Generic.List<RoomInfo> roomList) { }
        public virtual void OnLobbyStatisticsUpdate(System.Collections.Generic.List<TypedLobbyInfo> lobbyStatistics) { }
    }
}
