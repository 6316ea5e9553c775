using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The InGame scene as the game holds it, built after booting to the title: a local custom match with two human
/// players, and the GameManager object with its managers.
/// </summary>
internal static class RoundScene
{
    public static GameManager Manager;
    public static readonly List<InGameState> States = new List<InGameState>();

    /// <summary>A built-in level file read as the level list reads it.</summary>
    public static Level LoadLevel(string folder, string file)
    {
        return Level.Factory.GetLevelSynchronously(Application.streamingAssetsPath + folder, file);
    }

    /// <summary>Boots to the title.</summary>
    public static void Boot()
    {
        global::Boot.CreatePreLoadScene();
        Assert.True(global::Boot.RunToTitle());
    }

    /// <summary>A level made of the given type names (row x of the array is grid column x), countdown of TimeId + 1 s.</summary>
    public static Level MakeLevel(string[,] names, int timeId = 10)
    {
        int sx = names.GetLength(0), sy = names.GetLength(1);
        var grids = new GridData[sx * sy];
        for (int x = 0; x < sx; x++)
            for (int y = 0; y < sy; y++)
                grids[x * sy + y] = GridData.GetGridData(names[x, y]);
        var settings = new LevelSettings(true) { Objective = LevelSettings.GameObjective.Countdown, TimeId = timeId, Environment = 0 };
        Level level = Level.Factory.CreateLevel("Test", grids, new Vector2Int(sx, sy), settings);
        // CreateLevel marks the level initialized, so the parsing the loader would do runs here.
        MapParser.ParseLevelAdvancedData(ref level);
        return level;
    }

    /// <summary>Sets up a local custom match of human players 0..humans-1 on the level and builds the InGame scene;
    /// build adds the test's own parts to the GameManager object before it wakes.</summary>
    public static GameManager Start(Level level, int humans = 2, System.Action<GameObject> build = null)
    {
        global::Boot.Add<PlayLocalMatchHelper>("PlayLocalMatchHelper").PlayLocalCustomMatch();
        for (int i = 0; i < humans; i++)
        {
            Assert.Equal(i, MatchManager.Instance.JoinPlayer(i, false));
            MatchManager.Instance.GetPlayerMatchSettings(i).IsInGame = true;
        }
        MatchManager.Instance.StartMatch();
        MatchManager.Instance.CurrentLevel = level;
        return Build(build);
    }

    /// <summary>The InGame scene's GameManager object with its managers, for the match and level set up.</summary>
    public static GameManager Build(System.Action<GameObject> build = null)
    {
        var root = new GameObject("GameManager");
        root.SetActive(false);
        var game = root.AddComponent<GameManager>();
        var map = root.AddComponent<MapManager>();
        var players = root.AddComponent<PlayerManager>();
        root.AddComponent<AIManager>();
        var intro = root.AddComponent<GridIntro>();
        var modes = root.AddComponent<ModeManager>();
        var items = root.AddComponent<ItemManager>();
        root.AddComponent<ShakeCamera>();
        foreach (string table in new[] { "m_ItemDatabase", "m_CoinDatabase", "m_UnlockableDatabase" })
        {
            var itemTable = ScriptableObject.CreateInstance<ItemTable>();
            global::Boot.Set(itemTable, "m_ItemTypeTable", new List<ItemType>());
            global::Boot.Set(items, table, itemTable);
        }

        var statuses = global::Boot.Add<StatusManager>("StatusManager", root.transform);
        GameObject s = statuses.gameObject;
        var dead = s.AddComponent<Dead>();
        dead.IsRefreshable = false;
        dead.Prioirty = 0;
        dead.durationTime = 1f;
        var slow = s.AddComponent<ChangeSpeed>();
        var fast = s.AddComponent<ChangeSpeed>();
        fast.ChangeToSpeed = 1.5f;
        statuses.StatusTable = new List<Status> { s.AddComponent<Alive>(), dead, slow, fast, s.AddComponent<Confused>(), s.AddComponent<Invincible>(), s.AddComponent<Idle>() };

        global::Boot.Set(players, "PlayerPrefab", EngineHost.CreatePrefab("Player", typeof(PlayerController), typeof(HumanInputDriver)));
        global::Boot.Set(players, "AIPrefab", EngineHost.CreatePrefab("AIPlayer", typeof(PlayerController), typeof(AIInputDriver)));
        global::Boot.Set(players, "m_StatusManager", statuses);
        players.OnPlayerInit = new PlayerManager.PlayerControllerUnityEvent();
        players.OnPlayerInitSpawn = new PlayerManager.PlayerControllerUnityEvent();
        global::Boot.Set(map, "itemManager", items);
        global::Boot.Set(map, "playerManager", players);
        global::Boot.Set(game, "m_MapManager", map);
        global::Boot.Set(game, "m_PlayerManager", players);
        global::Boot.Set(game, "m_AIManager", root.GetComponent<AIManager>());
        global::Boot.Set(game, "m_GridIntro", intro);
        global::Boot.Set(game, "m_ModeManager", modes);
        var listener = root.AddComponent<GameUpdaterEventListenerForMatchMgr>();
        global::Boot.Set(listener, "m_MatchStatsHandler", global::Boot.MatchStatsHandler);
        global::Boot.Set(listener, "m_GameUpdater", game);
        global::Boot.Set(listener, "m_PlayerManager", players);

        States.Clear();
        game.OnNotificationEnter += () => States.Add(InGameState.Notification);
        game.OnIntroEnter += () => States.Add(InGameState.Intro);
        game.OnCountdownEnter += () => States.Add(InGameState.CountDown);
        game.OnPlayEnter += () => States.Add(InGameState.Play);
        game.OnGameOverEnter += () => States.Add(InGameState.GameOver);
        game.OnShowStatisticsEnter += () => States.Add(InGameState.ShowStatistics);
        build?.Invoke(root);
        root.SetActive(true);
        Manager = game;
        return game;
    }

