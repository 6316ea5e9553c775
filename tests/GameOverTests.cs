using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The InGame scene's result screens as the scene holds them: the GameOverStateMachine on the GameManager object and
/// the GameOverUIManager with its panels, texts and prefabs (score bar, columns, icons, race markers, preview camera,
/// stat card, showdown card), all sharing the scene's MatchStatsHandler.
/// </summary>
internal static class GameOverScene
{
    public static GameOverStateMachine Machine;
    public static GameOverUIManager UI;
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private static T Child<T>(Transform parent, string name) where T : Component { return Boot.Add<T>(name, parent); }

    private static T Prefab<T>(string name) where T : Component
    {
        return EngineHost.CreatePrefab(name, typeof(RectTransform)).AddComponent<T>();
    }

    /// <summary>A UI prefab whose children carry the given components (one child each).</summary>
    private static RectTransform Prefab(string name, params System.Type[] children)
    {
        var root = EngineHost.CreatePrefab(name, typeof(RectTransform)).GetComponent<RectTransform>();
        foreach (System.Type t in children) new GameObject(t.Name, typeof(RectTransform), t).transform.SetParent(root, false);
        return root;
    }

    /// <summary>Adds the result screens to the GameManager object (before it wakes); the players also get their stats holder.</summary>
    public static void Add(GameObject root)
    {
        var stats = Boot.Get<MatchStatsHandler>(root.GetComponent<GameUpdaterEventListenerForMatchMgr>(), "m_MatchStatsHandler");
        // The skin asset's main renderer is set in its prefab.
        foreach (var skin in GameCollectables.Skins) skin.SkinObject.MainMeshRenderer = skin.SkinObject.GetComponent<MeshRenderer>();
        var players = root.GetComponent<PlayerManager>();
        foreach (string prefab in new[] { "PlayerPrefab", "AIPrefab" })
        {
            GameObject player = Boot.Get<GameObject>(players, prefab);
            Boot.Set(player.AddComponent<InGamePlayerStatsHolder>(), "m_PlayerController", player.GetComponent<PlayerController>());
        }

        // The scene's camera (its audio listener is left out: the sound table holds no clips here).
        Boot.Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
        UI = Child<GameOverUIManager>(root.transform, "GameOverUI");
        Transform t = UI.transform;
        foreach (FieldInfo f in typeof(GameOverUIManager).GetFields(Any))
        {
            if (f.Name.EndsWith("Prefab")) continue;
            if (f.FieldType == typeof(RectTransform)) f.SetValue(UI, Child<RectTransform>(t, f.Name));
            else if (f.FieldType == typeof(Text)) f.SetValue(UI, Child<Text>(t, f.Name));
            else if (f.FieldType == typeof(Canvas)) f.SetValue(UI, Child<Canvas>(t, f.Name));
            else if (f.FieldType == typeof(CanvasGroup)) f.SetValue(UI, Child<CanvasGroup>(t, f.Name));
            else if (f.FieldType == typeof(EventSystem)) f.SetValue(UI, Child<EventSystem>(t, f.Name));
            else if (f.FieldType == typeof(GameObject)) f.SetValue(UI, Child<RectTransform>(t, f.Name).gameObject);
        }
        var winnerCamera = new GameObject("WinnerCamera", typeof(Camera));
        winnerCamera.transform.SetParent(t, false);
        winnerCamera.SetActive(false);
        Boot.Set(UI, "m_RoundMatchWinnerCamera", winnerCamera.AddComponent<CameraAdapter>());
        Boot.Set(UI, "m_MatchStatsHandler", stats);

        var bar = Prefab("ScoreBar", typeof(Image), typeof(Text));
        var barUI = bar.gameObject.AddComponent<StaticsBarUI>();
        Boot.Set(barUI, "m_Target", bar.GetComponentInChildren<Image>(true).rectTransform);
        Boot.Set(barUI, "m_Top", Child<RectTransform>(bar, "Top"));
        Boot.Set(barUI, "m_ValueLabel", bar.GetComponentInChildren<Text>(true).rectTransform);
        Boot.Set(UI, "m_ScoreBarPrefab", barUI);
        var column = Prefab("Column", typeof(Text));
        column.gameObject.AddComponent<Image>();
        Boot.Set(UI, "m_PlayerColumnPrefab", column);
        Boot.Set(UI, "m_WinnerIconPrefab", Prefab<Image>("Crown").rectTransform);
        Boot.Set(UI, "m_LoserIconPrefab", Prefab<Image>("Poop").rectTransform);
        Boot.Set(UI, "m_RaceCheckPointPrefab", Prefab("CheckPoint"));
        Boot.Set(UI, "m_RaceStripPrefab", Prefab("Strip"));
        Boot.Set(UI, "m_RacePointerPrefab", Prefab("Pointer", typeof(Image), typeof(Text)));
        // The "+N" label is hidden before its text is looked up, so the Text sits on the prefab's root.
        Boot.Set(UI, "m_RaceAddTextPrefab", Prefab<Text>("AddText").rectTransform);

        GameObject camera = EngineHost.CreatePrefab("StatCamera", typeof(Camera), typeof(PreviewCamera));
        Boot.Set(camera.GetComponent<PreviewCamera>(), "m_PreviewRoot", Child<Transform>(camera.transform, "PreviewRoot"));
        Boot.Set(UI, "m_RoundMatchStatCameraPrefab", camera.GetComponent<Camera>());

        var card = Prefab<StatCard>("StatCard");
        foreach (FieldInfo f in typeof(StatCard).GetFields(Any))
        {
            if (f.FieldType == typeof(Text) || f.FieldType == typeof(Image) || f.FieldType == typeof(RawImage) || f.FieldType == typeof(RectTransform))
                f.SetValue(card, new GameObject(f.Name, typeof(RectTransform), f.FieldType == typeof(RectTransform) ? typeof(Image) : f.FieldType).GetComponent(f.FieldType));
            if (f.GetValue(card) is Component c) c.transform.SetParent(card.transform, false);
        }
        Boot.Set(card, "m_Medals", Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList());
        Boot.Set(UI, "m_StatCardPrefab", card);
        var candidate = Prefab<ShowdownCandidateUI>("Candidate");
        candidate.PlayerImage = Child<RawImage>(candidate.transform, "Image");
        candidate.PlayerName = Child<Text>(candidate.transform, "Name");
        Boot.Set(UI, "m_ShowdownCandidatePrefab", candidate);

        Machine = root.AddComponent<GameOverStateMachine>();
        Boot.Set(Machine, "m_MatchStatsHandler", stats);
        Boot.Set(Machine, "m_GameManager", root.GetComponent<GameManager>());
        Boot.Set(Machine, "m_GameOverUIManager", UI);
    }

