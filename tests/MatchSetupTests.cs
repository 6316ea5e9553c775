/*
 * Drives local match setup end to end. `PreStartScene.Load` boots to the title, sets up a round or
 * custom local match, registers `Build` as the PreStart scene's builder and loads that scene.
 * `Build` wires the state machine, its three pages, four player panels and the page widgets by
 * hand. The tests then press buttons and push the stick through `ReInput.Host`, one press or push
 * at a time, each followed by a release frame. They assert on `MatchManager` settings, the current
 * state, each panel's selected object and the scene loads recorded in `Loads`. Panel slot `i` is
 * driven by player `i`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using SceneID = SceneLoadingManager.SceneID;

/// <summary>
/// The PreStart scene as it would hold its objects: the state machine with its three pages, four player
/// panels (each with its own event system), the round match level cards and the custom match selectors.
/// The game boots to the title, a local match is set up there and the PreStart scene is loaded.
/// </summary>
internal sealed class PreStartScene
{
    /// <summary>
    /// These are null until the PreStart load runs `Build`, and `Load` only returns once the state
    /// machine has a current state.
    /// </summary>
    public PreStartStateMachine Fsm;
    public PlayerSettingsState Players;
    public RoundMatchSettingsState Round;
    public CustomMatchSettingsState Custom;
    /// <summary>
    /// One panel per slot, and player `i` drives slot `i` through that panel's own event system.
    /// </summary>
    public readonly PlayerSettingsPanelUI[] Panels = new PlayerSettingsPanelUI[4];
    /// <summary>
    /// Collects every scene ID announced by `OnWillLoadScene` from the load at `Load` onwards, so
    /// tests can see when InGame is requested.
    /// </summary>
    public readonly List<SceneID> Loads = new List<SceneID>();
    /// <summary>
    /// The default parent for `Add`; set at the start of `Build`, before any child is added.
    /// </summary>
    private Transform m_Root;
    /// <summary>
    /// A single list shared by every preview cube. Each new cube is added to it and given the same
    /// list, so after `Build` all four cubes hold the four-cube list.
    /// </summary>
    private readonly List<PreviewCube> m_Cubes = new List<PreviewCube>();
    /// <summary>
    /// Flags for finding fields of any visibility, used where the field's type must be read through
    /// reflection.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static PreStartScene Load(bool roundMatch, int roundCount = 2)
    {
        Boot.CreatePreLoadScene();
        // The player has unlocked one built-in level beside the custom one.
        PlayerPersistentData.PlayerProgress.Instance.UnlockLevel("Small");
        // The unlock has to happen before the title is reached.
        Assert.True(Boot.RunToTitle());
        // The skin asset's main renderer is set in its prefab.
        foreach (var skin in GameCollectables.Skins) skin.SkinObject.MainMeshRenderer = skin.SkinObject.GetComponent<MeshRenderer>();
        var scene = new PreStartScene();
        // Sets how many levels a round match plays, before the match is set up.
        Boot.Set(MatchManager.Instance, "m_RoundMatchLevelCount", roundCount);

        var helper = Boot.Add<PlayLocalMatchHelper>("PlayLocalMatchHelper");
        // `roundMatch` decides whether the helper sets up a round match or a custom match.
        if (roundMatch) helper.PlayLocalRoundMatch(10); else helper.PlayLocalCustomMatch();
        // The PreStart load runs `scene.Build`. InGame gets no builder, since the tests only check
        // that its load is requested.
        EngineHost.RegisterScene((int)SceneID.PreStart, "PreStart", scene.Build);
        EngineHost.RegisterScene((int)SceneID.InGame, "InGame", null);
        SceneLoadingManager.OnWillLoadScene += scene.Loads.Add;
        // The wait below runs until PreStart is active, loading has finished and `Build` has given
        // the state machine a state.
        SceneLoadingManager.LoadSceneWithID(SceneID.PreStart, 0.5f);
        // The load may queue the save file's worker-thread write.
        Assert.True(Boot.RunUntil(() => SceneLoadingManager.ActiveSceneID == SceneID.PreStart
            && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None
            && scene.Fsm.CurrState != null, 3000));
        // The scene's fields are all set once the wait has succeeded.
        return scene;
    }

    /// <summary>Holds an action's button for one frame, then lets it go for one frame.</summary>
    public static void Press(int player, string action)
    {
        // The release frame makes back-to-back `Press` calls count as separate presses rather than
        // one held button.
        ReInput.Host.SetButton(player, action, true);
        EngineHost.RunFrame();
        ReInput.Host.SetButton(player, action, false);
        EngineHost.RunFrame();
    }

    /// <summary>A left (-1) or right (+1) push of the player's stick for one frame.</summary>
    public static void Push(int player, int direction)
    {
        // Direction -1 pushes left and +1 pushes right; the axis is zeroed the next frame so each
        // call is a single step.
        ReInput.Host.SetAxis(player, "Horizontal", direction);
        EngineHost.RunFrame();
        ReInput.Host.SetAxis(player, "Horizontal", 0);
        EngineHost.RunFrame();
    }

    public static PlayerMatchSettings Settings(int id) { return MatchManager.Instance.GetPlayerMatchSettings(id); }

    /// <summary>
    /// Each panel has its own event system, so this reads what that one player currently has
    /// selected.
    /// </summary>
    public GameObject Selected(int slot) { return Panels[slot].EventSystem.currentSelectedGameObject; }

    /// <summary>
    /// Reads a field of `owner` by name, for members the tests cannot reach directly.
    /// </summary>
    public T Field<T>(object owner, string name) { return Boot.Get<T>(owner, name); }

    private T Add<T>(string name, Transform parent = null) where T : Component
    {
        // Parents to `m_Root` when no parent is given, so this needs `Build` to have set `m_Root`
        // first.
        return Boot.Add<T>(name, parent != null ? parent : m_Root);
    }

    /// <summary>
    /// Makes a whole-number selector with range `min`..`max` starting at `value` (0..1 at 0 by
    /// default). Explicit navigation means only the moves set by `Link` or by the game apply.
    /// </summary>
    private Selector Sel(string name, Transform parent, float min = 0, float max = 1, float value = 0)
    {
        var selector = Add<Selector>(name, parent);
        Boot.Set(selector, "m_WholeNumbers", true);
        Boot.Set(selector, "m_MinValue", min);
        Boot.Set(selector, "m_MaxValue", max);
        Boot.Set(selector, "m_Value", value);
        selector.navigation = new Navigation { mode = Navigation.Mode.Explicit };
        return selector;
    }

    private static void Link(Selectable up, Selectable down)
    {
        // `Navigation` is a struct, so each side is copied, changed and assigned back; changing it
        // in place would be lost. This makes `down` reachable from `up` and `up` from `down`.
        Navigation n = up.navigation; n.selectOnDown = down; up.navigation = n;
        n = down.navigation; n.selectOnUp = up; down.navigation = n;
    }

    /// <summary>
    /// Builds a hint text with `options` choices named after the object, for example "PlayersHint0"
    /// to "PlayersHint2". The `Animator` is added before the `HintText`.
    /// </summary>
    private HintText Hint(string name, int options)
    {
        var text = Add<Text>(name);
        text.gameObject.AddComponent<Animator>();
        var hint = text.gameObject.AddComponent<HintText>();
        // `TextOption` is non-public, so the options are created and filled through reflection and
        // added to the hint's list.
        Type option = typeof(HintText).GetNestedType("TextOption", BindingFlags.NonPublic);
        var list = Boot.Get<IList>(hint, "textOptionList");
        for (int i = 0; i < options; i++)
        {
            object o = Activator.CreateInstance(option);
            option.GetField("text").SetValue(o, name + i);
            list.Add(o);
        }
        return hint;
    }

    private SelectorCursor Cursor(string name, Transform parent) { return Add<SelectorCursor>(name, parent); }

    /// <summary>
    /// Pairs a selector with a cursor placed under it and named after it, for example
    /// "LevelSelectorCursor".
    /// </summary>
    private object Pair(Selector selector)
    {
        Type type = typeof(CustomMatchSettingsState).GetNestedType("SelectorCursorPair", BindingFlags.NonPublic);
        object pair = Activator.CreateInstance(type);
        type.GetField("Selector").SetValue(pair, selector);
        type.GetField("CursorSelector").SetValue(pair, Cursor(selector.name + "Cursor", selector.transform));
        return pair;
    }

    internal void Build()
    {
        var root = new GameObject("PreStart");
        // The root stays inactive while every field is wired, so the components wake with all
        // their references set when it is activated at the end.
        root.SetActive(false);
        m_Root = root.transform;
        Fsm = root.AddComponent<PreStartStateMachine>();
        Players = Add<PlayerSettingsState>("PlayerSettingsState");
        Round = Add<RoundMatchSettingsState>("RoundMatchSettingsState");
        Custom = Add<CustomMatchSettingsState>("CustomMatchSettingsState");
        // Each page state is pointed back at the state machine that switches between them.
        foreach (PreStartState state in new PreStartState[] { Players, Round, Custom }) Boot.Set(state, "m_StateMachine", Fsm);
        Boot.Set(Fsm, "m_PlayerSettingsState", Players);
        Boot.Set(Fsm, "m_RoundMatchSettingsState", Round);
        Boot.Set(Fsm, "m_CustomMatchSettingsState", Custom);
        Boot.Set(Fsm, "m_RoundMatchPageCanvas", Add<Canvas>("RoundPage"));
        Boot.Set(Fsm, "m_CustomMatchPageCanvas", Add<Canvas>("CustomPage"));
        Boot.Set(Fsm, "m_RoomNameText", Add<Text>("RoomName"));
        Boot.Set(Fsm, "m_MatchNameText", Add<Text>("MatchName"));
        Boot.Set(Fsm, "m_MatchIconImage", Add<Image>("MatchIcon"));
        Boot.Set(Fsm, "m_PagesAnimator", root.AddComponent<Animator>());
        var camera = Add<Camera>("PreviewCamera");
        Boot.Set(Fsm, "m_CameraAdapter", camera.gameObject.AddComponent<CameraAdapter>());

        // The custom page's first selector is made first because both the players page and the
        // custom page refer to it.
        var head = Sel("CustomHead", Custom.transform);
        // The panels come before the custom page, which links to slot 0's ready selector.
        BuildPanels(head);
        BuildRoundPage();
        BuildCustomPage(head);
        root.SetActive(true);
    }

    private void BuildPanels(Selector head)
    {
        // Each panel's event system is appended to the list read from the state machine.
        var eventSystems = Boot.Get<List<EventSystem>>(Fsm, "m_EventSystems");
        for (int i = 0; i < 4; i++)
        {
            // Each panel and its children are built under the players page for slot `i`.
            var panel = Add<PlayerSettingsPanelUI>("PlayerPanel" + i, Players.transform);
            Transform t = panel.transform;
            Boot.Set(panel, "m_PlayerSettingsState", Players);
            var es = Add<PlayerEventSystem>("EventSystem" + i, t);
            es.gameObject.AddComponent<PlayerInputModule>();
            eventSystems.Add(es);
            Boot.Set(panel, "m_EventSystem", es);
            var cube = Add<PreviewCube>("PreviewCube" + i, t);
            // An empty "Skin" child sits under each preview cube.
            new GameObject("Skin").transform.SetParent(cube.transform, false);
            m_Cubes.Add(cube);
            Boot.Set(cube, "Cubes", m_Cubes);
            Boot.Set(panel, "m_PreviewCubeObject", cube.gameObject);
            var leave = Sel("LeaveSelector", t);
            var skin = Sel("SkinSelector", t);
            var color = Sel("ColorSelector", t);
            // Only the colour selector gets a loop callback with `Round` set.
            color.gameObject.AddComponent<LoopSelectorCallback>().Round = true;
            // The ready selector sits in the join panel: the online host check finds it as "Join/ReadySelector".
            var join = Add<RectTransform>("Join", t);
            var ready = Sel("ReadySelector", join);
            // Sets the panel's up/down order: leave, skin, colour, ready.
            Link(leave, skin); Link(skin, color); Link(color, ready);
            Boot.Set(panel, "m_LeaveSelector", leave);
            Boot.Set(panel, "m_SkinSelector", skin);
            Boot.Set(panel, "m_ColorSelector", color);
            Boot.Set(panel, "m_ReadySelector", ready);
            Boot.Set(panel, "m_JoinPanel", join.gameObject);
            Boot.Set(panel, "m_AiJoinPanel", Add<RectTransform>("AiJoin", t).gameObject);
            var leavePanel = Add<RectTransform>("Leave", t);
            Add<Text>("Text", Add<RectTransform>("AddPlayer", leavePanel));
            Boot.Set(panel, "m_LeavePanel", leavePanel.gameObject);
            Boot.Set(panel, "m_SkinCursor", Cursor("SkinCursor", t));
            Boot.Set(panel, "m_ColorCursor", Cursor("ColorCursor", t));
            Boot.Set(panel, "m_ReadyCursor", Cursor("ReadyCursor", t));
            Boot.Set(panel, "m_AIColorImage", Add<Image>("AIColor", t));
            Boot.Set(panel, "m_LeaveNotify", Add<RectTransform>("LeaveNotify", t).gameObject);
            var indicator = Add<Image>("ColorIndicator", t);
            indicator.gameObject.AddComponent<ColorPanelAnim>();
            Boot.Set(panel, "m_ColorIndicator", indicator.gameObject);
            Boot.Set(panel, "m_ReadyTransform", Add<RectTransform>("ReadyMark", t));
            Boot.Set(panel, "m_ImgHost", Add<Image>("HostImage", t));
            Panels[i] = panel;
        }
        // Slot 0's event system is handed to the state machine as the main UI one.
        Boot.Set(Fsm, "m_MainUIOperationEventSystem", eventSystems[0]);
        Boot.Set(Players, "m_PlayerSettingsUIs", Panels.ToList());
        Boot.Set(Players, "m_CountDownCanvasGroup", Add<CanvasGroup>("CountDown", Players.transform));
        Boot.Set(Players, "m_CountDownSet", Add<RectTransform>("CountDownSet", Players.transform));
        Boot.Set(Players, "m_CountDownText", Add<Text>("CountDownText", Players.transform));
        Boot.Set(Players, "m_PlayerStatesHintText", Hint("PlayersHint", 3));
        Boot.Set(Players, "m_HintTextAnimator", Add<Animator>("HintAnimator", Players.transform));
        // The host's ready selector is the last one of the players page.
        Boot.Set(Players, "m_PageTailSelectable", Field<Selector>(Panels[0], "m_ReadySelector"));
        // The players page is told which selector heads the custom page.
        Boot.Set(Players, "m_CustomMatchPageHeadSelector", head);
        foreach (string tip in new[] { "m_RemoveAI_Tip", "m_AddAI_Tip", "m_Invite_Tip" })
            Boot.Set(Players, tip, Add<RectTransform>(tip, Players.transform).gameObject);
    }

    /// <summary>
    /// Builds a level card on `go`, with its parts as children and a confirm selectable reached by
    /// moving down. `random` marks the random-level card.
    /// </summary>
    private SelectLevelItem Card(GameObject go, bool random)
    {
        Transform t = go.transform;
        var confirm = Add<Selectable>("Confirm", t);
        var trigger = confirm.gameObject.AddComponent<EventTrigger>();
        // Field names and values alternate, so the loop below reads them two at a time. The array
        // must keep an even length with each name before its value.
        var parts = new object[]
        {
            "m_LevelNameText", Add<Text>("Name", t), "m_NewLevelTagCanvas", Add<Canvas>("NewTag", t),
            "m_NewLevelTagCanvasGroup", Add<CanvasGroup>("NewTagGroup", t), "m_NewLevelTagImg", Add<Image>("NewTagImage", t),
            "m_NewLevelTagText", Add<Text>("NewTagText", t), "m_ObjectiveText", Add<Text>("Objective", t),
            "m_ObjectiveIcon", Add<Image>("ObjectiveIcon", t), "m_ConfirmSelectableEventTrigger", trigger,
            "m_Cursor", Add<RectTransform>("Cursor", t).gameObject,
            "m_EnvironmentIcons", Enumerable.Range(0, 4).Select(k => Add<RectTransform>("Env" + k, t).gameObject).ToList(),
        };
        go.AddComponent<Animator>();
        go.AddComponent<CanvasGroup>();
        var card = go.AddComponent<SelectLevelItem>();
        card.IsRandomLevelCard = random;
        for (int k = 0; k < parts.Length; k += 2) Boot.Set(card, (string)parts[k], parts[k + 1]);
        card.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = confirm };
        return card;
    }

    private Scroller Scroller(string name, Transform parent, int direction)
    {
        var scroller = Add<RectTransform>(name, parent).gameObject.AddComponent<Scroller>();
        FieldInfo f = typeof(Scroller).GetField("m_ScrollDirection", Any);
        // `Enum.ToObject` converts the plain number to the field's own enum type, since that type
        // is not named here.
        f.SetValue(scroller, Enum.ToObject(f.FieldType, direction));
        return scroller;
    }

    private void BuildRoundPage()
    {
        Transform t = Round.transform;
        // The level card is made from a prefab, and the page creates its cards from it.
        Boot.Set(Round, "m_LevelItemPrefab", Card(EngineHost.CreatePrefab("LevelCard", typeof(RectTransform)), false));
        Boot.Set(Round, "m_SelectedLevelItemPlaceholderPrefab",
            EngineHost.CreatePrefab("Placeholder", typeof(RectTransform), typeof(Selectable)).GetComponent<Selectable>());
        Boot.Set(Round, "m_LevelItemsScroller", Scroller("LevelItems", t, 0));
        Boot.Set(Round, "m_SelectedLevelItemScroller", Scroller("SelectedItems", t, 0));
        // The random card is a scene object of its own, not one made from the prefab.
        Boot.Set(Round, "m_RandomLevelItem", Card(Add<RectTransform>("RandomCard", t).gameObject, true));
        Boot.Set(Round, "m_RoundMatchLevelHintText", Hint("RoundHint", 3));
        Boot.Set(Round, "m_RemainingLevelCountText", Add<Text>("Remaining", t));
        Boot.Set(Round, "m_TimeCounterText", Add<Text>("TimeCounter", t));
        Boot.Set(Round, "m_PanTip", Add<RectTransform>("PanTip", t).gameObject);
        Boot.Set(Round, "m_OnlinePanTip", Add<RectTransform>("OnlinePanTip", t).gameObject);
        // Four environment icons, "Env0" to "Env3", as a list of images.
        Boot.Set(Round, "m_EnvironmentIcons", Enumerable.Range(0, 4).Select(k => Add<Image>("Env" + k, t)).ToList());
        Boot.Set(Round, "m_ObjectiveText", Add<Text>("Objective", t));
        Boot.Set(Round, "m_ObjectiveIcon", Add<Image>("ObjectiveIcon", t));
    }

    private void BuildCustomPage(Selector head)
    {
        Transform t = Custom.transform;
        var readyHost = Field<Selector>(Panels[0], "m_ReadySelector");
        // Only the head's move up is set here, to the host's ready selector. The ready selector's
        // move down to the head is expected only once everyone is ready.
        var n = head.navigation; n.selectOnUp = readyHost; head.navigation = n;
        var page = Sel("PageSelector", t);
        var level = Sel("LevelSelector", t);
        var objective = Sel("ObjectiveSelector", t);
        var time = Sel("TimeSelector", t);
        var goal = Sel("GoalSelector", t);
        var customLast = Sel("CustomLast", t);
        var pcgTime = Sel("PCGTime", t);
        // The size selector runs from 5 to 15 and starts at 10, so three pushes right reach 13.
        var pcgSize = Sel("PCGSize", t, 5, 15, 10);
        // One selector per grid type in the table, named "PCG-" plus the type's name, from 0 to 10
        // and starting at the type's default probability.
        var grids = GridTypeManager.GridTable.Table.Select(g => Sel("PCG-" + g.Name, t, 0, 10, g.DefaultProbability)).ToList();
        var pcgLast = Sel("PCGLast", t);
        var modes = new List<ModePanel>();
        var envList = LevelSettings.GetEnvironmentTypeList();
        for (int k = 0; k < envList.Count; k++)
        {
            // One mode panel, with its own selector, per environment type, in the order of the
            // environment list.
            var mode = Add<RectTransform>("Mode" + k, t).gameObject.AddComponent<ModePanel>();
            mode.PanelImage = Add<Image>("Panel", mode.transform);
            mode.DescriptionTitle = Add<Text>("Title", mode.transform);
            mode.ToggleAnimator = Add<Animator>("Toggle", mode.transform);
            mode.Mode = envList[k];
            Boot.Set(mode, "m_Selector", Sel("ModeSelector", mode.transform));
            modes.Add(mode);
        }
        var envLast = Sel("EnvLast", t);
        var start = Sel("GameStart", t);
        // The hand-made level page's chain runs head, page, level, objective, time, last row.
        Link(head, page); Link(page, level); Link(level, objective); Link(objective, time); Link(time, customLast);
        // The last row of the level page leads down into the environment panels, which end at the
        // environment page's last row and then the start selector.
        Link(customLast, modes[0].Selector);
        for (int k = 1; k < modes.Count; k++) Link(modes[k - 1].Selector, modes[k].Selector);
        Link(modes[modes.Count - 1].Selector, envLast); Link(envLast, start);
        // After these three links, objective leads down to time again, time's up is objective,
        // goal sits between objective and the last row, and the last row's up is goal.
        Link(objective, goal); Link(goal, customLast); Link(objective, time);
        // The generated-level page runs time, size, each grid type in table order, then its own
        // last row.
        Link(pcgTime, pcgSize); Link(pcgSize, grids[0]);
        for (int k = 1; k < grids.Count; k++) Link(grids[k - 1], grids[k]);
        Link(grids[grids.Count - 1], pcgLast);
        // The generated page's last row leads down to the first mode selector one way only, so
        // that selector's up stays on the hand-made page's last row.
        n = pcgLast.navigation; n.selectOnDown = modes[0].Selector; pcgLast.navigation = n;

        Type pageType = typeof(CustomMatchSettingsState).GetNestedType("CustomMatchPage", BindingFlags.NonPublic);
        // For each page: the field name, the page's first selectable and its last selector.
        foreach (var p in new[] { ("m_CustomLevelPage", (Selectable)level, customLast), ("m_PCGLevelPage", pcgTime, pcgLast) })
        {
            // `CustomMatchPage` is non-public, so each page is created and filled through
            // reflection.
            object value = Activator.CreateInstance(pageType);
            pageType.GetField("PageCanvas").SetValue(value, Add<Canvas>(p.Item1, t));
            pageType.GetField("SelectorTabImage").SetValue(value, Add<Image>(p.Item1 + "Tab", t));
            pageType.GetField("SelectorTabAnimator").SetValue(value, Add<Animator>(p.Item1 + "TabAnimator", t));
            pageType.GetField("TabInformationTransform").SetValue(value, Add<RectTransform>(p.Item1 + "Info", t));
            pageType.GetField("FirstSelectable").SetValue(value, p.Item2);
            pageType.GetField("LastSelector").SetValue(value, p.Item3);
            pageType.GetField("LastSelectorCursor").SetValue(value, Cursor(p.Item1 + "Cursor", t));
            Boot.Set(Custom, p.Item1, value);
        }
        Boot.Set(Custom, "m_CustomMatchPageFirstSelector", head);
        Boot.Set(Custom, "m_CustomMatchPageSelector", page);
        Boot.Set(Custom, "m_PlayerSettingsPageLastSeletor", readyHost);
        Boot.Set(Custom, "m_GameStartSelector", start);
        foreach (var s in new[] { ("m_LevelSelector", level), ("m_ObjectiveSelector", objective), ("m_TimeSelector", time),
            ("m_GoalSelector", goal), ("m_PCGTimeSelector", pcgTime), ("m_PCGSizeSelector", pcgSize), ("m_EnvironmentPanelLastSelector", envLast) })
            Boot.Set(Custom, s.Item1, Pair(s.Item2));
        // The list is created from the field's declared type, because its element type is
        // non-public and can only be reached through reflection.
        var gridPairs = (IList)Activator.CreateInstance(typeof(CustomMatchSettingsState).GetField("m_PCGGridSettingsSelectors", Any).FieldType);
        foreach (var g in grids) gridPairs.Add(Pair(g));
        Boot.Set(Custom, "m_PCGGridSettingsSelectors", gridPairs);
        Boot.Set(Custom, "m_LevelNameText", Add<Text>("LevelName", t));
        Boot.Set(Custom, "m_TimeCanvas", Add<Canvas>("TimeCanvas", t));
        Boot.Set(Custom, "m_GoalCanvas", Add<Canvas>("GoalCanvas", t));
        Boot.Set(Custom, "m_LevelSelectionHint", Hint("LevelHint", 2));
        Boot.Set(Custom, "m_CustomMatchHintAnimator", Add<Animator>("CustomHintAnimator", t));
        Boot.Set(Custom, "m_EnvironmentScroller", Scroller("EnvironmentScroller", t, 1));
        Boot.Set(Custom, "m_ModePanels", modes);
        foreach (string r in new[] { "m_LevelNameTransform", "m_ObjectiveTextTransform", "m_TimeTransform", "m_GoalTransform",
            "m_CustomLevelPageLastTransform", "m_PCGPageLastTransform", "m_EnvironmentPageLastTransform", "m_PCGTimeTransfrom", "m_PCGSizeTransfrom" })
            Boot.Set(Custom, r, Add<RectTransform>(r, t));
        // One info transform per grid selector, named after it, for example "PCG-spikeInfo".
        Boot.Set(Custom, "m_PCGGridTransforms", grids.Select(g => Add<RectTransform>(g.name + "Info", t)).ToList());
        Boot.Set(Custom, "m_PanTip", Add<RectTransform>("PanTip", t).gameObject);
    }
}

public class MatchSetupTests
{
    /// <summary>Joins the slot's player with UIConfirm and walks it down to ready.</summary>
    private static void JoinAndReady(int player)
    {
        // The first confirm joins the slot on the skin row, the second moves it to the colour row
        // and the third takes it to ready.
        PreStartScene.Press(player, "UIConfirm");
        PreStartScene.Press(player, "UIConfirm");
        PreStartScene.Press(player, "UIConfirm");
    }

    // Players join from their own controllers, pick a colour (kept unique), add and remove an AI,
    // leave, and when every joined player is ready the count-down starts.
    [Fact]
    public void PlayersJoinPickColoursAddAiAndReadyStartsCountdown()
    {
        using (new World())
        {
            var scene = PreStartScene.Load(roundMatch: true);
            // The lobby opens on the players page.
            Assert.Same(scene.Players, scene.Fsm.CurrState);

            PreStartScene.Press(0, "UIConfirm");
            PreStartScene.Press(2, "UIConfirm");
            // Identities follow the slots that joined, here 0 and 2, in identity order.
            Assert.Equal(new[] { 0, 2 }, MatchManager.Instance.PlayerSettings.Select(s => s.Identity));
            Assert.Equal("SkinSelector", scene.Selected(2).name);
            Assert.True(scene.Players.PlayerStates[2].IsOccupied);

            // Player 2 moves to the colour row and steps onto player 0's colour: it is skipped.
            PreStartScene.Press(2, "UIConfirm");
            int taken = PreStartScene.Settings(0).ColorId;
            int count = GameConstant.ColorList.Count;
            // Counts the right pushes from player 2's colour to player 0's. For example, with 8
            // colours, taken 3 and current 1, that is 2 pushes. The last push lands on the taken
            // colour and skips past it to 4, which is `(taken + 1) % count`.
            int steps = (taken - PreStartScene.Settings(2).ColorId + count) % count;
            for (int i = 0; i < steps; i++) PreStartScene.Push(2, 1);
            Assert.Equal((taken + 1) % count, PreStartScene.Settings(2).ColorId);
            // The colour selector's value is expected to match the stored colour ID.
            Assert.Equal(PreStartScene.Settings(2).ColorId, (int)scene.Panels[2].ColorSelector.value);

            // Player 2 backs out through the leave row.
            PreStartScene.Press(2, "UICancel");
            // The second cancel leaves the lobby: the settings are removed and the slot is freed.
            PreStartScene.Press(2, "UICancel");
            Assert.Null(PreStartScene.Settings(2));
            Assert.False(scene.Players.PlayerStates[2].IsOccupied);

            PreStartScene.Press(0, "AddAI");
            // Two AIs fill the lowest free identities, 1 and then the slot player 2 left, and each
            // AI counts as ready.
            PreStartScene.Press(0, "AddAI");
            Assert.Equal(new[] { 0, 1, 2 }, MatchManager.Instance.PlayerSettings.Select(s => s.Identity));
            Assert.True(PreStartScene.Settings(2).IsAI && scene.Players.PlayerStates[2].IsReady);
            // Three players with three distinct colours, so the AIs avoid colours already taken.
            Assert.Equal(3, MatchManager.Instance.PlayerSettings.Select(s => s.ColorId).Distinct().Count());
            // Removing one AI takes identity 2 and leaves 0 and 1.
            PreStartScene.Press(0, "RemoveAI");
            Assert.Equal(new[] { 0, 1 }, MatchManager.Instance.PlayerSettings.Select(s => s.Identity));
            // No count-down yet, because player 0 has joined but is not ready.
            Assert.False(scene.Players.IsCountingDown);

            PreStartScene.Press(0, "UIConfirm");
            // Player 0 was left on the skin row, so two confirms reach ready. With the AI already
            // ready, everyone is ready and the count-down shows "3".
            PreStartScene.Press(0, "UIConfirm");
            Assert.True(scene.Players.PlayerStates[0].IsReady);
            Assert.True(scene.Players.IsCountingDown);
            Assert.Equal("3", scene.Field<Text>(scene.Players, "m_CountDownText").text);
        }
    }

    // After the count-down the host picks a level card and the random card; the match starts with
    // those rounds, every player in game, the first level set, and the InGame load is requested.
    [Fact]
    public void RoundMatchLevelsPickedThenMatchStartsAndLoadsInGame()
    {
        using (new World())
        {
            var scene = PreStartScene.Load(roundMatch: true, roundCount: 2);
            JoinAndReady(0);
            PreStartScene.Press(0, "AddAI");
            // Everyone is ready, so after the count-down the state machine moves to the round
            // page, with the page animator on page 2.
            Assert.True(EngineHost.RunUntil(() => scene.Fsm.CurrState == scene.Round, 300));
            Assert.Equal(2, scene.Fsm.PagesAnimator.GetInteger("page"));
            var cards = scene.Round.LevelItems;
            // One card per filtered level plus the random card, and the host's selection starts on
            // the first card.
            Assert.Equal(LevelDataManager.FilteredLevelIds.Count + 1, cards.Count);
            Assert.Same(cards[0].gameObject, scene.Selected(0));
            // The AI's panel event system is off, so only the host drives the level page.
            Assert.False(scene.Panels[1].EventSystem.enabled);

            PreStartScene.Press(0, "UIConfirm");
            EngineHost.RunFrame();
            // Confirming picks the first card's level as a round, and the selection stays on that
            // card.
            Assert.Same(cards[0].gameObject, scene.Selected(0));
            // A left push from the first card wraps round to the last card, which is the random
            // card.
            PreStartScene.Push(0, -1);
            Assert.True(cards[cards.Count - 1].IsRandomLevelCard);
            Assert.Same(cards[cards.Count - 1].gameObject, scene.Selected(0));
            // With the random card confirmed, both rounds are filled and the match starts.
            PreStartScene.Press(0, "UIConfirm");

            var rounds = MatchManager.Instance.GetRoundMatch().RoundMatchLevelList;
            Assert.Equal(2, rounds.Count);
            // The first round is the first card's level, and the current level is one of the
            // rounds already marked used.
            Assert.Equal(LevelDataManager.FilteredLevelIds[0].Key, rounds[0].LevelUniqueId);
            Assert.True(MatchManager.Instance.PlayerSettings.All(s => s.IsInGame));
            Assert.Contains(rounds, r => r.HasBeenUsed && r.LevelUniqueId == MatchManager.Instance.CurrentLevel.UniqueId);
            Assert.Equal(new[] { 0, 1 }, Boot.MatchStatsHandler.PlayerMatchStats.Select(s => s.PlayerIdentity));
            // The InGame load is not requested at once; it follows within 20 frames.
            Assert.DoesNotContain(SceneID.InGame, scene.Loads);
            EngineHost.RunFrames(20);
            Assert.Equal(SceneID.InGame, scene.Loads.Last());
        }
    }

    // On the custom page the host picks the second level, the goal objective, a higher goal and the
    // first environment; the match starts on a copy of that level with those settings.
    [Fact]
    public void CustomMatchStartsWithChosenLevelObjectiveGoalAndEnvironment()
    {
        using (new World())
        {
            var scene = PreStartScene.Load(roundMatch: false);
            // Player 1 joins before the host, so the host's ready selector has nothing below it
            // until player 1 is ready too.
            PreStartScene.Press(1, "UIConfirm");
            JoinAndReady(0);
            Assert.Null(scene.Field<Selector>(scene.Panels[0], "m_ReadySelector").navigation.selectOnDown);
            JoinAndReady(1);
            var head = scene.Field<Selector>(scene.Custom, "m_CustomMatchPageFirstSelector");
            // Once everyone is ready, the host's ready selector leads down to the custom page's
            // head.
            Assert.Same(head, scene.Field<Selector>(scene.Panels[0], "m_ReadySelector").navigation.selectOnDown);

            // The frame a panel's preview pop ends reads no input, so the press waits for the pop to end.
            EngineHost.RunFrames(15);
            // Moving down from ready onto the head switches the state machine to the custom page.
            PreStartScene.Press(0, "UIConfirm");
            Assert.Same(scene.Custom, scene.Fsm.CurrState);
            PreStartScene.Press(0, "UIConfirm");          // page selector
            PreStartScene.Press(0, "UIConfirm");          // level
            // A right push on the level row picks the second filtered level, which the match level
            // is compared against.
            PreStartScene.Push(0, 1);
            var reference = LevelDataManager.GetLevelDetail(LevelDataManager.FilteredLevelIds[1].Key);
            PreStartScene.Press(0, "UIConfirm");          // objective
            // A right push on the objective row selects the goal objective, which puts the goal
            // row next.
            PreStartScene.Push(0, 1);
            PreStartScene.Press(0, "UIConfirm");          // goal
            Assert.Equal("GoalSelector", scene.Selected(0).name);
            // The goal is read before the push, so one right push should give goal + 1.
            int goal = (int)scene.Selected(0).GetComponent<Selector>().value;
            PreStartScene.Push(0, 1);
            PreStartScene.Press(0, "UIConfirm");          // last row of the level page
            PreStartScene.Press(0, "UIConfirm");          // first environment
            // This push is expected to turn the first environment on, while the second stays as in
            // the reference level.
            PreStartScene.Push(0, 1);
            // Walks through the remaining environment rows and the environment page's last row;
            // the loop runs count + 1 times and is expected to end on "GameStart".
            for (int i = 0; i <= LevelSettings.GetEnvironmentTypeList().Count; i++) PreStartScene.Press(0, "UIConfirm");
            Assert.Equal("GameStart", scene.Selected(0).name);

            Level level = MatchManager.Instance.CurrentLevel;
            Assert.Equal(reference.RawLevelName, level.RawLevelName);
            // The match level has the chosen level's name but is a separate object, so the
            // settings go on a copy.
            Assert.NotSame(reference, level);
            Assert.Equal(LevelSettings.GameObjective.Goal, level.Settings.Objective);
            Assert.Equal(goal + 1, level.Settings.Goal);
            var env = LevelSettings.GetEnvironmentTypeList();
            Assert.True(level.Settings.IsEnvironmentOn(env[0]));
            Assert.Equal(reference.Settings.IsEnvironmentOn(env[1]), level.Settings.IsEnvironmentOn(env[1]));
            Assert.True(MatchManager.Instance.PlayerSettings.All(s => s.IsInGame));
            EngineHost.RunFrames(20);
            Assert.Equal(SceneID.InGame, scene.Loads.Last());
        }
    }

    // On the generated level's page the host leaves the time as shown, picks size 13, basic 0
    // and spike 10; the level is generated 13 by 13 with more spike than basic tiles, and
    // the match uses the shown time rather than the one left by the hand-made level.
    [Fact]
    public void CustomMatchGeneratedLevelTakesShownTimeChosenSizeAndTileChances()
    {
        using (new World())
        {
            var scene = PreStartScene.Load(roundMatch: false);
            JoinAndReady(0);
            PreStartScene.Press(0, "AddAI");
            EngineHost.RunFrames(15);
            PreStartScene.Press(0, "UIConfirm");
            Assert.Same(scene.Custom, scene.Fsm.CurrState);
            PreStartScene.Press(0, "UIConfirm");          // page selector
            // A right push on the page selector switches to the generated-level page.
            PreStartScene.Push(0, 1);
            PreStartScene.Press(0, "UIConfirm");          // time
            // The shown time differs from the first hand-made level's, so the final check can tell
            // which time the match took.
            int time = (int)scene.Selected(0).GetComponent<Selector>().value;
            Assert.NotEqual(LevelDataManager.GetLevelDetail(LevelDataManager.FilteredLevelIds[0].Key).Settings.TimeId, time);
            PreStartScene.Press(0, "UIConfirm");          // size
            // Three pushes take the size from 10 to 13.
            for (int i = 0; i < 3; i++) PreStartScene.Push(0, 1);
            PreStartScene.Press(0, "UIConfirm");          // basic
            // Ten left pushes take the basic chance down to 0.
            for (int i = 0; i < 10; i++) PreStartScene.Push(0, -1);
            // Eight confirms walk down the grid rows to the spike selector.
            for (int i = 0; i < 8; i++) PreStartScene.Press(0, "UIConfirm");
            Assert.Equal("PCG-spike", scene.Selected(0).name);
            // Nine right pushes raise the spike chance to 10, as the test's heading gives.
            for (int i = 0; i < 9; i++) PreStartScene.Push(0, 1);
            // The level's seed is drawn from Unity's generator, so a fixed state gives the same board every run.
            UnityEngine.Random.InitState(1);
            // Four more confirms, then one per environment, then one more are expected to reach
            // "GameStart".
            for (int i = 0; i < 4 + LevelSettings.GetEnvironmentTypeList().Count + 1; i++) PreStartScene.Press(0, "UIConfirm");
            Assert.Equal("GameStart", scene.Selected(0).name);

            Level level = MatchManager.Instance.CurrentLevel;
            Assert.True(level.IsRandomlyGenerated);
            Assert.Equal(new Vector2Int(13, 13), level.Size);
            // A 13 by 13 level holds 13 × 13 = 169 grids.
            Assert.Equal(169, level.Grids.Length);
            Assert.True(level.Grids.Count(g => g.TypeName == "spike") > level.Grids.Count(g => g.TypeName == "basic"));
            // The match keeps the time shown on the generated page rather than the hand-made
            // level's.
            Assert.Equal(time, level.Settings.TimeId);
        }
    }

    // The host looks at the generated level's page and goes back to the hand-made level; the match
    // takes the time the hand-made page shows, not the generated page's.
    [Fact]
    public void CustomMatchBackOnHandMadeLevelTakesItsShownTime()
    {
        using (new World())
        {
            var scene = PreStartScene.Load(roundMatch: false);
            JoinAndReady(0);
            PreStartScene.Press(0, "AddAI");
            EngineHost.RunFrames(15);
            PreStartScene.Press(0, "UIConfirm");
            PreStartScene.Press(0, "UIConfirm");          // page selector
            PreStartScene.Push(0, 1);
            // Right then left shows the generated page and returns to the hand-made one.
            PreStartScene.Push(0, -1);
            var reference = LevelDataManager.GetLevelDetail(LevelDataManager.FilteredLevelIds[0].Key);
            // Reads the generated page's time through its selector-cursor pair, to confirm it
            // differs from the hand-made level's time.
            Assert.NotEqual(reference.Settings.TimeId, (int)scene.Field<Selector>(scene.Field<object>(scene.Custom, "m_PCGTimeSelector"), "Selector").value);
            // Confirms at most 20 times and stops as soon as "GameStart" is selected.
            for (int i = 0; i < 20 && scene.Selected(0).name != "GameStart"; i++) PreStartScene.Press(0, "UIConfirm");
            Assert.Equal("GameStart", scene.Selected(0).name);

            Level level = MatchManager.Instance.CurrentLevel;
            Assert.Equal(reference.RawLevelName, level.RawLevelName);
            // The match takes the time the hand-made page shows, which is the reference level's.
            Assert.Equal(reference.Settings.TimeId, level.Settings.TimeId);
        }
    }

    // Rule: "all ready" needs at least one occupied slot and every occupied slot ready; losing it stops the
    // count-down, so the round page is never reached.
    [Fact]
    public void CountdownStopsWhenReadyIsLostOrLobbyEmpties()
    {
        using (new World())
        {
            var scene = PreStartScene.Load(roundMatch: true);
            // A lone AI occupies one slot and is ready, so everyone is ready and the count-down
            // starts with no human joined.
            PreStartScene.Press(0, "AddAI");
            Assert.True(scene.Players.IsCountingDown);
            // Removing that AI empties the lobby, and an empty lobby does not count as all ready.
            PreStartScene.Press(0, "RemoveAI");
            Assert.False(scene.Players.IsCountingDown);

            PreStartScene.Press(0, "AddAI");
            JoinAndReady(1);
            // The AI and player 1, both ready, start the count-down again.
            Assert.True(scene.Players.IsCountingDown);
            // These frames let player 1's preview pop end, so the cancel below is read.
            EngineHost.RunFrames(15);
            // Cancelling from ready moves player 1 back to the colour row and unreadies it, which
            // stops the count-down.
            PreStartScene.Press(1, "UICancel");
            Assert.Equal("ColorSelector", scene.Selected(1).name);
            Assert.False(scene.Players.PlayerStates[1].IsReady);
            Assert.False(scene.Players.IsCountingDown);
            // Long enough for a count-down to run out, yet the players page stays current.
            EngineHost.RunFrames(200);
            Assert.Same(scene.Players, scene.Fsm.CurrState);
        }
    }
}
