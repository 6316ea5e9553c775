/*
 * Builds the Title scene's menus in code on top of the booted game and drives them with simulated
 * input and button clicks, then checks state transitions, match setup and requested scene loads.
 * TitleScene.Create boots to the title, sets tutorial progress, builds every state under an
 * inactive root and fills their serialized fields by name, links them all into the state machine,
 * and subscribes Loads to SceneLoadingManager.OnWillLoadScene before activating. Tests then use
 * Press (one frame held, one frame released) or Click (direct onClick) and run frames before
 * asserting. Dispose drops both the Loads subscription and the machine's own load handler.
 */
using System;
using System.Collections.Generic;
using PlayerPersistentData;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using SceneID = SceneLoadingManager.SceneID;

/// <summary>
/// The Title scene's menus as the scene holds them, on top of the booted game (GameCore and its managers):
/// the title state machine with every page, the UI input module on the scene's event system, and the
/// Controls page with its four player rows.
/// </summary>
internal sealed class TitleScene : IDisposable
{
    /// <summary>
    /// The machine under test: every state built by State&lt;T&gt; gets it as m_StateMachine, and
    /// tests read CurrState from it.
    /// </summary>
    public TitleStateMachine Fsm;
    public PlayLocalMatchHelper Helper;
    public RewiredStandaloneInputModule Module;
    public PressToStartState PressToStart;
    public MainMenuState MainMenu;
    public MatchMenuState MatchMenu;
    public TutorialMenuState TutorialMenu;
    public OptionMenuState OptionMenu;
    public OptionSubMenuState ControlMenu;
    /// <summary>
    /// Two instances of the same state type; they differ only in the state they return to
    /// (OptionMenu for Credits, TutorialMenu for TutorialHint).
    /// </summary>
    public CreditRollState Credits, TutorialHint;
    public LoadOtherSceneState LoadOther;
    public NotificationSystem Notifications;
    /// <summary>
    /// Indexed by player identity 0 to 3; filled by BuildControlPage.
    /// </summary>
    public PlayerSettingSet[] PlayerSets = new PlayerSettingSet[4];
    /// <summary>
    /// Keyed by GameObject name; a repeated name overwrites the earlier entry, so only parts with
    /// unique names can be looked up.
    /// </summary>
    public readonly Dictionary<string, Component> Parts = new Dictionary<string, Component>();
    /// <summary>
    /// Scene IDs in the order OnWillLoadScene announced them; tests compare the whole list, so a
    /// duplicate request would fail them.
    /// </summary>
    public readonly List<SceneID> Loads = new List<SceneID>();
    /// <summary>
    /// Stays inactive from Create until Activate, so nothing under it runs before every field is
    /// set.
    /// </summary>
    private Transform m_Root;

    /// <summary>
    /// Throws if the name was never registered or the part has another type.
    /// </summary>
    public T Part<T>(string name) where T : Component { return (T)Parts[name]; }

    /// <summary>Boots to the Title scene and builds the title menus (active at once unless told).</summary>
    public static TitleScene Create(bool hasPlayedTutorial = true, int tutorialLevel = -1, bool activate = true)
    {
        // The preload scene must exist before RunToTitle can boot through it.
        Boot.CreatePreLoadScene();
        Assert.True(Boot.RunToTitle());
        // Progress is set before the states are built and activated, because the tutorial menu's
        // locks and the return-from-tutorial path read it.
        PlayerProgress.Instance.HasPlayedTutorial = hasPlayedTutorial;
        PlayerProgress.Instance.TutorialLevel = tutorialLevel;

        var scene = new TitleScene();
        var root = new GameObject("Title");
        // In Unity, components added under an inactive object get no Awake or OnEnable until it is
        // activated, so the states only start once Build has filled their fields.
        root.SetActive(false);
        scene.m_Root = root.transform;
        scene.Build();
        // Subscribed before Activate so a load requested on the first active frame is still
        // recorded.
        SceneLoadingManager.OnWillLoadScene += scene.Loads.Add;
        // Passing activate false lets a test change global state, such as the previous scene,
        // before the first frame.
        if (activate) scene.Activate();
        return scene;
    }

