/*
 * xUnit tests that play short rounds through RoundScene and EngineHost to check items, their
 * spawners, player statuses and tile effects. Each test opens a World, calls Boot to register the
 * sounds, and starts a round with a builder callback that fills the item tables through Items and,
 * where needed, adds spawners or effect components to the GameManager object. It then runs to
 * play, moves players with RoundScene.Step or sets statuses directly, runs frames and checks the
 * result. The frame counts assume about 50 frames a second: Slow's 5 s shows as roughly 250
 * frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// Unit steps along x. Every level here is a single row, built as an [n, 1] grid, so players
    /// only move along x at y = 0.
    /// </summary>
    private static readonly Vector2Int Right = new Vector2Int(1, 0);
    private static readonly Vector2Int Left = new Vector2Int(-1, 0);

    /// <summary>Boots; the scene's main camera hears the item sounds, which the sound table holds.</summary>
    private static void Boot()
    {
        RoundScene.Boot();
        NotificationTests.CreateMainCamera();
        // Reads the AudioManager's sound table through its private field, so each item sound can
        // be registered with a clip.
        var sounds = global::Boot.Get<SoundTable>(AudioManager.Instance, "m_SoundTable");
        // Each name gets one mono clip of 441 samples at 44100 Hz, which is 0.01 s, so the item
        // code finds a clip for every sound it plays.
        foreach (string name in new[] { "ItemSpawn0", "Wind0", "EatStar", "Ice0", "Holy1", "Dark1", "Coin0", "CoinEaten0", "Destroyed0", "Revive" })
            global::Boot.Get<Dictionary<string, AudioClip[]>>(sounds, "m_SfxGroupDictionary")[name] = new[] { AudioClip.Create(name, 441, 1, 44100, false) };
    }

    /// <summary>An item prefab with its Instance prefab, eaten effect and (Ice, Holy) bulb, as the item assets hold them.</summary>
    private static ItemType NewItem<T>(float probability = 1f) where T : Item
    {
        // The prefab takes T's name, and ItemType.Name below reuses it, so tests can match table
        // entries by type name, e.g. "Ice".
        var item = EngineHost.CreatePrefab(typeof(T).Name, typeof(T)).GetComponent<T>();
        item.Instance = EngineHost.CreatePrefab(typeof(T).Name + "Instance", typeof(MeshRenderer));
        var effect = EngineHost.CreatePrefab(typeof(T).Name + "Eaten", typeof(Effect)).GetComponent<Effect>();
        // The eaten effect neither plays on start nor owns particles, so it needs no particle
        // assets.
        effect.PlayOnStart = false;
        effect.Particles = new ParticleSystem[0];
        global::Boot.Set(item, "m_EatenEffectPrefab", effect);
        // A bulb is built on every call, but only Ice and Holy keep a reference to it.
        var bulb = EngineHost.CreatePrefab("Bulb", typeof(ItemBulb), typeof(MeshRenderer), typeof(TrailRenderer));
        global::Boot.Set(bulb.GetComponent<ItemBulb>(), "m_MeshRenderer", bulb.GetComponent<MeshRenderer>());
        global::Boot.Set(bulb.GetComponent<ItemBulb>(), "m_TrailRenderer", bulb.GetComponent<TrailRenderer>());
        if (item is Ice ice) ice.m_ItemBulbPrefab = bulb.GetComponent<ItemBulb>();
        if (item is Holy holy) holy.m_ItemBulbPrefab = bulb.GetComponent<ItemBulb>();
        if (item is DeathWave wave)
        {
            // A death wave also needs its ring prefab with a renderer before it can be eaten.
            var ring = EngineHost.CreatePrefab("Wave", typeof(DeathWaveInstance), typeof(MeshRenderer));
            global::Boot.Set(ring.GetComponent<DeathWaveInstance>(), "m_Renderer", ring.GetComponent<MeshRenderer>());
            global::Boot.Set(wave, "m_WaveInstancePrefab", ring.GetComponent<DeathWaveInstance>());
        }
        // Probability is the entry's weight in the spawner's draw; the default of 1 gives equal
        // weights.
        return new ItemType { Name = typeof(T).Name, ItemPrefab = item, Probability = probability };
    }

    /// <summary>The normal item table in ItemIdentity order (the fourth slot is Dark or DeathWave) and a coin table;
    /// the statuses get their durations and priorities (lower is stronger: Invincible, Dead, debuffs, Alive).</summary>
    private static void Items(GameObject root, bool deathWave = false)
    {
        var items = root.GetComponent<ItemManager>();
        // The order must match Settings.ItemEnable, which is a list of flags by slot. For example,
        // {false, true, false, false, false} enables only the second slot, Ice, as the first test
        // asserts through EnabledItems.
        global::Boot.Get<ItemTable>(items, "m_ItemDatabase").ItemTypeTable.AddRange(new[] {
            NewItem<Wind>(), NewItem<Ice>(), NewItem<Holy>(), deathWave ? NewItem<DeathWave>() : NewItem<Dark>(), NewItem<Star>() });
        global::Boot.Get<ItemTable>(items, "m_CoinDatabase").ItemTypeTable.Add(NewItem<Coin>());
        // The status table lives on the PlayerManager's StatusManager. Its entries are configured
        // in place, so every player in the round shares these values.
        List<Status> table = global::Boot.Get<StatusManager>(root.GetComponent<PlayerManager>(), "m_StatusManager").StatusTable;
        // Both arrays are indexed by the table's order, so the loop fails if the table holds more
        // than seven statuses.
        int[] priority = { 3, 1, 2, 2, 2, 0, 0 };
        float[] duration = { 5, 1, 5, 3, 4, 2, 5 };
        for (int i = 0; i < table.Count; i++)
        {
            table[i].Prioirty = priority[i];
            table[i].durationTime = duration[i];
        }
    }

    /// <summary>
    /// The ItemManager sits on the round's manager object, the same object the builders configure.
    /// </summary>
    private static ItemManager Manager() { return RoundScene.Manager.GetComponent<ItemManager>(); }

    /// <summary>
    /// Exactly one player must stand at that x; Single throws if the cell is empty or shared.
    /// </summary>
    private static PlayerController At(int x) { return MapManager.GetPlayers().Single(p => p.Position.x == x); }

    // In a round the game's spawners put an Ice and a coin on the board; the player who rolls over them slows
    // the other player for the Slow time (not itself) and earns the coin for the match and for its progress.
    [Fact]
    public void SpawnedItemsEatenInARound()
    {
        using (new World())
        {
            Boot();
            // Five cells with spawns at x = 0 and x = 4, so both items fall on x = 1 to 3, between
            // the players.
            Level level = RoundScene.MakeLevel(new[,] { { "spawn" }, { "basic" }, { "basic" }, { "basic" }, { "spawn" } }, 30);
            level.Settings.ItemEnable = new List<bool> { false, true, false, false, false };
            // A spawn every 0.2 s, capped at a single item, so later spawn times add nothing.
            level.Settings.ItemSpawnInterval = 0.2f;
            level.Settings.MaxSpawnedItemCount = 1;
            RoundScene.Start(level, 2, root =>
            {
                Items(root);
                global::Boot.Set(root.AddComponent<NormalItemSpawner>(), "m_ItemManager", root.GetComponent<ItemManager>());
                var coins = root.AddComponent<CoinSpawner>();
                global::Boot.Set(coins, "m_ItemManager", root.GetComponent<ItemManager>());
                // A zero delay, certain probability and a limit of one make the coin appear right
                // away and only once.
                global::Boot.Set(coins, "m_SpawnCoinTime", 0f);
                global::Boot.Set(coins, "m_SpawnCoinProb", 1f);
                global::Boot.Set(coins, "m_MaximumSpawnCoin", 1);
            });
            RoundScene.RunToPlay();
            ItemManager items = Manager();
            Assert.True(EngineHost.RunUntil(() => items.OnFieldItemTotalCount == 1 && items.OnFieldCoinTotalCount == 1, 100));
            Assert.Equal(new[] { "Ice" }, items.EnabledItems.Select(t => t.Name));
            // Ordering by Identity puts Ice before the coin whatever cells they landed on.
            Assert.Equal(new[] { typeof(Ice), typeof(Coin) }, items.ItemHolders.Where(h => h.OnGridItem).OrderBy(h => h.OnGridItem.Identity).Select(h => h.OnGridItem.GetType()));
            // The spawners stop at their limits.
            EngineHost.RunFrames(50);
            Assert.Equal(1, items.SpawnedItemCount);
            Assert.Equal(2, items.ItemHolders.Count(h => h.OnGridItem));

            // The eater starts at x = 0 and the other player at x = 4.
            PlayerController eater = At(0), other = At(4);
            var slowFrames = new List<int>();
            // Records the frame of every status change on the other player. The expected two
            // entries are the change into Slow and the one back to Alive.
            other.OnStatusChanged += (prev, next) => slowFrames.Add(Time.frameCount);
            int currency = PlayerPersistentData.PlayerProgress.Instance.Currency;
            var eaten = new List<Item>();
            eater.OnPlayerEatItemCallback += eaten.Add;
            // Three steps cover x = 1 to 3, so the eater passes over both items and stops before
            // the other player's cell.
            for (int i = 0; i < 3; i++) RoundScene.Step(eater.Identity, Right);

            Assert.Equal(new[] { 1, 6 }, eaten.Select(i => i.Identity).OrderBy(i => i));
            Assert.Equal(0, items.ItemHolders.Count(h => h.OnGridItem));
            Assert.Equal(0, items.OnFieldItemTotalCount);
            // One coin is worth 5, both in the round's count and in the persisted currency.
            Assert.Equal(5, eater.CoinCount);
            Assert.Equal(currency + 5, PlayerPersistentData.PlayerProgress.Instance.Currency);
            Assert.IsType<Alive>(eater.CurrStatus);
            Assert.Equal(StatusManager.StatusIdentity.Slow, (StatusManager.StatusIdentity)other.GetCurrentStatusID());
            // Slow halves the normal speed of 4, which is checked again after it wears off.
            Assert.Equal(2f, other.PhysicalSpeed);
            Assert.NotNull(Object.FindObjectOfType<ItemBulb>());

            // Slow lasts its 5 s, then the player is Alive at full speed.
            Assert.True(EngineHost.RunUntil(() => other.CurrStatus is Alive, 260));
            Assert.Equal(2, slowFrames.Count);
            // 5 s at about 50 frames a second is 250 frames, with one frame of slack each way.
            Assert.InRange(slowFrames[1] - slowFrames[0], 249, 251);
            Assert.Equal(4f, other.PhysicalSpeed);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // The spawner draws among the enabled items by their weights; with equal weights the first kind comes too.
    [Fact]
    public void SpawnerDrawsEveryEnabledItem()
    {
        using (new World())
        {
            Boot();
            // Seven cells leave five free cells, enough room for four items at once.
            Level level = RoundScene.MakeLevel(new[,] { { "spawn" }, { "basic" }, { "basic" }, { "basic" }, { "basic" }, { "basic" }, { "spawn" } }, 30);
            level.Settings.ItemEnable = new List<bool> { true, true, false, false, false };
            level.Settings.ItemSpawnInterval = 0.2f;
            // Four per spawn with a cap of four, so a single spawn fills the quota.
            level.Settings.NumOfItemPerSpawn = 4;
            level.Settings.MaxSpawnedItemCount = 4;
            RoundScene.Start(level, 2, root =>
            {
                Items(root);
                global::Boot.Set(root.AddComponent<NormalItemSpawner>(), "m_ItemManager", root.GetComponent<ItemManager>());
            });
            RoundScene.RunToPlay();
            // The draws come from Unity's generator, so a fixed state gives the same items every run.
            Random.InitState(3);
            ItemManager items = Manager();
            Assert.True(EngineHost.RunUntil(() => items.SpawnedItemCount == 4, 100));
            var kinds = items.ItemHolders.Where(h => h.OnGridItem).Select(h => h.OnGridItem.GetType()).Distinct();
            // Both enabled kinds appear; sorting by name puts Ice before Wind.
            Assert.Equal(new[] { typeof(Ice), typeof(Wind) }, kinds.OrderBy(t => t.Name));
        }
    }

    // Each item reaches the right players: Wind and Star the eater, Ice, Holy, Dark and the death wave the others,
    // never a player immune to items (Idle); Dark and the wave credit the eater with the kill.
    [Theory]
    [InlineData(typeof(Wind), StatusManager.StatusIdentity.Fast, true)]
    [InlineData(typeof(Star), StatusManager.StatusIdentity.Invincible, true)]
    [InlineData(typeof(Ice), StatusManager.StatusIdentity.Slow, false)]
    [InlineData(typeof(Holy), StatusManager.StatusIdentity.Confused, false)]
    [InlineData(typeof(Dark), StatusManager.StatusIdentity.Dead, false)]
    [InlineData(typeof(DeathWave), StatusManager.StatusIdentity.Dead, false)]
    public void ItemReachesTheRightPlayers(System.Type kind, StatusManager.StatusIdentity status, bool self)
    {
        using (new World())
        {
            Boot();
            Level level = RoundScene.MakeLevel(new[,] { { "spawn" }, { "basic" }, { "spawn" }, { "basic" }, { "spawn" } }, 30);
            // When the wave is tested it takes the Dark slot, so the table always holds five
            // entries.
            RoundScene.Start(level, 3, root => Items(root, kind == typeof(DeathWave)));
            RoundScene.RunToPlay();
            ItemManager items = Manager();
            ItemType type = items.EnabledItems.Single(t => t.ItemPrefab.GetType() == kind);
            // Spawns the item directly, without a spawner. It lands on a free cell, x = 1 or x =
            // 3.
            Assert.True(items.SpawnNormalItem(type));
            ItemHolder holder = items.ItemHolders.Single(h => h.OnGridItem);

            // Three players sit on the spawns at x = 0, 2 and 4. The middle one eats, so a player
            // stands on each side.
            PlayerController eater = At(2), immune = At(0), target = At(4);
            // The player at x = 0 is made Idle, which the test expects every item to leave
            // untouched.
            immune.ChangeStatus(StatusManager.StatusIdentity.Idle);
            var kills = new List<int>();
            eater.OnPlayerKillCallback += (victim, weapon) => kills.Add(victim);
            // Steps toward the item: left if it lies on x = 1, right if it lies on x = 3.
            RoundScene.Step(eater.Identity, holder.Grid.Position.x < 2 ? Left : Right);
            EngineHost.RunFrames(20);

            // Self items are checked on the eater, the others on the far player at x = 4.
            PlayerController hit = self ? eater : target;
            Assert.Equal(status, (StatusManager.StatusIdentity)hit.GetCurrentStatusID());
            Assert.IsType<Idle>(immune.CurrStatus);
            if (!self) Assert.IsType<Alive>(eater.CurrStatus);
            else Assert.IsType<Alive>(target.CurrStatus);
            // Only Dead items report a kill, with the target as victim; the other statuses leave
            // the list empty.
            Assert.Equal(status == StatusManager.StatusIdentity.Dead ? new[] { target.Identity } : new int[0], kills);
            Assert.Equal(0, items.OnFieldItemTotalCount);
            Assert.Null(holder.OnGridItem);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // The unlockable spawner puts the level item on the board once, 5 to 12.5 s into the round, only while the
    // player has unlockables available, drawn by weight; eating it unlocks the easiest locked built-in level and
    // spends one.
    [Theory]
    [InlineData(1)]
    [InlineData(0)]
    public void UnlockableSpawnsOnlyWhenAvailable(int available)
    {
        using (new World())
        {
            Boot();
            var progress = PlayerPersistentData.PlayerProgress.Instance;
            // One available unlockable allows a single spawn; zero allows none.
            progress.AvailableUnlockableCount = available;
            // Small is given the lower difficulty, so it is the level the item should unlock and
            // Cross stays locked.
            LevelDataManager.AllLevels[LevelDataManager.AllBuiltInLevels["Cross"]].Settings.Difficulty = 3;
            LevelDataManager.AllLevels[LevelDataManager.AllBuiltInLevels["Small"]].Settings.Difficulty = 1;
            var unlocked = new List<string>();
            LevelItem levelItem = null;
            // Row is a static field initialised with the class, so it is ready here even though it
            // is declared further down.
            RoundScene.Start(RoundScene.MakeLevel(Row, 30), 2, root =>
            {
                Items(root);
                // A light first entry: the draw must span both weights, so the heavy one is drawn.
                ItemType type = NewItem<LevelItem>(1000f);
                levelItem = (LevelItem)type.ItemPrefab;
                // A fresh event is created so the test's listener can record which level names get
                // unlocked.
                levelItem.OnUnlockNewLevel = new LevelItem.UnlockLevelEvent();
                levelItem.OnUnlockNewLevel.AddListener(unlocked.Add);
                var table = global::Boot.Get<ItemTable>(root.GetComponent<ItemManager>(), "m_UnlockableDatabase").ItemTypeTable;
                // The weight-1 entry goes in first and the weight-1000 entry second. The assertion
                // at the spawn checks that the heavy one is the item placed.
                table.Add(NewItem<LevelItem>(1f));
                table.Add(type);
                global::Boot.Set(root.AddComponent<UnlockableSpawner>(), "m_ItemManager", root.GetComponent<ItemManager>());
            });
            RoundScene.RunToPlay();
            ItemManager items = Manager();
            int start = Time.frameCount;
            // 700 frames is about 14 s, past the latest expected spawn time.
            bool spawned = EngineHost.RunUntil(() => items.ItemHolders.Any(h => h.OnGridItem), 700);
            Assert.Equal(available > 0, spawned);
            // The unlockable table holds both entries whether or not anything spawned.
            Assert.Equal(2, items.Unlockables.Count);
            if (spawned)
            {
                // 5 s to 12.5 s at about 50 frames a second is 250 to 625 frames, plus one frame
                // of slack.
                Assert.InRange(Time.frameCount - start, 250, 626);
                ItemHolder holder = items.ItemHolders.Single(h => h.OnGridItem);
                Assert.Same(levelItem, holder.OnGridItem);
                // After 400 more frames a single item is still on the board, so the spawner placed
                // it only once.
                EngineHost.RunFrames(400);
                Assert.Single(items.ItemHolders, h => h.OnGridItem);
                PlayerController eater = At(0);
                while (eater.Position.x < holder.Grid.Position.x) RoundScene.Step(eater.Identity, Right);
                Assert.Null(holder.OnGridItem);
            }
            Assert.Equal(available > 0 ? new[] { "Small" } : new string[0], unlocked);
            Assert.Equal(available > 0, progress.IsLevelUnlocked("Small"));
            Assert.False(progress.IsLevelUnlocked("Cross"));
            Assert.Equal(available > 0, LevelDataManager.FilteredLevelIds.Any(l => l.Value == "Small"));
            // The count ends at zero both ways: the one unlockable is spent, or none was
            // available.
            Assert.Equal(0, progress.AvailableUnlockableCount);
            Assert.Equal("", RoundScene.Errors());
        }
    }

    /// <summary>
    /// The five-cell row shared by the last three tests, with spawns at x = 0 and x = 4.
    /// </summary>
    private static readonly string[,] Row = { { "spawn" }, { "basic" }, { "basic" }, { "basic" }, { "spawn" } };

    /// <summary>The effect prefab of type T with no particles, as the player's effect components hold it.</summary>
    private static T NewEffect<T>() where T : Effect
    {
        var effect = EngineHost.CreatePrefab(typeof(T).Name, typeof(T)).GetComponent<T>();
        // Like the eaten effects, these do not play on start and carry no particles.
        effect.PlayOnStart = false;
        effect.Particles = new ParticleSystem[0];
        return effect;
    }

    // Status rules: debuffs of equal priority replace each other; a refreshable status asked again restarts its
    // timer; Invincible keeps debuffs and death out and wears off; Confused reverses the keys; Dead is not refreshed,
    // keeps debuffs out and ends in a respawn; Idle refuses everything. The player's effect components follow.
    [Fact]
    public void StatusPrioritiesRefreshAndTimers()
    {
        using (new World())
        {
            Boot();
            RoundScene.Start(RoundScene.MakeLevel(Row, 30), 2, root =>
            {
                Items(root);
                GameObject prefab = global::Boot.Get<GameObject>(root.GetComponent<PlayerManager>(), "PlayerPrefab");
                // The effect components go on the player prefab, so each spawned player gets them.
                global::Boot.Set(prefab.AddComponent<EffectOnDead>(), "m_ParticleEffect", NewEffect<DeathEffect>());
                global::Boot.Set(prefab.AddComponent<EffectOnInvincible>(), "m_ParticleEffect", NewEffect<InvincibleEffect>());
                prefab.AddComponent<EffectOnIdle>();
                // The skin asset names its renderer, which the effects show and hide.
                Skin skin = GameCollectables.Skins[0].SkinObject;
                // The effects show and hide this renderer. The speed-up shadows also copy the
                // skin's meshes through MeshFilters.
                skin.MainMeshRenderer = skin.GetComponent<MeshRenderer>();
                skin.MeshFilters = new List<MeshFilter> { skin.gameObject.AddComponent<MeshFilter>() };
                var shadow = EngineHost.CreatePrefab("Shadow", typeof(MeshFilter), typeof(MeshRenderer));
                global::Boot.Set(prefab.AddComponent<EffectOnSpeedUp>(), "m_ShadowGhostPrefab", shadow);
                var bulb = EngineHost.CreatePrefab("Trail", typeof(ItemBulb), typeof(MeshRenderer), typeof(TrailRenderer));
                global::Boot.Set(bulb.GetComponent<ItemBulb>(), "m_MeshRenderer", bulb.GetComponent<MeshRenderer>());
                global::Boot.Set(bulb.GetComponent<ItemBulb>(), "m_TrailRenderer", bulb.GetComponent<TrailRenderer>());
                global::Boot.Set(prefab.AddComponent<EffectOnAlive>(), "m_RespawnTrailPrefab", bulb.GetComponent<ItemBulb>());
            });
            RoundScene.RunToPlay();
            PlayerController a = At(0), b = At(4);

            // Slow and Fast share a priority, so Fast replaces Slow: the speed goes from 2 to 6.
            Assert.True(a.ChangeStatus(StatusManager.StatusIdentity.Slow));
            Assert.Equal(2f, a.PhysicalSpeed);
            Assert.True(a.ChangeStatus(StatusManager.StatusIdentity.Fast));
            Assert.Equal(6f, a.PhysicalSpeed);
            // 50 frames is about 1 s, so Fast's timer reads 2 of its 3 s. Asking for Fast again
            // resets it to 3.
            EngineHost.RunFrames(50);
            Assert.Equal(2f, a.StatusTimer, 2);
            Assert.True(a.ChangeStatus(StatusManager.StatusIdentity.Fast));
            Assert.Equal(3f, a.StatusTimer);
            Assert.Equal(6f, a.PhysicalSpeed);
            // A sped-up player leaves fading shadows as it rolls; at normal speed it leaves none.
            Transform shadows = GameObject.Find("Shadows_" + a.PlayerName).transform;
            System.Func<int> shown = () => Enumerable.Range(0, shadows.childCount).Count(i => shadows.GetChild(i).gameObject.activeSelf);
            RoundScene.Step(a.Identity, Right);
            Assert.InRange(shown(), 2, 10);

            Assert.True(a.ChangeStatus(StatusManager.StatusIdentity.Invincible));
            // Invincible sets its own speed and an additional priority of -9999, and both return
            // to normal when it ends.
            Assert.Equal(5.2f, a.PhysicalSpeed, 3);
            Assert.Equal(-9999, a.AdditionalPriority);
            Assert.Equal(3f, Object.FindObjectOfType<InvincibleEffect>().DestroyDelay);
            // The invincible player's mesh flickers away from its colour.
            EngineHost.RunFrames(3);
            Assert.NotEqual(a.PlayerColor, a.MeshColor);
            // Both a debuff and Dead are refused while Invincible.
            Assert.False(a.ChangeStatus(StatusManager.StatusIdentity.Slow));
            Assert.False(a.ChangeStatus(StatusManager.StatusIdentity.Dead));
            Assert.True(EngineHost.RunUntil(() => a.CurrStatus is Alive, 110));
            Assert.Equal(0, a.AdditionalPriority);
            Assert.Equal(a.PlayerColor, a.MeshColor);
            Assert.Equal(4f, a.PhysicalSpeed, 3);

            Assert.True(b.ChangeStatus(StatusManager.StatusIdentity.Confused));
            // The key is held until b starts moving, at most 5 frames. Right then moves b from x =
            // 4 to 3, the reversed direction.
            Rewired.ReInput.Host.PressKey(RoundScene.Key(b.Identity, Right));
            EngineHost.RunUntil(() => b.IsMoving, 5);
            Rewired.ReInput.Host.ReleaseKey(RoundScene.Key(b.Identity, Right));
            Assert.Equal(new Vector2Int(3, 0), b.Position);
            Assert.True(EngineHost.RunUntil(() => b.CurrStatus is Alive, 200));
            // DirectionMultiplier returns to 1 once Confused wears off.
            Assert.Equal(1, b.DirectionMultiplier);
            RoundScene.Step(a.Identity, Right);
            // At normal speed a step shows no shadow, so the earlier ones have faded.
            Assert.Equal(0, shown());

            Assert.True(a.ChangeStatus(StatusManager.StatusIdentity.Slow));
            // Dead outranks the debuff it replaces; afterwards a second Dead and a new debuff are
            // both refused.
            Assert.True(a.ChangeStatus(StatusManager.StatusIdentity.Dead));
            Assert.False(a.MainMeshRenderer.enabled);
            Assert.False(a.ChangeStatus(StatusManager.StatusIdentity.Dead));
            Assert.False(a.ChangeStatus(StatusManager.StatusIdentity.Slow));
            // While dead, the player is off the board at (-1, -1).
            Assert.Equal(new Vector2Int(-1, -1), a.Position);
            Assert.True(EngineHost.RunUntil(() => a.CurrStatus is Alive, 60));
            // The respawn puts the player back on one of the row's two spawns.
            Assert.Contains(a.Position, new[] { new Vector2Int(0, 0), new Vector2Int(4, 0) });
            Assert.True(a.MainMeshRenderer.enabled);
            Assert.Equal(4f, a.PhysicalSpeed, 3);

            // Idle makes the player immune to items, hides its mesh and refuses even Invincible.
            Assert.True(a.ChangeStatus(StatusManager.StatusIdentity.Idle));
            Assert.True(a.IsImmuneToItem);
            Assert.False(a.MainMeshRenderer.enabled);
            Assert.False(a.ChangeStatus(StatusManager.StatusIdentity.Invincible));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Tile effects: a fire kills who enters and burns out after its time (a newer fire replaces it); an umbrella
    // goes to the first player who enters, lasting the rest of the rain, and a second umbrella on the tile is refused;
    // an umbrella nobody took goes away when the rain stops.
    [Fact]
    public void FireBurnsOutAndUmbrellaShelters()
    {
        using (new World())
        {
            Boot();
            RoundScene.Start(RoundScene.MakeLevel(Row, 30), 2, root => Items(root));
            RoundScene.RunToPlay();
            PlayerController a = At(0);
            GridEffectHolder tile1 = MapManager.GetGrid(new Vector2Int(1, 0)).GridEffectHolder;
            GridEffectHolder tile2 = MapManager.GetGrid(new Vector2Int(2, 0)).GridEffectHolder;
            GridEffectHolder tile3 = MapManager.GetGrid(new Vector2Int(3, 0)).GridEffectHolder;

            // Two fires go on the same tile. Adding the second succeeds, stops the first one's
            // particles and leaves one effect.
            var fires = new[] { new GameObject("Fire").AddComponent<ParticleSystem>(), new GameObject("Fire").AddComponent<ParticleSystem>() };
            foreach (ParticleSystem particle in fires)
            {
                var burning = new BurningEffect();
                particle.Play();
                Assert.True(tile1.AddEffect(burning));
                // The burn time and particles are set after AddEffect, and both fires get the same
                // settings.
                burning.SetExtinctTime(1f);
                burning.SetParticleEffect(particle);
            }
            Assert.False(fires[0].isPlaying);
            Assert.Single(tile1.GridEffects);

            // Stepping from x = 0 onto the burning tile kills the player.
            RoundScene.Step(a.Identity, Right);
            Assert.True(a.IsDead());
            // After 35 frames the 1 s fire still burns, and it goes out within 20 more, about 50
            // frames in all.
            EngineHost.RunFrames(35);
            Assert.True(tile1.ContainEffect(GridEffectEnum.Burning));
            Assert.True(EngineHost.RunUntil(() => !tile1.ContainEffect(GridEffectEnum.Burning), 20));
            // The fire's particles stop when it goes out.
            Assert.False(fires[1].isPlaying);

            var left = new GameObject("Umbrella");
            var stopped = new UmbrellaEffect(0.5f);
            stopped.SetUmbrellaPrefab(left);
            Assert.True(tile3.AddEffect(stopped));
            // The tile already holds an umbrella, so the second one is refused.
            Assert.False(tile3.AddEffect(new UmbrellaEffect(0.5f)));
            Assert.True(EngineHost.RunUntil(() => a.CurrStatus is Alive, 60));
            // The dead player respawns at x = 0 while the untaken umbrella's 0.5 s runs out.
            Assert.Equal(new Vector2Int(0, 0), a.Position);
            Assert.True(EngineHost.RunUntil(() => !tile3.ContainEffect(GridEffectEnum.Umbrella), 30));
            // An untaken umbrella deactivates its object when it goes away.
            Assert.False(left.activeSelf);

            RoundScene.Step(a.Identity, Right);
            // Stepping onto x = 1 makes the player the tile's owner.
            Assert.Equal(a.Identity, tile1.Grid.Owner);
            var umbrella = new GameObject("Umbrella");
            var rain = new UmbrellaEffect(2f);
            rain.SetUmbrellaPrefab(umbrella);
            Assert.True(tile2.AddEffect(rain));
            RoundScene.Step(a.Identity, Right);
            // Entering the umbrella tile gives the player the attribute and hides the umbrella
            // object; the tile drops the effect on the next frame.
            Assert.True(a.HasAttribute(typeof(UmbrellaAttribute)));
            Assert.False(umbrella.activeSelf);
            EngineHost.RunFrame();
            Assert.Empty(tile2.GridEffects);
            // The attribute outlasts 100 frames and then ends within 40 more.
            EngineHost.RunFrames(100);
            Assert.True(a.HasAttribute(typeof(UmbrellaAttribute)));
            Assert.True(EngineHost.RunUntil(() => !a.HasAttribute(typeof(UmbrellaAttribute)), 40));
            Assert.Equal("", RoundScene.Errors());
        }
    }
}
