using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using Steamworks;
using UnityEngine;
using Xunit;
using SceneID = SceneLoadingManager.SceneID;

/// <summary>
/// Steam invites between a room's host and a friend, with the Steam client running for the local user. One side is
/// the game (the lobby scene and the kept Steam lobby controller of LobbyScene); the other is a Steam friend and, for
/// the room, a Photon player, both played by the test.
/// </summary>
public class SteamInviteTests
{
    // Host side: the Steam ticket authenticates the connection and is cancelled once connected; the persona name
    // names the room; the room's invite creates a friends-only lobby and opens the overlay's invite dialog; the friend's
    // "IamJoin" in that lobby is answered with the region and the room.
    [Fact]
    public void HostInvitesFriendFromRoom()
    {
        using (new World())
        {
            SteamHost.Start("Kai", "english", 1175720);
            try
            {
                using (var lobby = LobbyScene.Open())
                {
                    var tickets = new List<string>();
                    PhotonHost.AuthenticationCheck = ticket => { tickets.Add(ticket); return ticket.Length > 0 ? 0 : 1; };
                    lobby.Connect(1);
                    Assert.Equal(234 * 2, tickets.Single().Length);
                    Assert.Equal(0, SteamHost.ActiveAuthTicketCount);

                    TitleScene.Click(lobby.Buttons["CreateRoom"]);
                    TitleScene.Click(lobby.Buttons["CreateStart"]);
                    LobbyScene.RunUntil(() => SceneLoadingManager.ActiveSceneID == SceneID.PreStart
                        && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None);
                    Assert.Equal("Kai", PhotonHost.GetRooms(CloudRegionCode.jp).Single().CustomProperties["roomName"]);

                    // What the room's "InviteFriend" button calls.
                    SteamLobbyController.Ins.DoSendInviteSteamFriend(NetworkMgr.Ins.SelectServerValue, NetworkMgr.Ins.RoomName);
                    LobbyScene.RunUntil(() => SteamHost.OverlayInviteLobbies.Count > 0, 100);
                    var steamLobby = SteamHost.OverlayInviteLobbies.Single();
                    Assert.Equal(new[] { SteamHost.LocalUser }, SteamHost.GetLobbyMembers(steamLobby));

                    var mio = SteamHost.AddFriend("Mio");
                    Assert.True(mio.JoinLobby(steamLobby));
                    Assert.True(mio.SendLobbyChat(steamLobby, "IamJoin&"));
                    LobbyScene.RunUntil(() => mio.ReceivedChat.Count > 0, 100);
                    Assert.Equal("RoomInfo,1," + NetworkMgr.Ins.RoomName + "&", mio.ReceivedChat.Single());
                    Assert.Equal(PhotonHost.GetRooms(CloudRegionCode.jp).Single().Name, NetworkMgr.Ins.RoomName);
                }
            }
            finally { SteamHost.Reset(); }
        }
    }

    // Friend side: at the title, the friend's lobby invite is joined and announced with "IamJoin"; its "RoomInfo"
    // asks whether to join; Yes opens the online lobby, connects to the host's region and joins the host's room under
    // the Steam persona name.
    [Fact]
    public void FriendAcceptsInviteAndJoinsHostRoom()
    {
        using (new World())
        {
            SteamHost.Start("Mio", "english", 1175720);
            try
            {
                using (var lobby = LobbyScene.Open(openLobby: false))
                {
                    var kai = LobbyScene.RemoteRoom("Kai", 1, room: "KaiRoom");
                    var friend = SteamHost.AddFriend("Kai");
                    var steamLobby = friend.CreateLobby(2);
                    friend.SendJoinRequest(steamLobby);
                    LobbyScene.RunUntil(() => friend.ReceivedChat.Contains("IamJoin&"), 200);
                    Assert.Contains(SteamHost.LocalUser, SteamHost.GetLobbyMembers(steamLobby));

                    Assert.True(friend.SendLobbyChat(steamLobby, "RoomInfo,1,KaiRoom&"));
                    LobbyScene.RunUntil(() => lobby.AskPanel.activeSelf, 100);
                    Assert.DoesNotContain(SteamHost.LocalUser, SteamHost.GetLobbyMembers(steamLobby));
                    TitleScene.Click(lobby.Yes);

                    LobbyScene.RunUntil(() => PhotonNetwork.InRoom && kai.RoomPlayers.Count == 2
                        && kai.RoomPlayers[1].CustomProperties[OnlineLobbyStateMachine.c_PlayerIdentityKey] != null, 3000);
                    Assert.Equal(SceneID.OnlineLobby, SceneLoadingManager.ActiveSceneID);
                    Assert.Equal(1, NetworkMgr.Ins.SelectServerValue);
                    Assert.Equal("Mio", kai.RoomPlayers[1].NickName);
                    Assert.Equal(1, kai.RoomPlayers[1].CustomProperties[OnlineLobbyStateMachine.c_PlayerIdentityKey]);
                    Assert.False(lobby.Messages.IsShow());
                }
            }
            finally { SteamHost.Reset(); }
        }
    }

    // While a notice is up the game is not "in the menu": a lobby invite is answered with "NotInMenu" and the room's
    // question waits until the notice is closed; No then closes it and loads nothing.
    [Fact]
    public void InviteWaitsForTheMenuAndCanBeDeclined()
    {
        using (new World())
        {
            SteamHost.Start("Mio", "english", 1175720);
            try
            {
                using (var lobby = LobbyScene.Open(openLobby: false))
                {
                    lobby.Messages.ShowMessageKey("Disconnect", () => { });
                    var friend = SteamHost.AddFriend("Kai");
                    var steamLobby = friend.CreateLobby(2);
                    friend.SendJoinRequest(steamLobby);
                    LobbyScene.RunUntil(() => friend.ReceivedChat.Count > 0, 200);
                    Assert.Equal(new[] { "NotInMenu&" }, friend.ReceivedChat);

                    Assert.True(friend.SendLobbyChat(steamLobby, "RoomInfo,2,KaiRoom&"));
                    EngineHost.RunFrames(10);
                    Assert.False(lobby.AskPanel.activeSelf);
                    lobby.ConfirmMessage();
                    LobbyScene.RunUntil(() => lobby.AskPanel.activeSelf, 100);

                    TitleScene.Click(lobby.No);
                    EngineHost.RunFrames(30);
                    Assert.False(lobby.Messages.IsShow());
                    Assert.DoesNotContain(SceneID.OnlineLobby, lobby.Loads);
                    Assert.False(PhotonNetwork.IsConnected);
                }
            }
            finally { SteamHost.Reset(); }
        }
    }
}