    /// <summary>
    /// Enabling the root starts every state; the extra frame lets Start and the first Update run,
    /// so the machine has picked its opening state on return.
    /// </summary>
    public void Activate()
    {
        m_Root.gameObject.SetActive(true);
        EngineHost.RunFrame();
    }

    private Button Button(string name, Transform parent)
    {
        var button = Boot.Add<Button>(name, parent);
        Parts[name] = button;
        return button;
    }

    private T Add<T>(string name, Transform parent) where T : Component
    {
        var part = Boot.Add<T>(name, parent);
        Parts[name] = part;
        return part;
    }

    /// <summary>
    /// Every state gets the machine and its own empty enter and exit events; only menu states also
    /// get a canvas, raycaster, dummy selectable and return state, with null meaning none
    /// (MainMenu, PressToStart).
    /// </summary>
    private T State<T>(string name, TitleMenuState returnState) where T : TitleState
    {
        var state = Boot.Add<T>(name, m_Root);
        Boot.Set(state, "m_StateMachine", Fsm);
        state.Events = new TitleState.TitleStateEvents { OnEnter = new UnityEvent(), OnExit = new UnityEvent() };
        if (state is TitleMenuState)
        {
            var canvas = Add<Canvas>(name + "Canvas", state.transform);
            Boot.Set(state, "m_Canvas", canvas);
            Boot.Set(state, "m_GraphicRaycaster", canvas.gameObject.AddComponent<GraphicRaycaster>());
            // The dummy is a Button named name plus "Dummy"; tests compare the input module's
            // DummySelectable against it.
            Boot.Set(state, "m_DummySelectable", Button(name + "Dummy", state.transform).gameObject);
            Boot.Set(state, "m_ReturnState", returnState);
        }
        return state;
    }

