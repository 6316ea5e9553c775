using System;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh stand-in world for one test: an empty engine, a temporary working directory (config.ini goes
/// there) and persistent data folder. Disposing resets the engine and the game's boot flag.
/// </summary>
public sealed class World : IDisposable
{
    private readonly string m_OldDirectory = Directory.GetCurrentDirectory();
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public World()
    {
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
        EngineHost.EchoLogToConsole = false;
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Folder, "persistent");
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        typeof(GameCore).GetProperty("IsGameInitialized", BindingFlags.Static | BindingFlags.Public).SetValue(null, false);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        Directory.SetCurrentDirectory(m_OldDirectory);
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
