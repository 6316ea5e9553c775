// The program's start: does what Unity would do at launch (see Boot.cs), runs frames until the Title scene is
// active, then quits the way a player would and prints what happened. Exits 1 if the title was not reached.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        Console.WriteLine("Booting: PreLoad scene, then Title (working directory " + Directory.GetCurrentDirectory() + ")");
        Boot.CreatePreLoadScene();
        bool reached = Boot.RunToTitle();

        Console.WriteLine("---");
        Console.WriteLine("Frames run: " + EngineHost.CurrentFrame + " (" + Time.time.ToString("0.00") + " s of game time)");
        Console.WriteLine("Active scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name
            + ", loading state: " + (SceneLoadingManager.Instance != null ? SceneLoadingManager.Instance.LoadingState.ToString() : "none"));
        Console.WriteLine("Game initialized: " + GameCore.IsGameInitialized);
        Console.WriteLine("config.ini: " + (File.Exists(ApplicationDataPath.ConfigDataPath) ? Path.GetFullPath(ApplicationDataPath.ConfigDataPath) : "missing"));
        Console.WriteLine("Save file: " + (File.Exists(ApplicationDataPath.SaveDataPath) ? ApplicationDataPath.SaveDataPath : "missing"));
        Console.WriteLine("Levels loaded: " + (LevelDataManager.AllLevels != null ? LevelDataManager.AllLevels.Count : 0));

        Application.Quit();
        Console.WriteLine("Quit: " + (EngineHost.QuitRequested ? "OnApplicationQuit ran" : "not requested"));
        EngineHost.Reset();

        Console.WriteLine(reached ? "Reached the title screen." : "The title screen was not reached.");
        return reached ? 0 : 1;
    }
}
