// Stand-in for Unity's UnityEngine.AssetBundle (engine not available here). An asset bundle file is a FOLDER of
// asset files (normally under StreamingAssets): LoadFromFile(path) opens the folder at path and returns null when
// it is missing. LoadAsset<T>(name) gives, in this order:
//   1. an asset the host's part registered for that bundle with
//        AssetBundle.RegisterAsset(string bundlePath, string assetName, Object asset)
//      (bundlePath is the path later passed to LoadFromFile; used for ScriptableObjects holding prefabs and other
//      assets that are not files). A bundle with registered assets opens even when its folder is missing;
//   2. for TextAsset (or Object), a TextAsset of the file in the folder whose name, with or without its
//      extension, matches assetName (case-insensitive);
//   otherwise null. Unload(true) destroys the TextAssets this bundle made; registered assets stay alive, since
//   they belong to the host and a later load hands them out again. Unload(false) just closes the bundle.
//   EngineHost.Reset forgets the registrations and the open bundles.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly Dictionary<string, Dictionary<string, Object>> s_Registered =
            new Dictionary<string, Dictionary<string, Object>>(StringComparer.Ordinal);
        private static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        static AssetBundle() { EngineHost.AddResetHook(ResetStandIn); }

        private readonly string m_Path;
        private readonly List<Object> m_Made = new List<Object>();

        private AssetBundle(string path)
        {
            m_Path = path;
            name = Path.GetFileName(path.TrimEnd('/', '\\'));
        }

        private static string Key(string path) { return Path.GetFullPath(path).TrimEnd('/', '\\'); }

        /// <summary>Host's part: hands an asset to the bundle at bundlePath under assetName.</summary>
        public static void RegisterAsset(string bundlePath, string assetName, Object asset)
        {
            lock (s_Registered)
            {
                Dictionary<string, Object> assets;
                string key = Key(bundlePath);
                if (!s_Registered.TryGetValue(key, out assets))
                {
                    assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
                    s_Registered[key] = assets;
                }
                assets[assetName] = asset;
            }
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = Key(path);
            lock (s_Registered)
            {
                foreach (AssetBundle b in s_Loaded)
                    if (b && b.m_Path == key)
                    {
                        Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                        return null;
                    }
                if (!Directory.Exists(key) && !s_Registered.ContainsKey(key)) return null;
                AssetBundle bundle = new AssetBundle(key);
                s_Loaded.Add(bundle);
                return bundle;
            }
        }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed) throw new InvalidOperationException("The AssetBundle has been unloaded.");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The input asset name cannot be null or empty.");
            lock (s_Registered)
            {
                Dictionary<string, Object> assets;
                Object registered;
                if (s_Registered.TryGetValue(m_Path, out assets) && assets.TryGetValue(name, out registered)
                    && registered && type.IsInstanceOfType(registered))
                    return registered;
            }
            if (!type.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(m_Path)) return null;
            string file = FindFile(name);
            if (file == null) return null;
            TextAsset asset = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            m_Made.Add(asset);
            return asset;
        }

        private string FindFile(string name)
        {
            string wanted = Path.GetFileName(name.Replace('\\', '/'));
            string byStem = null;
            foreach (string f in Directory.GetFiles(m_Path))
            {
                string fileName = Path.GetFileName(f);
                if (string.Equals(fileName, wanted, StringComparison.OrdinalIgnoreCase)) return f;
                if (byStem == null && string.Equals(Path.GetFileNameWithoutExtension(f), wanted, StringComparison.OrdinalIgnoreCase)) byStem = f;
            }
            return byStem;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Made) DestroyImmediate(o);
            m_Made.Clear();
            lock (s_Registered) s_Loaded.Remove(this);
            DestroyImmediate(this);
        }

        private static void ResetStandIn()
        {
            lock (s_Registered)
            {
                s_Registered.Clear();
                s_Loaded.Clear();
            }
        }
    }
}
