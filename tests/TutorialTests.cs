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
            Boot.Set(itemTable, "m_ItemTypeTable", table == "m_ItemDatabase" ? Items() : new List<ItemType>());
            Boot.Set(items, table, itemTable);
        }
        var spawner = root.AddComponent<TutorialItemSpawner>();
        Boot.Set(spawner, "m_ItemManager", items);

        var statuses = Boot.Add<StatusManager>("StatusManager", root.transform);
        GameObject s = statuses.gameObject;
        var dead = s.AddComponent<Dead>();
        dead.IsRefreshable = false;
        dead.durationTime = 1f;
        var fast = s.AddComponent<ChangeSpeed>();
        fast.ChangeToSpeed = 2f;
        statuses.StatusTable = new List<Status> { s.AddComponent<Alive>(), dead, s.AddComponent<ChangeSpeed>(), fast, s.AddComponent<Confused>(), s.AddComponent<Invincible>(), s.AddComponent<Idle>() };
        // Lower is stronger: Idle and Invincible, then Dead, then the timed debuffs, then Alive.
        int[] priority = { 3, 1, 2, 2, 2, 0, 0 };
        for (int i = 0; i < priority.Length; i++)
        {
            statuses.StatusTable[i].Prioirty = priority[i];
            if (i > 1 && i < 6) statuses.StatusTable[i].durationTime = 5f;
        }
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

    /// <summary>The normal items in ItemIdentity order, each with its Instance and eaten effect (Ice and Holy with their bulb).</summary>
    private static List<ItemType> Items()
    {
        var list = new List<ItemType>();
        foreach (System.Type t in new[] { typeof(Wind), typeof(Ice), typeof(Holy), typeof(Dark), typeof(Star) })
        {
            var item = (Item)EngineHost.CreatePrefab(t.Name, t).GetComponent(t);
            item.Instance = EngineHost.CreatePrefab(t.Name + "Instance", typeof(MeshRenderer));
            var effect = EngineHost.CreatePrefab(t.Name + "Eaten", typeof(Effect)).GetComponent<Effect>();
            effect.PlayOnStart = false;
            effect.Particles = new ParticleSystem[0];
            Boot.Set(item, "m_EatenEffectPrefab", effect);
            var bulb = EngineHost.CreatePrefab("Bulb", typeof(ItemBulb), typeof(MeshRenderer), typeof(TrailRenderer));
            Boot.Set(bulb.GetComponent<ItemBulb>(), "m_MeshRenderer", bulb.GetComponent<MeshRenderer>());
            Boot.Set(bulb.GetComponent<ItemBulb>(), "m_TrailRenderer", bulb.GetComponent<TrailRenderer>());
            if (item is Ice ice) ice.m_ItemBulbPrefab = bulb.GetComponent<ItemBulb>();
            if (item is Holy holy) holy.m_ItemBulbPrefab = bulb.GetComponent<ItemBulb>();
            list.Add(new ItemType { Name = t.Name, ItemPrefab = item, Probability = 1f });
        }
        return list;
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

    /// <summary>Whether the hint label on the grid is shown.</summary>
    public static bool HintShown(int x, int y) { return MapManager.GetGrid(new Vector2Int(x, y)).GetComponentInChildren<PlayerHintLabel>(true).Toggled; }

    /// <summary>Waits for the item of the grid's spawn group to appear there, then steps on it and back.</summary>
    public static void Eat(char there, char back, Vector2Int at)
    {
        Assert.True(EngineHost.RunUntil(() => MapManager.GetGrid(at).HasItem, 300), "no item at " + at);
        Walk(there.ToString());
        Assert.False(MapManager.GetGrid(at).HasItem);
        Walk(back.ToString());
    }

    /// <summary>Steps onto the lesson's last hint tile: the lesson is recorded and the title comes back.</summary>
    public static void Finish(string moves, int lesson)
    {
        Walk(moves.Substring(0, moves.Length - 1));
        Assert.Equal(-1, PlayerPersistentData.PlayerProgress.Instance.TutorialLevel);
        Walk(moves.Substring(moves.Length - 1));
        Assert.Equal(lesson, PlayerPersistentData.PlayerProgress.Instance.TutorialLevel);
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().buildIndex == (int)SceneLoadingManager.SceneID.Title, 600), "no return to the title");
        Assert.Equal("", RoundScene.Errors());
    }
}

public class TutorialTests
{
    // The basic lesson played with the keys: the target opens the number bridge, ten tiles owned open the next,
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

