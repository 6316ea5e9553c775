using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using SceneID = SceneLoadingManager.SceneID;
using Kind = NetworkMessageType;

/// <summary>
/// The game in an online room on the in-process Photon server: as the host (its room made as the room creation
/// page makes it) or as a guest of a remote host; the other seats are remote actors speaking the game's own messages.
/// </summary>
internal static class OnlineRoom
{
    public const string Name = "room";

    /// <summary>Connects the game's network manager and creates the room of the given match type.</summary>
    public static void Host(MatchManager.MatchType type, int goal = 10)
    {
        Connect();
        PhotonNetwork.CreateRoom(Name, Options(type, goal, NetworkMgr.Ins.SteamID));
        Assert.True(EngineHost.RunUntil(() => NetworkMgr.Ins.InRoom && NetworkMgr.Ins.IsActorHost() && NetworkMgr.Ins.PlayerNum == 0, 100), "room not created");
    }

    private static void Connect()
    {
        NetworkMgr.Ins.Init();
        NetworkMgr.Ins.ChkInit();
        NetworkMgr.Ins.InitState();
        PhotonNetwork.ConnectUsingSettings(CloudRegionCode.asia, "app", "");
        Assert.True(EngineHost.RunUntil(() => NetworkMgr.Ins.InLobby, 100), "not in lobby");
        // The lobby names the player with its Steam persona (or a random name without Steam).
        var lobby = new GameObject("OnlineLobby");
        lobby.SetActive(false);
        PhotonNetwork.LocalPlayer.NickName = lobby.AddComponent<OnlineLobbyStateMachine>().GetSteamId();
        UnityEngine.Object.Destroy(lobby);
    }

    /// <summary>The room as the room creation page makes it.</summary>
    private static RoomOptions Options(MatchManager.MatchType type, int goal, string roomName)
    {
        return new RoomOptions
        {
            MaxPlayers = 4,
            CustomRoomProperties = new Hashtable { { "state", 0 }, { "has-passward", 0 }, { "passward", "" }, { "match-type", type }, { "roundmatch-goal", goal }, { "roomName", roomName } },
            CustomRoomPropertiesForLobby = new[] { "state", "has-passward", "passward", "match-type", "roundmatch-goal", "roomName" },
        };
    }

    /// <summary>The game joins a remote host's round-match room and gets its seat from the host's actor list.</summary>
    public static RemoteActor JoinRemoteHost(MatchManager.MatchType type = MatchManager.MatchType.RoundMatch)
    {
        var host = PhotonHost.AddRemoteActor("remoteHost");
        Assert.True(host.CreateRoom(Name, Options(type, 10, "remoteHost")));
        host.SetCustomProperties(new Hashtable { { "player-identity", 0 } });
        Connect();
        PhotonNetwork.JoinRoom(Name);
        Assert.True(EngineHost.RunUntil(() => NetworkMgr.Ins.InRoom && host.RoomPlayers.Count == 2, 100), "not joined");
        EngineHost.RunFrames(2);
        Send(host, Kind.ActorList, w => { w.Write(host.ActorNumber); w.Write("remoteHost"); w.Write((byte)2); w.Write(host.ActorNumber); w.Write(NetworkMgr.Ins.MyActorID()); });
        Assert.True(EngineHost.RunUntil(() => NetworkMgr.Ins.PlayerNum == 1, 20), "no seat");
        return host;
    }

    /// <summary>A message in the game's wire format: the game's own writer with the kind byte, then the body.</summary>
    public static byte[] Msg(Kind kind, Action<BinaryWriter> body = null)
    {
        SendRevMessage.NewSend(kind);
        body?.Invoke(SendRevMessage.Writer);
        SendRevMessage.Writer.Flush();
        return ((MemoryStream)SendRevMessage.Writer.BaseStream).ToArray();
    }

    public static void Send(RemoteActor actor, Kind kind, Action<BinaryWriter> body = null)
    {
        Assert.True(actor.RaiseEvent(0, Msg(kind, body)));
    }