    /// <summary>Runs frames until the round is in Play.</summary>
    public static void RunToPlay()
    {
        Assert.True(EngineHost.RunUntil(() => Manager.GameState == InGameState.Play, 1000), "round did not reach Play");
    }

    public static PlayerController Player(int id) { return MapManager.GetPlayer(id); }

    /// <summary>The player's keyboard key for a direction (its own row of Configuration's keys: up, left, down, right).</summary>
    public static KeyCode Key(int player, Vector2Int dir)
    {
        int column = dir.y > 0 ? 0 : dir.x < 0 ? 1 : dir.y < 0 ? 2 : 3;
        return Configuration.s_Control_KeyboardKey[player, column];
    }

    /// <summary>Holds the player's key until it stands still on the next tile that way.</summary>
    public static void Step(int player, Vector2Int dir)
    {
        PlayerController p = Player(player);
        Vector2Int target = p.Position + dir;
        ReInput.Host.PressKey(Key(player, dir));
        EngineHost.RunUntil(() => p.Position == target || p.IsDead(), 20);
        ReInput.Host.ReleaseKey(Key(player, dir));
        EngineHost.RunUntil(() => !p.IsMoving, 30);
    }

    public static string Errors()
    {
        return string.Join("\n", EngineHost.Log.Where(e => e.Type == LogType.Exception).Select(e => e.ToString()));
    }
}

public class RoundTests
{
    // A round on a level file; the human player rolls with its keys and takes tiles, the countdown ends it with winners.
    [Fact]
    public void HumanTakesTilesAndCountdownEndsRoundWithWinner()
    {
        using (new World())
        {
            RoundScene.Boot();
            Level level = RoundScene.LoadLevel("/levels/", "Small.png");
            level.Settings.Objective = LevelSettings.GameObjective.Countdown;
            level.Settings.TimeId = 3;
            level.Settings.Environment = 0;
            GameManager game = RoundScene.Start(level);
            RoundScene.RunToPlay();

            PlayerController p0 = RoundScene.Player(0);
            Assert.Equal(2, MapManager.GetPlayers().Count);
            Assert.IsType<Alive>(p0.CurrStatus);
            var dir = new Vector2Int(p0.Position.x == 0 ? 1 : -1, 0);
            Vector2Int start = p0.Position;
            RoundScene.Step(0, dir);
            RoundScene.Step(0, dir);

            Assert.Equal(start + dir * 2, p0.Position);
            Assert.Equal(0, MapManager.GetGrid(start + dir).Owner);
            Assert.Equal(0, MapManager.GetGrid(start + dir * 2).Owner);
            Assert.Equal(3, p0.GridCount);
            Assert.Equal(1, RoundScene.Player(1).GridCount);
            Assert.Equal(1, p0.GameRanking);
            Assert.Equal(2, RoundScene.Player(1).GameRanking);

            Assert.True(EngineHost.RunUntil(() => game.GameState == InGameState.ShowStatistics, 600));
            Assert.Equal(new[] { InGameState.Notification, InGameState.Intro, InGameState.CountDown, InGameState.Play, InGameState.GameOver, InGameState.ShowStatistics }, RoundScene.States);
            Assert.Equal(new[] { p0 }, game.Winners);
            Assert.Equal(new[] { 0 }, MatchManager.Instance.Match.WinnerIds);
            Assert.True(MatchManager.Instance.Match.IsMatchFinished);
            Assert.Equal("", RoundScene.Errors());
        }
    }
    private static readonly string[,] Row = { { "spawn" }, { "basic" }, { "basic" }, { "basic" }, { "spawn" }, { "empty" } };