    private void Build()
    {
        // The camera whose listener hears the notification toasts the joystick events show.
        NotificationTests.CreateMainCamera();
        Notifications = NotificationSystem.Instance;
        var es = EventSystem.current;
        // The module is added to the current event system with axes and buttons named after input
        // actions, which Press sets.
        Module = es.gameObject.AddComponent<RewiredStandaloneInputModule>();
        Module.horizontalAxis = "Horizontal";
        Module.verticalAxis = "Vertical";
        Module.submitButton = "UIConfirm";
        Module.cancelButton = "UICancel";

        // The machine must exist before any State call, since each state stores Fsm.
        Fsm = Boot.Add<TitleStateMachine>("TitleStateMachine", m_Root);
        Helper = Boot.Add<PlayLocalMatchHelper>("PlayLocalMatchHelper", m_Root);
        // Tests read this page root's anchoredPosition to see which page has slid into view.
        var pageRoot = Add<RectTransform>("PageRoot", m_Root);

        MainMenu = State<MainMenuState>("MainMenu", null);
        // Field names follow "m_" + name + "Button", e.g. LocalPlay gives m_LocalPlayButton;
        // OptionBig is the one exception.
        foreach (string b in new[] { "LocalPlay", "OnlinePlay", "Play", "Training", "Option", "Exit", "OptionBig" })
            Boot.Set(MainMenu, b == "OptionBig" ? "m_OptionButtonBig" : "m_" + b + "Button", Button(b, MainMenu.transform));

        // PressToStart needs the helper because a first press without the tutorial played starts a
        // lesson instead of opening the main menu.
        PressToStart = State<PressToStartState>("PressToStart", null);
        Boot.Set(PressToStart, "m_PlayMatchHelper", Helper);
        Boot.Set(PressToStart, "m_PressToStartCanvasGroup", Add<CanvasGroup>("PressToStartGroup", PressToStart.transform));
        Boot.Set(PressToStart, "m_PressToStartAnimation", PressToStart.gameObject.AddComponent<Animation>());
        Boot.Set(PressToStart, "m_ActionButtonId", RewiredConsts.Action.UIConfirm);

        MatchMenu = State<MatchMenuState>("MatchMenu", MainMenu);
        Boot.Set(MatchMenu, "m_PlayMatchHelper", Helper);
        // E.g. "RM_15" sets m_RM_15_Button to the part "MatchRM_15"; "Return" sets m_ReturnButton
        // to "MatchReturn".
        foreach (string b in new[] { "RM_10", "RM_15", "RM_20", "CM", "Return" })
            Boot.Set(MatchMenu, b == "Return" ? "m_ReturnButton" : "m_" + b + "_Button", Button("Match" + b, MatchMenu.transform));
        Boot.Set(MatchMenu, "m_InitialSelectable", Part<Button>("MatchRM_10").gameObject);

        TutorialMenu = State<TutorialMenuState>("TutorialMenu", MainMenu);
        Boot.Set(TutorialMenu, "m_PlayMatchHelper", Helper);
        // Each lesson gets a button, a canvas group whose alpha shows dimming, a tag canvas and a
        // lock canvas, registered as lesson plus Group, Tag or Lock.
        foreach (string lesson in new[] { "Basic", "Grid", "Powerup" })
        {
            Boot.Set(TutorialMenu, "m_" + lesson + "LevelButton", Button(lesson, TutorialMenu.transform));
            Boot.Set(TutorialMenu, "m_" + lesson + "LevelButtonGroup", Add<CanvasGroup>(lesson + "Group", TutorialMenu.transform));
            Boot.Set(TutorialMenu, "m_" + lesson + "LevelTag", Add<Canvas>(lesson + "Tag", TutorialMenu.transform));
            Boot.Set(TutorialMenu, "m_" + lesson + "LevelLock", Add<Canvas>(lesson + "Lock", TutorialMenu.transform));
        }
        Boot.Set(TutorialMenu, "m_ReturnButton", Button("TutorialReturn", TutorialMenu.transform));
        Boot.Set(TutorialMenu, "m_ExplainText", Add<Text>("ExplainText", TutorialMenu.transform));
        Boot.Set(TutorialMenu, "m_InitialSelectable", Part<Button>("Basic").gameObject);

        OptionMenu = State<OptionMenuState>("OptionMenu", MainMenu);
        // Parts are registered as "Option" plus the name, e.g. OptionControl and OptionCredits.
        foreach (string b in new[] { "Game", "Control", "Audio", "Video", "Return", "Credits" })
            Boot.Set(OptionMenu, "m_" + b + "Button", Button("Option" + b, OptionMenu.transform));
        Boot.Set(OptionMenu, "m_InitialSelectable", Part<Button>("OptionGame").gameObject);

        // Built after OptionMenu, which is its return state, and before the final wiring loop,
        // which reads ControlMenu.
        BuildControlPage();

        // Both are built with no return state; the loop below assigns each one's m_ReturnState
        // directly.
        Credits = State<CreditRollState>("CreditRoll", null);
        TutorialHint = State<CreditRollState>("TutorialHint", null);
        foreach (var (roll, back) in new (CreditRollState, TitleState)[] { (Credits, OptionMenu), (TutorialHint, TutorialMenu) })
        {
            Boot.Set(roll, "m_Canvas", Add<Canvas>(roll.name + "Canvas", roll.transform));
            Boot.Set(roll, "m_CanvasGroup", Add<CanvasGroup>(roll.name + "Group", roll.transform));
            Boot.Set(roll, "m_ReturnState", back);
            // Both roll states wait for the same confirm action that Press("UIConfirm") sets.
            Boot.Set(roll, "m_ButtonId", RewiredConsts.Action.UIConfirm);
        }
        LoadOther = State<LoadOtherSceneState>("LoadOtherScene", null);

        // Runs last so every state already exists; a state still null here would leave that
        // machine field null. Field names are used exactly as the machine declares them.
        foreach (var (field, state) in new (string, object)[] {
            ("m_PressToStartState", PressToStart), ("m_MainMenuState", MainMenu), ("m_MatchMenuState", MatchMenu),
            ("m_TutorialMenuState", TutorialMenu), ("m_OptionMenuState", OptionMenu), ("m_ControlOptionMenuState", ControlMenu),
            ("m_CreditRollState", Credits), ("m_TutorialHintState", TutorialHint), ("m_LoadOtherSceneState", LoadOther),
            ("m_PageRoot", pageRoot), ("m_RewiredStandaloneInputModulee", Module) })
            Boot.Set(Fsm, field, state);
    }

