/*
 * Builds the online lobby and its kept message objects in code, handing each component its fields,
 * so tests can drive the lobby state machine against a simulated Photon host. LobbyScene.Open
 * boots the title, registers scene factories and clicks the Online button. Build then runs on each
 * load of the lobby scene and refills the public handles the tests read. Tests make other players'
 * rooms with RemoteRoom, connect with Connect, click buttons or set selector values, then assert
 * on panel texts, the host's rooms and the message box. Loads records each scene load announced
 * between Open and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using SceneID = SceneLoadingManager.SceneID;

/// <summary>
/// The OnlineLobby scene as the Title scene's "Online" button loads it: the lobby state machine with its four pages
/// (server choice, room list with its room panels, room creation, PIN entry), the loading hint and the online match
/// helper. Kept across scenes, as the game holds them: the message box (MessageMgr) and the Steam lobby controller.
/// The PreStart scene here holds only its scene behaviour.
/// </summary>
internal sealed class LobbyScene : IDisposable
{
    public TitleScene Title;
    public MessageMgr Messages;
    public OnlineLobbyStateMachine Fsm;
    public ChangeServerState Server;
    public RoomListViewState List;
    public RoomCreationState Creation;
    public PasswordState Password;
    public ConfigSelector Region, Privacy, MatchMode;
    /// <summary>
    /// Pin holds the room creation PIN wheels and JoinPin the PIN entry wheels. Both are cleared
    /// and refilled by Build, so indexes always refer to the latest lobby load.
    /// </summary>
    public List<ConfigSelector> Pin = new List<ConfigSelector>(), JoinPin = new List<ConfigSelector>();
    public List<RoomItemUI> Rooms = new List<RoomItemUI>();
    public Text PageText, MessageText, PasswordRoomText;
    public GameObject Warning, AskPanel;
    public Button Yes, No;
    /// <summary>
    /// Keyed by the name given to Button(), so tests click a button by that name. A later build
    /// with the same name replaces the entry.
    /// </summary>
    public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
    /// <summary>
    /// Filled by the OnWillLoadScene handler that Open adds. Tests check it to see that a load was
    /// requested before that scene is active.
    /// </summary>
    public readonly List<SceneID> Loads = new List<SceneID>();
    /// <summary>
    /// Number of room panels per list page. The paging test uses 2 so that five rooms span three
    /// pages.
    /// </summary>
    private readonly int m_Panels;
    private Transform m_Root;

    private LobbyScene(int panels) { m_Panels = panels; }

    /// <summary>
    /// Index order used by Connect and RemoteRoom: region 1 is jp, which is why the first test
    /// reads its rooms with CloudRegionCode.jp.
    /// </summary>
    public static readonly string[] Regions = { CloudRegionCode.asia, CloudRegionCode.jp, CloudRegionCode.eu, CloudRegionCode.us, CloudRegionCode.usw };

    /// <summary>Boots to the title with the kept objects; opens the online lobby unless told.</summary>
    public static LobbyScene Open(int panels = 4, bool openLobby = true)
    {
        // The title scene exists first, so the Online button can be clicked once the first frame
        // has run.
        var scene = new LobbyScene(panels) { Title = TitleScene.Create() };
        // The kept objects are built before any scene is registered or run, so the message box
        // exists when the lobby first needs it.
        scene.BuildKept();
        // Registers Build as the lobby scene's factory. It runs again on every load, including the
        // return from PreStart.
        EngineHost.RegisterScene((int)SceneID.OnlineLobby, "OnlineLobby", scene.Build);
        EngineHost.RegisterScene((int)SceneID.PreStart, "PreStart", () => SceneBehaviourWithModule());
        // Subscribed for this scene's lifetime. Dispose removes the same method group, which
        // matches this delegate's target and method.
        SceneLoadingManager.OnWillLoadScene += scene.Loads.Add;
        EngineHost.RunFrame();
        if (openLobby)
        {
            TitleScene.Click(scene.Title.Part<Button>("OnlinePlay"));
            // Blocks until the lobby is loaded and its state machine has entered a state. A
            // timeout fails the test.
            scene.WaitForLobby();
        }
        return scene;
    }

    public void WaitForLobby()
    {
        // Fsm is null until Build has run, so the null checks keep the condition from throwing
        // while the title is still active. The budget is 3000, twice RunUntil's default.
        Assert.True(Boot.RunUntil(() => SceneLoadingManager.ActiveSceneID == SceneID.OnlineLobby
            && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None && Fsm != null && Fsm.CurrState != null, 3000));
    }

    /// <summary>Picks a region on the server page and confirms; runs until the room list of that region is shown.</summary>
    public void Connect(int region)
    {
        // From the room list the ChangeServer button opens the server page. If the server page is
        // already shown, the click is skipped.
        if (Fsm.CurrState != Server) TitleScene.Click(Buttons["ChangeServer"]);
        // Picks an index into Regions. The selector's maximum is Regions.Length - 1, which is 4.
        Region.value = region;
        TitleScene.Click(Buttons["ServerConfirm"]);
        // Done only when the room list page is current and the network has joined that region's
        // lobby.
        RunUntil(() => Fsm.CurrState == List && Fsm.IsNetworkJoinedLobbyState());
        // Two more frames run before returning, so callers read the panels after the list state is
        // reached.
        EngineHost.RunFrames(2);
    }

    public static void RunUntil(Func<bool> condition, int frames = 1500) { Assert.True(Boot.RunUntil(condition, frames)); }

    /// <summary>A room made by another player with the properties the game's room creation gives it.</summary>
    public static RemoteActor RemoteRoom(string nick, int region, MatchManager.MatchType type = MatchManager.MatchType.CustomMatch,
        int goal = 0, string pin = null, string room = null)
    {
        // The remote actor lives in the given region, so its room appears only in that region's
        // list.
        var actor = PhotonHost.AddRemoteActor(nick, Regions[region]);
        // The room's own player takes identity 0. A player who joins later is expected to get 1,
        // as PrivateRoomJoinsOnlyWithItsPin checks.
        actor.Player.CustomProperties[OnlineLobbyStateMachine.c_PlayerIdentityKey] = 0;
        // With no pin, "has-passward" is 0 and "passward" still gets "0000". The room name
        // defaults to nick + "-room". The keys listed for the lobby are the ones the room list can
        // read without joining.
        Assert.True(actor.CreateRoom(room ?? nick + "-room", new RoomOptions
        {
            MaxPlayers = 4,
            CustomRoomProperties = new Hashtable { { "state", 0 }, { "has-passward", pin == null ? 0 : 1 }, { "passward", pin ?? "0000" },
                { "match-type", type }, { "roundmatch-goal", goal }, { "roomName", nick } },
            CustomRoomPropertiesForLobby = new[] { "state", "has-passward", "passward", "match-type", "roundmatch-goal", "roomName" },
        }));
        return actor;
    }

    public static void SetPin(List<ConfigSelector> bits, string pin)
    {
        // Each character minus '0' gives its digit, so "4271" sets the wheels to 4, 2, 7, 1. The
        // pin must have at least as many characters as there are wheels.
        for (int i = 0; i < bits.Count; i++) bits[i].value = pin[i] - '0';
    }

    /// <summary>
    /// Per the tests, a panel with no room has a non-interactable enter button, and a room that is
    /// playing still shows an interactable one.
    /// </summary>
    public bool Active(int panel) { return Boot.Get<Button>(Rooms[panel], "m_EnterRoomBtn").interactable; }

    public void Enter(int panel) { TitleScene.Click(Boot.Get<Button>(Rooms[panel], "m_EnterRoomBtn")); }

    /// <summary>Confirms the message box with the UI confirm button.</summary>
    public void ConfirmMessage()
    {
        // Fails at once if no message is shown, before the confirm button is pressed.
        Assert.True(Messages.IsShow());
        TitleScene.Press("UIConfirm");
        EngineHost.RunFrame();
    }

    /// <summary>
    /// The scene object stays inactive while the event system and input module are wired, and is
    /// activated at the end. Unity defers a component's Awake until its object is active, so
    /// SceneBehaviour first starts up with its fields already set. Used both for PreStart and
    /// inside Build.
    /// </summary>
    private static SceneBehaviour SceneBehaviourWithModule()
    {
        var sceneObject = new GameObject("SceneBehaviour");
        sceneObject.SetActive(false);
        var behaviour = sceneObject.AddComponent<SceneBehaviour>();
        var eventSystem = Boot.Add<EventSystem>("EventSystem", sceneObject.transform);
        Boot.Get<List<EventSystem>>(behaviour, "m_EventSystems").Add(eventSystem);
        Boot.Set(behaviour, "m_MainUIOperationEventSystem", eventSystem);
        var module = eventSystem.gameObject.AddComponent<RewiredStandaloneInputModule>();
        // Action names of the input module. Press("UIConfirm") in ConfirmMessage goes through this
        // submit action.
        module.submitButton = "UIConfirm";
        module.cancelButton = "UICancel";
        sceneObject.SetActive(true);
        return behaviour;
    }

    private Button Button(string name, Transform parent)
    {
        var button = Boot.Add<Button>(name, parent);
        // Records the button under its name for the tests' clicks.
        Buttons[name] = button;
        return button;
    }

    private static ConfigSelector Selector(string name, Transform parent, int max)
    {
        var selector = Boot.Add<ConfigSelector>(name, parent);
        // The selector's highest value; the range is 0 to max.
        Boot.Set(selector, "m_MaxValue", max);
        // An empty text table is assigned; no texts are given.
        Boot.Set(selector, "m_TextTable", new List<string>());
        return selector;
    }

    /// <summary>The message box with its ask panel (Yes below the ask panel's dummy selector) and the Steam lobby controller.</summary>
    private void BuildKept()
    {
        // Holds objects that outlive scene loads: the Steam lobby controller and the message box.
        // It stays inactive until every field is set, for the same reason as in
        // SceneBehaviourWithModule.
        var kept = new GameObject("OnlineServices");
        kept.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(kept);
        kept.AddComponent<SteamLobbyController>();

        var box = Boot.Add<RectTransform>("MessageMgr", kept.transform);
        Messages = box.gameObject.AddComponent<MessageMgr>();
        var messageUI = Boot.Add<RectTransform>("MessageUI", box).gameObject;
        AskPanel = Boot.Add<RectTransform>("AskUI", box).gameObject;
        messageUI.SetActive(false);
        AskPanel.SetActive(false);
        MessageText = Boot.Add<Text>("MessageText", messageUI.transform);
        var dummy = Boot.Add<Button>("AskDummy", AskPanel.transform);
        Yes = Boot.Add<Button>("Yes", AskPanel.transform);
        No = Boot.Add<Button>("No", AskPanel.transform);
        // Pressing down from the ask panel's dummy selector moves to Yes.
        dummy.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = Yes };
        // Yes and No forward their clicks to the message box's answer handlers.
        Yes.onClick.AddListener(Messages.OnYes);
        No.onClick.AddListener(Messages.OnNo);
        foreach (var (field, value) in new (string, object)[] { ("m_MessageUI", messageUI), ("m_AskUI", AskPanel), ("m_MessageText", MessageText),
            ("m_AskText", Boot.Add<Text>("AskText", AskPanel.transform)), ("m_AskDummySelector", dummy) })
            Boot.Set(Messages, field, value);
        kept.SetActive(true);
    }

    /// <summary>
    /// Each lobby page gets its own canvas, CanvasGroup, raycaster and dummy button, plus the page
    /// it goes back to. Each page is a child of m_Root, so Build must set m_Root before calling
    /// this.
    /// </summary>
    private T State<T>(string name, OnlineLobbyState returnState) where T : OnlineLobbyMenuState
    {
        var state = Boot.Add<T>(name, m_Root);
        Boot.Set(state, "m_StateMachine", Fsm);
        // Both events start empty, so no handlers run on enter or exit beyond the page's own code.
        state.Events = new OnlineLobbyState.OnlineLobbyStateEvents { OnEnter = new UnityEvent(), OnExit = new UnityEvent() };
        var canvas = Boot.Add<Canvas>(name + "Canvas", state.transform);
        Boot.Set(state, "m_Canvas", canvas);
        Boot.Set(state, "m_CanvasGroup", canvas.gameObject.AddComponent<CanvasGroup>());
        Boot.Set(state, "m_GraphicRaycaster", canvas.gameObject.AddComponent<GraphicRaycaster>());
        Boot.Set(state, "m_DummySelectable", Button(name + "Dummy", state.transform).gameObject);
        Boot.Set(state, "m_ReturnState", returnState);
        return state;
    }

    private void Build()
    {
        // Build runs on every lobby load. Without these clears the lists would keep panels and
        // wheels from the destroyed scene, and indexes such as Rooms[0] would read stale objects.
        Rooms.Clear(); Pin.Clear(); JoinPin.Clear();
        SceneBehaviourWithModule();
        var root = new GameObject("OnlineLobby");
        // Kept inactive until the end of Build, so no lobby component starts up before all its
        // fields are set.
        root.SetActive(false);
        m_Root = root.transform;
        Fsm = root.AddComponent<OnlineLobbyStateMachine>();
        Boot.Set(Fsm, "m_PlayMatchHelper", Boot.Add<PlayOnlineMatchHelper>("PlayOnlineMatchHelper", m_Root));
        Boot.Set(Fsm, "m_LoadingHint", Boot.Add<RectTransform>("LoadingHint", m_Root).gameObject);

        // The server page has no return state. The room list returns to it, and room creation and
        // PIN entry return to the room list.
        Server = State<ChangeServerState>("ChangeServer", null);
        Region = Selector("RegionSelector", Server.transform, Regions.Length - 1);
        Boot.Set(Server, "m_ServerSelectRegionSelector", Region);
        Boot.Set(Server, "m_ConfirmBtn", Button("ServerConfirm", Server.transform));
        Boot.Set(Server, "m_CancelBtn", Button("ServerCancel", Server.transform));
        Boot.Set(Server, "m_InitialSelectable", Region.gameObject);

        List = State<RoomListViewState>("RoomList", Server);
        foreach (var (field, name) in new[] { ("m_RefeshRoomList_Button", "Refresh"), ("m_CreateHostRoom_Button", "CreateRoom"),
            ("m_ChangeServer_Button", "ChangeServer"), ("m_PrevPage_Button", "PrevPage"), ("m_NextPage_Button", "NextPage") })
            Boot.Set(List, field, Button(name, List.transform));
        PageText = Boot.Add<Text>("PageIndex", List.transform);
        Boot.Set(List, "m_PageIndexText", PageText);
        // When the room list opens, the CreateRoom button is the first selection.
        Boot.Set(List, "m_InitialSelectable", Buttons["CreateRoom"].gameObject);
        // One-pixel sprites stand in for the lock and match icons. Their texture names tell them
        // apart.
        var privateIcon = Sprite.Create(new Texture2D(1, 1) { name = "Lock" }, new Rect(0, 0, 1, 1), Vector2.zero);
        var roundIcon = Sprite.Create(new Texture2D(1, 1) { name = "Round" }, new Rect(0, 0, 1, 1), Vector2.zero);
        var customIcon = Sprite.Create(new Texture2D(1, 1) { name = "Custom" }, new Rect(0, 0, 1, 1), Vector2.zero);
        // Makes m_Panels room panels. Each panel gets the same three icon sprites, the active and
        // inactive colours, and four player icons.
        for (int i = 0; i < m_Panels; i++)
        {
            var item = Boot.Add<RoomItemUI>("RoomItem" + i, List.transform);
            Transform t = item.transform;
            foreach (var (field, value) in new (string, object)[] { ("activePanel", item.gameObject.AddComponent<CanvasGroup>()),
                ("m_EnterRoomBtn", Boot.Add<Button>("Enter", t)), ("m_StateIcon", Boot.Add<Image>("StateIcon", t)), ("c_PrivateIconSprite", privateIcon),
                ("m_StateText", Boot.Add<Text>("State", t)), ("m_RoomNameText", Boot.Add<Text>("RoomName", t)), ("m_MatchText", Boot.Add<Text>("Match", t)),
                ("m_MatchIcon", Boot.Add<Image>("MatchIcon", t)), ("c_RoundMatchIconSprite", roundIcon), ("c_CustomMatchIconSprite", customIcon),
                ("c_ColorActive", Color.white), ("c_ColorDisactive", new Color(0.5f, 0.5f, 0.5f, 1f)),
                ("m_PlayerIconList", Enumerable.Range(0, 4).Select(p => Boot.Add<Image>("PlayerIcon" + p, t)).ToList()) })
                Boot.Set(item, field, value);
            Rooms.Add(item);
        }
        // The same Rooms list object is given to the room list page, so the tests' indexes match
        // its panels.
        Boot.Set(List, "m_RoomItemPanels", Rooms);

        Creation = State<RoomCreationState>("RoomCreation", List);
        // Privacy runs 0 to 1. The first test sets 1 to make a room with a PIN. Match mode runs 0
        // to 3, and value 2 gives a round match with goal 15 in that test.
        Privacy = Selector("Privacy", Creation.transform, 1);
        MatchMode = Selector("MatchMode", Creation.transform, 3);
        // SelectorCursorPair is a non-public nested type, so it is created and filled through
        // reflection. Each pair gets its selector and a text under that selector.
        Type pairType = typeof(RoomCreationState).GetNestedType("SelectorCursorPair", BindingFlags.NonPublic);
        foreach (var (field, selector) in new[] { ("m_Privacy_Selector", Privacy), ("m_MatchMode_Selector", MatchMode) })
        {
            object pair = Activator.CreateInstance(pairType);
            pairType.GetField("Selector").SetValue(pair, selector);
            pairType.GetField("SelectorText").SetValue(pair, Boot.Add<Text>(selector.name + "Text", selector.transform));
            Boot.Set(Creation, field, pair);
        }
        var pinPanel = Boot.Add<RectTransform>("PinPanel", Creation.transform);
        Boot.Set(Creation, "m_PasswordOptionPanel", pinPanel.gameObject);
        // PinBits returns the same list it fills, so Pin and the creation page's field hold one
        // list.
        Boot.Set(Creation, "m_HostRoomPasswordBits", PinBits("PinBit", pinPanel, Pin));
        Boot.Set(Creation, "m_HostRoomNameText", Boot.Add<Text>("HostRoomName", Creation.transform));
        Boot.Set(Creation, "m_StartButton", Button("CreateStart", Creation.transform));
        Boot.Set(Creation, "m_ReturnButton", Button("CreateReturn", Creation.transform));
        Boot.Set(Creation, "m_InitialSelectable", Privacy.gameObject);

        Password = State<PasswordState>("Password", List);
        PasswordRoomText = Boot.Add<Text>("PasswordRoomName", Password.transform);
        Boot.Set(Password, "m_RoomNameText", PasswordRoomText);
        // Same sharing as above: JoinPin is the list the PIN entry page reads.
        Boot.Set(Password, "m_PasswordBits", PinBits("JoinBit", Password.transform, JoinPin));
        Boot.Set(Password, "m_ConfirmBtn", Button("PinConfirm", Password.transform));
        Boot.Set(Password, "m_CancelBtn", Button("PinCancel", Password.transform));
        Warning = Boot.Add<RectTransform>("Warning", Password.transform).gameObject;
        // The warning starts hidden. The tests expect a wrong PIN to show it and WarningOk to hide
        // it.
        Warning.SetActive(false);
        Boot.Set(Password, "m_WarningPanel", Warning);
        Boot.Set(Password, "m_WarningPanelBtn", Button("WarningOk", Warning.transform));
        Boot.Set(Password, "m_CorrectSound", "AddPoint1");
        Boot.Set(Password, "m_IncorrectSound", "HidePanel");
        // The first PIN wheel is the entry page's first selection. This needs PinBits to have
        // filled JoinPin on the line above.
        Boot.Set(Password, "m_InitialSelectable", JoinPin[0].gameObject);

        // The state machine gets its pages only after all four are built and cross-linked.
        foreach (var (field, state) in new (string, object)[] { ("m_ChangeServerState", Server), ("m_RoomListViewState", List),
            ("m_RoomCreationState", Creation), ("m_PasswordState", Password) })
            Boot.Set(Fsm, field, state);
        root.SetActive(true);
    }

    /// <summary>Four digit wheels, each with its PasswordUI animating the change.</summary>
    private static List<ConfigSelector> PinBits(string name, Transform parent, List<ConfigSelector> into)
    {
        // Four wheels. Each runs 0 to 9 and loops, and each value change goes to its PasswordUI.
        for (int i = 0; i < 4; i++)
        {
            var bit = Selector(name + i, parent, 9);
            Boot.Set(bit, "m_LoopValue", true);
            var wheel = bit.gameObject.AddComponent<PasswordUI>();
            Boot.Set(wheel, "m_Animator", bit.gameObject.AddComponent<Animator>());
            Boot.Set(wheel, "m_Selector", bit);
            bit.onValueChanged.AddListener(wheel.OnValueChange);
            into.Add(bit);
        }
        return into;
    }

    public void Dispose()
    {
        // Removes the handler Open added, so a later test's scene loads are not recorded into this
        // list.
        SceneLoadingManager.OnWillLoadScene -= Loads.Add;
        Title.Dispose();
    }
}

public class LobbyTests
{
    // From the title's Online button: connect to a region, see another player's room there, create a private
    // round-match room (the room and its properties on the server, the host's seat, the PreStart load), then leave it
    // from PreStart with back, which returns to the lobby and removes the room.
    [Fact]
    public void LobbyConnectsListsCreatesAndLeavesRoom()
    {
        using (new World())
        using (var lobby = LobbyScene.Open())
        {
            Assert.Equal(lobby.Server, lobby.Fsm.CurrState);
            var rin = LobbyScene.RemoteRoom("Rin", 1);
            lobby.Connect(1);
            // With one room in the region, panel 0 shows it, panel 1 is unused and the list has
            // one page.
            Assert.Equal("Rin's Room", lobby.Rooms[0].RoomNameText.text);
            Assert.Equal("Custom Game", lobby.Rooms[0].MatchText.text);
            Assert.Equal("Lobby", lobby.Rooms[0].StateText.text);
            Assert.True(lobby.Active(0));
            Assert.False(lobby.Active(1));
            Assert.Equal("1/1", lobby.PageText.text);

            TitleScene.Click(lobby.Buttons["CreateRoom"]);
            Assert.Equal(lobby.Creation, lobby.Fsm.CurrState);
            // PIN 4271 on a private room, with match mode 2, which is checked below as a round
            // match with goal 15.
            lobby.Privacy.value = 1;
            LobbyScene.SetPin(lobby.Pin, "4271");
            lobby.MatchMode.value = 2;
            TitleScene.Click(lobby.Buttons["CreateStart"]);
            // Waits for the PreStart load request, not the finished load, so the room can be
            // checked while the scene changes.
            LobbyScene.RunUntil(() => lobby.Loads.Contains(SceneID.PreStart));

            // Exactly one room other than Rin's must exist in jp: the one just created.
            var room = PhotonHost.GetRooms(CloudRegionCode.jp).Single(r => r.Name != rin.RoomName);
            string me = PhotonNetwork.LocalPlayer.NickName;
            // The created room's name property holds the local player's nickname.
            Assert.Equal(me, room.CustomProperties["roomName"]);
            Assert.Equal(1, room.CustomProperties["has-passward"]);
            Assert.Equal("4271", room.CustomProperties["passward"]);
            Assert.Equal(MatchManager.MatchType.RoundMatch, room.CustomProperties["match-type"]);
            Assert.Equal(15, room.CustomProperties["roundmatch-goal"]);
            Assert.True(NetworkMgr.Ins.IsActorHost());
            // The host takes player number 0.
            Assert.Equal(0, NetworkMgr.Ins.PlayerNum);
            Assert.True(MatchManager.Instance.IsOnlineMatch);
            Assert.Equal(15, MatchManager.Instance.RoundMatchGoal);

            // Back is pressed only after PreStart has finished loading. Before that, its
            // SceneBehaviour may not be handling input.
            LobbyScene.RunUntil(() => SceneLoadingManager.ActiveSceneID == SceneID.PreStart
                && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None);
            TitleScene.Press("UIBack");
            lobby.WaitForLobby();
            Assert.False(PhotonNetwork.InRoom);
            // Only Rin's room remains, so leaving removed the created room from the server.
            Assert.Equal(new[] { rin.RoomName }, PhotonHost.GetRooms(CloudRegionCode.jp).Select(r => r.Name));
            // The rebuilt lobby opens on the server page again, as it did on the first load.
            Assert.Equal(lobby.Server, lobby.Fsm.CurrState);
            Assert.DoesNotContain(EngineHost.Log, e => e.Type == LogType.Exception);
        }
    }

    // A private room asks for its PIN: a wrong one shows the warning and joins nothing; the right one joins, and the
    // room's other player sees the newcomer's name and a free player identity.
    [Fact]
    public void PrivateRoomJoinsOnlyWithItsPin()
    {
        using (new World())
        using (var lobby = LobbyScene.Open())
        {
            // Rin's round match room with goal 10 and PIN 1234 in the asia region.
            var rin = LobbyScene.RemoteRoom("Rin", 0, MatchManager.MatchType.RoundMatch, 10, "1234");
            lobby.Connect(0);
            Assert.Equal("Round Match 10", lobby.Rooms[0].MatchText.text);
            // The state icon is enabled for a room with a PIN.
            Assert.True(Boot.Get<Image>(lobby.Rooms[0], "m_StateIcon").enabled);

            lobby.Enter(0);
            Assert.Equal(lobby.Password, lobby.Fsm.CurrState);
            Assert.Equal("Rin's Room", lobby.PasswordRoomText.text);
            // One digit off from 1234.
            LobbyScene.SetPin(lobby.JoinPin, "1235");
            TitleScene.Click(lobby.Buttons["PinConfirm"]);
            EngineHost.RunFrames(5);
            Assert.True(lobby.Warning.activeSelf);
            // Rin is still alone, so the wrong PIN joined nothing.
            Assert.Single(rin.RoomPlayers);
            TitleScene.Click(lobby.Buttons["WarningOk"]);
            Assert.False(lobby.Warning.activeSelf);

            LobbyScene.SetPin(lobby.JoinPin, "1234");
            TitleScene.Click(lobby.Buttons["PinConfirm"]);
            // Waits until the local player is in the room, Rin sees two players, and the newcomer
            // has an identity property set.
            LobbyScene.RunUntil(() => PhotonNetwork.InRoom && rin.RoomPlayers.Count == 2
                && rin.RoomPlayers[1].CustomProperties[OnlineLobbyStateMachine.c_PlayerIdentityKey] != null);
            Assert.Equal(lobby.Fsm.GetSteamId(), rin.RoomPlayers[1].NickName);
            // The newcomer gets identity 1 because RemoteRoom gave Rin 0.
            Assert.Equal(1, rin.RoomPlayers[1].CustomProperties[OnlineLobbyStateMachine.c_PlayerIdentityKey]);
        }
    }

    // A private room that goes while its PIN is typed is not joined, and the loading hint shown for the join goes.
    [Fact]
    public void PrivateRoomGoneBeforeItsPinHidesTheLoadingHint()
    {
        using (new World())
        using (var lobby = LobbyScene.Open())
        {
            var rin = LobbyScene.RemoteRoom("Rin", 0, MatchManager.MatchType.RoundMatch, 10, "1234");
            lobby.Connect(0);
            lobby.Enter(0);
            // The room goes while the PIN page is open. The wait below lets the list update until
            // panel 0 has no room.
            rin.Leave();
            LobbyScene.RunUntil(() => !lobby.Active(0));
            LobbyScene.SetPin(lobby.JoinPin, "1234");
            TitleScene.Click(lobby.Buttons["PinConfirm"]);
            EngineHost.RunFrames(5);
            Assert.False(PhotonNetwork.InRoom);
            // After the join fails, the loading hint is hidden again.
            Assert.False(Boot.Get<GameObject>(lobby.Fsm, "m_LoadingHint").activeSelf);
        }
    }

    // Pages hold as many rooms as there are panels; the page buttons stop at the ends. A room in play shows
    // "Playing" and its button joins nothing.
    [Fact]
    public void RoomListPagesThroughPanels()
    {
        using (new World())
        using (var lobby = LobbyScene.Open(panels: 2))
        {
            // Five rooms with two panels make three pages: P0 and P1, then P2 and P3, then P4
            // alone.
            var actors = Enumerable.Range(0, 5).Select(i => LobbyScene.RemoteRoom("P" + i, 0)).ToList();
            // State 1 marks P4's room as in play. The list shows it as "Playing".
            actors[4].SetRoomProperties(new Hashtable { { "state", 1 } });
            lobby.Connect(0);
            Assert.Equal("1/3", lobby.PageText.text);
            // Previous on the first page stays on page 1.
            TitleScene.Click(lobby.Buttons["PrevPage"]);
            Assert.Equal("1/3", lobby.PageText.text);
            TitleScene.Click(lobby.Buttons["NextPage"]);
            Assert.Equal("2/3", lobby.PageText.text);
            Assert.Equal("P3's Room", lobby.Rooms[1].RoomNameText.text);
            TitleScene.Click(lobby.Buttons["NextPage"]);
            // The second click is on the last page and stays on page 3.
            TitleScene.Click(lobby.Buttons["NextPage"]);
            Assert.Equal("3/3", lobby.PageText.text);
            Assert.True(lobby.Active(0));
            Assert.False(lobby.Active(1));
            Assert.Equal("Playing", lobby.Rooms[0].StateText.text);

            lobby.Enter(0);
            EngineHost.RunFrames(5);
            // Entering a room in play does not join it, and its owner stays alone.
            Assert.False(PhotonNetwork.InRoom);
            Assert.Single(actors[4].RoomPlayers);
            TitleScene.Click(lobby.Buttons["PrevPage"]);
            Assert.Equal("2/3", lobby.PageText.text);
        }
    }

    // Each region has its own rooms: switching shows only that region's list, and going back finds the first
    // region's rooms as they were.
    [Fact]
    public void RegionSwitchKeepsRoomsPerRegion()
    {
        using (new World())
        using (var lobby = LobbyScene.Open())
        {
            LobbyScene.RemoteRoom("Asa", 0);
            LobbyScene.RemoteRoom("Jun", 1);
            lobby.Connect(0);
            Assert.Equal("Asa's Room", lobby.Rooms[0].RoomNameText.text);
            Assert.False(lobby.Active(1));
            lobby.Connect(1);
            Assert.Equal("Jun's Room", lobby.Rooms[0].RoomNameText.text);
            Assert.False(lobby.Active(1));
            // The network manager keeps the index of the region last chosen.
            Assert.Equal(1, NetworkMgr.Ins.SelectServerValue);
            lobby.Connect(0);
            Assert.Equal("Asa's Room", lobby.Rooms[0].RoomNameText.text);
            // Switching regions shows no message.
            Assert.False(lobby.Messages.IsShow());
        }
    }

    // A join the server refuses (the room went after the list was shown) shows its message; after OK the lobby
    // reconnects and shows the list again.
    [Fact]
    public void RefusedJoinShowsMessageAndRecovers()
    {
        using (new World())
        using (var lobby = LobbyScene.Open())
        {
            var rin = LobbyScene.RemoteRoom("Rin", 0);
            lobby.Connect(0);
            // The room leaves right after the enter click, before any frame runs, so the server
            // refuses the join.
            lobby.Enter(0);
            rin.Leave();
            LobbyScene.RunUntil(() => lobby.Messages.IsShow());
            Assert.Equal("Could not join the room.", lobby.MessageText.text);
            Assert.False(PhotonNetwork.InRoom);
            lobby.ConfirmMessage();
            LobbyScene.RunUntil(() => lobby.Fsm.CurrState == lobby.List && lobby.Fsm.IsNetworkJoinedLobbyState());
            Assert.False(lobby.Messages.IsShow());
            // After reconnecting, the list is empty because Rin's room is gone.
            Assert.False(lobby.Active(0));
        }
    }

    // A lost connection shows the message for its cause; OK returns to the server page, from which the lobby connects again.
    [Theory]
    [InlineData(DisconnectCause.DisconnectByServerLogic, "Disconnected from the server.")]
    [InlineData(DisconnectCause.MaxCcuReached, "The server is full.")]
    [InlineData(DisconnectCause.AuthenticationTicketExpired, "Authentication failed.")]
    public void LostConnectionShowsMessageAndRecovers(DisconnectCause cause, string text)
    {
        using (new World())
        using (var lobby = LobbyScene.Open())
        {
            LobbyScene.RemoteRoom("Rin", 2);
            lobby.Connect(2);
            // The host drops the connection with the given cause.
            Assert.True(PhotonHost.DropConnection(cause));
            LobbyScene.RunUntil(() => lobby.Messages.IsShow());
            // The message shows the cause's text followed by a space and the cause's enum name,
            // e.g. "The server is full. MaxCcuReached".
            Assert.Equal(text + " " + cause, lobby.MessageText.text);
            lobby.ConfirmMessage();
            Assert.Equal(lobby.Server, lobby.Fsm.CurrState);
            // Connecting again from the server page lists the same region's room as before.
            lobby.Connect(2);
            Assert.Equal("Rin's Room", lobby.Rooms[0].RoomNameText.text);
        }
    }
}