    // The grid lesson: the first target opens the spike part, the second the speed-up and master parts; the
    // speed-up tile speeds the player on leaving; taking the master opens the collapse part, collapsing it the
    // teleport part; the teleport carries the player to the last part, whose hint tile ends the lesson. Then the item
    // lesson: each part's bot spawns as the part is entered and its item appears on the part's item tile; each item
    // acts on the right player (Wind: the player fast, with its hint; Star: the bot run over; Ice, Holy and Dark on the
    // patrolling bots) and the last hint tile ends the lesson.
    [Fact]
    public void GridAndItemLessonsOpenEachPartAndReturnToTitle()
    {
        using (new World())
        {
            TutorialScene.Start(1);
            TutorialScene.RunToPlay();
            PlayerController p0 = RoundScene.Player(0);
            Assert.Equal(new Vector2Int(2, 0), p0.Position);
            Assert.True(TutorialScene.HintShown(2, 0));
            Assert.False(TutorialScene.IsOpen(2, 9));
            TutorialScene.Walk("WWWWWWWW");
            Assert.True(TutorialScene.IsOpen(2, 9));
            Assert.False(TutorialScene.IsOpen(1, 20) || TutorialScene.IsOpen(2, 21));
            TutorialScene.Walk("WWWWWWWWWWWW");
            Assert.True(TutorialScene.HintShown(1, 10));
            Assert.True(TutorialScene.IsOpen(1, 20) && TutorialScene.IsOpen(2, 21));
            TutorialScene.Walk("AA");
            Assert.True(TutorialScene.HintShown(0, 20));
            TutorialScene.Walk("D");
            Assert.True(p0.GridAttributeSpeedMultiplier > 1f);
            TutorialScene.Walk("DWW");
            Assert.False(TutorialScene.IsOpen(2, 23));
            Assert.True(EngineHost.RunUntil(() => MapManager.GetGrid(new Vector2Int(2, 22)).Owner == 0, 600), "master not taken");
            Assert.True(TutorialScene.IsOpen(2, 23));
            TutorialScene.Walk("WWWSW");
            Assert.False(TutorialScene.IsOpen(2, 24));
            Assert.True(TutorialScene.IsOpen(2, 26));
            TutorialScene.Walk("WW");
            Assert.Equal(new Vector2Int(0, 27), p0.Position);
            Assert.True(TutorialScene.HintShown(0, 27));
            TutorialScene.Finish("WWW", 1);
        }
        using (new World())
        {
            TutorialScene.Start(2, 2, 3, 4, 5);
            TutorialScene.RunToPlay();
            PlayerController p0 = RoundScene.Player(0);
            Assert.Equal(new Vector2Int(1, 0), p0.Position);
            TutorialScene.Walk("WW");
            TutorialScene.Eat('A', 'D', new Vector2Int(0, 2));
            Assert.Equal(3, p0.GetCurrentStatusID());
            PlayerHintLabel label = TutorialUIManager.GetPlayerPointer(0).GetComponentInChildren<PlayerHintLabel>(true);
            Assert.True(label.Toggled);

            Assert.Equal(new Vector2Int(-1, -1), RoundScene.Player(1).Position);
            TutorialScene.Walk("WW");
            Assert.Equal(new Vector2Int(2, 5), RoundScene.Player(1).Position);
            TutorialScene.Eat('A', 'D', new Vector2Int(0, 4));
            Assert.Equal(5, p0.GetCurrentStatusID());
            TutorialScene.Walk("WD");
            Assert.True(RoundScene.Player(1).IsDead());
            TutorialScene.Walk("A");

            int[] starts = { 6, 13, 23 };
            int[] statuses = { 2, 4, 1 }, lanes = { 6, 9, 6 };
            for (int i = 0; i < 3; i++)
            {
                PlayerController bot = RoundScene.Player(i + 2);
                TutorialScene.Walk(new string('W', starts[i] - p0.Position.y));
                Assert.True(new Vector2Int(2, starts[i]) == bot.Position, "bot " + bot.Position + " as the player enters at " + p0.Position);
                Assert.True(TutorialScene.HintShown(1, starts[i]));
                // The bot walks its whole patrol route along its lane.
                Assert.True(EngineHost.RunUntil(() => bot.Position == new Vector2Int(2, starts[i] + lanes[i]), 600), "bot off its route at " + bot.Position);
                TutorialScene.Eat('A', 'D', new Vector2Int(0, starts[i]));
                Assert.Equal(statuses[i], bot.GetCurrentStatusID());
            }
            TutorialScene.Finish(new string('W', 30 - p0.Position.y), 2);
        }
    }
}
