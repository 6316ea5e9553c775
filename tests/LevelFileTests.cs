/*
 * Round-trip and validation tests for level files. SetUpGridTypes must run before MakeLevel,
 * because the letter-to-type lookup goes through the grid type manager it initializes. Each level
 * is saved as a PNG and as a raw .map file and read back, then checked by LevelInitializer and
 * LevelLegalityChecker. Other tests cover the Steganography text codec and Easy Save's texture
 * writer and reader. The static LevelAssetHelper.s_IsLegacy flag is switched during the round trip
 * and restored afterwards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test runs inside its own World, except the two codec tests, which only build textures and
/// streams.
/// </summary>
public class LevelFileTests
{
    /// <summary>The grid type manager as PreLoad holds it; collapse tiles cannot be owned.</summary>
    internal static GridTypeTable SetUpGridTypes()
    {
        GridTypeTable table = Boot.CreateGridTypeTable();
        // The collapse type is changed in the table before the manager is given it and
        // initialized. Init runs last, after the table field is set.
        Boot.Set(table.GetGridTypeByName("collapse"), "m_IsOwnable", false);
        var manager = Boot.Add<GridTypeManager>("GridTypeManager");
        Boot.Set(manager, "m_GridTypeTable", table);
        manager.Init();
        return table;
    }

    /// <summary>A level from rows of letters: row = x, letter = y (s spawn, b basic, e empty, t teleport, m master, v slave, c collapse).</summary>
    internal static Level MakeLevel(string name, params string[] rows)
    {
        var names = new System.Collections.Generic.Dictionary<char, string>
        { { 's', "spawn" }, { 'b', "basic" }, { 'e', "empty" }, { 't', "teleport" }, { 'm', "master" }, { 'v', "slave" }, { 'c', "collapse" } };
        // Rows are flattened in order, so the cell in row x and letter y lands at index x * width
        // + y, where width is the length of the first row. An unknown letter throws
        // KeyNotFoundException from the dictionary.
        GridData[] grids = rows.SelectMany(row => row.Select(ch => GridData.GetGridData(names[ch]))).ToArray();
        // The size is (row count, first row's length). Rows of unequal length would not match it.
        return Level.Factory.CreateLevel(name, grids, new Vector2Int(rows.Length, rows[0].Length), new LevelSettings(true));
    }

    // A level saved as a PNG and as a raw .map file is read back with the same content and id.
    [Fact]
    public void LevelWrittenAsPngAndRawMapReadsBackEqual()
    {
        using (var world = new World())
        {
            SetUpGridTypes();
            Level level = MakeLevel("Pond", "sbbs", "bvtb", "bmcb", "tbbe", "sbbs");
            level.LevelDescription = "A pond";
            // Index 4 * 4 + 1 = 17 is the second letter of the last row, a basic cell, so the
            // group value sits on a plain tile.
            level.Grids[4 * 4 + 1].ChangeParameterValue("GridGroup", 7);
            level.Settings.Objective = LevelSettings.GameObjective.Goal;
            // Saving rewrites this TimeId to 60, as asserted just after the save. The JSON
            // comparison below is made against the level after that change.
            level.Settings.TimeId = 99;
            level.Settings.Goal = 12;
            string folder = world.Folder + "/";
            // The flag is static and shared by every test, so its value is kept here and put back
            // in the finally block.
            bool wasLegacy = LevelAssetHelper.s_IsLegacy;
            try
            {
                LevelAssetHelper.s_IsLegacy = false;
                LevelAssetHelper.SaveLevelIntoFile(level, new Texture2D(LevelAssetHelper.c_PngWidth, LevelAssetHelper.c_PngHeight), folder, "Pond.lvl");
                Assert.Equal(60, level.Settings.TimeId);
                byte[] png = File.ReadAllBytes(folder + "Pond.png");
                // These bytes are the PNG signature: 0x89 followed by the letters PNG.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
                Level fromPng = Level.Factory.GetLevelSynchronously(folder, "Pond.png", 5);

                // Passing the PNG name produces the file "Pond_raw_.map", which is read back below
                // with the legacy flag set.
                LevelAssetHelper.SaveLevelIntoRawTextFile(level, folder, "Pond.png");
                LevelAssetHelper.s_IsLegacy = true;
                Level fromMap = Level.Factory.GetLevelSynchronously(folder, "Pond_raw_.map", 5);

                foreach (Level read in new[] { fromPng, fromMap })
                {
                    Assert.Equal(level.UniqueId, read.UniqueId);
                    // Compact JSON of both levels must match exactly, which covers every
                    // serialized field at once.
                    Assert.Equal(level.ToJson(Newtonsoft.Json.Formatting.None), read.ToJson(Newtonsoft.Json.Formatting.None));
                    Assert.Equal("Pond", read.RawLevelName);
                    Assert.Equal(new Vector2Int(5, 4), read.Size);
                    // Index 1 * 4 + 1 = 5 is the v in "bvtb".
                    Assert.Equal("slave", read.Grids[1 * 4 + 1].TypeName);
                    Assert.Equal(7, read.Grids[17].GetParameterValue("GridGroup"));
                    Assert.Equal(LevelSettings.GameObjective.Goal, read.Settings.Objective);
                    Assert.Equal(12, read.Settings.Goal);

                    // What was read is parsed and checked by the initializer.
                    Level parsed = read;
                    // A foreach iteration variable cannot be passed by ref, so the initializer is
                    // given the local copy instead.
                    LevelInitializer.InitializeLevel(ref parsed);
                    // The s letters sit at the corners of rows 0 and 4: 0, 3, 16 and 19. The
                    // teleports are at row 1 letter 2 (6) and row 3 letter 0 (12).
                    Assert.Equal(new[] { 0, 3, 16, 19 }, parsed.SpawnGridIndices);
                    Assert.Equal(new[] { 6, 12 }, parsed.TeleportGridIndices);
                    // Row 2 letter 1 gives 9, the master, and its one slave is index 5.
                    Assert.Equal(9, Assert.Single(parsed.MasterSlavePairList).MasterIndex);
                    Assert.Equal(new[] { 5 }, parsed.MasterSlavePairList[0].SlaveIndexList);
                    // The test expects 18 of the 20 cells. The grid holds one e cell and one c
                    // cell.
                    Assert.Equal(18, parsed.AvailableCount);
                    Assert.Equal(LevelLegalityChecker.IllegalLevelCase.None, parsed.LevelLegality);
                    Assert.True(parsed.IsLegal);
                }
            }
            finally { LevelAssetHelper.s_IsLegacy = wasLegacy; }
        }
    }

    // The checker's rules, each reached by a level that breaks only that rule.
    [Theory]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.None, new[] { "sbbs", "bmvb", "bbvb", "sbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.MoreSpawnGrid, new[] { "sbbs", "bbbb", "sbbb" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.SingleTeleport, new[] { "sbbs", "btbb", "sbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.None, new[] { "sbbs", "btbt", "sbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.Disownable, new[] { "ss", "ss" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.SafeCollapse, new[] { "sbbbs", "beeeb", "becee", "beeeb", "sbbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.None, new[] { "sbbbs", "beeeb", "becbb", "beeeb", "sbbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.MasterNoSlave, new[] { "sbbs", "bmbb", "sbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.MasterNeighbors, new[] { "sbbs", "bmmv", "sbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.MultipleMaster, new[] { "sbbs", "mvvm", "sbbs" })]
    [InlineData(LevelLegalityChecker.IllegalLevelCase.NoMaster, new[] { "sbbs", "bmvb", "bbbv", "sbbs" })]
    public void InitializerRecordsTheFirstBrokenRule(LevelLegalityChecker.IllegalLevelCase expected, string[] rows)
    {
        using (new World())
        {
            SetUpGridTypes();
            Level level = MakeLevel("Case", rows);
            level.IsInitialized = false;
            LevelInitializer.InitializeLevel(ref level);
            // IsLegal is expected to be true exactly when the recorded case is None.
            Assert.Equal(expected, level.LevelLegality);
            Assert.Equal(expected == LevelLegalityChecker.IllegalLevelCase.None, level.IsLegal);
        }
    }

    // "SelectableRule" bits turn rules off: an unsafe collapse tile and touching masters then pass.
    [Theory]
    [InlineData(1, new[] { "sbbbs", "beeeb", "becee", "beeeb", "sbbbs" })]
    [InlineData(2, new[] { "sbbs", "mvvm", "sbbs" })]
    public void SelectableRuleBitsTurnRulesOff(int rule, string[] rows)
    {
        using (new World())
        {
            SetUpGridTypes();
            // The bit value comes from the inline data: 1 for the collapse layout, 2 for the
            // two-master layout. It is stored before the level is built and checked.
            PlayerPrefs.SetInt("SelectableRule", rule);
            Level level = MakeLevel("Case", rows);
            // Check is called directly, without the initializer, and must return None.
            Assert.Equal(LevelLegalityChecker.IllegalLevelCase.None, LevelLegalityChecker.Check(ref level));
        }
    }

    // An image that carries no level (its length header exceeds the pixels) is refused, not misread.
    [Fact]
    public void DecodeRefusesAnImageWithoutLevelData()
    {
        var blank = new Texture2D(8, 8);
        // The count is 64, one entry per pixel of the 8 × 8 texture.
        Color32[] white = Enumerable.Repeat(new Color32(255, 255, 255, 255), 64).ToArray();
        blank.SetPixels32(white);
        Assert.Throws<FormatException>(() => Steganography.Decode(blank));
        // A 2 × 2 texture is too small for this text, and Encode refuses it with an
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => Steganography.Encode(new Texture2D(2, 2), "longer than twelve bits"));
        // The same blank texture does carry a short string once it has been encoded.
        Assert.Equal("ok", Steganography.Decode(Steganography.Encode(blank, "ok")));
    }

    // A texture saved through Easy Save's raw texture type loads back with its size, format and pixels.
    [Fact]
    public void RawTextureSavedThroughEasySaveLoadsBack()
    {
        var image = new Texture2D(3, 2, TextureFormat.RGB24, false);
        image.SetPixel(2, 1, new Color32(10, 20, 30, 255));
        var stream = new MemoryStream();
        // The writer and the reader share one MemoryStream.
        new ES2Writer { writer = new BinaryWriter(stream) }.Write(image);
        // The stream is rewound after writing. Without this, the reader would start at the end of
        // the data.
        stream.Position = 0;
        Texture2D loaded = new ES2Reader { reader = new BinaryReader(stream) }.Read<Texture2D>();
        // Comparing tuples checks width, height and format in one assertion.
        Assert.Equal((3, 2, TextureFormat.RGB24), (loaded.width, loaded.height, loaded.format));
        Assert.Equal(image.GetPixels32(), loaded.GetPixels32());
    }
}
