/*
 * Drives the Audio, Video and Game settings pages with keys and button clicks, then checks what
 * reaches AudioManager, Screen, LocalizationManager and config.ini. CreatePage builds each page in
 * code the way the Title scene holds it: the title state machine, the section's configurables, the
 * page canvas with its buttons, warning canvas and selectors, and finally enters the page.
 * Selector finds the listener component holding a selector field by reflection, and Button reads a
 * field from the page. Step and Click both select an object in the event system and then tap a key
 * through Press. Persistence tests copy config.ini's text out of one World and write it back
 * before booting the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// The six Boolean keys of the Game section; CreateGamePage adds each with a default of false,
    /// in this order.
    /// </summary>
    private static readonly string[] s_GameRules = { "LevelRule-Collapse", "LevelRule-MultiMasterSlave", "ShowPlayerNameInGame", "EnableJoystickVibration", "EnableAiReplacementInGame", "RandomlyChooseAllLevelsInRoundMatch" };

    // The Audio page changes a volume, Apply pushes it to AudioManager and writes config.ini; the next launch reads it back.
    [Fact]
    public void AudioVolumesAppliedSavedAndReadBackAtNextLaunch()
    {
        // Carries config.ini's text from the first World to the second, which writes it back
        // before booting, so the second boot reads what the first one applied.
        string ini;
        using (new World())
        {
            BootToTitle();
            var page = CreateAudioPage();
            // The page opens on main 5 and music 2, the defaults given to the configurables in
            // CreateAudioPage.
            Assert.Equal(5, Selector(page, "m_MainVolumeSelector").value);
            Assert.Equal(2, Selector(page, "m_BgmVolumeSelector").value);

            // D steps a selector up by one and A steps it down by one: main goes 5 to 6 and music
            // 2 to 1.
            Step(Selector(page, "m_MainVolumeSelector"), KeyCode.D);
            Step(Selector(page, "m_BgmVolumeSelector"), KeyCode.A);
            Assert.True(page.IsOptionDirty);
            // Live audio keeps the old 0.5 until Apply, even though the page is already dirty.
            Assert.Equal(0.5f, AudioManager.Instance.MasterVolumePercent);

            // Apply pushes 6 and 1 as 0.6 and 0.1 and writes MainVolume=6 and MusicVolume=1; the
            // precision of 4 absorbs float rounding.
            Click(Button(page, "m_ApplyButton"));
            Assert.False(page.IsOptionDirty);
            Assert.Equal(0.6f, AudioManager.Instance.MasterVolumePercent, 4);
            Assert.Equal(0.1f, AudioManager.Instance.MusicVolumePercent, 4);
            ini = File.ReadAllText(ApplicationDataPath.ConfigDataPath);
            Assert.Contains("MainVolume=6", ini);
            Assert.Contains("MusicVolume=1", ini);
        }
        using (new World())
        {
            File.WriteAllText(ApplicationDataPath.ConfigDataPath, ini);
            BootToTitle();
            Assert.Equal(0.6f, AudioManager.Instance.MasterVolumePercent, 4);
            Assert.Equal(0.1f, AudioManager.Instance.MusicVolumePercent, 4);
            // The SFX selector was never touched, so it comes back at its default 5, read as 0.5.
            Assert.Equal(0.5f, AudioManager.Instance.SfxVolumePercent, 4);
        }
    }

    // The Video page picks a smaller resolution, which windowed keeps the display's size and the resolution list,
    // then fullscreen; Apply sets the Screen and saves both.
    [Fact]
    public void VideoResolutionAndFullscreenReachScreenAndConfig()
    {
        // A fixed 1920x1080 display gives the resolution list a known size; the finally block sets
        // it back even when an assertion throws.
        Screen.HostSetDisplay(1920, 1080);
        try
        {
            using (new World())
            {
                BootToTitle();
                var page = CreateVideoPage();
                var resolution = Selector(page, "m_ResolutionSelector");
                // Seven entries, 0 to 6, with the largest one (6) selected; entry 5 is 1600x900.
                Assert.Equal(6, resolution.MaxValue);
                Assert.Equal(6, resolution.value);
                Assert.Equal("1600x900", resolution.TextTable[5]);

                // Stepping from 6 to 5 and applying while still windowed should give a 1600-wide
                // window.
                Step(resolution, KeyCode.A);
                Click(Button(page, "m_ApplyButton"));
                EngineHost.RunFrames(5);
                Assert.Equal(1600, Screen.width);
                Assert.False(Screen.fullScreen);
                // A windowed change keeps the display size at 1920 and the list at seven entries,
                // so the list is not rebuilt from the smaller window.
                Assert.Equal(1920, VideoSettingsManager.Instance.DisplayResolution.width);
                Assert.Equal(7, VideoSettingsManager.Instance.CurrentResolutions.Count);

                // The fullscreen selector goes from 0 to 1, and the second Apply keeps 1600x900.
                Step(Selector(page, "m_FullscreenSelector"), KeyCode.D);
                Click(Button(page, "m_ApplyButton"));

                Assert.Equal(1600, Screen.width);
                Assert.Equal(900, Screen.height);
                Assert.True(Screen.fullScreen);
                string ini = File.ReadAllText(ApplicationDataPath.ConfigDataPath);
                // The file stores the list index 5, not the pixel size.
                Assert.Contains("Resolution=5", ini);
                Assert.Contains("Fullscreen=True", ini);
            }
        }
        finally
        {
            Screen.HostSetDisplay(1920, 1080);
        }
    }

    // The Game page switches the language (LocalizationManager and shown text follow) and a rule; both are read back next launch.
    [Fact]
    public void GameLanguageAndRuleAppliedAndReadBackAtNextLaunch()
    {
        string ini;
        using (new World())
        {
            // Writing en_US first means the system language does not decide where the language
            // selector starts.
            File.WriteAllText(ApplicationDataPath.ConfigDataPath, "[Game]\nLanguage=en_US\n");
            BootToTitle();
            // A label localized by the key RoundMatchBtn shows English now and is checked again
            // after Apply, proving that shown text follows a language change.
            var label = Boot.Add<Text>("RoundMatchLabel");
            Boot.Set(label.gameObject.AddComponent<UITextLoc>(), "m_Key", "RoundMatchBtn");
            label.GetComponent<UITextLoc>().Load();
            Assert.Equal("Round Match", label.text);

            var page = CreateGamePage();
            var collapse = Selector(page, "m_CollapseRuleSelector");
            // The Collapse row gets a value text and two listeners wired by hand:
            // ChangeTextOnValueChanged maps 0 and 1 to OFF and ON, and
            // OnConfigSelectorValueChanged animates that same text's scale.
            var rowText = Boot.Add<Text>("CollapseValue", collapse.transform);
            var rowLabel = collapse.gameObject.AddComponent<ChangeTextOnValueChanged>();
            Boot.Set(rowLabel, "m_Text", rowText);
            Boot.Set(rowLabel, "m_TextTable", new List<string> { "OFF", "ON" });
            var pop = collapse.gameObject.AddComponent<OnConfigSelectorValueChanged>();
            Boot.Set(pop, "m_ValueText", rowText);
            collapse.onValueChanged.AddListener(rowLabel.OnValueChanged);
            collapse.onValueChanged.AddListener(pop.OnValueChanged);

            // The language selector steps once to the right of en_US, and Collapse goes from 0 to
            // 1.
            Step(Selector(page, "m_LangaugeSelector"), KeyCode.D);
            Step(collapse, KeyCode.D);
            Assert.Equal("ON", rowText.text);
            EngineHost.RunFrame();
            // One frame after the change, the value text is scaled above 1.2; twenty frames later
            // it is back to 1.
            Assert.True(rowText.transform.localScale.x > 1.2f);
            // The language stays en_US until Apply.
            Assert.Equal(LocalizationManager.Language.en_US, LocalizationManager.GetLanguage());

            Click(Button(page, "m_ApplyButton"));
            // The entry one step right of en_US is zh_tw, and the label text follows as soon as
            // Apply runs.
            Assert.Equal(LocalizationManager.Language.zh_tw, LocalizationManager.GetLanguage());
            Assert.Equal("回合賽", label.text);
            EngineHost.RunFrames(20);
            Assert.Equal(1f, rowText.transform.localScale.x, 3);

            // The file is read after Application.Quit, so anything written on quit is part of what
            // the next launch gets.
            Application.Quit();
            ini = File.ReadAllText(ApplicationDataPath.ConfigDataPath);
        }
        using (new World())
        {
            File.WriteAllText(ApplicationDataPath.ConfigDataPath, ini);
            BootToTitle();
            Assert.Equal(LocalizationManager.Language.zh_tw, LocalizationManager.GetLanguage());
            // Collapse was stepped ON before Apply, so it is stored as true.
            Assert.True(Configuration.GetBool("Game", "LevelRule-Collapse", false));
            Assert.Equal("回合賽", LocalizationManager.GetText("RoundMatchBtn"));
        }
    }

    // A missing config.ini is written with the clean defaults; the language follows the system language.
    [Theory]
    [InlineData(SystemLanguage.Japanese, "ja_jp")]
    [InlineData(SystemLanguage.ChineseSimplified, "zh_cn")]
    [InlineData(SystemLanguage.Chinese, "zh_tw")]
    [InlineData(SystemLanguage.French, "en_US")]
    public void MissingConfigIsCreatedWithCleanDefaults(SystemLanguage system, string language)
    {
        using (new World())
        {
            // The system language is set before Configuration.Open, so a missing file takes its
            // language from it; by the test data, French falls back to en_US and Chinese maps to
            // zh_tw.
            EngineHost.SystemLanguage = system;
            // The first Open and Close create and write the file; the second Open reads it back,
            // so the asserts check stored values and not in-memory defaults.
            Configuration.Open();
            Configuration.Close();

            Configuration.Open();
            Assert.Equal(5, Configuration.GetInt("Audio", "MainVolume", 0));
            Assert.Equal(2, Configuration.GetInt("Audio", "MusicVolume", 0));
            Assert.Equal(-1, Configuration.GetInt("Video", "Resolution", 0));
            Assert.Equal(language, Configuration.GetString("Game", "Language", ""));
            Assert.Equal(3, Configuration.GetInt("Game", "LevelDifficultyFilter-Max", 0));
            Assert.False(Configuration.GetBool("Game", "LevelRule-Collapse", true));
            Assert.True(Configuration.GetBool("Game", "ShowPlayerNameInGame", false));
            Assert.Equal("PLAYER 2", Configuration.GetString("Control", "P2-LocalName", ""));
            Assert.Contains("EnableJoystickVibration=True", File.ReadAllText(ApplicationDataPath.ConfigDataPath));
        }
    }

    // Reset sets the page's values to a clean config.ini's through its selectors: the page turns dirty, live audio and
    // the file stay until Apply.
    [Fact]
    public void ResetChangesThePageButSavesNothingUntilApplied()
    {
        using (new World())
        {
            BootToTitle();
            var page = CreateAudioPage();
            // Main goes 5 to 4 and music 2 to 3, and both are applied, so the stored file differs
            // from the clean values before Reset runs.
            Step(Selector(page, "m_MainVolumeSelector"), KeyCode.A);
            Step(Selector(page, "m_BgmVolumeSelector"), KeyCode.D);
            Click(Button(page, "m_ApplyButton"));
            string before = File.ReadAllText(ApplicationDataPath.ConfigDataPath);
            Assert.Contains("MainVolume=4", before);

            // Reset moves the selectors back to the clean 5, 2 and 5, and the configurable matches
            // its selector; live audio stays at 0.4 and the file is byte-for-byte unchanged.
            Click(Button(page, "m_ResetButton"));
            var main = (ConfigurableInt)page.Configurables.GetConfigurable("Audio", "MainVolume");
            Assert.True(page.IsOptionDirty);
            Assert.Equal(Selector(page, "m_MainVolumeSelector").value, main.GetValue());
            Assert.Equal(new[] { 5, 2, 5 }, new[] { "m_MainVolumeSelector", "m_BgmVolumeSelector", "m_SfxVolumeSelector" }.Select(f => Selector(page, f).value));
            Assert.Equal(0.4f, AudioManager.Instance.MasterVolumePercent);
            Assert.Equal(before, File.ReadAllText(ApplicationDataPath.ConfigDataPath));

            // Only Apply pushes the reset values: master becomes 0.5 and the file holds
            // MainVolume=5.
            Click(Button(page, "m_ApplyButton"));
            Assert.Equal(0.5f, AudioManager.Instance.MasterVolumePercent);
            Assert.Contains("MainVolume=5", File.ReadAllText(ApplicationDataPath.ConfigDataPath));
        }
    }

    // Reset on the Game and Video pages sets a clean config.ini's values: the system language, the rules' defaults
    // (Collapse off, player names on) and the largest resolution.
    [Fact]
    public void GameAndVideoResetSetCleanConfigValues()
    {
        using (new World())
        {
            BootToTitle();
            var page = CreateGamePage();
            Click(Button(page, "m_ResetButton"));
            // The field order matches the expected array: language, Collapse 0, MasterSlave 0,
            // player names 1, vibration 1, AI replacement 1, random levels 0.
            var fields = new[] { "m_LangaugeSelector", "m_CollapseRuleSelector", "m_MasterSlaveRuleSelector", "m_ShowPlayerNameInGameSelector",
                "m_EnableJoystickVibration", "m_EnableReplaceAIInGame", "m_EnableRandomlyChooseAllLevelsInRoundMatch" };
            // The language selector's value is compared with the integer value of the
            // system-language enum, so the selector index and the enum value must line up.
            Assert.Equal(new[] { (int)Configuration.GetSystemLanguage(), 0, 0, 1, 1, 1, 0 }, fields.Select(f => Selector(page, f).value));
            Assert.False(((ConfigurableBoolean)page.Configurables.GetConfigurable("Game", "LevelRule-Collapse")).GetValue());
        }
        using (new World())
        {
            BootToTitle();
            var page = CreateVideoPage();
            var resolution = Selector(page, "m_ResolutionSelector");
            // Stepping down once leaves MaxValue minus 1; Reset then returns the selector to
            // MaxValue, the largest resolution.
            Step(resolution, KeyCode.A);
            Assert.Equal(resolution.MaxValue - 1, resolution.value);
            Click(Button(page, "m_ResetButton"));
            Assert.Equal(resolution.MaxValue, resolution.value);
        }
    }

    // Back with unapplied edits opens the save warning instead of leaving; Discard reloads the stored values.
    [Fact]
    public void BackWithUnappliedEditsWarnsAndDiscardRestoresStoredValues()
    {
        using (new World())
        {
            BootToTitle();
            var page = CreateAudioPage();
            // CreatePage creates the warning canvas disabled.
            var warning = Boot.Get<Canvas>(page, "m_WarningCanvas");
            Step(Selector(page, "m_SfxVolumeSelector"), KeyCode.D);

            // With the SFX edit not applied, Escape enables the warning, and the state machine
            // stays on this page instead of leaving it.
            Press(KeyCode.Escape);
            Assert.True(warning.enabled);
            Assert.Same(page, Boot.Get<TitleStateMachine>(page, "m_StateMachine").CurrState);

            // Discard clears the dirty flag and reloads the stored SoundVolume 5 into both the
            // configurable and its selector; after 30 frames the warning is hidden again and the
            // file still holds 5.
            Click(Button(page, "m_DiscardChangesButton"));
            Assert.False(page.IsOptionDirty);
            Assert.Equal(5, ((ConfigurableInt)page.Configurables.GetConfigurable("Audio", "SoundVolume")).GetValue());
            Assert.Equal(5, Selector(page, "m_SfxVolumeSelector").value);
            EngineHost.RunFrames(30);
            Assert.False(warning.enabled);
            Assert.Contains("SoundVolume=5", File.ReadAllText(ApplicationDataPath.ConfigDataPath));
        }
    }

    // A selector steps within its range: clamped at the ends (the end's button disabled), or wrapping when it loops.
    [Theory]
    [InlineData(false, 3, 1, 3, false, true)]
    [InlineData(false, 0, -1, 0, true, false)]
    [InlineData(false, 1, 1, 2, true, true)]
    [InlineData(true, 3, 1, 0, true, true)]
    [InlineData(true, 0, -1, 3, true, true)]
    public void SelectorStepsClampOrWrapAtTheEnds(bool loop, int start, int step, int expected, bool addInteractable, bool subInteractable)
    {
        // Rows of data: without looping, 3+1 stays at 3 with the add button disabled and 0-1 stays
        // at 0 with the subtract button disabled, while 1+1 gives 2. With looping, 3+1 wraps to 0
        // and 0-1 wraps to 3, and both buttons stay enabled.
        using (new World())
        {
            var root = new GameObject("Row");
            // The row is kept inactive until the buttons, max 3 and loop flag are set, so the
            // selector wakes with them already filled.
            root.SetActive(false);
            var selector = Boot.Add<ConfigSelector>("Selector", root.transform);
            var add = Boot.Add<Button>("Add", root.transform);
            var sub = Boot.Add<Button>("Sub", root.transform);
            Boot.Set(selector, "m_AdditionButton", add);
            Boot.Set(selector, "m_SubstractionButton", sub);
            Boot.Set(selector, "m_MaxValue", 3);
            Boot.Set(selector, "m_LoopValue", loop);
            root.SetActive(true);
            var seen = new List<int>();
            // The expected list leaves no room for an entry from the initial Set, so only a change
            // made by the step is recorded, and none when the value stays put.
            selector.onValueChanged.AddListener(seen.Add);
            selector.Set(start, true, false);

            selector.AddValue(step);
            Assert.Equal(expected, selector.value);
            Assert.Equal(addInteractable, add.interactable);
            Assert.Equal(subInteractable, sub.interactable);
            Assert.Equal(expected == start ? new List<int>() : new List<int> { expected }, seen);
        }
    }

    // An on/off toggle keeps its own and the switch's animator in step, with the toggle sound at the camera.
    [Fact]
    public void SettingToggleFlipsBothAnimators()
    {
        using (new World())
        {
            BootToTitle();
            NotificationTests.CreateMainCamera();
            // The sound table holds just the two clips the toggle and hover play, each 441 samples
            // long.
            var sounds = ScriptableObject.CreateInstance<SoundTable>();
            Boot.Set(sounds, "m_BgmGroups", new List<SoundTable.BgmGroup>());
            Boot.Set(sounds, "m_SfxGroups", new List<SoundTable.SoundGroup>
            {
                new SoundTable.SoundGroup { GroupID = "Toggle", Group = new[] { AudioClip.Create("Toggle", 441, 1, 44100, false) } },
                new SoundTable.SoundGroup { GroupID = "VerticalSelect0", Group = new[] { AudioClip.Create("VerticalSelect0", 441, 1, 44100, false) } },
            });
            sounds.UpdateSoundDictionary();
            Boot.Set(AudioManager.Instance, "m_SoundTable", sounds);
            var body = Boot.Add<Animator>("Toggle");
            var toggle = body.gameObject.AddComponent<SettingToggle>();
            var knob = Boot.Add<Animator>("Knob", body.transform);
            Boot.Set(toggle, "ToggleAnimator", knob);
            toggle.InitState = true;

            // With InitState true, Init sets On on both the toggle's own animator and the knob's
            // animator; Toggle then clears both.
            toggle.Init();
            Assert.True(body.GetBool("On") && knob.GetBool("On"));
            toggle.Toggle();
            Assert.False(body.GetBool("On") || knob.GetBool("On"));
            toggle.OnHover(true);
            Assert.True(knob.GetBool("Hover"));
            // The title's music is excluded from the search; sorted by name, the toggle sound
            // comes first, and it is played at pitch 0.5.
            var played = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.clip != null && s.clip.name != "TitleMusic").OrderBy(s => s.clip.name).ToArray();
            Assert.Equal(new[] { "Toggle", "VerticalSelect0" }, played.Select(s => s.clip.name));
            Assert.Equal(0.5f, played[0].pitch);
        }
    }

    private static void BootToTitle()
    {
        Boot.CreatePreLoadScene();
        Assert.True(Boot.RunToTitle());
    }

    /// <summary>
    /// Three integer volumes, each selector ranging from 0 to 10.
    /// </summary>
    private static OptionSubMenuState CreateAudioPage()
    {
        return CreatePage<AudioSubMenuListener>("Audio", holder =>
        {
            AddConfigurable<ConfigurableInt>(holder, "Audio", "MainVolume", 5);
            AddConfigurable<ConfigurableInt>(holder, "Audio", "MusicVolume", 2);
            AddConfigurable<ConfigurableInt>(holder, "Audio", "SoundVolume", 5);
        }, ("m_MainVolumeSelector", 10), ("m_BgmVolumeSelector", 10), ("m_SfxVolumeSelector", 10));
    }

    /// <summary>
    /// The max of 1 given to the resolution selector here is replaced once the page sets up: with a
    /// 1920x1080 display the video test reads 6.
    /// </summary>
    private static OptionSubMenuState CreateVideoPage()
    {
        return CreatePage<VideoSubMenuListener>("Video", holder =>
        {
            AddConfigurable<ConfigurableInt>(holder, "Video", "Resolution", -1);
            AddConfigurable<ConfigurableBoolean>(holder, "Video", "Fullscreen", false);
        }, ("m_ResolutionSelector", 1), ("m_FullscreenSelector", 1));
    }

    /// <summary>
    /// The language selector covers 0 to 3; every rule selector is a 0/1 switch, and each rule
    /// defaults to false.
    /// </summary>
    private static OptionSubMenuState CreateGamePage()
    {
        return CreatePage<GameSubMenuListener>("Game", holder =>
        {
            AddConfigurable<ConfigurableString>(holder, "Game", "Language", "en_US");
            foreach (string rule in s_GameRules)
                AddConfigurable<ConfigurableBoolean>(holder, "Game", rule, false);
        }, ("m_LangaugeSelector", 3), ("m_CollapseRuleSelector", 1), ("m_MasterSlaveRuleSelector", 1), ("m_ShowPlayerNameInGameSelector", 1),
           ("m_EnableJoystickVibration", 1), ("m_EnableReplaceAIInGame", 1), ("m_EnableRandomlyChooseAllLevelsInRoundMatch", 1));
    }

    /// <summary>
    /// Fills the configurable's private section, key and default value by name; Configurables picks
    /// them up through the holder listed in CreatePage.
    /// </summary>
    private static void AddConfigurable<T>(Transform holder, string section, string key, object defaultValue) where T : ConfigurableDataBase
    {
        var configurable = holder.gameObject.AddComponent<T>();
        Boot.Set(configurable, "m_Section", section);
        Boot.Set(configurable, "m_Key", key);
        Boot.Set(configurable, "m_DefaultValue", defaultValue);
    }

    /// <summary>
    /// One option page as the Title scene holds it: the title state machine with the UI input module, the section's
    /// configurables, the page with its listener, selectors and buttons; the page is entered.
    /// </summary>
    private static OptionSubMenuState CreatePage<TListener>(string section, Action<Transform> addConfigurables, params (string field, int max)[] selectors)
        where TListener : MonoBehaviour
    {
        // The input module goes on the main UI event system with named axes and buttons; the state
        // machine keeps a reference to it.
        var module = SceneBehaviour.Instance.MainUIOperationEventSystem.gameObject.AddComponent<RewiredStandaloneInputModule>();
        module.horizontalAxis = "Horizontal";
        module.verticalAxis = "Vertical";
        module.submitButton = "UIConfirm";
        module.cancelButton = "UICancel";

        // The root stays inactive until every field is set, so the components wake with their
        // references already in place.
        var root = new GameObject("Title");
        root.SetActive(false);
        var fsm = root.AddComponent<TitleStateMachine>();
        Boot.Set(fsm, "m_RewiredStandaloneInputModulee", module);
        Boot.Set(fsm, "m_PageRoot", Boot.Add<RectTransform>("PageRoot", root.transform));

        var configurables = Boot.Add<Configurables>("Configurables", root.transform);
        var holder = new GameObject(section + "Configurables").transform;
        holder.SetParent(configurables.transform, false);
        addConfigurables(holder);
        Boot.Set(configurables, "m_ConfigurablesHolders", new List<Transform> { holder });

        var canvas = Boot.Add<Canvas>(section + "Page", root.transform);
        // The page is read back with GetComponent after the listener is added, so the listener
        // type has to put an OptionSubMenuState on the canvas.
        var listener = canvas.gameObject.AddComponent<TListener>();
        var page = canvas.GetComponent<OptionSubMenuState>();
        // Gives the page its own enter and exit events, so neither one is null.
        page.Events = new TitleState.TitleStateEvents { OnEnter = new UnityEngine.Events.UnityEvent(), OnExit = new UnityEngine.Events.UnityEvent() };
        Boot.Set(page, "m_StateMachine", fsm);
        Boot.Set(page, "m_ConfigSection", section);
        Boot.Set(page, "m_Configurables", configurables);
        Boot.Set(page, "m_Canvas", canvas);
        Boot.Set(page, "m_CanvasGroup", canvas.gameObject.AddComponent<CanvasGroup>());
        Boot.Set(page, "m_GraphicRaycaster", canvas.gameObject.AddComponent<GraphicRaycaster>());
        Boot.Set(page, "m_DummySelectable", new GameObject("Dummy"));
        // Each button's GameObject is named after its field without the m_ prefix.
        foreach (string button in new[] { "m_ApplyButton", "m_ResetButton", "m_ReturnButton", "m_CancelExitButton", "m_DiscardChangesButton", "m_SaveChangesButton" })
            Boot.Set(page, button, Boot.Add<Button>(button.Substring(2), canvas.transform));
        var warning = Boot.Add<Canvas>("Warning", canvas.transform);
        warning.enabled = false;
        Boot.Set(page, "m_WarningCanvas", warning);
        Boot.Set(page, "m_WarningRaycaster", warning.gameObject.AddComponent<GraphicRaycaster>());
        Boot.Set(page, "m_WarningPanel", Boot.Add<RectTransform>("Panel", warning.transform));
        Boot.Set(page, "m_WarningDummySelectable", new GameObject("WarningDummy"));
        // Each selector gets its max and is assigned to the listener field of the same name; the
        // first one in the list becomes the page's initial selectable.
        foreach (var (field, max) in selectors)
        {
            var selector = Boot.Add<ConfigSelector>(field.Substring(2), canvas.transform);
            Boot.Set(selector, "m_MaxValue", max);
            Boot.Set(listener, field, selector);
        }
        Boot.Set(page, "m_InitialSelectable", Boot.Get<ConfigSelector>(listener, selectors[0].field).gameObject);

        // Activate, run one frame so the components start, then enter the page through the state
        // machine.
        root.SetActive(true);
        EngineHost.RunFrame();
        fsm.TransitionToState(page);
        return page;
    }

    private static ConfigSelector Selector(OptionSubMenuState page, string field)
    {
        // The selectors live on the listener, not on the page, so this looks for the component
        // that declares the private field by that name.
        var listener = page.GetComponents<MonoBehaviour>().First(b => b.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null);
        return Boot.Get<ConfigSelector>(listener, field);
    }

    private static Button Button(OptionSubMenuState page, string field)
    {
        return Boot.Get<Button>(page, field);
    }

    /// <summary>A key tapped on the keyboard: held for one frame.</summary>
    private static void Press(KeyCode key)
    {
        // One frame runs before the press, and the key is held through exactly one frame before it
        // is released.
        EngineHost.RunFrame();
        ReInput.Host.PressKey(key);
        EngineHost.RunFrame();
        ReInput.Host.ReleaseKey(key);
    }

    /// <summary>The selector is pointed at, then stepped with a direction key.</summary>
    private static void Step(ConfigSelector selector, KeyCode key)
    {
        // Selecting the selector makes the direction key act on it through the input module.
        EventSystem.current.SetSelectedGameObject(selector.gameObject);
        Press(key);
    }

    private static void Click(Selectable target)
    {
        // Return pressed on the selected button triggers that button.
        EventSystem.current.SetSelectedGameObject(target.gameObject);
        Press(KeyCode.Return);
    }
}