    /// <summary>The Controls option page: four player rows, each with up/left/down/right keyboard remappers.</summary>
    private void BuildControlPage()
    {
        // Its return state is OptionMenu, which is where UICancel brings the tests back.
        ControlMenu = State<OptionSubMenuState>("ControlMenu", OptionMenu);
        Transform page = ControlMenu.transform;
        Boot.Set(ControlMenu, "m_ConfigSection", "Control");
        // An empty holder list gives the page nothing to configure beyond the player rows.
        var configurables = Boot.Add<Configurables>("Configurables", page);
        Boot.Set(configurables, "m_ConfigurablesHolders", new List<Transform>());
        Boot.Set(ControlMenu, "m_Configurables", configurables);
        foreach (string b in new[] { "Apply", "Reset", "Return", "CancelExit", "DiscardChanges", "SaveChanges" })
            Boot.Set(ControlMenu, "m_" + b + "Button", Button("Control" + b, page));
        // The warning starts hidden so the page opens without it.
        var warning = Add<Canvas>("WarningCanvas", page);
        warning.enabled = false;
        Boot.Set(ControlMenu, "m_WarningCanvas", warning);
        Boot.Set(ControlMenu, "m_WarningRaycaster", warning.gameObject.AddComponent<GraphicRaycaster>());
        Boot.Set(ControlMenu, "m_WarningPanel", Add<RectTransform>("WarningPanel", page));
        Boot.Set(ControlMenu, "m_WarningDummySelectable", Button("WarningDummy", page).gameObject);

        // The three arrays line up by index: Up is Vertical positive, Down Vertical negative, Left
        // Horizontal negative, Right Horizontal positive.
        string[] directions = { "Up", "Down", "Left", "Right" };
        string[] actions = { "Vertical", "Vertical", "Horizontal", "Horizontal" };
        AxisRange[] ranges = { AxisRange.Positive, AxisRange.Negative, AxisRange.Negative, AxisRange.Positive };
        // Player identity equals the loop index, so PlayerSets[p] belongs to player p.
        for (int p = 0; p < 4; p++)
        {
            var set = Boot.Add<PlayerSettingSet>("PlayerSet" + p, page);
            Boot.Set(set, "m_PlayerIdentity", p);
            for (int d = 0; d < 4; d++)
            {
                var remapper = Boot.Add<ActionRemapper>("P" + p + directions[d], set.transform);
                // Registered by hand because Boot.Add does not add to Parts; names read e.g.
                // "P2Left".
                Parts[remapper.name] = remapper;
                Boot.Set(remapper, "m_PlayerIdentity", p);
                Boot.Set(remapper, "m_ActionName", actions[d]);
                Boot.Set(remapper, "m_ActionRange", ranges[d]);
                Boot.Set(remapper, "m_StatusText", Add<Text>("P" + p + directions[d] + "Text", remapper.transform));
                Boot.Set(set, "m_Keyboard" + directions[d] + "Remapper", remapper);
            }
            // The two icon anchors go through Boot.Add, so they stay out of Parts and share one
            // name across all rows.
            foreach (var (field, part) in new (string, Component)[] {
                ("m_PlayerName", Add<Text>("P" + p + "Name", set.transform)), ("m_ControllerIcon", Add<Image>("P" + p + "JoystickIcon", set.transform)),
                ("m_KeybroadIcon", Add<Image>("P" + p + "KeyboardIcon", set.transform)), ("m_DirectionNotificationText", Add<Text>("P" + p + "DirectionText", set.transform)),
                ("m_MainInputIconAnchor", Boot.Add<RectTransform>("MainAnchor", set.transform)), ("m_SubInputIconAnchor", Boot.Add<RectTransform>("SubAnchor", set.transform)) })
                Boot.Set(set, field, part);
            Boot.Set(set, "m_ControllerInputSet", Add<RectTransform>("P" + p + "JoystickSet", set.transform).gameObject);
            Boot.Set(set, "m_KeybroadInputSet", Add<RectTransform>("P" + p + "KeyboardSet", set.transform).gameObject);
            Boot.Set(set, "m_DirectionLines", new List<Image> { Boot.Add<Image>("Line0", set.transform), Boot.Add<Image>("Line1", set.transform), Boot.Add<Image>("Line2", set.transform), Boot.Add<Image>("Line3", set.transform) });
            Boot.Set(set, "m_DirectionImages", new List<Image> { Boot.Add<Image>("Grid0", set.transform), Boot.Add<Image>("Grid1", set.transform), Boot.Add<Image>("Grid2", set.transform), Boot.Add<Image>("Grid3", set.transform) });
            PlayerSets[p] = set;
        }
        var listener = ControlMenu.gameObject.AddComponent<ControlSubMenuListener>();
        // Listener fields count from 1: m_PlayerSettingSet1 holds PlayerSets[0].
        for (int p = 0; p < 4; p++) Boot.Set(listener, "m_PlayerSettingSet" + (p + 1), PlayerSets[p]);
    }

