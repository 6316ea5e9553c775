/*
 * Exercises the four environment modes (black-out, ghost tag, air raid and thunderstorm) inside
 * real countdown rounds. BuildModes creates each mode object and its prefabs and writes their
 * serialized fields by name through Boot.Set. It then hands them to the root's ModeManager,
 * keeping that manager and the main light in static fields that the tests read afterwards. Every
 * test opens a World, calls RoundScene.Boot, starts a round through StartRound and waits in
 * RunToPlay before looking at the active modes. It then drives frames with EngineHost.RunUntil,
 * checking mode events, deaths, tile effects and the cleanup afterwards, and finishes by asserting
 * that RoundScene.Errors is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Env = LevelSettings.GameEnvironment;

public class ModeTests
{
    /// <summary>
    /// Set by BuildModes during RoundScene.Start, so it only refers to the current round's manager
    /// once StartRound has returned; each new round overwrites it.
    /// </summary>
    private static ModeManager s_Modes;
    /// <summary>
    /// Kept so the black-out test can watch the intensity set below fall to 0 and come back to
    /// exactly 0.8.
    /// </summary>
    private static Light s_MainLight;

    /// <summary>Starts a countdown round of two humans on the level with the environment flags.</summary>
    private static GameManager StartRound(Level level, Env environment, int time)
    {
        // The time value differs per test (30, 20, 14 or 6) and is stored unchanged in TimeId.
        level.Settings.Objective = LevelSettings.GameObjective.Countdown;
        level.Settings.TimeId = time;
        level.Settings.Environment = environment;
        // BuildModes runs as the scene callback with the round's root object; its last step reads
        // a ModeManager from that root.
        return RoundScene.Start(level, 2, BuildModes);
    }

    /// <summary>The scene's camera, lights, background and the four mode objects with their prefabs, under the GameManager.</summary>
    private static void BuildModes(GameObject root)
    {
        // The camera and main light are added outside root; only the four mode objects are
        // parented under it.
        var camera = global::Boot.Add<Camera>("Main Camera");
        s_MainLight = global::Boot.Add<Light>("Directional Light");
        s_MainLight.intensity = 0.8f;

        // The background stays inactive while its private fields are filled in, and is activated
        // only afterwards, so Unity does not run the component's Awake/OnEnable before camera,
        // light, renderer and colours are set.
        var background = new GameObject("Background");
        background.SetActive(false);
        var env = background.AddComponent<BackgroundEnvironmnet>();
        // ColorOption is a non-public nested type, so the option and the List<ColorOption> that
        // colorOptions expects are both built by reflection, using MakeGenericType for the list.
        // Only one bright/dark colour pair is supplied.
        Type optionType = typeof(BackgroundEnvironmnet).GetNestedType("ColorOption", BindingFlags.NonPublic);
        object option = Activator.CreateInstance(optionType);
        optionType.GetField("BrightColor").SetValue(option, new Color(0.8f, 0.6f, 0.4f, 1f));
        optionType.GetField("DarkColor").SetValue(option, new Color(0.4f, 0.3f, 0.2f, 1f));
        var options = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(optionType));
        options.Add(option);
        global::Boot.Set(env, "colorOptions", options);
        global::Boot.Set(env, "m_Camera", camera);
        global::Boot.Set(env, "m_Light", s_MainLight);
        global::Boot.Set(env, "m_Renderer", background.AddComponent<MeshRenderer>());
        background.SetActive(true);

        var blackOut = global::Boot.Add<LightSwitch>("BlackOut", root.transform);
        global::Boot.Set(blackOut, "m_MainLight", s_MainLight);
        // A single extra lamp is given as a light to be switched off alongside the main light.
        global::Boot.Set(blackOut, "m_LightsToBeTurnedOff", new List<Light> { global::Boot.Add<Light>("Lamp") });
        global::Boot.Set(blackOut, "soundEffectFilter", blackOut.gameObject.AddComponent<AudioReverbFilter>());
        // The prefab's name is what the black-out test uses to find the spotlights it creates,
        // expecting two of them in a two-player round.
        global::Boot.Set(blackOut, "lightPrefab", EngineHost.CreatePrefab("SpotLight", typeof(Light)));
        global::Boot.Set(blackOut, "m_LightOnPeriod", 2f);
        global::Boot.Set(blackOut, "m_LightOffPeriod", 1f);

        var tag = global::Boot.Add<GhostMode>("GameOfTag", root.transform);
        global::Boot.Set(tag, "ghostPrefab", EngineHost.CreatePrefab("Ghost", typeof(MeshRenderer), typeof(Ghost)));

        var raid = global::Boot.Add<AirRaid>("AirRaid", root.transform);
        // The bomb prefab gets two child particle systems, and the Bomb component's burning and
        // explosion fields point at those children.
        GameObject bomb = EngineHost.CreatePrefab("Bomb");
        var burning = new GameObject("Burning", typeof(ParticleSystem));
        var explosion = new GameObject("Explosion", typeof(ParticleSystem));
        burning.transform.SetParent(bomb.transform);
        explosion.transform.SetParent(bomb.transform);
        var bombScript = bomb.AddComponent<Bomb>();
        global::Boot.Set(bombScript, "m_MeshRenderer", bomb.AddComponent<MeshRenderer>());
        global::Boot.Set(bombScript, "m_BurningParticle", burning.GetComponent<ParticleSystem>());
        global::Boot.Set(bombScript, "m_ExplosionParticle", explosion.GetComponent<ParticleSystem>());
        global::Boot.Set(raid, "m_BombPrefab", bomb);
        raid.FireParticle = EngineHost.CreatePrefab("Fire", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        raid.WarningMark = EngineHost.CreatePrefab("WarningMark");
        // The warning mark's child carries empty clips registered under the names the air-raid
        // test polls with IsPlaying.
        var mark = new GameObject("Mark");
        mark.transform.SetParent(raid.WarningMark.transform);
        var animation = mark.AddComponent<Animation>();
        animation.AddClip(new AnimationClip(), "WarningShow");
        animation.AddClip(new AnimationClip(), "WarningHide");

        var storm = global::Boot.Add<ThunderStorm>("ThunderStorm", root.transform);
        // The rain prefab holds separate drop and ripple particle children. The storm's
        // m_RainPrefab receives the RainManager component rather than the GameObject.
        GameObject rain = EngineHost.CreatePrefab("Rain");
        var drops = new GameObject("Drops", typeof(ParticleSystem));
        var ripples = new GameObject("Ripples", typeof(ParticleSystem));
        drops.transform.SetParent(rain.transform);
        ripples.transform.SetParent(rain.transform);
        var rainManager = rain.AddComponent<RainManager>();
        global::Boot.Set(rainManager, "m_RainParticles", drops.GetComponent<ParticleSystem>());
        global::Boot.Set(rainManager, "m_RippleParticles", ripples.GetComponent<ParticleSystem>());
        global::Boot.Set(storm, "m_RainPrefab", rainManager);
        global::Boot.Set(storm, "UmbrellaObject", EngineHost.CreatePrefab("Umbrella"));
        global::Boot.Set(storm, "testText", global::Boot.Add<UnityEngine.UI.Text>("StormText"));

        // Only after all four modes exist are they written into the manager, which later starts
        // the ones whose flags the level sets.
        s_Modes = root.GetComponent<ModeManager>();
        global::Boot.Set(s_Modes, "m_BlackOut", blackOut);
        global::Boot.Set(s_Modes, "m_GameOfTag", tag);
        global::Boot.Set(s_Modes, "m_AirRaid", raid);
        global::Boot.Set(s_Modes, "m_ThunderStorm", storm);
    }

    /// <summary>
    /// Reads the manager's m_CurrentModes field by name, which holds the modes started for the
    /// round.
    /// </summary>
    private static List<ModeParent> CurrentModes() { return global::Boot.Get<List<ModeParent>>(s_Modes, "m_CurrentModes"); }

    private static IEnumerable<GridBase> Grids() { return MapManager.Instance.Grids; }

    /// <summary>
    /// A tile with no effect holder counts as not burning, so grids without one pass the fire
    /// checks.
    /// </summary>
    private static bool Burning(GridBase grid) { return grid.GridEffectHolder != null && grid.GridEffectHolder.ContainEffect(GridEffectEnum.Burning); }

    /// <summary>Walks the player to target over enterable tiles, around the cell avoid (breadth-first path).</summary>
    private static void Walk(PlayerController player, Vector2Int target, Vector2Int avoid)
    {
        // The breadth-first search starts at the target, so from[n] records the neighbour one step
        // closer to the target. Example: target (2,0), player at (0,0) gives from[(1,0)]=(2,0) and
        // from[(0,0)]=(1,0), and the player steps +x twice.
        var from = new Dictionary<Vector2Int, Vector2Int> { [target] = target };
        var queue = new Queue<Vector2Int>(new[] { target });
        Vector2Int[] dirs = { new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1) };
        // The search stops as soon as the player's cell has been reached, so from[player.Position]
        // is known for every cell on the path back.
        while (queue.Count > 0 && !from.ContainsKey(player.Position))
        {
            Vector2Int c = queue.Dequeue();
            foreach (Vector2Int d in dirs)
            {
                Vector2Int n = c + d;
                GridBase g = MapManager.GetGrid(n);
                // Only existing, enterable cells other than avoid are expanded, which keeps the
                // walk off the other player's tile.
                if (g != null && g.IsEnterable && n != avoid && !from.ContainsKey(n)) { from[n] = c; queue.Enqueue(n); }
            }
        }
        // Each step passes the unit offset toward the recorded neighbour. If the queue ran empty
        // before the player's cell was found, the lookup throws KeyNotFoundException. The loop
        // also ends if the player dies on the way.
        while (player.Position != target && !player.IsDead())
            RoundScene.Step(player.Identity, from[player.Position] - player.Position);
    }

    /// <summary>
    /// The first index is x, so this is a one-row strip of four tiles (x 0 to 3, y 0) with spawn
    /// tiles at both ends; the tests use cells (1,0) and (2,0).
    /// </summary>
    private static readonly string[,] Strip = { { "spawn" }, { "basic" }, { "basic" }, { "spawn" } };

    // The level's flag picks one mode; in a running round it turns on (OnModeActivate), acts on the players and
    // tiles, and the round's end stops it: lights off and back on; the ghost appears, chases a player and kills it;
    // a bomb's warning mark shows, the blast kills the player off the spawn tiles and sets the tiles around but the
    // spawn tiles on fire that dies out, the player on a spawn tile living through it; the storm spawns an umbrella and strikes the player without one.
    [Theory]
    [InlineData(Env.BlackOut)]
    [InlineData(Env.GameOfTag)]
    [InlineData(Env.AirRaid)]
    [InlineData(Env.ThunderStorm)]
    public void EnvironmentModeActsInTheRoundAndEndsWithIt(Env environment)
    {
        using (new World())
        {
            RoundScene.Boot();
            // Only the air raid uses the strip, because its spawn-tile and column checks need
            // known tiles around the landing point.
            Level level = environment == Env.AirRaid ? RoundScene.MakeLevel(Strip) : RoundScene.LoadLevel("/levels/", "Small.png");
            GameManager game = StartRound(level, environment, environment == Env.AirRaid ? 30 : environment == Env.ThunderStorm ? 20 : 14);
            RoundScene.RunToPlay();
            // A single flag must start exactly one mode, otherwise Single throws.
            ModeParent mode = CurrentModes().Single();
            Assert.Equal(environment, mode.Environment);
            var events = new List<string>();
            // The handlers are attached after RunToPlay, so the tests expect exactly one "on" and
            // one "off" from this point.
            mode.OnModeActivate += m => events.Add("on");
            mode.OnModeDeactivate += m => events.Add("off");
            PlayerController p0 = RoundScene.Player(0), p1 = RoundScene.Player(1);

            if (environment == Env.BlackOut)
            {
                // Taken before activation: two spotlights, one per human player, that the
                // black-out enables while the lights are out and disables again afterwards.
                var spots = UnityEngine.Object.FindObjectsOfType<Light>().Where(l => l.name.StartsWith("SpotLight")).ToList();
                Assert.Equal(2, spots.Count);
                Assert.True(EngineHost.RunUntil(() => events.Count == 1, 200));
                Assert.True(s_Modes.BlackOut.GetComponent<AudioReverbFilter>().enabled);
                Assert.True(EngineHost.RunUntil(() => s_MainLight.intensity == 0f, 100));
                // During the black-out the ambient intensity is driven close to 0, and after
                // deactivation back to about 1.
                Assert.InRange(RenderSettings.ambientIntensity, -0.05f, 0f);
                Assert.All(spots, l => Assert.True(l.enabled));
                Assert.True(EngineHost.RunUntil(() => events.Count == 2, 200));
                Assert.True(EngineHost.RunUntil(() => s_MainLight.intensity == 0.8f, 100));
                Assert.InRange(RenderSettings.ambientIntensity, 1f, 1.05f);
                Assert.All(spots, l => Assert.False(l.enabled));
            }
            else if (environment == Env.GameOfTag)
            {
                Ghost ghost = MapManager.GetGhosts().Single();
                Assert.True(EngineHost.RunUntil(() => ghost.IsShownUp(), 500));
                Assert.Equal(new[] { "on" }, events);
                Assert.True(ghost.GetComponent<MeshRenderer>().enabled);
                // The tile under the ghost records the ghost as its occupier.
                Assert.Equal(ghost.Identity, MapManager.GetGrid(ghost.Position).GhostOccupier);
                var trail = new List<Vector2Int>();
                var last = new Dictionary<PlayerController, Vector2Int>();
                // Each frame records the ghost's cells in order of first visit and the last cell
                // each player held while alive, until someone dies.
                Assert.True(EngineHost.RunUntil(() =>
                {
                    if (!trail.Contains(ghost.Position)) trail.Add(ghost.Position);
                    foreach (PlayerController p in new[] { p0, p1 }) if (!p.IsDead()) last[p] = p.Position;
                    return p0.IsDead() || p1.IsDead();
                }, 300));
                // If both died in the same frame, p0 is taken as the victim.
                PlayerController victim = p0.IsDead() ? p0 : p1;
                Assert.Equal(victim.Identity, ghost.CurrTargetPlayerIdentity);
                // It came one tile at a time and was next to the victim when it killed.
                for (int i = 1; i < trail.Count; i++) Assert.Equal(1, Mathf.Abs(trail[i].x - trail[i - 1].x) + Mathf.Abs(trail[i].y - trail[i - 1].y));
                Assert.True(EngineHost.RunUntil(() => ghost.State == Ghost.GhostState.IsDisappearing, 50));
                // The ghost ends where the victim last stood alive, so the kill happened on the
                // victim's tile.
                Assert.Equal(last[victim], ghost.Position);
                Assert.True(EngineHost.RunUntil(() => events.Count == 2, 150));
            }
            else if (environment == Env.AirRaid)
            {
                // byX[0] is the player spawned at x=0. It steps onto the basic tile (1,0) so that
                // it stands off the spawn tiles, while byX[1] stays on a spawn tile.
                PlayerController[] byX = p0.Position.x == 0 ? new[] { p0, p1 } : new[] { p1, p0 };
                RoundScene.Step(byX[0].Identity, new Vector2Int(1, 0));
                Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Bomb>().Length > 0, 500));
                Assert.Equal(new[] { "on" }, events);
                Bomb bomb = UnityEngine.Object.FindObjectsOfType<Bomb>().Single();
                Animation mark = UnityEngine.Object.FindObjectsOfType<Animation>().Single();
                Assert.True(mark.IsPlaying("WarningShow"));
                Assert.True(EngineHost.RunUntil(() => mark.IsPlaying("WarningHide"), 200));
                Assert.True(EngineHost.RunUntil(() => bomb.State == Bomb.BombState.Burning, 100));
                Assert.True(byX[0].IsDead());
                Vector2Int land = bomb.LandingPosition;
                // Every tile within two columns of the landing cell must burn exactly when it is
                // not a spawn tile.
                Assert.All(Grids().Where(g => Mathf.Abs(g.Position.x - land.x) <= 2), g => Assert.Equal(g.TypeName != "spawn", Burning(g)));
                // Bombs keep falling while the raid lasts; once it is over the fire dies out (2 s at the edge, 3 s at the centre).
                Assert.True(EngineHost.RunUntil(() => events.Count == 2, 400));
                Assert.False(byX[1].IsDead());
                Assert.True(EngineHost.RunUntil(() => !Grids().Any(Burning), 350));
                // Uses Unity's overloaded == null, which is true once the warning mark object has
                // been destroyed.
                Assert.True(mark == null);
            }
            else
            {
                // The RainManager is looked up as a child of the storm, where the rain prefab is
                // instantiated.
                RainManager rain = s_Modes.ThunderStorm.GetComponentInChildren<RainManager>();
                Assert.True(EngineHost.RunUntil(() => events.Count == 1, 500));
                Assert.Equal(RainManager.RainState.Raining, rain.State);
                GridBase umbrella = null;
                Assert.True(EngineHost.RunUntil(() => (umbrella = Grids().FirstOrDefault(g => g.GridEffectHolder != null && g.GridEffectHolder.ContainEffect(GridEffectEnum.Umbrella))) != null, 100));
                // p0 walks to the umbrella around p1's cell, so only p0 ends up covered.
                Walk(p0, umbrella.Position, p1.Position);
                Assert.True(p0.HasAttribute(typeof(UmbrellaAttribute)));
                // A frame passes before the tile is checked, by which time the umbrella has been
                // taken off it.
                EngineHost.RunFrame();
                Assert.False(umbrella.GridEffectHolder.ContainEffect(GridEffectEnum.Umbrella));
                Assert.True(EngineHost.RunUntil(() => events.Count == 2, 400));
                // The strike kills the uncovered player and spares the one holding the umbrella.
                Assert.True(p1.IsDead());
                Assert.False(p0.IsDead());
                Assert.True(EngineHost.RunUntil(() => rain.State == RainManager.RainState.None, 100));
            }

            Assert.True(EngineHost.RunUntil(() => game.GameState == InGameState.ShowStatistics, 1500));
            // Twenty more frames let the modes finish their shutdown before the cleanup checks.
            EngineHost.RunFrames(20);
            if (environment == Env.BlackOut)
                Assert.Equal(0.8f, s_MainLight.intensity);
            else if (environment == Env.GameOfTag)
                Assert.All(MapManager.GetGhosts(), g => Assert.False(g.GetComponent<MeshRenderer>().enabled));
            else if (environment == Env.AirRaid)
                Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Bomb>(), b => b.gameObject.activeInHierarchy);
            // After the round no tile may still carry any effect, whether fire, umbrella or any
            // other.
            Assert.DoesNotContain(Grids(), g => g.GridEffectHolder != null && g.GridEffectHolder.GridEffects.Count > 0);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // ModeManager.InitLoadData: each flag set in the level's Environment adds its mode (in the enum's order) and only
    // those are started; several modes run side by side through a round.
    [Theory]
    [InlineData(Env.None)]
    [InlineData(Env.BlackOut | Env.ThunderStorm)]
    [InlineData(Env.BlackOut | Env.GameOfTag | Env.AirRaid | Env.ThunderStorm)]
    public void EnvironmentFlagsSelectTheModes(Env flags)
    {
        using (new World())
        {
            RoundScene.Boot();
            GameManager game = StartRound(RoundScene.LoadLevel("/levels/", "Small.png"), flags, 6);
            RoundScene.RunToPlay();
            var all = new ModeParent[] { s_Modes.BlackOut, s_Modes.GameOfTag, s_Modes.AirRaid, s_Modes.ThunderStorm };
            // Building all in enum order and filtering by flag means the assertion also checks the
            // order of m_CurrentModes; Env.None expects an empty list.
            Assert.Equal(all.Where(m => (flags & m.Environment) != 0), CurrentModes());
            // Each started mode leaves a mark: spotlight array, ghost list, a pool of five bombs,
            // or a rain child under the storm. Unstarted modes leave none of these.
            Assert.Equal((flags & Env.BlackOut) != 0, global::Boot.Get<GameObject[]>(s_Modes.BlackOut, "playerSpotLights") != null);
            Assert.Equal((flags & Env.GameOfTag) != 0, MapManager.GetGhosts() != null);
            Assert.Equal((flags & Env.AirRaid) != 0, global::Boot.Get<List<Bomb>>(s_Modes.AirRaid, "m_Bombs").Count == 5);
            Assert.Equal((flags & Env.ThunderStorm) != 0, s_Modes.ThunderStorm.GetComponentInChildren<RainManager>() != null);
            Assert.True(EngineHost.RunUntil(() => game.GameState == InGameState.ShowStatistics, 800));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // GhostMode.SetNextDir: the ghost heads for the living player with the shortest path (not the nearest in a
    // straight line), round walls and cells another ghost holds, up to 10 steps; equal paths go to the player with
    // more tiles; dead players are not chased.
    [Fact]
    public void GhostChasesAlongTheShortestPath()
    {
        using (new World())
        {
            RoundScene.Boot();
            // The first index is x, so x=1 has walls at y 1 to 3 and the ghost at (0,2) cannot
            // cross to x 2 directly.
            string[,] walled =
            {
                { "spawn", "basic", "basic", "basic", "spawn" },
                { "basic", "empty", "empty", "empty", "basic" },
                { "basic", "basic", "basic", "basic", "basic" },
                { "basic", "basic", "basic", "basic", "basic" },
                { "spawn", "basic", "basic", "basic", "spawn" },
            };
            StartRound(RoundScene.MakeLevel(walled), Env.GameOfTag, 30);
            RoundScene.RunToPlay();
            GhostMode mode = s_Modes.GameOfTag;
            Ghost ghost = MapManager.GetGhosts().Single();
            PlayerController a = RoundScene.Player(0), b = RoundScene.Player(1);
            // Each probe puts a at a cell and resets the ghost to (0,2). It asks SetNextDir for
            // one step, checks the chosen direction against the expected one, and returns the
            // targeted player.
            Func<PlayerController, Vector2Int, Vector2Int, PlayerController> chase = (first, at, other) =>
            {
                first.Position = at;
                ghost.Position = new Vector2Int(0, 2);
                mode.SetNextDir(ghost.Identity);
                Assert.Equal(other, global::Boot.Get<Vector2Int>(ghost, "moveDirection"));
                return MapManager.GetPlayer(ghost.CurrTargetPlayerIdentity);
            };

            b.Position = new Vector2Int(0, 0);
            // b at (0,0) is 2 steps away; a at (2,2) is 2 in a straight line but 6 steps around
            // the wall, so b wins and the ghost moves (0,-1).
            Assert.Same(b, chase(a, new Vector2Int(2, 2), new Vector2Int(0, -1)));
            b.Position = new Vector2Int(4, 4);
            // a at (2,3) takes 5 steps via y 4, against 6 for b at (4,4), so the ghost moves
            // (0,1).
            Assert.Same(a, chase(a, new Vector2Int(2, 3), new Vector2Int(0, 1)));
            // a at (2,1) takes 5 steps via y 0, against 6 for b, so the ghost moves (0,-1).
            Assert.Same(a, chase(a, new Vector2Int(2, 1), new Vector2Int(0, -1)));

            b.Position = new Vector2Int(0, 4);
            a.GridCount = 3;
            b.GridCount = 1;
            // Both players are now 2 steps away, so tile counts decide: a with 3 against 1 gets
            // chased, downward.
            Assert.Same(a, chase(a, new Vector2Int(0, 0), new Vector2Int(0, -1)));
            b.GridCount = 5;
            // With b holding 5 tiles to a's 3, b at (0,4) is chased and the ghost moves (0,1).
            Assert.Same(b, chase(a, new Vector2Int(0, 0), new Vector2Int(0, 1)));

            b.ChangeStatus(StatusManager.StatusIdentity.Dead);
            b.Position = new Vector2Int(0, 4);
            // Ghost 5 occupies (0,1), forcing the path to a at (0,0) around the wall via y 4:
            // exactly 10 steps. The dead b lies on that path but is ignored.
            MapManager.GetGrid(new Vector2Int(0, 1)).GhostEnter(5);
            Assert.Same(a, chase(a, new Vector2Int(0, 0), new Vector2Int(0, 1)));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // UmbrellaEffect / UmbrellaAttribute: the first player stepping on an umbrella takes it (once: the tile is then
    // empty) and is covered until the rain stops (+0.6 s); a player already covered leaves the next umbrella lying,
    // and an umbrella nobody took goes when the rain stops.
    [Fact]
    public void UmbrellaCoversTheFirstPlayerUntilTheRainStops()
    {
        using (new World())
        {
            RoundScene.Boot();
            // With no environment flags no mode starts, and the umbrellas are placed by hand.
            StartRound(RoundScene.MakeLevel(Strip), Env.None, 30);
            RoundScene.RunToPlay();
            PlayerController a = RoundScene.Player(0).Position.x == 0 ? RoundScene.Player(0) : RoundScene.Player(1);
            var umbrellas = new GameObject[2];
            for (int x = 1; x <= 2; x++)
            {
                // Each umbrella effect gets its own GameObject as prefab, so the test can watch it
                // being hidden.
                var effect = new UmbrellaEffect(2f);
                umbrellas[x - 1] = new GameObject("Umbrella" + x);
                effect.SetUmbrellaPrefab(umbrellas[x - 1]);
                // AddEffect must accept both umbrellas on the two basic tiles between the spawns.
                Assert.True(MapManager.GetGrid(new Vector2Int(x, 0)).GridEffectHolder.AddEffect(effect));
            }
            Func<int, bool> lying = x => MapManager.GetGrid(new Vector2Int(x, 0)).GridEffectHolder.ContainEffect(GridEffectEnum.Umbrella);

            RoundScene.Step(a.Identity, new Vector2Int(1, 0));
            EngineHost.RunFrame();
            Assert.True(a.HasAttribute(typeof(UmbrellaAttribute)));
            Assert.False(umbrellas[0].activeSelf);
            Assert.False(lying(1));

            RoundScene.Step(a.Identity, new Vector2Int(1, 0));
            // Checked without running a frame: the covered player leaves the second umbrella
            // showing and still on its tile.
            Assert.True(umbrellas[1].activeSelf);
            Assert.True(lying(2));

            // The untaken umbrella disappears once its 2 s rain period ends, hiding its object
            // too.
            Assert.True(EngineHost.RunUntil(() => !lying(2), 100));
            Assert.False(umbrellas[1].activeSelf);
            Assert.True(a.HasAttribute(typeof(UmbrellaAttribute)));
            // The cover lasts a little longer than the lying umbrella: still there after 25 more
            // frames, then gone within 10.
            EngineHost.RunFrames(25);
            Assert.True(a.HasAttribute(typeof(UmbrellaAttribute)));
            Assert.True(EngineHost.RunUntil(() => !a.HasAttribute(typeof(UmbrellaAttribute)), 10));
            Assert.Equal("", RoundScene.Errors());
        }
    }
}