    /// <summary>A remote guest joins the room at the seat it picked, as a joining client does.</summary>
    public static RemoteActor Join(int identity)
    {
        var guest = PhotonHost.AddRemoteActor("guest" + identity);
        Assert.True(guest.JoinRoom(Name, new Hashtable { { "player-identity", identity } }));
        return guest;
    }

    /// <summary>The bodies of the game's messages of one kind the actor received (kind byte dropped).</summary>
    public static List<BinaryReader> Got(RemoteActor actor, Kind kind)
    {
        return actor.ReceivedEvents.Select(e => (byte[])e.CustomData).Where(b => b[0] == (byte)kind)
            .Select(b => { var r = new BinaryReader(new MemoryStream(b)); r.ReadByte(); return r; }).ToList();
    }

    /// <summary>The guest's answer to the host's actor list: its info and a request for the room's player data.</summary>
    public static RemoteActor JoinAsGuest(int identity)
    {
        var guest = Join(identity);
        Assert.True(EngineHost.RunUntil(() => Got(guest, Kind.ActorList).Count > 0, 20), "no actor list");
        Send(guest, Kind.PlayerInfo, w => { w.Write(guest.NickName); w.Write(-1); });
        Send(guest, Kind.GetSelectData);
        Assert.True(EngineHost.RunUntil(() => NetworkMgr.Ins.PlayerData[identity].isReady, 20), "guest seat not set up");
        return guest;
    }

    public static MessageMgr MessageBox()
    {
        var box = global::Boot.Add<MessageMgr>("MessageMgr");
        global::Boot.Set(box, "m_MessageUI", new GameObject("Message"));
        global::Boot.Set(box, "m_AskUI", new GameObject("Ask"));
        global::Boot.Set(box, "m_MessageText", global::Boot.Add<Text>("MessageText"));
        global::Boot.Set(box, "m_AskText", global::Boot.Add<Text>("AskText"));
        return box;
    }

    /// <summary>
    /// An online custom match round on Small.png: the game hosts and the remote guest has seat 1, or (guest) the
    /// game has seat 1 of a remote host. The players are joined as the PreStart scene joins them and put in game as
    /// the start does; ui adds the InGame scene's UI.
    /// </summary>
    public static RemoteActor Round(out GameManager game, bool guest = false, bool ui = false)
    {
        RoundScene.Boot();
        Level level = RoundScene.LoadLevel("/levels/", "Small.png");
        level.Settings.Objective = LevelSettings.GameObjective.Countdown;
        level.Settings.TimeId = 10;
        level.Settings.Environment = 0;
        RemoteActor other = null;
        game = RoundScene.Start(level, 2, root =>
        {
            MessageBox();
            EngineHost.RegisterScene((int)SceneID.OnlineLobby, "OnlineLobby", null);
            if (ui)
            {
                for (int i = 0; i < PauseScene.EmojiActions.Length; i++) Rewired.ReInput.Host.DefineAction(100 + i, PauseScene.EmojiActions[i]);
                PauseScene.Build(root);
            }
            if (guest) other = JoinRemoteHost(MatchManager.MatchType.CustomMatch); else Host(MatchManager.MatchType.CustomMatch);
            MatchManager.Instance.LeavePlayer(0);
            MatchManager.Instance.LeavePlayer(1);
            global::Boot.Add<PlayOnlineMatchHelper>("PlayOnlineMatchHelper").PlayOnlineCustomMatch();
            if (guest)
            {
                // The host's data for both seats comes first; the seats are joined with it.
                for (byte seat = 0; seat < 2; seat++)
                    Send(other, Kind.PlayerData, w => { w.Write(seat); w.Write(false); w.Write(seat); w.Write((byte)0); w.Write((byte)3); w.Write((byte)0); });
                Assert.True(EngineHost.RunUntil(() => NetworkMgr.Ins.PlayerData[0].isReady && NetworkMgr.Ins.PlayerData[1].isReady, 20));
                MatchManager.Instance.JoinPlayer(1, false);
            }
            MatchManager.Instance.JoinPlayer(0, false);
            if (!guest) other = JoinAsGuest(1);
            foreach (var s in MatchManager.Instance.PlayerSettings) s.IsInGame = true;
            MatchManager.Instance.StartMatch();
            MatchManager.Instance.CurrentLevel = level;
            NetworkMgr.Ins.SetRoomState(1);
            // The round follows the PreStart scene, whose state machine stays the last one started.
            var prestart = new GameObject("PreStart");
            prestart.SetActive(false);
            typeof(PreStartStateMachine).GetProperty("Ins").SetValue(null, prestart.AddComponent<PreStartStateMachine>());
            UnityEngine.Object.Destroy(prestart);
        });
        return other;
    }