    /// <summary>Holds an action's button for one frame (seen as pressed in that frame), then lets it go.</summary>
    public static void Press(string action, int player = 0)
    {
        // The button is down for one frame, then released for another, so a following Press is
        // seen as a new press.
        ReInput.Host.SetButton(player, action, true);
        EngineHost.RunFrame();
        ReInput.Host.SetButton(player, action, false);
        EngineHost.RunFrame();
    }

    /// <summary>
    /// Invokes the listeners directly, so selection, the input module and the button's interactable
    /// state play no part.
    /// </summary>
    public static void Click(Button button) { button.onClick.Invoke(); }

    /// <summary>
    /// Safe to run after a load already unsubscribed the machine, since removing a handler that is
    /// not attached changes nothing.
    /// </summary>
    public void Dispose()
    {
        SceneLoadingManager.OnWillLoadScene -= Loads.Add;
        // The machine unsubscribes itself only when a load starts; a test that ends before that drops it here.
        var handler = (Action<SceneID>)Delegate.CreateDelegate(typeof(Action<SceneID>), Fsm, "handleOnLoadOtherScene");
        // The event is static, so removal passes no target object.
        typeof(SceneLoadingManager).GetEvent("OnWillLoadScene").RemoveEventHandler(null, handler);
    }
}

