using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Method = AIInputDriver.MovingMethod;

public class AITests
{
    /// <summary>A round of AI players only: they join through MatchManager as the set-up's "AddAI" does, then the
    /// match starts; each AI player gets its moving method as PlayerManager makes it.</summary>
    private static GameManager StartAI(Level level, params Method[] methods)
    {
        return RoundScene.Start(level, 0, root =>
        {
            for (int i = 0; i < methods.Length; i++)
            {
                Assert.Equal(i, MatchManager.Instance.JoinPlayer(-1, true));
                MatchManager.Instance.GetPlayerMatchSettings(i).IsInGame = true;
            }
            // RoundScene.Start started the match with no players; the set-up starts it after the joins, so the
            // match stats hold the AI players.
            MatchManager.Instance.StartMatch();
            root.GetComponent<PlayerManager>().OnPlayerInit.AddListener(p => p.GetComponent<AIInputDriver>().movingMethod = methods[p.Identity]);
        });
    }

    private static AIInputDriver Driver(int id) { return RoundScene.Player(id).GetComponent<AIInputDriver>(); }

    // AI players (random, greedy, min-max) play a whole round on a board with holes: every step is to a
    // neighbouring tile that exists, each takes tiles, and the countdown ends the round with winners.
    [Fact]
    public void AIPlayersPlayAWholeRoundAlongLegalTiles()
    {
        using (new World())
        {
            RoundScene.Boot();
            string[,] board =
            {
                { "spawn", "basic", "basic", "basic", "spawn" },
                { "basic", "empty", "basic", "empty", "basic" },
                { "basic", "basic", "basic", "basic", "basic" },
                { "basic", "empty", "basic", "empty", "basic" },
                { "spawn", "basic", "basic", "basic", "spawn" },
            };
            GameManager game = StartAI(RoundScene.MakeLevel(board, timeId: 5), Method.Random, Method.StupidGreedy, Method.MinMax);
            RoundScene.RunToPlay();
            List<PlayerController> players = MapManager.GetPlayers();
            Assert.Equal(3, players.Count);
            Assert.Equal(3, RoundScene.Manager.GetComponent<AIManager>().AIDrivers.Count);

            var last = players.Select(p => p.Position).ToArray();
            var moves = new int[3];
            var most = new int[3];
            var none = new Vector2Int(-1, -1);
            while (game.GameState == InGameState.Play)
            {
                EngineHost.RunFrame();
                for (int i = 0; i < 3; i++)
                {
                    Vector2Int now = players[i].Position;
                    if (now != last[i] && now != none && last[i] != none && !players[i].IsDead())
                    {
                        Assert.Equal(1, Mathf.Abs(now.x - last[i].x) + Mathf.Abs(now.y - last[i].y));
                        Assert.NotEqual("empty", board[now.x, now.y]);
                        moves[i]++;
                    }
                    last[i] = now;
                    most[i] = Mathf.Max(most[i], players[i].GridCount);
                }
            }
            // Tiles change hands, so each player's best count shows that it took tiles.
            string counts = string.Join(",", moves) + " / " + string.Join(",", most);
            Assert.All(moves, m => Assert.True(m >= 3, counts));
            Assert.All(most, m => Assert.True(m >= 3, counts));
            Assert.True(EngineHost.RunUntil(() => game.GameState == InGameState.ShowStatistics, 200));
            Assert.NotEmpty(game.Winners);
            Assert.True(MatchManager.Instance.Match.IsMatchFinished);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    /// <summary>A level of the names with the given parameters set (grid index, name, value), parsed again after.</summary>
    private static Level Board(string[,] names, params (int index, string param, int value)[] parameters)
    {
        Level level = RoundScene.MakeLevel(names);
        foreach (var p in parameters)
            level.Grids[p.index].ChangeParameterValue(p.param, p.value);
        MapParser.ParseLevelAdvancedData(ref level);
        return level;
    }

    /// <summary>Runs to the countdown: the AI drivers are set up and the board stands still, so decisions can be read.</summary>
    private static void RunToCountDown()
    {
        Assert.True(EngineHost.RunUntil(() => RoundScene.Manager.GameState == InGameState.CountDown, 1000));
    }

    /// <summary>The directions the AI picks in a number of fresh decisions on the same board.</summary>
    private static HashSet<Vector2Int> Picks(AIInputDriver driver, int times = 12)
    {
        var picks = new HashSet<Vector2Int>();
        for (int i = 0; i < times; i++)
            picks.Add(driver.GetInputDirection());
        return picks;
    }

    // Random: every decision is one of the four moves, never standing still, except for 5/6 s after a respawn
    // (not after the first spawn), counted in fixed steps of the decision.
    [Fact]
    public void RandomAlwaysMovesButFreezesAfterARespawn()
    {
        using (new World())
        {
            RoundScene.Boot();
            StartAI(RoundScene.MakeLevel(new[,] { { "spawn", "basic", "spawn" }, { "basic", "basic", "basic" } }), Method.Random);
            RunToCountDown();
            AIInputDriver driver = Driver(0);
            Assert.True(driver.IsInitialized);
            Assert.Same(RoundScene.Manager.GetComponent<AIManager>(), driver.Manager);
            var all = new[] { new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1) };
            Assert.Equal(all.OrderBy(v => v.x).ThenBy(v => v.y), Picks(driver, 80).OrderBy(v => v.x).ThenBy(v => v.y));

            RoundScene.Player(0).Spawn(-1, true, false);
            int still = 0;
            while (driver.GetInputDirection() == Vector2Int.zero && still < 100)
                still++;
            Assert.Equal(42, still);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // StupidGreedy: steps toward the nearest tile it does not own (its own tiles and empty tiles are passed over);
    // with a limited area it only steps inside ExistedGroup, which AIManager takes from the AI settings together
    // with the spawn group; nothing left to take means standing still.
    [Fact]
    public void GreedyHeadsForTheNearestUnownedTileInsideItsArea()
    {
        using (new World())
        {
            RoundScene.Boot();
            // One column: y 0 spawn (area 0), 1 basic (group 0), 2 spawn (area 1), 3..5 basic, 2..5 in group 1.
            Level level = Board(new[,] { { "spawn", "basic", "spawn", "basic", "basic", "basic" } },
                (0, "SpawnArea", 0), (2, "SpawnArea", 1), (2, "GridGroup", 1), (3, "GridGroup", 1), (4, "GridGroup", 1), (5, "GridGroup", 1));
            StartAI(level, Method.StupidGreedy);
            RoundScene.Manager.GetComponent<AIManager>().SetupAISettings(new List<AIManager.AISetting> { new AIManager.AISetting { InitSpawnGroup = 1, ExistedGroup = 1 } });
            RunToCountDown();
            PlayerController p = RoundScene.Player(0);
            AIInputDriver driver = Driver(0);
            Assert.Equal(new Vector2Int(0, 2), p.Position);
            Assert.Equal(1, p.CurrentLocationGridGroup);
            Assert.Equal(1, driver.ExistedGroup);

            MapManager.GetGrid(new Vector2Int(0, 3)).TakeOver(0);
            Assert.Equal(new[] { new Vector2Int(0, -1) }, Picks(driver));
            global::Boot.Set(driver, "limitedArea", true);
            Assert.Equal(new[] { new Vector2Int(0, 1) }, Picks(driver));
            MapManager.GetGrid(new Vector2Int(0, 4)).TakeOver(0);
            MapManager.GetGrid(new Vector2Int(0, 5)).TakeOver(0);
            Assert.Equal(new[] { Vector2Int.zero }, Picks(driver));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // MinMax (three moves deep): from the middle of [X, AI, basic] the two ways tie on plain tiles; a master with a
    // slave draws it toward X, a portal whose exit leads on to free tiles too, while a spike that is up (and still up
    // when it would come back) and a chasing ghost push it away.
    [Theory]
    [InlineData("master", -1)]
    [InlineData("teleport", -1)]
    [InlineData("spike", 1)]
    [InlineData("ghost", 1)]
    public void MinMaxWeighsMastersPortalsSpikesAndGhosts(string what, int dy)
    {
        using (new World())
        {
            RoundScene.Boot();
            string near = what == "ghost" ? "basic" : what;
            string far = what == "master" ? "slave" : what == "teleport" ? "teleport" : "empty";
            string[,] names = { { near, "spawn", "basic" }, { "empty", "empty", "empty" }, { far, "basic", "basic" } };
            if (what != "teleport")
                names[2, 1] = names[2, 2] = "empty";
            if (what == "master")
                (names[1, 0], names[2, 0]) = ("slave", "empty");
            Level level = what != "teleport" ? Board(names)
                : Board(names, (0, "Type", (int)PortalController.TeleportType.ENTRANCE), (6, "Type", (int)PortalController.TeleportType.EXIT));
            StartAI(level, Method.MinMax);
            RunToCountDown();
            Assert.Equal(new Vector2Int(0, 1), RoundScene.Player(0).Position);
            GridBase x = MapManager.GetGrid(new Vector2Int(0, 0));
            if (what == "spike")
                x._Update(0.05f);
            if (what == "ghost")
            {
                var ghost = new GameObject("Ghost").AddComponent<Ghost>();
                ghost.Position = x.Position;
                global::Boot.Set(ghost, "m_State", Ghost.GhostState.IsChasing);
                MapManager.SetGhost(new[] { ghost }, 1);
            }
            Assert.Equal(new[] { new Vector2Int(0, dy) }, Picks(Driver(0)));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Command: the list is followed in a loop from the step after the initial one (W +x, D +y, S -x, A -y) as the
    // round drives it, taking each tile; a token that is not W, A, S or D is a step standing still.
    [Fact]
    public void CommandListIsFollowedInALoop()
    {
        using (new World())
        {
            RoundScene.Boot();
            GameManager game = StartAI(RoundScene.MakeLevel(new[,] { { "spawn", "basic" }, { "basic", "basic" } }), Method.Command);
            RoundScene.Manager.GetComponent<PlayerManager>().OnPlayerInit.AddListener(p => p.GetComponent<AIInputDriver>().SetCmdList("A,W,D,x,S", 0));
            RoundScene.RunToPlay();
            PlayerController p = RoundScene.Player(0);
            var seen = new List<Vector2Int> { p.Position };
            while (seen.Count < 9 && game.GameState == InGameState.Play)
            {
                EngineHost.RunFrame();
                if (p.Position != seen.Last())
                    seen.Add(p.Position);
            }
            var square = new[] { new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(0, 1) };
            Assert.Equal(square.Concat(square).Append(square[0]), seen);
            Assert.Equal(4, p.GridCount);
            Assert.Equal("", RoundScene.Errors());
        }
    }
}
