/*
 * Builds a test copy of the InGame scene's UI and drives two-player rounds through it to check
 * pausing, the pause and game-over options, player pointers, emojis and mode icons.
 * PauseScene.Start boots a round, registers builders for PreStart and InGame, and hands RoundScene
 * a setup callback that runs Build, then the caller's extra step, then snapshots the result into
 * s_Template, and only then runs Wire. Each later load of InGame instantiates that snapshot and
 * wires the copy against its own InGameUIManager. The tests advance frames with RunToState, Press,
 * ToGameOverOptions and RunToScene, and read private fields through Boot.Get.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using SceneID = SceneLoadingManager.SceneID;

/// <summary>
/// The InGame scene's UI as the scene holds it, added to RoundScene's GameManager object: InGameUIManager with its
/// placeholders, the camera, the pause menu (option slider and execute object), the custom match's game-over option
/// slider with its execute object, the player pointer prefab (with four emojis) and the mode icon prefab.
/// The whole object is also kept, unwoken, as the InGame scene's content, so loading InGame again builds it anew.
/// </summary>
internal static class PauseScene
{
    /// <summary>
    /// The order matters: index i becomes action id 100 + i in Start and names the i-th emoji
    /// object on the pointer prefab, so EmojiActions[1] ("EmojiUL") is the action the emoji test
    /// expects to light EmojiUL.
    /// </summary>
    public static readonly string[] EmojiActions = { "EmojiUR", "EmojiUL", "EmojiDR", "EmojiDL" };
    /// <summary>
    /// Snapshot of the first built root, kept across scene loads by DontDestroyOnLoad. It is only
    /// set inside Start's setup callback, so InGame must not be reloaded before Start has run.
    /// </summary>
    private static GameObject s_Template;

    /// <summary>
    /// Looked up on every call rather than cached, because reloading InGame replaces the manager;
    /// it returns null once no InGameUIManager exists, as the title check relies on.
    /// </summary>
    public static InGameUIManager UI { get { return Object.FindObjectOfType<InGameUIManager>(); } }
    /// <summary>
    /// A null instance casts to null; an instance that is not a GameManager throws instead.
    /// </summary>
    public static GameManager Game { get { return (GameManager)GameUpdater.Instance; } }

    /// <summary>Boots, builds the InGame scene on a 3x2 level (a countdown of timeId + 1 s; environments on) with the
    /// UI (extra adds more before it wakes).</summary>
    public static GameManager Start(int timeId = 2, LevelSettings.GameEnvironment environment = 0, System.Action<GameObject> extra = null)
    {
        RoundScene.Boot();
        // The two spawn tiles sit at opposite corners, which gives the round the two players whose
        // two pointers, with identities 0 and 1, the tests expect.
        Level level = RoundScene.MakeLevel(new[,] { { "spawn", "basic" }, { "basic", "basic" }, { "basic", "spawn" } }, timeId);
        level.Settings.Environment = environment;
        // Ids 100 to 103, one per name, in EmojiActions order.
        for (int i = 0; i < EmojiActions.Length; i++) ReInput.Host.DefineAction(100 + i, EmojiActions[i]);
        // A bare PreStart scene, so the pause menu's option 1 and the game-over set-up option have
        // something to load.
        EngineHost.RegisterScene((int)SceneID.PreStart, "PreStart", () => global::Boot.Add<SceneBehaviour>("SceneBehaviour"));
        EngineHost.RegisterScene((int)SceneID.InGame, "InGame", () =>
        {
            // Each load builds new objects from the snapshot, which is why the replay test can
            // assert that the new InGameUIManager is not the old one.
            GameObject root = Object.Instantiate(s_Template);
            // Wiring happens before SetActive(true), so the sliders and execute objects are
            // connected before the copy's components are enabled.
            Wire(root);
            root.SetActive(true);
        });
        GameManager game = RoundScene.Start(level, 2, root =>
        {
            Build(root);
            extra?.Invoke(root);
            // The snapshot is taken after extra, so additions such as the BlackOut mode carry into
            // reloads, and before Wire, so each copy is wired once against its own manager.
            s_Template = Object.Instantiate(root);
            Object.DontDestroyOnLoad(s_Template);
            Wire(root);
        });
        return game;
    }

    internal static void Build(GameObject root)
    {
        var ui = root.AddComponent<InGameUIManager>();
        // InGameUIManager's private references are filled by reflection with the managers on the
        // same root.
        global::Boot.Set(ui, "m_GameManager", root.GetComponent<GameManager>());
        global::Boot.Set(ui, "m_ModeManager", root.GetComponent<ModeManager>());
        global::Boot.Set(ui, "m_PlayerManager", root.GetComponent<PlayerManager>());
        // MainCamera is the tag Camera.main looks up; BlackOut later finds this same camera
        // through GetComponentInChildren.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.SetParent(root.transform, false);
        camera.AddComponent<Camera>();
        global::Boot.Set(ui, "m_CameraAdapter", camera.AddComponent<CameraAdapter>());

        Transform canvas = global::Boot.Add<Canvas>("InGameUI", root.transform).transform;
        // Each name is both the child object's name and the private field it is stored in.
        foreach (string rect in new[] { "m_TimerPanel", "m_LevelDetailNotification", "m_LevelDetailNotificationPanel", "m_LevelDetailNotificationContent",
            "m_LevelNamePanel", "m_LevelNameContent", "m_GameOverNotification", "m_GameOverNotificationPanel", "m_ModePanelParent" })
            global::Boot.Set(ui, rect, global::Boot.Add<RectTransform>(rect, canvas));
        foreach (string text in new[] { "m_TimerText", "m_GoalText", "m_HighestText", "m_LevelDetailNotificationText", "m_LevelNameText", "m_GameOverNotificationText" })
            global::Boot.Set(ui, text, global::Boot.Add<Text>(text, canvas));
        global::Boot.Set(ui, "m_LevelDetailNotificationIcon", global::Boot.Add<Image>("Icon", canvas));
        global::Boot.Set(ui, "m_CountDownSet", global::Boot.Add<RectTransform>("CountDownSet", canvas).gameObject);
        global::Boot.Set(ui, "m_GoalSet", global::Boot.Add<RectTransform>("GoalSet", canvas).gameObject);

        // Player 0's event system: the pause menu and the game-over options.
        var events = global::Boot.Add<EventSystem>("EventSystem", canvas);
        // Identity 0 ties this event system to player 0 only, which is what
        // OnlyPlayerZeroChoosesTheGameOverOption relies on when player 1's input changes nothing.
        events.gameObject.AddComponent<PlayerInputModule>().PlayerIdentity = 0;
        // Left disabled here; ToGameOverOptions enables it at the end of a round.
        events.enabled = false;
        global::Boot.Set(ui, "m_EventSystem", events);
        GameObject pause = global::Boot.Add<RectTransform>("PauseMenu", canvas).gameObject;
        // Hidden at start; the tests read activeSelf to tell whether a pause took effect.
        pause.SetActive(false);
        global::Boot.Set(ui, "m_PauseMenu", pause);
        // The pause option starts at 0 and the game-over option at 1, which is why one step left
        // from the game-over slider reaches 0 (Title) and one step right reaches 2 (PreStart) in
        // the tests.
        global::Boot.Set(ui, "m_PauseEntry", Slider("PauseOption", pause.transform, 0).gameObject);
        global::Boot.Set(ui, "m_PauseOptionExecuteObject", Execute("PauseExecute", pause.transform).gameObject);
        Slider option = Slider("GameOverOption", canvas, 1);
        // Navigation is a struct, so it is copied, edited and assigned back. The explicit down
        // link is the only route to the game-over execute object, which is not stored on the
        // manager.
        Navigation down = option.navigation;
        down.mode = Navigation.Mode.Explicit;
        down.selectOnDown = Execute("GameOverExecute", canvas);
        option.navigation = down;

        // The mode icon prefab's three images are the ones ModeIconSet exposes; the mode icon test
        // watches ForeGround's colour.
        GameObject icon = EngineHost.CreatePrefab("ModeIcon", typeof(RectTransform));
        icon.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
        var images = new[] { "BackGround", "ForeGround", "TopMask" }.Select(n => global::Boot.Add<Image>(n, icon.transform)).ToArray();
        var set = icon.AddComponent<ModeIconSet>();
        set.BackGround = images[0]; set.ForeGround = images[1]; set.TopMask = images[2];
        global::Boot.Set(ui, "m_ModeIconPrefab", icon);
        global::Boot.Set(ui, "m_PlayerPointerPrefab", PointerPrefab());

        // The human player prefab's emoji buttons.
        var players = root.GetComponent<PlayerManager>();
        // The player prefab is read from PlayerManager's field, and its HumanInputDriver gets the
        // four emoji action names as a new list.
        global::Boot.Set(global::Boot.Get<GameObject>(players, "PlayerPrefab").GetComponent<HumanInputDriver>(), "m_EmojiActions", EmojiActions.ToList());
    }

    /// <summary>
    /// With the default minimum of 0, a maximum of 2 and whole numbers, the slider has exactly
    /// three positions, 0, 1 and 2. Whole numbers is set through its field rather than the
    /// property.
    /// </summary>
    private static Slider Slider(string name, Transform parent, float value)
    {
        var slider = global::Boot.Add<Slider>(name, parent);
        slider.maxValue = 2f;
        global::Boot.Set(slider, "m_WholeNumbers", true);
        slider.value = value;
        return slider;
    }

    /// <summary>
    /// A selectable with an empty EventTrigger; Wire adds the Select entry, so reaching it by
    /// navigation runs the matching execute method.
    /// </summary>
    private static Selectable Execute(string name, Transform parent)
    {
        var selectable = global::Boot.Add<Selectable>(name, parent);
        selectable.gameObject.AddComponent<EventTrigger>();
        return selectable;
    }

    /// <summary>The inspector-made calls: option sliders to the option setters, selecting an execute object runs it.</summary>
    private static void Wire(GameObject root)
    {
        // Single throws unless exactly one slider has each name, inactive children included.
        var ui = root.GetComponent<InGameUIManager>();
        var sliders = root.GetComponentsInChildren<Slider>(true);
        sliders.Single(s => s.name == "PauseOption").onValueChanged.AddListener(ui.OnPauseOptionChange);
        sliders.Single(s => s.name == "GameOverOption").onValueChanged.AddListener(ui.OnGameOverOptionChange);
        foreach (EventTrigger trigger in root.GetComponentsInChildren<EventTrigger>(true))
        {
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.Select };
            // Only the trigger named PauseExecute runs the pause action; every other EventTrigger
            // under the root runs GameOverOptionExecute.
            if (trigger.name == "PauseExecute") entry.callback.AddListener(_ => ui.PauseOptionExecute());
            else entry.callback.AddListener(_ => ui.GameOverOptionExecute());
            trigger.triggers.Add(entry);
        }
    }

    private static GameObject PointerPrefab()
    {
        GameObject prefab = EngineHost.CreatePrefab("PlayerPointer");
        // Keys are PlayerPointer field names, except PointerInstance.
        var parts = new Dictionary<string, Component>();
        parts["PointerInstance"] = global::Boot.Add<RectTransform>("Pointer", prefab.transform);
        parts["m_InsideTextParent"] = global::Boot.Add<RectTransform>("Inside", prefab.transform);
        parts["m_PointerText"] = global::Boot.Add<TextMesh>("Count", prefab.transform);
        parts["m_NameText"] = global::Boot.Add<TextMesh>("Name", prefab.transform);
        parts["m_LeadingIconAnchor"] = global::Boot.Add<RectTransform>("LeadingAnchor", prefab.transform);
        foreach (string image in new[] { "m_NamePanelImage", "m_PointerRingImage", "m_PointerStatusImage", "m_PointerStatusBackImage", "m_LeadingIconImage" })
            parts[image] = global::Boot.Add<Image>(image, prefab.transform);
        parts["m_CanvasGroup"] = global::Boot.Add<CanvasGroup>("Group", prefab.transform);
        parts["m_LeadingIconCanvasGroup"] = global::Boot.Add<CanvasGroup>("LeadingGroup", prefab.transform);
        var emojis = new List<Emoji>();
        foreach (string name in EmojiActions)
        {
            var sprite = global::Boot.Add<SpriteRenderer>(name, prefab.transform);
            var emoji = sprite.gameObject.AddComponent<Emoji>();
            global::Boot.Set(emoji, "m_EmojiSpriteRenderer", sprite);
            emojis.Add(emoji);
        }
        var pointer = prefab.AddComponent<PlayerPointer>();
        foreach (var part in parts)
            global::Boot.Set(pointer, part.Key, part.Key == "PointerInstance" ? (object)part.Value.gameObject : part.Value);
        // m_Emojis follows EmojiActions order, and each emoji object is named after its action.
        global::Boot.Set(pointer, "m_Emojis", emojis);
        return prefab;
    }

    public static void RunToState(InGameState state, int max = 1500)
    {
        // Fails after max frames (1500 by default) and names the missing state in the message.
        Assert.True(EngineHost.RunUntil(() => GameUpdater.Instance != null && GameUpdater.Instance.GameState == state, max), "round did not reach " + state);
    }

    /// <summary>Holds an action's button for one frame, then lets it go for one frame.</summary>
    public static void Press(int player, string action)
    {
        // Holding for one frame and releasing for another gives the game one frame with the button
        // down and one with it up.
        ReInput.Host.SetButton(player, action, true);
        EngineHost.RunFrame();
        ReInput.Host.SetButton(player, action, false);
        EngineHost.RunFrame();
    }

    /// <summary>Ends the round and shows the custom match's game-over options as the score panel does.</summary>
    public static InGameUIManager ToGameOverOptions()
    {
        RunToState(InGameState.ShowStatistics);
        EventSystem events = global::Boot.Get<EventSystem>(UI, "m_EventSystem");
        events.enabled = true;
        // Selecting the game-over slider lets player 0's stick change the option and confirm act
        // on it.
        events.SetSelectedGameObject(UI.GetComponentsInChildren<Slider>(true).Single(s => s.name == "GameOverOption").gameObject);
        // The event system's input module takes input from the frame after it is enabled.
        EngineHost.RunFrame();
        return UI;
    }

    public static bool RunToScene(SceneID scene)
    {
        // Both conditions are needed: the scene id changes before loading has finished, and the
        // wait allows up to 1000 frames.
        return global::Boot.RunUntil(() => SceneLoadingManager.ActiveSceneID == scene && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None, 1000);
    }

    /// <summary>
    /// The manager's private list, one pointer per player.
    /// </summary>
    public static List<PlayerPointer> Pointers() { return global::Boot.Get<List<PlayerPointer>>(UI, "m_PlayerPointers"); }
}

public class PauseTests
{
    // Player 0 pauses with the back button (the round's time is held) and resumes; after the round the game-over
    // option "again" starts a new round on a freshly loaded InGame scene, and "title" returns to the Title scene.
    [Fact]
    public void PauseResumeThenPlayAgainAndBackToTitle()
    {
        using (new World())
        {
            // Default timeId 2 gives a 3 s countdown.
            GameManager game = PauseScene.Start();
            PauseScene.RunToState(InGameState.Play);
            InGameUIManager ui = PauseScene.UI;
            GameObject menu = Boot.Get<GameObject>(ui, "m_PauseMenu");
            PauseScene.Press(0, "UIBack");
            Assert.Equal(InGameState.Pause, game.GameState);
            Assert.True(menu.activeSelf);
            Assert.Same(Boot.Get<GameObject>(ui, "m_PauseEntry"), Boot.Get<EventSystem>(ui, "m_EventSystem").currentSelectedGameObject);
            // While paused, 50 frames must leave the countdown exactly unchanged.
            float timer = game.CountdownTimer;
            EngineHost.RunFrames(50);
            Assert.Equal(timer, game.CountdownTimer);
            PauseScene.Press(0, "UICancel");
            Assert.Equal(InGameState.Play, game.GameState);
            Assert.False(menu.activeSelf);
            EngineHost.RunFrames(5);
            // Five frames after resuming the timer has moved again.
            Assert.True(game.CountdownTimer < timer);

            PauseScene.ToGameOverOptions();
            // No step is taken, so confirm runs option 1, which starts a new round.
            PauseScene.Press(0, "UIConfirm");
            Assert.True(PauseScene.RunToScene(SceneID.InGame));
            // Unity's overloaded == reports the destroyed GameManager as null once InGame has been
            // reloaded.
            Assert.True(game == null);
            PauseScene.RunToState(InGameState.Play);
            Assert.NotSame(ui, PauseScene.UI);
            Assert.Equal(2, PauseScene.Pointers().Count);

            PauseScene.ToGameOverOptions();
            // One step left moves the option from 1 to 0, the Title choice.
            ReInput.Host.SetAxis(0, "Horizontal", -1f);
            EngineHost.RunFrame();
            ReInput.Host.SetAxis(0, "Horizontal", 0f);
            EngineHost.RunFrame();
            PauseScene.Press(0, "UIConfirm");
            Assert.True(PauseScene.RunToScene(SceneID.Title));
            Assert.Null(PauseScene.UI);
            // The round logged nothing to RoundScene.Errors.
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // InGameUIManager.Update: the back button pauses only in Play (not during the countdown, nor once the round is over).
    [Fact]
    public void PauseIsRefusedOutsidePlay()
    {
        using (new World())
        {
            // timeId 1 gives a 2 s round, short enough to reach GameOver and ShowStatistics within
            // RunToState's frame limit. The states are listed in the order the round passes them.
            GameManager game = PauseScene.Start(timeId: 1);
            foreach (InGameState state in new[] { InGameState.CountDown, InGameState.GameOver, InGameState.ShowStatistics })
            {
                PauseScene.RunToState(state);
                PauseScene.Press(0, "UIBack");
                Assert.Equal(state, game.GameState);
                Assert.False(Boot.Get<GameObject>(PauseScene.UI, "m_PauseMenu").activeSelf);
            }
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // InGameUIManager.PauseOptionExecute: confirm runs the option chosen with player 0's stick on the pause menu:
    // 0 resumes, 1 resets the match and goes back to set-up (PreStart), 2 goes to the Title scene.
    [Theory]
    [InlineData(0, SceneID.None)]
    [InlineData(1, SceneID.PreStart)]
    [InlineData(2, SceneID.Title)]
    public void PauseMenuOptionIsRun(int option, SceneID scene)
    {
        using (new World())
        {
            // A 30 s round keeps the game in Play while the menu is used.
            GameManager game = PauseScene.Start(timeId: 30);
            PauseScene.RunToState(InGameState.Play);
            MatchManager.Instance.Match.MatchFinished();
            PauseScene.Press(0, "UIBack");
            // Each right step raises the pause option by one from 0; option 0 takes no steps.
            for (int i = 0; i < option; i++)
            {
                ReInput.Host.SetAxis(0, "Horizontal", 1f);
                EngineHost.RunFrame();
                ReInput.Host.SetAxis(0, "Horizontal", 0f);
                EngineHost.RunFrame();
            }
            Assert.Equal(option, Boot.Get<int>(PauseScene.UI, "m_PauseOption"));
            PauseScene.Press(0, "UIConfirm");
            // SceneID.None marks the resume case, where no scene load is expected.
            if (scene == SceneID.None)
            {
                Assert.Equal(InGameState.Play, game.GameState);
                Assert.False(Boot.Get<GameObject>(PauseScene.UI, "m_PauseMenu").activeSelf);
            }
            else
            {
                Assert.True(PauseScene.RunToScene(scene));
                Assert.Equal(scene != SceneID.PreStart, MatchManager.Instance.Match.IsMatchFinished);
            }
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Only player 0 drives the game-over options (another player's stick and confirm do nothing); "set-up" resets the
    // custom match and loads PreStart.
    [Fact]
    public void OnlyPlayerZeroChoosesTheGameOverOption()
    {
        using (new World())
        {
            // A 2 s round, so the game-over options come up quickly.
            PauseScene.Start(timeId: 1);
            InGameUIManager ui = PauseScene.ToGameOverOptions();
            Assert.True(MatchManager.Instance.Match.IsMatchFinished);
            // Player 1 holds right while confirming; after 60 frames there is no load and the
            // option is still 1.
            ReInput.Host.SetAxis(1, "Horizontal", 1f);
            PauseScene.Press(1, "UIConfirm");
            ReInput.Host.SetAxis(1, "Horizontal", 0f);
            EngineHost.RunFrames(60);
            Assert.Equal(SceneLoadingManager.SceneState.None, SceneLoadingManager.Instance.LoadingState);
            Assert.Equal(1, Boot.Get<int>(ui, "m_GameOverOption"));

            // One step right from player 0 takes the option from 1 to 2, the set-up choice that
            // resets the match.
            ReInput.Host.SetAxis(0, "Horizontal", 1f);
            EngineHost.RunFrame();
            ReInput.Host.SetAxis(0, "Horizontal", 0f);
            PauseScene.Press(0, "UIConfirm");
            Assert.True(PauseScene.RunToScene(SceneID.PreStart));
            Assert.False(MatchManager.Instance.Match.IsMatchFinished);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // PlayerPointer: one per player, it follows its player and shows its tile count; the player's emoji button shows
    // that emoji over its own pointer only, and it hides again.
    [Fact]
    public void PointerFollowsItsPlayerAndShowsItsEmoji()
    {
        using (new World())
        {
            PauseScene.Start(timeId: 30);
            PauseScene.RunToState(InGameState.Play);
            List<PlayerPointer> pointers = PauseScene.Pointers();
            // Exactly one pointer per player, identities 0 and 1.
            Assert.Equal(new[] { 0, 1 }, pointers.Select(p => p.Owner.Identity).OrderBy(i => i));
            PlayerPointer mine = pointers.Single(p => p.Owner.Identity == 0), other = pointers.Single(p => p.Owner.Identity == 1);
            PlayerController player = RoundScene.Player(0);
            // Player 0 steps one row toward the middle: down from row 0, otherwise up, so the step
            // stays on the grid.
            RoundScene.Step(0, new Vector2Int(0, player.Position.y == 0 ? 1 : -1));
            EngineHost.RunFrames(100);
            Vector3 at = player.transform.position;
            // Only x and z are compared, each within 0.05.
            Assert.True(Mathf.Abs(at.x - mine.transform.position.x) < 0.05f && Mathf.Abs(at.z - mine.transform.position.z) < 0.05f);
            Assert.Equal(player.GridCount.ToString(), mine.Content);
            // After the single step the player's tile count is expected to be 2.
            Assert.Equal("2", mine.Content);

            // EmojiActions[1] is EmojiUL, so only that emoji on player 0's pointer should show.
            PauseScene.Press(0, PauseScene.EmojiActions[1]);
            Assert.Equal(Emoji.EmojiState.Showing, mine.EmojiUL.State);
            Assert.Equal(Emoji.EmojiState.None, mine.EmojiUR.State);
            Assert.All(other.Emojis, e => Assert.Equal(Emoji.EmojiState.None, e.State));
            // The emoji must return to None within 200 frames.
            Assert.True(EngineHost.RunUntil(() => mine.EmojiUL.State == Emoji.EmojiState.None, 200));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Mode icons: one per environment the level turns on (none without), lit while its mode is on and dimmed when it
    // goes off.
    [Theory]
    [InlineData(LevelSettings.GameEnvironment.None)]
    [InlineData(LevelSettings.GameEnvironment.BlackOut)]
    public void ModeIconsFollowTheLevelsEnvironment(LevelSettings.GameEnvironment environment)
    {
        using (new World())
        {
            // BlackOut is added for both cases, so only the level's environment decides whether an
            // icon appears.
            PauseScene.Start(10, environment, BlackOut);
            PauseScene.RunToState(InGameState.Play);
            var icons = Boot.Get<List<ModeIconSet>>(PauseScene.UI, "m_ModeIcons");
            Assert.Equal(environment == LevelSettings.GameEnvironment.None ? 0 : 1, icons.Count);
            if (icons.Count == 1)
            {
                ModeIconSet icon = icons[0];
                Assert.Equal(LevelSettings.GameEnvironment.BlackOut, icon.Mode);
                Assert.Same(Boot.Get<Transform>(PauseScene.UI, "m_ModePanelParent"), icon.transform.parent);
                // The icon is first lit fully white, then faded to alpha 0 as the light switches
                // off; the light periods set in BlackOut are 0.5 s.
                Assert.True(EngineHost.RunUntil(() => icon.ForeGround.color == Color.white, 300));
                Assert.True(EngineHost.RunUntil(() => icon.ForeGround.color.a == 0f, 300));
            }
            Assert.Equal("", RoundScene.Errors());
        }
    }

    private static void BlackOut(GameObject root)
    {
        var camera = root.GetComponentInChildren<Camera>(true);
        var light = global::Boot.Add<Light>("Directional Light", root.transform);
        var background = new GameObject("Background");
        // Kept inactive while its fields are set, so the component's Awake, which runs on
        // activation, sees them already filled.
        background.SetActive(false);
        var env = background.AddComponent<BackgroundEnvironmnet>();
        // ColorOption is a non-public nested type, so the list is built by reflection, holding one
        // default instance.
        System.Type optionType = typeof(BackgroundEnvironmnet).GetNestedType("ColorOption", System.Reflection.BindingFlags.NonPublic);
        var options = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(optionType));
        options.Add(System.Activator.CreateInstance(optionType));
        global::Boot.Set(env, "colorOptions", options);
        global::Boot.Set(env, "m_Camera", camera);
        global::Boot.Set(env, "m_Light", light);
        global::Boot.Set(env, "m_Renderer", background.AddComponent<MeshRenderer>());
        background.SetActive(true);

        var mode = global::Boot.Add<LightSwitch>("BlackOut", root.transform);
        global::Boot.Set(mode, "m_MainLight", light);
        global::Boot.Set(mode, "soundEffectFilter", mode.gameObject.AddComponent<AudioReverbFilter>());
        global::Boot.Set(mode, "lightPrefab", EngineHost.CreatePrefab("SpotLight", typeof(Light)));
        global::Boot.Set(mode, "m_LightOnPeriod", 0.5f);
        global::Boot.Set(mode, "m_LightOffPeriod", 0.5f);
        // Hands the mode to ModeManager's m_BlackOut field.
        global::Boot.Set(root.GetComponent<ModeManager>(), "m_BlackOut", mode);
    }
}