    public static MatchStatsHandler Stats { get { return Machine.MatchStatsHandler; } }

    /// <summary>The state the result queue is on (null before it runs).</summary>
    public static GameOverState State { get { return Boot.Get<GameOverState>(Machine, "m_CurrState"); } }

    /// <summary>Runs frames until the queue reaches a state of type T; records the types it passed.</summary>
    public static bool RunTo<T>(List<string> passed, int max = 3000) where T : GameOverState
    {
        return EngineHost.RunUntil(() =>
        {
            string name = State?.GetType().Name;
            if (name != null && (passed.Count == 0 || passed.Last() != name)) passed.Add(name);
            return State is T;
        }, max);
    }

    /// <summary>The players ordered by their column on a one-row level.</summary>
    public static PlayerController[] ByPosition()
    {
        return MapManager.GetPlayers().OrderBy(p => p.Position.x).ToArray();
    }

    public static Level Row(int timeId, params string[] names)
    {
        var grid = new string[names.Length, 1];
        for (int i = 0; i < names.Length; i++) grid[i, 0] = names[i];
        return RoundScene.MakeLevel(grid, timeId);
    }
}

public class GameOverTests
{
    private static readonly Vector2Int Right = new Vector2Int(1, 0);

    // A custom-match round ends; the score panel shows a bar per player (grid counts, crown for the top, poop for
    // the other), the kill and death columns and a preview camera per player, then the queue rests on FinishedState.
    [Fact]
    public void RoundEndShowsScorePanelWithEachPlayersGridsAndRanking()
    {
        using (new World())
        {
            RoundScene.Boot();
            GameManager game = RoundScene.Start(GameOverScene.Row(3, "spawn", "basic", "basic", "basic", "spawn"), build: GameOverScene.Add);
            RoundScene.RunToPlay();
            PlayerController[] p = GameOverScene.ByPosition();
            RoundScene.Step(p[0].Identity, Right);
            RoundScene.Step(p[0].Identity, Right);

            var passed = new List<string>();
            Assert.True(GameOverScene.RunTo<FinishedState>(passed), RoundScene.Errors());
            Assert.Equal(new[] { "ScorePanelState", "FinishedState" }, passed);
            Assert.Equal(InGameState.ShowStatistics, game.GameState);
            OneGameStats stats = GameOverScene.Stats.CurrGameStats;
            Assert.Equal(p.Select(x => x.Identity).OrderBy(x => x), stats.PlayerStats.Select(s => s.PlayerIdentity).OrderBy(x => x));
            PlayerGameStats first = stats.PlayerStats.Single(s => s.PlayerIdentity == p[0].Identity);
            PlayerGameStats second = stats.PlayerStats.Single(s => s.PlayerIdentity == p[1].Identity);
            Assert.Equal((3, 1), (first.GridCount, first.GameRanking));
            Assert.Equal((1, 2), (second.GridCount, second.GameRanking));
            Assert.Equal(3, stats.HighestScore);

            GameOverUIManager ui = GameOverScene.UI;
            Assert.True(ui.GameOverUIGroup.gameObject.activeSelf);
            Assert.True(ui.GameOverMenu.activeSelf);
            Assert.Equal(2, ui.PlayerScoreBars.Count);
            for (int i = 0; i < 2; i++)
            {
                StaticsBarUI bar = ui.PlayerScoreBars[i];
                PlayerGameStats s = stats.PlayerStats[i];
                Assert.Equal(s.GridCount.ToString(), bar.LabelText);
                Assert.Equal(s.PlayerColor, bar.BarColor);
                Assert.Equal(7f * s.GridCount / 3, bar.MaxScale, 4);
                Assert.StartsWith(s == first ? "Crown" : "Poop", bar.Icon.name);
            }
            Assert.Equal(2, ui.KillPanel.childCount);
            Assert.Equal(2, ui.DeathPanel.childCount);
            Assert.Equal(2, ui.PlayerPreviewCameras.Count);
            Assert.All(ui.PlayerPreviewCameras, c => Assert.Same(c.PreviewTexture, c.GetComponent<Camera>().targetTexture));
            Assert.Equal(1, ui.PlayerPreviewCameras[1].PreviewRoot.childCount);
            // The custom match waits on FinishedState for the menu's choice.
            EngineHost.RunFrames(50);
            Assert.IsType<FinishedState>(GameOverScene.State);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // OneGameStats and MatchStatsHandler: kills, deaths, eaten items and coins are counted for the player they happened to,
    // and added to that player's match totals with the points of its ranking; the kill column lists the killer first.
    [Fact]
    public void KillsDeathsItemsAndCoinsAreCountedPerPlayer()
    {
        using (new World())
        {
            RoundScene.Boot();
            GameManager game = RoundScene.Start(GameOverScene.Row(6, "spawn", "basic", "basic", "spawn", "empty"), build: GameOverScene.Add);
            RoundScene.RunToPlay();
            PlayerController[] p = GameOverScene.ByPosition();
            int a = p[0].Identity, b = p[1].Identity;
            var coin = new GameObject("Coin").AddComponent<Coin>();
            coin.Instance = EngineHost.CreatePrefab("CoinInstance");
            coin.Init(game.GetComponent<ItemManager>());
            coin.Execute(b);
            coin.Execute(b);

            RoundScene.Step(a, Right);
            RoundScene.Step(a, Right);
            RoundScene.Step(a, Right);
            Assert.True(p[1].IsDead());
            Assert.True(GameOverScene.RunTo<FinishedState>(new List<string>()), RoundScene.Errors());

            var stats = GameOverScene.Stats.CurrGameStats.PlayerStats;
            PlayerGameStats killer = stats.Single(s => s.PlayerIdentity == a), victim = stats.Single(s => s.PlayerIdentity == b);
            Assert.Equal((1, 0, 0, 0), (killer.KillCount, killer.DeathCount, killer.ItemEatenCount, killer.CoinCount));
            Assert.Equal((0, 1, 2, 10), (victim.KillCount, victim.DeathCount, victim.ItemEatenCount, victim.CoinCount));
            Assert.Equal(p[0].GridCount, killer.GridCount);
            Assert.Equal(1, killer.GameRanking);

            PlayerMatchStats total = GameOverScene.Stats.GetPlayerMatchStatWithId(b);
            Assert.Equal((1, 2, 10, victim.GridCount), (total.TotalDeathCount, total.TotalItemEatenCount, total.TotalCoinCount, total.TotalGridCount));
            Assert.Equal(2, total.TotalRoundMatchPoint);
            Assert.Equal(3, GameOverScene.Stats.GetPlayerMatchStatWithId(a).TotalRoundMatchPoint);
            Assert.Equal((1, 2), (GameOverScene.Stats.GetPlayerMatchStatWithId(a).MatchRanking, total.MatchRanking));
            Assert.Equal("1", GameOverScene.UI.KillPanel.GetChild(0).GetComponentInChildren<Text>().text);
            Assert.Equal(p[0].PlayerColor, GameOverScene.UI.KillPanel.GetChild(0).GetComponent<Image>().color);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // PlayerManager ranking and the score panel: equal grid counts share ranking 1 (so both take RewardPoint[0]) and both
    // bars get the crown; the third player's rank skips the shared place.
    [Fact]
    public void EqualGridCountsShareRankAndCrown()
    {
        using (new World())
        {
            RoundScene.Boot();
            RoundScene.Start(GameOverScene.Row(2, "spawn", "basic", "spawn", "basic", "spawn"), humans: 3, build: GameOverScene.Add);
            RoundScene.RunToPlay();
            PlayerController[] p = GameOverScene.ByPosition();
            RoundScene.Step(p[0].Identity, Right);
            RoundScene.Step(p[2].Identity, -Right);
            Assert.True(GameOverScene.RunTo<FinishedState>(new List<string>()), RoundScene.Errors());

            var stats = GameOverScene.Stats.CurrGameStats.PlayerStats;
            int[] ranks = p.Select(x => stats.Single(s => s.PlayerIdentity == x.Identity).GameRanking).ToArray();
            Assert.Equal(new[] { 1, 3, 1 }, ranks);
            Assert.Equal(new[] { 3, 1, 3 }, p.Select(x => GameOverScene.Stats.GetPlayerMatchStatWithId(x.Identity).TotalRoundMatchPoint));
            Assert.Equal(new[] { 1, 3, 1 }, p.Select(x => GameOverScene.Stats.GetPlayerMatchStatWithId(x.Identity).MatchRanking));
            for (int i = 0; i < 3; i++)
                Assert.StartsWith(stats[i].GameRanking == 1 ? "Crown" : "Poop", GameOverScene.UI.PlayerScoreBars[i].Icon.name);
            Assert.Equal("", RoundScene.Errors());
        }
    }
}