    /// <summary>The guest as a playing client: it reports the game states the host reports (unless held), and
    /// answers each of the host's input messages with its own direction.</summary>
    public sealed class Peer
    {
        public RemoteActor Actor;
        public bool HoldStates, HoldInputs;
        public Kind Direction = Kind.Button_None;
        public int Inputs;
        private int m_Read;

        public bool Pump()
        {
            for (; m_Read < Actor.ReceivedEvents.Count && !(HoldInputs && IsInput(m_Read)) && !(HoldStates && !IsInput(m_Read)); m_Read++)
            {
                var bytes = (byte[])Actor.ReceivedEvents[m_Read].CustomData;
                if (bytes[0] == (byte)Kind.GameState) Actor.RaiseEvent(0, bytes);
                else if (IsInput(m_Read)) { Actor.RaiseEvent(0, Msg(Direction)); Inputs++; }
            }
            return true;
        }

        private bool IsInput(int i)
        {
            byte kind = ((byte[])Actor.ReceivedEvents[i].CustomData)[0];
            return kind >= (byte)Kind.Button_None && kind <= (byte)Kind.Button_Down;
        }

        public bool Run(Func<bool> until, int frames) { return EngineHost.RunUntil(() => Pump() && until(), frames); }
    }

    /// <summary>Boots, hosts the room and loads the PreStart scene of the online match, as the lobby does once the room is made.</summary>
    public static PreStartScene PreStart(bool roundMatch, int roundCount = 1) { return PreStart(roundMatch, roundCount, false, out _); }

    /// <summary>The same, as the host or as the guest of a remote host (the game's seat 1).</summary>
    public static PreStartScene PreStart(bool roundMatch, int roundCount, bool guest, out RemoteActor host)
    {
        global::Boot.CreatePreLoadScene();
        PlayerPersistentData.PlayerProgress.Instance.UnlockLevel("Small");
        Assert.True(global::Boot.RunToTitle());
        // A second skin in the collection, so a player can pick another one.
        var second = EngineHost.CreatePrefab("SecondSkin", typeof(MeshRenderer), typeof(Skin));
        GameCollectables.Skins.Add(new SkinCollectable(1, "Second") { SkinObject = second.GetComponent<Skin>() });
        foreach (var skin in GameCollectables.Skins) skin.SkinObject.MainMeshRenderer = skin.SkinObject.GetComponent<MeshRenderer>();
        var scene = new PreStartScene();
        global::Boot.Set(MatchManager.Instance, "m_RoundMatchLevelCount", roundCount);
        var type = roundMatch ? MatchManager.MatchType.RoundMatch : MatchManager.MatchType.CustomMatch;
        host = null;
        if (guest) host = JoinRemoteHost(type); else Host(type);

        var helper = global::Boot.Add<PlayOnlineMatchHelper>("PlayOnlineMatchHelper");
        if (roundMatch) helper.PlayOnlineRoundMatch(10); else helper.PlayOnlineCustomMatch();
        EngineHost.RegisterScene((int)SceneID.PreStart, "PreStart", scene.Build);
        EngineHost.RegisterScene((int)SceneID.InGame, "InGame", null);
        EngineHost.RegisterScene((int)SceneID.OnlineLobby, "OnlineLobby", null);
        SceneLoadingManager.OnWillLoadScene += scene.Loads.Add;
        SceneLoadingManager.LoadSceneWithID(SceneID.PreStart, 0.5f);
        Assert.True(global::Boot.RunUntil(() => SceneLoadingManager.ActiveSceneID == SceneID.PreStart
            && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None
            && scene.Fsm.CurrState != null, 3000));
        return scene;
    }
}

