using UnityEngine;
using Xunit;

public class TileTests
{
    private static readonly Vector2Int Right = new Vector2Int(1, 0);
    private static readonly Vector2Int Left = new Vector2Int(-1, 0);

    private static T Tile<T>(int x, int y = 0) where T : Component
    {
        return MapManager.GetGrid(new Vector2Int(x, y)).GetComponent<T>();
    }

    // One player walks a row of special tiles; each does what its component says.
    [Fact]
    public void PlayerCrossesSpecialTiles()
    {
        using (new World())
        {
            RoundScene.Boot();
            Level level = RoundScene.MakeLevel(new[,] { { "spawn" }, { "speedup" }, { "collapse" }, { "teleport" }, { "bridge" }, { "teleport" }, { "master" }, { "slave" }, { "spike" }, { "basic" } }, 30);
            level.Grids[2].Parameters["ScrewNum"] = 1;
            level.Grids[8].Parameters["DelayOffset"] = 7;
            RoundScene.Start(level, humans: 1);
            RoundScene.RunToPlay();
            PlayerController p = RoundScene.Player(0);
            Assert.Equal(new Vector2Int(0, 0), p.Position);
            Assert.Equal(4f, p.PhysicalSpeed);

            // Speed-up: the buff comes on leaving the tile (SpeedEffect 3 = x2.5 for 2 s).
            RoundScene.Step(0, Right);
            Assert.Equal(4f, p.PhysicalSpeed);
            RoundScene.Step(0, Right);
            Assert.Equal(10f, p.PhysicalSpeed, 3);

            // Collapse (one screw): leaving it makes it unenterable. Portal: entering sends the player to the other portal.
            RoundScene.Step(0, Right);
            Assert.False(MapManager.GetGrid(new Vector2Int(2, 0)).IsEnterable);
            Assert.Equal(new Vector2Int(5, 0), p.Position);
            Assert.False(Tile<PortalController>(3).IsAvailable);
            Assert.False(Tile<PortalController>(5).IsAvailable);

            // Bridge: not enterable until it appears.
            RoundScene.Step(0, Left);
            Assert.Equal(new Vector2Int(5, 0), p.Position);
            Tile<BridgeController>(4).Appear();
            RoundScene.Step(0, Left);
            Assert.Equal(new Vector2Int(4, 0), p.Position);
            Assert.Equal(0, MapManager.GetGrid(new Vector2Int(4, 0)).Owner);
            // A recharging portal does not teleport.
            RoundScene.Step(0, Right);
            Assert.Equal(new Vector2Int(5, 0), p.Position);

            // Master: standing on it until charged takes it and its slave.
            RoundScene.Step(0, Right);
            Assert.True(Tile<MasterController>(6).IsCharging);
            EngineHost.RunFrames(25);
            Assert.Equal(0, MapManager.GetGrid(new Vector2Int(6, 0)).Owner);
            Assert.Equal(0, MapManager.GetGrid(new Vector2Int(7, 0)).Owner);
            Assert.Same(Tile<MasterController>(6), Tile<SlaveController>(7).Master);
            Assert.Equal(6, p.GridCount);
            // The speed-up buff wears off 2 s after it was given.
            Assert.True(EngineHost.RunUntil(() => p.PhysicalSpeed == 4f, 60));

            // Spike: a player standing on it takes it and dies when the spikes come up, then respawns on the spawn tile.
            var spike = Tile<SpikeController>(8);
            int killed = -1;
            spike.OnSpikeExecutePlayer += id => { killed = id; Assert.True(spike.IsDangerous); };
            RoundScene.Step(0, Right);
            RoundScene.Step(0, Right);
            Assert.Equal(new Vector2Int(8, 0), p.Position);
            Assert.True(EngineHost.RunUntil(() => p.IsDead(), 250));
            Assert.Equal(0, killed);
            Assert.Equal(0, MapManager.GetGrid(new Vector2Int(8, 0)).Owner);
            Assert.True(EngineHost.RunUntil(() => p.CurrStatus is Alive, 100));
            Assert.Equal(new Vector2Int(0, 0), p.Position);
            Assert.Equal(7, p.GridCount);

            // The portals recharge after 5 s.
            Assert.True(EngineHost.RunUntil(() => Tile<PortalController>(3).IsAvailable && Tile<PortalController>(5).IsAvailable, 300));
            Assert.Equal("", RoundScene.Errors());
        }
    }
    // CounterController: the CounterNum-th hostile take-over kills the taker, who still gets the tile.
    [Fact]
    public void CounterKillsTheTakerOfItsLastCount()
    {
        using (new World())
        {
            RoundScene.Boot();
            RoundScene.Start(RoundScene.MakeLevel(new[,] { { "spawn" }, { "counter" }, { "spawn" } }));
            RoundScene.RunToPlay();
            PlayerController a = RoundScene.Player(0), b = RoundScene.Player(1);
            var counter = Tile<CounterController>(1);
            Vector2Int aIn = new Vector2Int(1, 0) - a.Position, bIn = new Vector2Int(1, 0) - b.Position;

            RoundScene.Step(a.Identity, aIn);
            Assert.Equal(1, counter.Counter);
            Assert.Equal(a.Identity, counter.Grid.Owner);
            RoundScene.Step(a.Identity, -aIn);
            RoundScene.Step(b.Identity, bIn);
            Assert.True(b.IsDead());
            Assert.False(a.IsDead());
            Assert.Equal(0, counter.Counter);
            Assert.Equal(b.Identity, counter.Grid.Owner);
            Assert.Equal(2, b.GridCount);
            Assert.Equal(1, a.GridCount);
        }
    }

    // MasterController: leaving before the charge is full takes nothing.
    [Fact]
    public void MasterLeftBeforeFullChargeTakesNothing()
    {
        using (new World())
        {
            RoundScene.Boot();
            Level level = RoundScene.MakeLevel(new[,] { { "spawn" }, { "master" }, { "slave" }, { "slave" } });
            level.Grids[1].Parameters["ChargeSpeed"] = 1;
            RoundScene.Start(level, humans: 1);
            RoundScene.RunToPlay();
            PlayerController p = RoundScene.Player(0);
            var master = Tile<MasterController>(1);

            RoundScene.Step(0, Right);
            Assert.True(master.IsCharging);
            EngineHost.RunFrames(10);
            RoundScene.Step(0, Right);
            Assert.False(master.IsCharging);
            Assert.InRange(master.ChargeProgress, 0.01f, 0.99f);
            Assert.Equal(-1, master.Grid.Owner);
            Assert.Equal(-1, Tile<SlaveController>(2).Grid.Owner);
            Assert.Equal(1, p.GridCount);
        }
    }

    // SpeedUpController: a second buff replaces the first instead of stacking.
    [Fact]
    public void SpeedUpBuffsDoNotStack()
    {
        using (new World())
        {
            RoundScene.Boot();
            RoundScene.Start(RoundScene.MakeLevel(new[,] { { "spawn" }, { "speedup" } }), humans: 1);
            RoundScene.RunToPlay();
            PlayerController p = RoundScene.Player(0);

            RoundScene.Step(0, Right);
            RoundScene.Step(0, Left);
            RoundScene.Step(0, Right);
            RoundScene.Step(0, Left);
            Assert.Equal(10f, p.PhysicalSpeed, 3);
            Assert.True(EngineHost.RunUntil(() => p.PhysicalSpeed == 4f, 110));
        }
    }
}