public class TitleTests
{
    // Press to start opens the main menu; confirm opens local play, back returns, a round match is set up
    // through the helper and the PreStart load is requested.
    [Fact]
    public void PressStartThenLocalRoundMatchRequestsPreStart()
    {
        using (new World())
        using (var title = TitleScene.Create())
        {
            // Right after activation the machine waits on press-to-start.
            Assert.Same(title.PressToStart, title.Fsm.CurrState);
            TitleScene.Press("UIConfirm");
            Assert.Same(title.MainMenu, title.Fsm.CurrState);
            // Sixty frames let the page root finish sliding before its position is checked.
            EngineHost.RunFrames(60);
            Assert.Equal(1080f, title.Fsm.PageRoot.anchoredPosition.y, 1);
            Assert.Same(title.Part<Button>("LocalPlay").gameObject, EventSystem.current.currentSelectedGameObject);

            TitleScene.Press("UIConfirm");
            Assert.Same(title.MatchMenu, title.Fsm.CurrState);
            // Entering a menu hands its dummy selectable to the input module.
            Assert.Same(title.MatchMenu.DummySelectable, title.Module.DummySelectable);
            EngineHost.RunFrames(30);
            // After the slide the match menu sits centred and the main menu is parked to the left
            // with its canvas off.
            Assert.Equal(title.MatchMenu.centerAnchorPosition, ((RectTransform)title.MatchMenu.Canvas.transform).anchoredPosition);
            Assert.Equal(title.MainMenu.hideLeftAnchorPosition, ((RectTransform)title.MainMenu.Canvas.transform).anchoredPosition);
            Assert.False(title.MainMenu.Canvas.enabled);

            TitleScene.Press("UIBack");
            Assert.Same(title.MainMenu, title.Fsm.CurrState);
            EngineHost.RunFrames(30);
            Assert.Equal(title.MatchMenu.hideRightAnchorPosition, ((RectTransform)title.MatchMenu.Canvas.transform).anchoredPosition);

            // Back on the main menu LocalPlay is selected again, so confirm reopens the match menu
            // before the 15-round button is clicked.
            TitleScene.Press("UIConfirm");
            TitleScene.Click(title.Part<Button>("MatchRM_15"));
            var match = Assert.IsType<LocalRoundMatch>(MatchManager.Instance.Match);
            Assert.Equal(15, match.RoundMatchGoal);
            Assert.Equal(new[] { SceneID.PreStart }, title.Loads);
            Assert.Same(title.LoadOther, title.Fsm.CurrState);
            // The request leaves the machine in LoadOther while the loader fades out.
            Assert.Equal(SceneLoadingManager.SceneState.FadingOut, SceneLoadingManager.Instance.LoadingState);
        }
    }

    // The custom match button sets up a LocalCustomMatch, replacing a match set up before.
    [Fact]
    public void CustomMatchReplacesEarlierMatch()
    {
        using (new World())
        using (var title = TitleScene.Create())
        {
            // The helper call itself records no load, since Loads afterwards holds only the custom
            // match's PreStart.
            title.Helper.PlayLocalRoundMatch(10);
            var old = MatchManager.Instance.Match;
            title.Fsm.TransitionToState(title.MatchMenu);
            TitleScene.Click(title.Part<Button>("MatchCM"));
            Assert.IsType<LocalCustomMatch>(MatchManager.Instance.Match);
            Assert.False(MatchManager.Instance.IsRoundMatch);
            Assert.Equal(new[] { SceneID.PreStart }, title.Loads);
            // One frame lets the earlier match's replacement finish before it is checked.
            EngineHost.RunFrame();
            Assert.True(old == null);
        }
    }

    // The first press when the tutorial was never played starts the basic lesson with player 0.
    [Fact]
    public void FirstPressWithoutTutorialLoadsBasicLesson()
    {
        using (new World())
        using (var title = TitleScene.Create(hasPlayedTutorial: false))
        {
            TitleScene.Press("UIConfirm");
            var match = Assert.IsType<TutorialMatch>(MatchManager.Instance.Match);
            Assert.Equal(0, match.TutorialLevel);
            // The lesson runs with a single player setting, whose identity is 0.
            Assert.Equal(0, Assert.Single(MatchManager.Instance.PlayerSettings).Identity);
            Assert.Equal(new[] { SceneID.Tutorial }, title.Loads);
            Assert.Same(title.LoadOther, title.Fsm.CurrState);
        }
    }

