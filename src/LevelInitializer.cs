/// <summary>
/// Completes a level once: generated levels are built by MapGenerator and others parsed by
/// MapParser. Levels with a legal file format get a legality check, legacy levels get a refreshed
/// Guid, then the level is marked initialized.
/// </summary>
public static class LevelInitializer
{
    public static void InitializeLevel(ref Level lvl)
    {
        if (lvl.IsInitialized)
            return;
        else if (lvl.IsRandomlyGenerated)
            MapGenerator.Generate(ref lvl);
        else if (!lvl.IsRandomlyGenerated)
            MapParser.ParseLevelAdvancedData(ref lvl);

        if (lvl.FileFormatLegality == MapParser.IllegalFileFormat.None)
            lvl.LevelLegality = LevelLegalityChecker.Check(ref lvl);

        if (LevelAssetHelper.s_IsLegacy)
            lvl.UpdateGuid();

        lvl.IsInitialized = true;
    }
}
