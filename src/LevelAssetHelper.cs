/*
 * Saves levels as PNG files made by passing the level's JSON and a level shot to
 * Steganography.Encode, and reads that JSON back through Steganography.Decode. Before saving, the
 * level is initialized, its Guid is recomputed and its settings are cleaned up. A raw-text variant
 * writes indented JSON instead of a PNG.
 */
using UnityEngine;

public static class LevelAssetHelper
{
    public const string c_RawTextFileExtension = ".map";
    public const string c_PngFileExtension = ".png";

    public const int c_PngWidth = 960;
    public const int c_PngHeight = 540;

    /// <summary>
    /// One texture is shared by every load. It is created on first use at 960x540, and each
    /// LoadImage replaces its pixels and size.
    /// </summary>
    private static Texture2D s_CacheLevelTexture2D = null;
    public static Texture2D CacheLevelTexture2D
    {
        get
        {
            if (s_CacheLevelTexture2D == null)
            {
                s_CacheLevelTexture2D = new Texture2D(c_PngWidth, c_PngHeight, TextureFormat.ARGB32, false, true);
            }
            return s_CacheLevelTexture2D;
        }
    }

    /// <summary>
    /// While this is true, Level.Factory reads level files as plain JSON text instead of decoding
    /// them from a PNG through LoadLevelJsonDataFromFile.
    /// </summary>
    public static bool s_IsLegacy = true;


    #region Paths
    #endregion
    #region Compress and Decompress

    public static string LoadLevelJsonDataFromFile(string folder, string file)
    {
        return Steganography.Decode(LoadLevelTexture2D(folder, file));
    }

    public static Texture2D LoadLevelTexture2D(string folder, string file)
    {
        byte[] pngBytes = FileSystem.File.ReadAllBytes(folder + file);
        CacheLevelTexture2D.LoadImage(pngBytes);

        // Returns the shared cache, so the next load overwrites this texture.
        return CacheLevelTexture2D;
    }

    public static Texture2D CreateLevelAssetTexture(Level lvl, Texture2D input)
    {
        // Refreshes the level's stored UniqueId from its current data before the JSON is encoded;
        // the JSON hashes the same data to get its own id.
        lvl.UpdateGuid();
        string json = lvl.ToJson(Newtonsoft.Json.Formatting.None);
        return Steganography.Encode(input, json);
    }

    public static void SaveLevelIntoFile(Level lvl, Texture2D levelShot, string folder, string filename)
    {
        // Initialization runs before the Guid is computed, so the id reflects the initialized
        // data.
        LevelInitializer.InitializeLevel(ref lvl);
        lvl.UpdateGuid();

        // Save.
        lvl.Settings.CleanUp();

        string title = System.IO.Path.GetFileNameWithoutExtension(filename);
        Debug.Log(folder + title);

        byte[] pngBytes = CreateLevelAssetTexture(lvl, levelShot).EncodeToPNG();

        // Any extension in filename is dropped, so 'Forest.map' in folder 'Levels/' is written as
        // 'Levels/Forest.png'.
        FileSystem.File.WriteAllBytes(folder + title + c_PngFileExtension, pngBytes);
    }

    public static void SaveLevelIntoRawTextFile(Level lvl, string folder, string filename)
    {
        LevelInitializer.InitializeLevel(ref lvl);
        lvl.UpdateGuid();

        // Save.
        lvl.Settings.CleanUp();

        string title = System.IO.Path.GetFileNameWithoutExtension(filename);
        Debug.Log(folder + title);

        string data = lvl.ToJson(Newtonsoft.Json.Formatting.Indented);

        // For example, 'Forest.png' becomes folder + 'Forest_raw_.map', which holds indented JSON.
        System.IO.File.WriteAllText(folder + title + "_raw_" + c_RawTextFileExtension, data);
    }

    #endregion
    #region Import and Export
    #endregion
    #region SubFuncs and Utilities for Debug
    #endregion
}