    // A lesson opens once TutorialLevel >= lesson - 1; locked ones are dimmed, locked and do nothing.
    [Theory]
    [InlineData(-1)]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void TutorialLessonsUnlockByProgress(int progress)
    {
        using (new World())
        using (var title = TitleScene.Create(tutorialLevel: progress))
        {
            title.Fsm.TransitionToState(title.MainMenu);
            TitleScene.Click(title.Part<Button>("Training"));
            Assert.Same(title.TutorialMenu, title.Fsm.CurrState);
            string[] lessons = { "Basic", "Grid", "Powerup" };
            for (int n = 0; n < 3; n++)
            {
                // E.g. progress 0 opens Basic (0 >= -1) and Grid (0 >= 0) but not Powerup (0 >= 1
                // fails); the tag marks only the lesson where progress equals n - 1, here Grid.
                bool open = progress >= n - 1;
                Assert.Equal(open ? 1f : 0.3f, title.Part<CanvasGroup>(lessons[n] + "Group").alpha);
                Assert.Equal(!open, title.Part<Canvas>(lessons[n] + "Lock").enabled);
                Assert.Equal(progress == n - 1, title.Part<Canvas>(lessons[n] + "Tag").enabled);
            }

            // Selecting the last lesson explains it, or says it is locked.
            EventSystem.current.SetSelectedGameObject(title.Part<Button>("Powerup").gameObject);
            // Powerup is lesson 2, so its explanation shows only from progress 1; otherwise the
            // unlock hint text is shown.
            Assert.Equal(LocalizationManager.GetText(progress >= 1 ? "PowerupTutorialExplain" : "UnlockTutorialHintText"),
                title.Part<Text>("ExplainText").text);

            TitleScene.Click(title.Part<Button>("Grid"));
            // With progress -1 Grid is locked, so the click neither loads nor leaves the menu.
            if (progress < 0)
            {
                Assert.Empty(title.Loads);
                Assert.Same(title.TutorialMenu, title.Fsm.CurrState);
                return;
            }
            // Grid is tutorial level 1.
            Assert.Equal(1, Assert.IsType<TutorialMatch>(MatchManager.Instance.Match).TutorialLevel);
            Assert.Equal(new[] { SceneID.Tutorial }, title.Loads);
        }
    }

    // Coming back from the tutorial skips press-to-start: the first time marks the tutorial played and shows
    // the unlock hint after the timer; later times open the tutorial menu directly.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ReturnFromTutorialSkipsPressToStart(bool playedBefore)
    {
        using (new World())
        using (var title = TitleScene.Create(hasPlayedTutorial: playedBefore, tutorialLevel: 0, activate: false))
        {
            // The previous scene is set before activation so the machine's first frame sees a
            // return from the tutorial.
            Boot.Set(SceneLoadingManager.Instance, "m_PrevSceneID", SceneID.Tutorial);
            title.Activate();
            // The page root is already at the main pages on the first frame, without the
            // press-to-start slide.
            Assert.Equal(1080f, title.Fsm.PageRoot.anchoredPosition.y);
            Assert.True(PlayerProgress.Instance.HasPlayedTutorial);
            if (playedBefore)
            {
                Assert.Same(title.TutorialMenu, title.Fsm.CurrState);
                return;
            }
            // The first time, no state is entered until the hint timer runs out after some frames.
            Assert.Null(title.Fsm.CurrState);
            EngineHost.RunFrames(25);
            Assert.Same(title.TutorialHint, title.Fsm.CurrState);
            // The extra frames let the hint finish fading in, since a roll state ignores input
            // meanwhile.
            EngineHost.RunFrames(15);
            TitleScene.Press("UIConfirm");
            Assert.Same(title.TutorialMenu, title.Fsm.CurrState);
        }
    }

