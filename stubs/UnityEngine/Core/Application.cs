// Stand-in for Unity's UnityEngine.Application (engine not available here): paths (persistentDataPath is a
// temporary folder unless the host sets one), platform facts of the machine, and Quit (sends OnApplicationQuit).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_PersistentDataPath;
        internal static SystemLanguage? s_SystemLanguage;

        public static string persistentDataPath
        {
            get
            {
                // Unity uses a fixed per-product folder, but this stub defaults to a temp folder
                // named with the process ID, so saved data does not outlast a run unless the host
                // sets a path.
                if (s_PersistentDataPath == null)
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId, "persistent");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// This is settable here, whereas Unity's version is read-only.
        /// </summary>
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static RuntimePlatform platform
        {
            get
            {
                string n = OperatingSystem.IsWindows() ? "WindowsPlayer" : OperatingSystem.IsMacOS() ? "OSXPlayer" : "LinuxPlayer";
                return Enum.TryParse(n, out RuntimePlatform p) ? p : default(RuntimePlatform);
            }
        }

        // The machine's UI language (the host may set another through EngineHost.SystemLanguage).
        public static SystemLanguage systemLanguage
        {
            get
            {
                if (s_SystemLanguage.HasValue) return s_SystemLanguage.Value;
                CultureInfo c = CultureInfo.CurrentUICulture;
                string n = c.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
                    ? (c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? "ChineseTraditional" : "ChineseSimplified")
                    : c.TwoLetterISOLanguageName == "iv" ? "English" : c.Parent.EnglishName.Split(' ')[0];
                if (Enum.TryParse(n, out SystemLanguage l)) return l;
                // Unity returns SystemLanguage.Unknown for a language it cannot map, but this stub
                // returns English.
                return Enum.TryParse("English", out l) ? l : default(SystemLanguage);
            }
        }

        public static void Quit() { Quit(0); }

        public static void Quit(int exitCode)
        {
            Engine.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            EngineHost.QuitRequested = true;
            EngineHost.ExitCode = exitCode;
        }

        internal static void Reset()
        {
            s_SystemLanguage = null;
            targetFrameRate = -1;
            runInBackground = false;
            backgroundLoadingPriority = ThreadPriority.Normal;
        }
    }
}