    /// <summary>The players (0, 1) ordered by where they spawned on the row: the one at x = 0 first.</summary>
    private static PlayerController[] ByPosition()
    {
        PlayerController p0 = RoundScene.Player(0), p1 = RoundScene.Player(1);
        return p0.Position.x == 0 ? new[] { p0, p1 } : new[] { p1, p0 };
    }

    // MapManager.Depart: off the board and empty tiles refuse; a mover onto a standing player kills it (the last
    // mover has the lower priority) unless it is invincible; the dead player respawns.
    [Fact]
    public void MovesAreRefusedOffBoardAndKillAStandingPlayer()
    {
        using (new World())
        {
            RoundScene.Boot();
            RoundScene.Start(RoundScene.MakeLevel(Row));
            RoundScene.RunToPlay();
            PlayerController[] p = ByPosition();
            int a = p[0].Identity, b = p[1].Identity;
            var left = new Vector2Int(-1, 0);
            var right = new Vector2Int(1, 0);

            RoundScene.Step(a, left);
            RoundScene.Step(b, right);
            Assert.Equal(new Vector2Int(0, 0), p[0].Position);
            Assert.Equal(new Vector2Int(4, 0), p[1].Position);

            int victim = -1;
            p[0].OnPlayerKillCallback += (id, weapon) => victim = id;
            RoundScene.Step(a, right);
            RoundScene.Step(a, right);
            RoundScene.Step(b, left);
            p[1].ChangeStatus(StatusManager.StatusIdentity.Invincible);
            RoundScene.Step(a, right);
            Assert.Equal(new Vector2Int(2, 0), p[0].Position);
            Assert.IsType<Invincible>(p[1].CurrStatus);

            p[1].ChangeStatus(StatusManager.StatusIdentity.Alive);
            RoundScene.Step(a, right);
            Assert.Equal(new Vector2Int(3, 0), p[0].Position);
            Assert.True(p[1].IsDead());
            Assert.Equal(b, victim);
            Assert.Equal(a, MapManager.GetGrid(new Vector2Int(3, 0)).Owner);
            Assert.True(EngineHost.RunUntil(() => p[1].CurrStatus is Alive, 100));
            Assert.Contains(p[1].Position, new[] { new Vector2Int(0, 0), new Vector2Int(4, 0) });
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // GameManager objectives: Goal ends the round as soon as the highest count reaches it; a countdown ending on a tie
    // gives every tied player the win; Survival ends when player 0 dies.
    [Theory]
    [InlineData(LevelSettings.GameObjective.Goal)]
    [InlineData(LevelSettings.GameObjective.Countdown)]
    [InlineData(LevelSettings.GameObjective.Survival)]
    public void ObjectiveEndsTheRound(LevelSettings.GameObjective objective)
    {
        using (new World())
        {
            RoundScene.Boot();
            Level level = RoundScene.MakeLevel(Row, timeId: objective == LevelSettings.GameObjective.Countdown ? 1 : 60);
            level.Settings.Objective = objective;
            level.Settings.Goal = 3;
            GameManager game = RoundScene.Start(level);
            RoundScene.RunToPlay();
            PlayerController[] p = ByPosition();
            var right = new Vector2Int(1, 0);

            if (objective == LevelSettings.GameObjective.Goal)
            {
                RoundScene.Step(p[0].Identity, right);
                Assert.Equal(InGameState.Play, game.GameState);
                RoundScene.Step(p[0].Identity, right);
                Assert.Equal(InGameState.GameOver, game.GameState);
                Assert.False(game.IsAllInGameTimerEnd);
                Assert.Equal(new[] { p[0] }, game.Winners);
            }
            else if (objective == LevelSettings.GameObjective.Countdown)
            {
                Assert.True(EngineHost.RunUntil(() => game.GameState == InGameState.GameOver, 150));
                Assert.Equal(2, game.Winners.Count);
                Assert.Equal(new[] { 0, 1 }, MatchManager.Instance.Match.WinnerIds.OrderBy(x => x));
            }
            else
            {
                PlayerController zero = RoundScene.Player(0);
                zero.ChangeStatus(StatusManager.StatusIdentity.Dead);
                EngineHost.RunFrame();
                Assert.Equal(InGameState.GameOver, game.GameState);
                Assert.True(zero.IsDead());
                // Survival waits 5 s before the statistics.
                EngineHost.RunFrames(200);
                Assert.Equal(InGameState.GameOver, game.GameState);
                Assert.True(EngineHost.RunUntil(() => game.GameState == InGameState.ShowStatistics, 60));
            }
            Assert.True(MatchManager.Instance.Match.IsMatchFinished);
            Assert.Equal("", RoundScene.Errors());
        }
    }
}
