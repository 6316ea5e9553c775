/*
 * Supplies fixed names and paths for saved data and configuration; only SaveDataPath is rooted in
 * Application.persistentDataPath.
 */
using UnityEngine;

public static class ApplicationDataPath
{
    public static string SaveDataMountName { get { return "saveData"; } }
    public static string SaveDataPath { get { return Application.persistentDataPath + "/SaveData.gry"; } }
    public static string ConfigDataPath { get { return "config.ini"; } }
}
