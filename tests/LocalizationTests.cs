/*
 * Checks how the game picks, looks up and shows localized text. Each test runs inside a disposable
 * `World`, and most boot to the title through `BootWithLanguage`, which writes the configuration
 * file with the chosen `[Game] Language` entry before booting. The label test builds localized
 * components under an inactive root, activates it and runs a frame, then switches language and
 * calls `LocalizationManager.Refresh` so the labels update. The start-language theory skips
 * booting: `CreateLocalizationManager` builds a bare manager with a global file, a Title file and
 * one font per language, and calls `Init` on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    // The configured language's global and Title text is shown by the labels; switching language refreshes them.
    [Fact]
    public void ConfiguredLanguageIsShownAndSwitchingLanguageRefreshesLabels()
    {
        // Everything the test creates lives inside this `World` scope, which the `using` block
        // disposes when the test ends, even when an assertion throws.
        using (new World())
        {
            BootWithLanguage("ja_jp");

            var root = new GameObject("TitleUI");
            // The root stays inactive while the labels are wired, so their keys, font level and
            // identity are already set when Unity wakes the components at activation.
            root.SetActive(false);
            var round = Label<UITextLoc>(root, "RoundMatchBtn");
            // With the bold level the label gets the bold font of the current language, for
            // example "ja_jp-bold" here and "zh_tw-bold" after the switch.
            Boot.Set(round.GetComponent<UITextLoc>(), "m_FontLevel", LocalizationManager.FontLevel.bold);
            var custom = Label<UITextLoc>(root, "CustomMatchBtn");
            // A `StoreTextLoc` with the same key is expected to show the same Japanese text as the
            // `UITextLoc` label.
            var store = Label<StoreTextLoc>(root, "RoundMatchBtn");
            var name = Boot.Add<Text>("PlayerName", root.transform);
            // Identity 1 is expected to read "プレイヤー2": the shown player number is the identity
            // plus one.
            Boot.Set(name.gameObject.AddComponent<PlayerNameTextLoader>(), "m_Identity", 1);
            root.SetActive(true);
            // One frame lets the newly active components write their text before the assertions
            // read it.
            EngineHost.RunFrame();

            Assert.Equal("ラウンドマッチ", round.text);
            Assert.Equal("ja_jp-bold", round.font.name);
            // This key is expected in English under both languages, which matches the English
            // fallback the look-up theory checks.
            Assert.Equal("Custom Match", custom.text);
            Assert.Equal("ラウンドマッチ", store.text);
            Assert.Equal("プレイヤー2", name.text);

            LocalizationManager.SetLanguage(LocalizationManager.Language.zh_tw);
            // The labels are only checked after `Refresh`, so the switch reaches them through this
            // call.
            LocalizationManager.Refresh();
            Assert.Equal("回合賽", round.text);
            Assert.Equal("zh_tw-bold", round.font.name);
            Assert.Equal("Custom Match", custom.text);
            // Switching language also writes the language's name into the `Game` section of the
            // configuration.
            Assert.Equal("zh_tw", Configuration.GetString("Game", "Language", ""));
        }
    }

    // The language at start: the stored name (any case), else Steam's UI language (then stored), else English.
    [Theory]
    [InlineData("JA_JP", null, LocalizationManager.Language.ja_jp, "JA_JP")]
    [InlineData("", "schinese", LocalizationManager.Language.zh_cn, "zh_cn")]
    [InlineData("", "german", LocalizationManager.Language.en_US, "")]
    [InlineData("", null, LocalizationManager.Language.en_US, "")]
    [InlineData("klingon", null, LocalizationManager.Language.en_US, "klingon")]
    public void StartLanguageComesFromConfigThenSteam(string stored, string steamLanguage, LocalizationManager.Language expected, string storedAfter)
    {
        using (new World())
        {
            try
            {
                // The configuration is opened before the stored language is written, and `Init`
                // reads that entry.
                Configuration.Open();
                Configuration.SetString("Game", "Language", stored);
                // A null Steam language means no Steam host is started, so the manager has only
                // the stored value or English to go on.
                if (steamLanguage != null) SteamHost.Start("Tester", steamLanguage, 480);

                // A manager built by hand and given `Init` once, with no boot, so only the stored
                // entry and Steam decide the language.
                CreateLocalizationManager().Init();
                Assert.Equal(expected, LocalizationManager.GetLanguage());
                // The "?" default tells a missing entry apart from an empty one. Per the rows, a
                // stored name is left as written ("JA_JP" keeps its case), a Steam-derived
                // language is saved ("schinese" becomes "zh_cn"), and an English fallback leaves
                // "" as it was.
                Assert.Equal(storedAfter, Configuration.GetString("Game", "Language", "?"));
            }
            finally
            {
                // Resetting in `finally` stops a started Steam host, and its UI language, from
                // leaking into the next row when an assertion fails.
                SteamHost.Reset();
            }
        }
    }

    // Look-ups: the current language, else English; "#" arguments fill the "##" slots (extra ones are appended);
    // an unknown key gives the default.
    [Theory]
    [InlineData(LocalizationManager.Language.ja_jp, "RoundMatchBtn", "ラウンドマッチ")]
    [InlineData(LocalizationManager.Language.zh_cn, "RoundMatchBtn", "Round Match")]
    [InlineData(LocalizationManager.Language.en_US, "LocalPlayerDefaultName#7", "PLAYER 7")]
    [InlineData(LocalizationManager.Language.en_US, "aibot-name#2#b", "AI 2b")]
    [InlineData(LocalizationManager.Language.en_US, "RandomLevelName#x", "Randomx")]
    [InlineData(LocalizationManager.Language.en_US, "NoSuchKey", "default")]
    [InlineData(LocalizationManager.Language.en_US, "NoSuchKey#1", "default")]
    public void TextLookUp(LocalizationManager.Language language, string key, string expected)
    {
        using (new World())
        {
            // The enum name, such as "zh_cn", is the value written to the configuration file.
            BootWithLanguage(language.ToString());

            // A "#" splits the key from its arguments. "aibot-name#2#b" fills its slot with "2"
            // and appends "b" to give "AI 2b". "NoSuchKey#1" still gives the default, because the
            // base key is unknown.
            Assert.Equal(expected, LocalizationManager.GetText(key, "default"));
        }
    }

    // Scene text is replaced when another scene's text loads; the global text stays.
    [Fact]
    public void SceneTextFollowsTheLoadedSceneAndGlobalTextStays()
    {
        using (new World())
        {
            BootWithLanguage("en_US");
            int loads = 0;
            Action counter = () => loads++;
            // The static event is counted only for the duration of one scene load.
            LocalizationManager.OnLoadLocalizedTextComplete += counter;
            try
            {
                LocalizationManager.Instance.LoadSceneLocalizationData(SceneLoadingManager.SceneID.PreStart);
            }
            finally
            {
                // Unsubscribing in `finally` keeps the counter off the static event for later
                // tests, even if the load throws.
                LocalizationManager.OnLoadLocalizedTextComplete -= counter;
            }

            // A single scene load is expected to raise the completion event exactly once.
            Assert.Equal(1, loads);
            // After the PreStart text loads, the Title key no longer resolves and the default
            // comes back.
            Assert.Equal("none", LocalizationManager.GetText("RoundMatchBtn", "none"));
            // A key that still resolves after the scene switch shows that the text loaded at boot
            // was kept.
            Assert.Equal("Small", LocalizationManager.GetText("Small-Name", "none"));
        }
    }

    /// <summary>
    /// Writes the configuration file before `CreatePreLoadScene`, so boot reads this language, then
    /// requires the boot to reach the title.
    /// </summary>
    private static void BootWithLanguage(string language)
    {
        File.WriteAllText(ApplicationDataPath.ConfigDataPath, "[Game]\nLanguage=" + language + "\n");
        Boot.CreatePreLoadScene();
        Assert.True(Boot.RunToTitle());
    }

    /// <summary>
    /// Adds a `Text` under the root named after the key, with a `T` component keyed by the same
    /// name. Returns the `Text` so a test can read what `T` wrote.
    /// </summary>
    private static Text Label<T>(GameObject root, string key) where T : MonoBehaviour
    {
        var text = Boot.Add<Text>(key, root.transform);
        Boot.Set(text.gameObject.AddComponent<T>(), "m_Key", key);
        return text;
    }

    /// <summary>The Title scene's LocalizationManager (global file "Global", Title's file "Title", a font per language) on its own.</summary>
    private static LocalizationManager CreateLocalizationManager()
    {
        var manager = Boot.Add<LocalizationManager>("LocalizationManager");
        Boot.Set(manager, "m_GlobalFileList", new List<string> { "Global" });
        var files = Boot.Get<System.Collections.IList>(manager, "m_FileList");
        // `LocalizeTextFile` is a non-public nested type, so the test creates it and fills its
        // `SceneID` and `FileList` fields through reflection.
        Type fileType = typeof(LocalizationManager).GetNestedType("LocalizeTextFile", BindingFlags.NonPublic);
        object file = Activator.CreateInstance(fileType);
        fileType.GetField("SceneID").SetValue(file, SceneLoadingManager.SceneID.Title);
        fileType.GetField("FileList").SetValue(file, new List<string> { "Title" });
        files.Add(file);
        var fonts = new List<LocalizationManager.FontData>();
        // Loops from `en_US` up to the `NumOfLang` end marker and gives each language one font
        // named after it, for example "ja_jp-regular", at scale 1.
        for (var language = LocalizationManager.Language.en_US; language < LocalizationManager.Language.NumOfLang; language++)
            fonts.Add(new LocalizationManager.FontData { language = language, fontList = new List<Font> { new Font(language + "-regular") }, fontScale = 1f });
        Boot.Set(manager, "m_FontDataList", fonts);
        return manager;
    }
}
