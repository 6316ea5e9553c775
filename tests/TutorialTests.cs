using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Tutorial scene as the game holds it: the lesson chosen through PlayLocalMatchHelper and the match started as the
/// tutorial menu does, then the TutorialManager object with its managers, the camera and the tutorial UI.
/// </summary>
internal static class TutorialScene
{
    public static TutorialManager Manager;

    /// <summary>Boots to the title, sets up the lesson's match and builds the scene; bots are the AI settings (spawn group, area).</summary>
    public static TutorialManager Start(int lesson, params int[] botGroups)
    {
        RoundScene.Boot();
        var stats = ScriptableObject.CreateInstance<MatchStatsHandler>();
        Boot.Set(stats, "m_RewardPoint", new List<int> { 3, 2, 1, 0 });
        stats.HandleOnMatchManagerRegistered(MatchManager.Instance);
        Boot.Add<PlayLocalMatchHelper>("PlayLocalMatchHelper").PlayTutorialMatch(lesson);
        MatchManager.Instance.StartMatch();

        var root = new GameObject("TutorialManager");
        root.SetActive(false);
        var tutorial = root.AddComponent<TutorialManager>();
        var map = root.AddComponent<MapManager>();
        var players = root.AddComponent<PlayerManager>();
        var ai = root.AddComponent<AIManager>();
        ai.SetupAISettings(botGroups.Select(g => new AIManager.AISetting { InitSpawnGroup = g, ExistedGroup = g }).ToList());
        var intro = root.AddComponent<GridIntro>();
        var items = root.AddComponent<ItemManager>();
        root.AddComponent<ShakeCamera>();
        foreach (string table in new[] { "m_ItemDatabase", "m_CoinDatabase", "m_UnlockableDatabase" })
        {
            var itemTable = ScriptableObject.CreateInstance<ItemTable>();
            Boot.Set(itemTable, "m_ItemTypeTable", new List<ItemType>());
            Boot.Set(items, table, itemTable);
        }
        var spawner = root.AddComponent<TutorialItemSpawner>();
        Boot.Set(spawner, "m_ItemManager", items);

        var statuses = Boot.Add<StatusManager>("StatusManager", root.transform);
        GameObject s = statuses.gameObject;
        var dead = s.AddComponent<Dead>();
        dead.IsRefreshable = false;
        dead.durationTime = 1f;
        statuses.StatusTable = new List<Status> { s.AddComponent<Alive>(), dead, s.AddComponent<ChangeSpeed>(), s.AddComponent<ChangeSpeed>(), s.AddComponent<Confused>(), s.AddComponent<Invincible>(), s.AddComponent<Idle>() };
        Boot.Set(players, "PlayerPrefab", EngineHost.CreatePrefab("Player", typeof(PlayerController), typeof(HumanInputDriver), typeof(InGamePlayerStatsHolder)));
        Boot.Set(players, "AIPrefab", EngineHost.CreatePrefab("AIPlayer", typeof(PlayerController), typeof(AIInputDriver), typeof(InGamePlayerStatsHolder)));
        foreach (string prefab in new[] { "PlayerPrefab", "AIPrefab" })
        {
            GameObject p = Boot.Get<GameObject>(players, prefab);
            Boot.Set(p.GetComponent<InGamePlayerStatsHolder>(), "m_PlayerController", p.GetComponent<PlayerController>());
        }
        Boot.Set(players, "m_StatusManager", statuses);
        players.OnPlayerInit = new PlayerManager.PlayerControllerUnityEvent();
        players.OnPlayerInitSpawn = new PlayerManager.PlayerControllerUnityEvent();
        Boot.Set(map, "itemManager", items);
        Boot.Set(map, "playerManager", players);

        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        var adapter = camera.AddComponent<CameraAdapter>();

        GameObject label = EngineHost.CreatePrefab("TargetPositionLabel");
        var cube = Boot.Add<MeshRenderer>("Cube", label.transform);
        var quad = Boot.Add<MeshRenderer>("Quad", label.transform);
        var target = label.AddComponent<TargetPositionLabel>();
        Boot.Set(target, "child", cube.transform);
        Boot.Set(target, "quad", quad.transform);

        Boot.Set(tutorial, "mapManager", map);
        Boot.Set(tutorial, "playerManager", players);
        Boot.Set(tutorial, "aiManager", ai);
        Boot.Set(tutorial, "cameraAdapter", adapter);
        Boot.Set(tutorial, "gridIntro", intro);
        Boot.Set(tutorial, "tutorialItemSpawner", spawner);
        Boot.Set(tutorial, "m_TargetLabelPrefab", label.transform);

        var uiObject = new GameObject("TutorialUIManager");
        uiObject.SetActive(false);
        var ui = uiObject.AddComponent<TutorialUIManager>();
        Boot.Set(ui, "m_PlayerManager", players);
        Boot.Set(ui, "tutorialManager", tutorial);
        Boot.Set(ui, "m_PlayerPointerPrefab", PointerPrefab());
        Boot.Set(ui, "m_PlayerHintLabelPrefab", HintLabelPrefab("PlayerHintLabel"));
        Boot.Set(ui, "m_GridHintLabelPrefab", HintLabelPrefab("GridHintLabel"));

        root.SetActive(true);
        uiObject.SetActive(true);
        Manager = tutorial;
        return tutorial;
    }