public class OnlineTests
{
    // The game hosts a round-match room; a guest joins and gets a seat, its colour and skin reach the host's
    // settings, the host adds an AI, everyone readies, the room turns "Playing" and every client goes to the
    // level page; the levels and the seed are shared and the match starts with them in seat order.
    [Fact]
    public void HostedRoomSharesChoicesAddsAiAndStartsInStep()
    {
        using (new World())
        {
            var scene = OnlineRoom.PreStart(roundMatch: true);
            Assert.Equal(new[] { 0 }, MatchManager.Instance.PlayerSettings.Select(s => s.Identity));
            var guest = OnlineRoom.JoinAsGuest(1);
            Assert.Equal(new[] { 0, 1 }, MatchManager.Instance.PlayerSettings.Select(s => s.Identity));
            Assert.Equal(1, NetworkMgr.Ins.GetActorPlayerNum(guest.ActorNumber));

            int skin = (PreStartScene.Settings(1).SkinId + 1) % GameCollectables.Skins.Count;
            OnlineRoom.Send(guest, Kind.SelectSkin, w => w.Write((byte)skin));
            EngineHost.RunFrames(3);
            Assert.Equal(skin, PreStartScene.Settings(1).SkinId);

            PreStartScene.Press(0, "AddAI");
            PreStartScene.Press(0, "AddAI");
            Assert.True(PreStartScene.Settings(2).IsAI && PreStartScene.Settings(3).IsAI);
            var ai = OnlineRoom.Got(guest, Kind.PlayerData).Select(r => (r.ReadByte(), r.ReadBoolean())).TakeLast(2);
            Assert.Equal(new[] { ((byte)2, true), ((byte)3, true) }, ai);
            PreStartScene.Press(0, "RemoveAI");
            Assert.Null(PreStartScene.Settings(3));
            Assert.Equal(3, OnlineRoom.Got(guest, Kind.AIPlayerLeave).Single().ReadByte());

            PreStartScene.Press(0, "UIConfirm");
            PreStartScene.Press(0, "UIConfirm");
            OnlineRoom.Send(guest, Kind.SelectState, w => w.Write((byte)PlayerSettingsPanelUI.SelectState.Ready));
            Assert.True(EngineHost.RunUntil(() => scene.Fsm.CurrState == scene.Round, 300), "no level page");
            EngineHost.RunFrames(2);
            Assert.Equal(1, guest.RoomProperties["state"]);
            Assert.Single(OnlineRoom.Got(guest, Kind.TransitionToStateRoundMatch));
            Assert.Equal(PlayerSettingsPanelUI.SelectState.Ready, (PlayerSettingsPanelUI.SelectState)OnlineRoom.Got(guest, Kind.SelectState).Last().ReadByte());

            PreStartScene.Press(0, "UIConfirm");
            var action = OnlineRoom.Got(guest, Kind.Action).Single();
            Assert.Equal((byte)NetworkActionType.GameStartLoadScene, action.ReadByte());
            int seed = action.ReadInt32();
            Assert.DoesNotContain(SceneID.InGame, scene.Loads);
            Level guestLevel = LevelDataManager.AllLevels[LevelDataManager.FilteredLevelIds.Last().Key];
            OnlineRoom.Send(guest, Kind.RoundMatchLevelList, w => { w.Write((byte)1); w.Write((byte)1); w.Write((byte)guestLevel.No); });
            Assert.True(EngineHost.RunUntil(() => scene.Loads.Contains(SceneID.InGame), 100), "match did not start");

            var lists = OnlineRoom.Got(guest, Kind.RoundMatchLevelList).Select(r => (int)r.ReadByte()).ToList();
            Assert.Equal(new[] { 2, 0 }, lists);
            var rounds = MatchManager.Instance.GetRoundMatch().RoundMatchLevelList;
            Assert.Equal(3, rounds.Count);
            Assert.Equal(guestLevel.UniqueId, rounds[1].LevelUniqueId);
            Assert.Equal(seed, NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Custom match: once all are ready the host opens the custom page (the room turns "Playing"), its level
    // choice is mirrored to the guest, and its start sends the seed it starts with on the level it chose.
    [Fact]
    public void HostedCustomMatchSharesLevelAndSeed()
    {
        using (new World())
        {
            var scene = OnlineRoom.PreStart(roundMatch: false);
            var guest = OnlineRoom.JoinAsGuest(1);
            PreStartScene.Press(0, "UIConfirm");
            PreStartScene.Press(0, "UIConfirm");
            OnlineRoom.Send(guest, Kind.SelectState, w => w.Write((byte)PlayerSettingsPanelUI.SelectState.Ready));
            EngineHost.RunFrames(15);
            PreStartScene.Press(0, "UIConfirm");
            Assert.Same(scene.Custom, scene.Fsm.CurrState);
            Assert.Equal((byte)NetworkActionType.SelectCustomMatchPageFirstSelector, OnlineRoom.Got(guest, Kind.Action).Single().ReadByte());
            Assert.Equal(1, guest.RoomProperties["state"]);

            PreStartScene.Press(0, "UIConfirm");          // page selector
            PreStartScene.Press(0, "UIConfirm");          // level
            PreStartScene.Push(0, 1);
            int levelNo = scene.Field<List<Selector>>(scene.Custom, "FSelectorList").FindIndex(x => x.name == "LevelSelector");
            var values = OnlineRoom.Got(guest, Kind.SelectAction).Where(r => r.ReadByte() == 2).Select(r => (r.ReadByte(), r.ReadSingle()));
            Assert.Equal(((byte)levelNo, 1f), values.Last());
            var reference = LevelDataManager.GetLevelDetail(LevelDataManager.FilteredLevelIds[1].Key);
            for (int i = 0; i < 30 && scene.Selected(0).name != "GameStart"; i++) PreStartScene.Press(0, "UIConfirm");

            var start = OnlineRoom.Got(guest, Kind.Action).Last();
            Assert.Equal((byte)NetworkActionType.GameCustomStartLoadScene, start.ReadByte());
            Assert.Equal(NetworkMgr.Ins.RandomSeed_GameStartLoadScene, start.ReadInt32());
            Assert.Equal(reference.RawLevelName, MatchManager.Instance.CurrentLevel.RawLevelName);
            Assert.True(EngineHost.RunUntil(() => scene.Loads.Contains(SceneID.InGame), 100), "match did not start");
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // As a guest: the guest's PreStart shows the host's and its own choices, its skin and ready reach the host,
    // and the host's page action, level choice and start bring it into the match on that level with the host's seed.
    [Fact]
    public void GuestPreStartShowsChoicesAndFollowsHostsCustomStart()
    {
        using (new World())
        {
            var scene = OnlineRoom.PreStart(false, 1, true, out RemoteActor host);
            var levels = LevelDataManager.GetFilteredLevelListNo;
            for (byte seat = 0; seat < 2; seat++)
                OnlineRoom.Send(host, Kind.PlayerData, w =>
                {
                    w.Write(seat); w.Write(false); w.Write((byte)(seat + 2)); w.Write((byte)(1 - seat)); w.Write((byte)0);
                    w.Write((byte)levels.Count); foreach (int no in levels) w.Write((byte)no);
                });
            EngineHost.RunFrames(3);
            Assert.Equal(new[] { (2, 1), (3, 0) }, MatchManager.Instance.PlayerSettings.Select(x => (x.ColorId, x.SkinId)));
            Assert.Equal(new[] { 2f, 3f }, scene.Panels.Take(2).Select(p => scene.Field<Selector>(p, "m_ColorSelector").value));

            // Player 0's input drives the game's own seat (once its preview's pop is over).
            EngineHost.RunFrames(15);
            PreStartScene.Push(0, 1);
            Assert.Equal(1, PreStartScene.Settings(1).SkinId);
            Assert.Equal(1, OnlineRoom.Got(host, Kind.SelectSkin).Last().ReadByte());
            PreStartScene.Press(0, "UIConfirm");
            PreStartScene.Press(0, "UIConfirm");
            Assert.Equal((byte)PlayerSettingsPanelUI.SelectState.Ready, OnlineRoom.Got(host, Kind.SelectState).Last().ReadByte());

            OnlineRoom.Send(host, Kind.SelectState, w => w.Write((byte)PlayerSettingsPanelUI.SelectState.Ready));
            EngineHost.RunFrames(15);
            OnlineRoom.Send(host, Kind.Action, w => { w.Write((byte)NetworkActionType.SelectCustomMatchPageFirstSelector); w.Write(7); });
            Assert.True(EngineHost.RunUntil(() => scene.Fsm.CurrState == scene.Custom, 20), "no custom page");
            int levelNo = scene.Field<List<Selector>>(scene.Custom, "FSelectorList").FindIndex(x => x.name == "LevelSelector");
            OnlineRoom.Send(host, Kind.SelectAction, w => { w.Write((byte)1); w.Write((byte)levelNo); });
            OnlineRoom.Send(host, Kind.SelectAction, w => { w.Write((byte)2); w.Write((byte)levelNo); w.Write(1f); });
            OnlineRoom.Send(host, Kind.Action, w => { w.Write((byte)NetworkActionType.GameCustomStartLoadScene); w.Write(-12345); });
            Assert.True(EngineHost.RunUntil(() => scene.Loads.Contains(SceneID.InGame), 100), "match did not start");
            var reference = LevelDataManager.GetLevelDetail(LevelDataManager.FilteredLevelIds[1].Key);
            Assert.Equal(reference.RawLevelName, MatchManager.Instance.CurrentLevel.RawLevelName);
            Assert.Equal(-12345, NetworkMgr.Ins.RandomSeed_GameStartLoadScene);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // In a round both seats' inputs go through the lock step: the game sends its input every tick, a step
    // runs only when the guest's input for it has come, and the countdown waits until the guest reports it.
    [Fact]
    public void RoundStepsOnlyWithEveryPeersInputAndState()
    {
        using (new World())
        {
            var peer = new OnlineRoom.Peer { Actor = OnlineRoom.Round(out GameManager game), HoldStates = true };
            Assert.True(peer.Run(() => game.GameState == InGameState.CountDown, 500));
            Assert.False(peer.Run(() => game.GameState == InGameState.Play, 300), "countdown did not wait for the guest");
            peer.HoldStates = false;
            Assert.True(peer.Run(() => game.GameState == InGameState.Play, 300));
            Assert.True(peer.Run(() => NetworkMgr.Ins.NowAllGameState == InGameState.Play, 10));

            PlayerController p0 = RoundScene.Player(0), p1 = RoundScene.Player(1);
            Vector2Int start0 = p0.Position, start1 = p1.Position;
            Vector2Int dir0 = new Vector2Int(start0.x < 2 ? 1 : -1, 0);
            peer.HoldInputs = true;
            Rewired.ReInput.Host.PressKey(RoundScene.Key(0, dir0));
            peer.Run(() => false, 20);
            Assert.Equal(start0, p0.Position);
            Assert.False(p0.IsMoving);

            // The guest's answers come: both players move, each as its own seat's input says.
            peer.HoldInputs = false;
            int up1 = start1.y < 2 ? 1 : -1;
            peer.Direction = up1 > 0 ? Kind.Button_Up : Kind.Button_Down;
            Assert.True(peer.Run(() => p0.Position != start0 && p1.Position != start1, 60), "players did not move");
            Rewired.ReInput.Host.ReleaseKey(RoundScene.Key(0, dir0));
            peer.Direction = Kind.Button_None;
            peer.Run(() => !p0.IsMoving && !p1.IsMoving, 60);
            Assert.Equal(start0.y, p0.Position.y);
            Assert.Equal(Math.Sign(dir0.x), Math.Sign(p0.Position.x - start0.x));
            Assert.Equal(start1.x, p1.Position.x);
            Assert.Equal(up1, Math.Sign(p1.Position.y - start1.y));
            // Every tick's input was sent, standing still included, and every answer was taken in.
            peer.HoldInputs = true;
            peer.Run(() => false, 3);
            Assert.True(SendRevMessage.SendInputNum > peer.Inputs);
            Assert.Equal(peer.Inputs, SendRevMessage.RevInputNum);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Rule: the host owns the colours: a guest that picks a colour already taken is corrected and told so, and a
    // guest cannot write another seat's colour.
    [Fact]
    public void HostCorrectsTakenColourAndRefusesOtherSeats()
    {
        using (new World())
        {
            OnlineRoom.PreStart(roundMatch: false);
            var guest = OnlineRoom.JoinAsGuest(1);
            int hostColour = PreStartScene.Settings(0).ColorId;
            int count = GameConstant.ColorList.Count;
            OnlineRoom.Send(guest, Kind.SelectColor, w => { w.Write((byte)0); w.Write((byte)((hostColour + 1) % count)); });
            OnlineRoom.Send(guest, Kind.SelectColor, w => { w.Write((byte)1); w.Write((byte)hostColour); });
            EngineHost.RunFrames(3);
            Assert.Equal(hostColour, PreStartScene.Settings(0).ColorId);
            int corrected = PreStartScene.Settings(1).ColorId;
            Assert.NotEqual(hostColour, corrected);
            Assert.Equal(corrected, NetworkMgr.Ins.PlayerData[1].color);
            var told = OnlineRoom.Got(guest, Kind.SelectColor).Select(r => (r.ReadByte(), r.ReadByte())).Single();
            Assert.Equal(((byte)1, (byte)corrected), told);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Rules, as a guest: the start waits for the host's seed even when every level list is in; when the host
    // leaves, the first remaining seat (this game) becomes host, tells the others and renames the room.
    [Fact]
    public void GuestStartWaitsForSeedAndTakesOverWhenHostLeaves()
    {
        using (new World())
        {
            global::Boot.CreatePreLoadScene();
            Assert.True(global::Boot.RunToTitle());
            var host = OnlineRoom.JoinRemoteHost();
            Assert.Single(OnlineRoom.Got(host, Kind.GetSelectData));
            global::Boot.Add<PlayOnlineMatchHelper>("PlayOnlineMatchHelper").PlayOnlineRoundMatch(10);
            int level = LevelDataManager.AllLevels[LevelDataManager.FilteredLevelIds[0].Key].No;
            for (byte seat = 0; seat < 2; seat++)
            {
                OnlineRoom.Send(host, Kind.PlayerData, w => { w.Write(seat); w.Write(false); w.Write(seat); w.Write((byte)0); w.Write((byte)3); w.Write((byte)0); });
                OnlineRoom.Send(host, Kind.RoundMatchLevelList, w => { w.Write(seat); w.Write((byte)1); w.Write((byte)level); });
            }
            EngineHost.RunFrames(3);
            Assert.True(NetworkMgr.Ins.PlayerData[0].isReady && NetworkMgr.Ins.PlayerData[1].RoundMatchLevelList.Count == 1);
            Assert.Empty(MatchManager.Instance.GetRoundMatch().RoundMatchLevelList);
            Assert.Equal("", RoundScene.Errors());

            var other = OnlineRoom.Join(2);
            EngineHost.RunFrames(3);
            Assert.False(NetworkMgr.Ins.IsActorHost());
            host.Leave();
            EngineHost.RunFrames(3);
            Assert.True(NetworkMgr.Ins.IsActorHost());
            Assert.Equal(1, NetworkMgr.Ins.GetHostPlayerNum());
            var told = OnlineRoom.Got(other, Kind.ActorHost).Single();
            Assert.Equal(NetworkMgr.Ins.MyActorID(), told.ReadInt32());
            Assert.Equal(PhotonNetwork.LocalPlayer.NickName, other.RoomProperties["roomName"]);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Names in the round. The game joins as guest under its Steam persona; the host's actor list gives
    // each seat its actor, and every player's pointer shows that actor's room name.
    [Fact]
    public void RoundPointersShowActorListNames()
    {
        using (new World())
        {
            Steamworks.SteamHost.Start("Mio", "english", 1175720);
            try
            {
                var peer = new OnlineRoom.Peer { Actor = OnlineRoom.Round(out GameManager game, guest: true, ui: true) };
                Assert.Equal("Mio", PhotonNetwork.LocalPlayer.NickName);
                Assert.True(peer.Run(() => game.GameState == InGameState.Play, 800));
                var names = PauseScene.Pointers().OrderBy(p => p.Owner.Identity).Select(p => global::Boot.Get<TextMesh>(p, "m_NameText").text);
                Assert.Equal(new[] { "remoteHost", "Mio" }, names);
                Assert.Equal("", RoundScene.Errors());
            }
            finally { Steamworks.SteamHost.Reset(); }
        }
    }

    // Rule: a guest who drops in the round leaves its seat to an AI, and the steps go on without its input.
    [Fact]
    public void DroppedPlayersSeatIsPlayedByAi()
    {
        using (new World())
        {
            var peer = new OnlineRoom.Peer { Actor = OnlineRoom.Round(out GameManager game) };
            Assert.True(peer.Run(() => game.GameState == InGameState.Play, 800));
            // The in-game UI gives every player its driver switch at the countdown.
            foreach (var p in MapManager.GetPlayers()) p.gameObject.AddComponent<InputDriverSwitch>();
            PlayerController p0 = RoundScene.Player(0), p1 = RoundScene.Player(1);
            peer.Actor.Leave();
            EngineHost.RunFrames(3);
            Assert.True(PreStartScene.Settings(1).IsAI && NetworkMgr.Ins.PlayerData[1].isAI, RoundScene.Errors());
            Assert.NotNull(p1.GetComponent<AIInputDriver>());
            Assert.Null(p1.GetComponent<HumanInputDriver>());
            Vector2Int start = p0.Position;
            RoundScene.Step(0, new Vector2Int(start.x < 2 ? 1 : -1, 0));
            Assert.NotEqual(start, p0.Position);
            Assert.True(EngineHost.RunUntil(() => p1.IsMoving, 100), "AI seat does not play");
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Rule: when the game's own connection is lost in a round, the disconnect message shows, the round stops,
    // and confirming it goes back to the online lobby.
    [Fact]
    public void LostConnectionShowsMessageAndReturnsToLobby()
    {
        using (new World())
        {
            var loads = new List<SceneID>();
            var peer = new OnlineRoom.Peer { Actor = OnlineRoom.Round(out GameManager game) };
            Assert.True(peer.Run(() => game.GameState == InGameState.Play, 800));
            SceneLoadingManager.OnWillLoadScene += loads.Add;
            Assert.True(PhotonHost.DropConnection(DisconnectCause.ExceptionOnConnect));
            EngineHost.RunFrames(3);
            Assert.False(NetworkMgr.Ins.InRoom);
            Assert.True(MessageMgr.Ins.IsShow());
            Assert.Empty(NetworkMgr.Ins.ActorList);
            float timer = game.GameTimer;
            PreStartScene.Press(0, "UIConfirm");
            Assert.Equal(new[] { SceneID.OnlineLobby }, loads);
            Assert.Equal(timer, game.GameTimer);
            Assert.True(EngineHost.RunUntil(() => SceneLoadingManager.ActiveSceneID == SceneID.OnlineLobby, 200));
            Assert.False(MessageMgr.Ins.IsShow());
            SceneLoadingManager.OnWillLoadScene -= loads.Add;
        }
    }
}
