/*
 * Loads Unity asset bundles from the streaming assets folder on demand, caches each one under the
 * path it was requested with, and hands out single assets from them. LoadAssetOfType goes through
 * the cache, so a bundle is read from disk once until UnloadAsset drops it. Callers reach
 * everything through the lazily created shared Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundlesLoader
{
    public const string c_SkinBundlesPath = "/collectables/skin";
    public const string c_SkinCollectableListName = "MainSkinList";
    public const string c_LocalizationTextBundlesPath = "/localization/text";
    private static AssetBundlesLoader s_Instance;
    public static AssetBundlesLoader Instance
    {
        get 
        {
            if(s_Instance == null)
            {
                s_Instance = new AssetBundlesLoader();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Keyed by the relative path passed in, such as c_SkinBundlesPath, not by the full file path.
    /// </summary>
    private Dictionary<string, AssetBundle> m_AssetBundles;

    private AssetBundlesLoader()
    {
        m_AssetBundles = new Dictionary<string, AssetBundle>();
    }

    public T LoadAssetOfType<T>(string assetBundleName, string assetName) where T : Object
    {
        // A bundle that failed to load yields null here, so the caller gets null and no second
        // error is logged.
        var avatarCollectionBundles = loadAssetBundles(assetBundleName);
        if(avatarCollectionBundles == null)
        {
            return null;
        }
        var asset = avatarCollectionBundles.LoadAsset<T>(assetName);
        if(asset == null)
        {
            Debug.LogError("The given asset " + assetName + " is not found in asset bundle " + assetBundleName);
        }
        return asset;
    }

    public void UnloadAsset(string assetBundleName)
    {
        unloadAssetBundles(assetBundleName);
    }

    private AssetBundle loadAssetBundles(string path)
    {
        if(m_AssetBundles.ContainsKey(path))
        {
            return m_AssetBundles[path];
        }
        
        // The path is appended with no separator, so it must begin with a slash, as the path
        // constants here do.
        string aResourceString = Application.streamingAssetsPath + path;
        AssetBundle aAssetBundle = AssetBundle.LoadFromFile (aResourceString);
        // Failed loads are not cached, so the next request for the same path tries the disk again.
        if(aAssetBundle)
        {
            m_AssetBundles.Add(path, aAssetBundle);
        }
        else
        {
            Debug.LogError ("Oops! The given assetbundle is not found: "  + aResourceString + "\n");
        }
        return aAssetBundle;
    }

    private void unloadAssetBundles(string path)
    {
        // The indexer throws KeyNotFoundException for a path that was never loaded; Unload(true)
        // also destroys assets already taken from the bundle.
        m_AssetBundles[path].Unload(true);
        m_AssetBundles.Remove(path);
    }
}