    private static GameObject HintLabelPrefab(string name)
    {
        GameObject prefab = EngineHost.CreatePrefab(name);
        var stick = Boot.Add<RectTransform>("Stick", prefab.transform);
        stick.sizeDelta = new Vector2(10, 40);
        var flagMask = Boot.Add<RectTransform>("FlagMask", prefab.transform);
        flagMask.sizeDelta = new Vector2(300, 40);
        var flag = Boot.Add<RectTransform>("Flag", flagMask.transform);
        var text = Boot.Add<Text>("Text", flag.transform);
        var hint = prefab.AddComponent<PlayerHintLabel>();
        Boot.Set(hint, "m_Text", text);
        Boot.Set(hint, "m_StickMask", stick);
        Boot.Set(hint, "m_FlagMask", flagMask);
        Boot.Set(hint, "m_Flag", flag);
        return prefab;
    }

    private static GameObject PointerPrefab()
    {
        GameObject prefab = EngineHost.CreatePrefab("PlayerPointer");
        var parts = new Dictionary<string, Component>();
        parts["PointerInstance"] = Boot.Add<RectTransform>("Pointer", prefab.transform);
        parts["m_InsideTextParent"] = Boot.Add<RectTransform>("Inside", prefab.transform);
        parts["m_PointerText"] = Boot.Add<TextMesh>("Count", prefab.transform);
        parts["m_NameText"] = Boot.Add<TextMesh>("Name", prefab.transform);
        parts["m_LeadingIconAnchor"] = Boot.Add<RectTransform>("LeadingAnchor", prefab.transform);
        foreach (string image in new[] { "m_NamePanelImage", "m_PointerRingImage", "m_PointerStatusImage", "m_PointerStatusBackImage", "m_LeadingIconImage" })
            parts[image] = Boot.Add<Image>(image, prefab.transform);
        parts["m_CanvasGroup"] = Boot.Add<CanvasGroup>("Group", prefab.transform);
        parts["m_LeadingIconCanvasGroup"] = Boot.Add<CanvasGroup>("LeadingGroup", prefab.transform);
        var pointer = prefab.AddComponent<PlayerPointer>();
        foreach (var part in parts)
            Boot.Set(pointer, part.Key, part.Key == "PointerInstance" ? (object)part.Value.gameObject : part.Value);
        Boot.Set(pointer, "m_Emojis", new List<Emoji>());
        return prefab;
    }

    public static void RunToPlay()
    {
        Assert.True(EngineHost.RunUntil(() => Manager.GameState == InGameState.Play, 1500), "tutorial did not reach Play");
    }

    /// <summary>Steps player 0 through the given directions ('W' +y, 'S' -y, 'D' +x, 'A' -x).</summary>
    public static void Walk(string moves)
    {
        foreach (char c in moves)
            RoundScene.Step(0, c == 'W' ? new Vector2Int(0, 1) : c == 'S' ? new Vector2Int(0, -1) : c == 'D' ? new Vector2Int(1, 0) : new Vector2Int(-1, 0));
    }

    public static bool IsOpen(int x, int y) { return MapManager.GetGrid(new Vector2Int(x, y)).IsEnterable; }
}

public class TutorialTests
{
    // J21: the basic lesson played with the keys: the target opens the number bridge, ten tiles owned open the next,
    // the bot spawned in the kill part dies and opens the way on, and the last hint tile records the lesson and
    // returns to the title.
    [Fact]
    public void BasicLessonOpensEachPartAndReturnsToTitle()
    {
        using (new World())
        {
            TutorialScene.Start(0, 3);
            TutorialScene.RunToPlay();
            PlayerController p0 = RoundScene.Player(0);
            Assert.Equal(new Vector2Int(2, 4), p0.Position);
            Assert.False(TutorialScene.IsOpen(2, 7));
            TutorialScene.Walk("WW");
            Assert.True(TutorialScene.IsOpen(2, 7));
            TutorialScene.Walk("WWAAWDD");
            Assert.Equal(10, p0.GridCount);
            Assert.True(TutorialScene.IsOpen(2, 11));

            // Holding the key on through the kill part: the bot spawns ahead as the part is entered and is run over
            // before it moves.
            TutorialScene.Walk("WW");
            Assert.Equal(-1, MapManager.GetGrid(new Vector2Int(2, 13)).PlayerOccupier);
            PlayerController bot = RoundScene.Player(1);
            Rewired.ReInput.Host.PressKey(RoundScene.Key(0, new Vector2Int(0, 1)));
            EngineHost.RunUntil(() => p0.Position == new Vector2Int(2, 13) || p0.IsDead(), 60);
            Rewired.ReInput.Host.ReleaseKey(RoundScene.Key(0, new Vector2Int(0, 1)));
            EngineHost.RunUntil(() => !p0.IsMoving, 30);
            Assert.Equal(new Vector2Int(2, 13), p0.Position);
            Assert.True(bot.IsDead());
            Assert.True(TutorialScene.IsOpen(2, 14));

            TutorialScene.Walk("WW");
            Assert.Equal(-1, PlayerPersistentData.PlayerProgress.Instance.TutorialLevel);
            TutorialScene.Walk("W");
            Assert.Equal(0, PlayerPersistentData.PlayerProgress.Instance.TutorialLevel);
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().buildIndex == (int)SceneLoadingManager.SceneID.Title, 600), "no return to the title");
            Assert.Equal("", RoundScene.Errors());
        }
    }
}