    // Options open their pages, online play requests its scene only when no load runs, exit quits.
    [Fact]
    public void MainMenuOptionsOnlineAndExit()
    {
        using (new World())
        using (var title = TitleScene.Create())
        {
            title.Fsm.TransitionToState(title.MainMenu);
            TitleScene.Click(title.Part<Button>("Option"));
            Assert.Same(title.OptionMenu, title.Fsm.CurrState);
            TitleScene.Click(title.Part<Button>("OptionControl"));
            Assert.Same(title.ControlMenu, title.Fsm.CurrState);
            TitleScene.Press("UICancel");
            Assert.Same(title.OptionMenu, title.Fsm.CurrState);
            TitleScene.Click(title.Part<Button>("OptionReturn"));
            Assert.Same(title.MainMenu, title.Fsm.CurrState);
            // The main menu keeps its Play button inactive.
            Assert.False(title.Part<Button>("Play").gameObject.activeSelf);

            // While a load is fading in, OnlinePlay requests nothing; once the state is None the
            // same click requests OnlineLobby.
            Boot.Set(SceneLoadingManager.Instance, "m_SceneState", SceneLoadingManager.SceneState.FadingIn);
            TitleScene.Click(title.Part<Button>("OnlinePlay"));
            Assert.Empty(title.Loads);
            Boot.Set(SceneLoadingManager.Instance, "m_SceneState", SceneLoadingManager.SceneState.None);
            TitleScene.Click(title.Part<Button>("OnlinePlay"));
            Assert.Equal(new[] { SceneID.OnlineLobby }, title.Loads);

            TitleScene.Click(title.Part<Button>("Exit"));
            Assert.True(EngineHost.QuitRequested);
        }
    }

    // The credits fade in (input ignored meanwhile), clear the input module's dummy, and return on the button.
    [Fact]
    public void CreditsRollAndReturnOnInput()
    {
        using (new World())
        using (var title = TitleScene.Create())
        {
            title.Fsm.TransitionToState(title.OptionMenu);
            // One frame on the option menu before opening the credits.
            EngineHost.RunFrame();
            TitleScene.Click(title.Part<Button>("OptionCredits"));
            Assert.Same(title.Credits, title.Fsm.CurrState);
            // The credits leave the input module without a dummy selectable.
            Assert.Null(title.Module.DummySelectable);
            Assert.True(title.Part<Canvas>("CreditRollCanvas").enabled);

            // This confirm arrives during the fade-in and is ignored.
            TitleScene.Press("UIConfirm");
            Assert.Same(title.Credits, title.Fsm.CurrState);
            EngineHost.RunFrames(10);
            Assert.Equal(1f, title.Part<CanvasGroup>("CreditRollGroup").alpha);

            TitleScene.Press("UIConfirm");
            Assert.Same(title.OptionMenu, title.Fsm.CurrState);
            // Returning hands the option menu's dummy back to the module, and the credits then
            // fade out and disable their canvas.
            Assert.Same(title.OptionMenu.DummySelectable, title.Module.DummySelectable);
            EngineHost.RunFrames(20);
            Assert.Equal(0f, title.Part<CanvasGroup>("CreditRollGroup").alpha);
            Assert.False(title.Part<Canvas>("CreditRollCanvas").enabled);
        }
    }

    // Game-over "press any key" step: finishes on the first key and stays finished.
    [Fact]
    public void WaitInputFinishesOnAnyKey()
    {
        using (new World())
        {
            // Built with null and stepped by hand with DoAction and a fixed 0.02 s delta, one
            // engine frame before each step.
            var state = new WaitInputState(null);
            EngineHost.RunFrame();
            state.DoAction(0.02f);
            Assert.False(state.IsFinished());
            Input.HostPressKey(KeyCode.Space);
            EngineHost.RunFrame();
            state.DoAction(0.02f);
            // A further frame and step after the key frame check that the state stays finished.
            EngineHost.RunFrame();
            state.DoAction(0.02f);
            Assert.True(state.IsFinished());
        }
    }
}
