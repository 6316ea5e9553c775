// HOST'S PART of the UnityEngine stand-in (no Unity counterpart): what the engine itself would do around the
// game's scripts. The start program and the tests drive the stand-in world only through this class: run frames,
// register scenes, make prefabs, read the log, set the persistent data folder, reset everything.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // One line of the engine's log.
    public struct LogEntry
    {
        public LogType Type;
        public string Message;
        public string StackTrace;

        public override string ToString()
        {
            string text = Type == LogType.Log ? Message : "[" + Type + "] " + Message;
            return string.IsNullOrEmpty(StackTrace) ? text : text + "\n" + StackTrace;
        }
    }

    public static class EngineHost
    {
        static readonly List<LogEntry> s_Log = new List<LogEntry>();
        static readonly List<Action> s_ResetHooks = new List<Action>();

        /// <summary>Seconds one frame advances (unscaled); 0.02 unless set, so one fixed step a frame.</summary>
        public static float FrameDeltaTime { get; set; } = 0.02f;

        /// <summary>Number of frames run since the start or the last Reset (Time.frameCount).</summary>
        public static int CurrentFrame { get { return Time.frameCount; } }

        /// <summary>Set by Application.Quit (after OnApplicationQuit ran); RunFrames stops once it is set.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The code given to Application.Quit(int).</summary>
        public static int ExitCode { get; internal set; }

        /// <summary>Whether log lines are also written to the console (true unless set).</summary>
        public static bool EchoLogToConsole { get; set; } = true;

        /// <summary>Application.persistentDataPath (PlayerPrefs live there too); a temporary folder unless set.</summary>
        public static string PersistentDataPath
        {
            get { return Application.persistentDataPath; }
            set
            {
                Application.s_PersistentDataPath = value == null ? null : Path.GetFullPath(value);
                PlayerPrefs.Reset();
            }
        }

        /// <summary>Overrides Application.systemLanguage (null: the machine's language).</summary>
        public static SystemLanguage? SystemLanguage
        {
            get { return Application.s_SystemLanguage; }
            set { Application.s_SystemLanguage = value; }
        }

        /// <summary>Runs one frame: scene loads, fixed steps, Update, coroutines, Invoke timers, LateUpdate, destroys.</summary>
        public static void RunFrame() { Engine.RunFrame(FrameDeltaTime); }

        /// <summary>Runs up to count frames, stopping early once the application quit; returns the frames run.</summary>
        public static int RunFrames(int count)
        {
            int run = 0;
            for (; run < count && !QuitRequested; run++) RunFrame();
            return run;
        }

        /// <summary>Runs frames until condition holds (checked before each frame) or maxFrames ran; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (QuitRequested) return false;
                RunFrame();
            }
            return condition();
        }

        /// <summary>Says what the scene with this build index is: its name and the action creating its objects when it loads.
        /// At the start the active scene is build index 0 (its objects are created by the host itself).</summary>
        public static void RegisterScene(int buildIndex, string name, Action build) { SceneManager.Register(buildIndex, name, build); }

        /// <summary>A GameObject that is an asset (a prefab): it belongs to no scene, is never active in the hierarchy,
        /// gets no messages and is not found by Find. Children parented to it become part of it; Instantiate clones it
        /// into the active scene. Add components after parenting children so none of them is awoken.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.m_IsAsset = true;
            if (components != null)
                foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>The log since the start or the last Reset/ClearLog.</summary>
        public static IReadOnlyList<LogEntry> Log
        {
            get { lock (s_Log) return s_Log.ToArray(); }
        }

        public static void ClearLog() { lock (s_Log) s_Log.Clear(); }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), forgets scenes, coroutines, timers, the log and the quit
        /// flag, puts time back to 0 and clears the other stand-ins' statics. The persistent data folder is kept.</summary>
        public static void Reset()
        {
            bool echo = EchoLogToConsole;
            Engine.Reset();
            SceneManager.Reset();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            foreach (Action hook in s_ResetHooks.ToArray()) hook();
            QuitRequested = false;
            ExitCode = 0;
            FrameDeltaTime = 0.02f;
            EchoLogToConsole = echo;
            ClearLog();
        }

        // For the other stand-ins: a static reset of theirs to run on Reset (register it from a static constructor).
        internal static void AddResetHook(Action hook) { lock (s_ResetHooks) s_ResetHooks.Add(hook); }

        internal static void AddLog(LogType type, string message, string stackTrace)
        {
            LogEntry e = new LogEntry { Type = type, Message = message, StackTrace = stackTrace };
            lock (s_Log) s_Log.Add(e);
            if (EchoLogToConsole)
            {
                if (type == LogType.Log) Console.WriteLine(e.ToString());
                else Console.Error.WriteLine(e.ToString());
            }
        }
    }
}
