// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): scenes by build index.
// A scene's content is the build action the host registered for its index (EngineHost.RegisterScene);
// loading destroys the objects of the scenes left (except DontDestroyOnLoad ones) and runs that action.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.SceneInfo Info { get { return SceneManager.Info(m_Handle); } }

        public int buildIndex { get { return Info == null ? -1 : Info.BuildIndex; } }
        public string name { get { return Info == null ? null : Info.Name; } }

        /// <summary>
        /// Roots are gathered by scanning every live object for a parentless, non-asset one with
        /// this handle, so a scene that is no longer loaded or was never valid yields an empty
        /// array, whereas Unity throws an ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
                if (ReferenceEquals(go.transform.parent, null) && !go.m_IsAsset && go.m_SceneHandle == m_Handle) roots.Add(go);
            return roots.ToArray();
        }

        public override string ToString() { return name ?? "(invalid scene)"; }
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo
        {
            public int Handle, BuildIndex;
            public string Name;
        }

        sealed class Registration
        {
            public string Name;
            public Action Build;
        }

        sealed class LoadRequest
        {
            public AsyncOperation Operation;
            public int BuildIndex;
            public LoadSceneMode Mode;
        }

        static readonly Dictionary<int, Registration> s_Registered = new Dictionary<int, Registration>();
        static readonly Dictionary<int, SceneInfo> s_Scenes = new Dictionary<int, SceneInfo>();
        static readonly List<SceneInfo> s_Loaded = new List<SceneInfo>();
        static readonly List<LoadRequest> s_Requests = new List<LoadRequest>();
        static int s_NextHandle = 1;
        static int s_ActiveHandle;
        static int s_BuildingHandle;
        static int s_DontDestroyHandle;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // The scene a new GameObject goes to: the one being built, else the active one.
        internal static int ActiveHandle
        {
            get
            {
                if (s_BuildingHandle != 0) return s_BuildingHandle;
                return EnsureActive();
            }
        }

        // At start the scene with build index 0 is the active one.
        static int EnsureActive()
        {
            if (s_ActiveHandle == 0) s_ActiveHandle = NewScene(0).Handle;
            return s_ActiveHandle;
        }

        internal static SceneInfo Info(int handle)
        {
            SceneInfo info;
            return s_Scenes.TryGetValue(handle, out info) ? info : null;
        }

        internal static Scene SceneFromHandle(int handle) { return new Scene(handle); }

        static SceneInfo NewScene(int buildIndex)
        {
            Registration r;
            SceneInfo info = new SceneInfo
            {
                Handle = s_NextHandle++,
                BuildIndex = buildIndex,
                Name = buildIndex < 0 ? "DontDestroyOnLoad" : s_Registered.TryGetValue(buildIndex, out r) ? r.Name : "Scene" + buildIndex
            };
            s_Scenes[info.Handle] = info;
            if (buildIndex >= 0) s_Loaded.Add(info);
            return info;
        }

        internal static void Register(int buildIndex, string name, Action build)
        {
            s_Registered[buildIndex] = new Registration { Name = name, Build = build };
            foreach (SceneInfo s in s_Loaded)
                if (s.BuildIndex == buildIndex) s.Name = name;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (s_DontDestroyHandle == 0) s_DontDestroyHandle = NewScene(-1).Handle;
            if (root.m_IsAsset) return;
            Engine.SetHierarchyScene(root, s_DontDestroyHandle, false);
        }

        public static Scene GetActiveScene() { return new Scene(EnsureActive()); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Request(sceneBuildIndex, mode); }

        static AsyncOperation Request(int buildIndex, LoadSceneMode mode)
        {
            if (buildIndex < 0) return null;
            if (!s_Registered.ContainsKey(buildIndex))
            {
                Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            LoadRequest r = new LoadRequest { Operation = new AsyncOperation(), BuildIndex = buildIndex, Mode = mode };
            s_Requests.Add(r);
            return r.Operation;
        }

        // Called by the frame loop at the start of each frame: the first request's progress rises by 0.3 a frame up
        // to 0.9; once there and allowed to activate, the scene is swapped.
        internal static void ProcessLoads()
        {
            if (s_Requests.Count == 0) return;
            LoadRequest r = s_Requests[0];
            // Unlike Unity, where progress follows the actual load work, progress here climbs in
            // fixed steps per call. A load therefore takes a few frames whatever the scene holds,
            // and only the front request advances while later ones wait untouched.
            if (r.Operation.m_Progress < 0.9f)
            {
                r.Operation.m_Progress = Math.Min(0.9f, r.Operation.m_Progress + 0.3f);
                return;
            }
            if (!r.Operation.allowSceneActivation) return;
            s_Requests.RemoveAt(0);
            Activate(r);
        }

        static void Activate(LoadRequest r)
        {
            Scene old = GetActiveScene();
            if (r.Mode == LoadSceneMode.Single)
            {
                foreach (SceneInfo s in s_Loaded.ToArray())
                {
                    foreach (GameObject root in new Scene(s.Handle).GetRootGameObjects()) Engine.DestroyNow(root);
                    s_Loaded.Remove(s);
                }
            }
            SceneInfo info = NewScene(r.BuildIndex);
            if (r.Mode == LoadSceneMode.Single) s_ActiveHandle = info.Handle;
            Action build = s_Registered[r.BuildIndex].Build;
            s_BuildingHandle = info.Handle;
            try { if (build != null) build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_BuildingHandle = 0; }
            r.Operation.Finish();
            Scene loaded = new Scene(info.Handle);
            if (r.Mode == LoadSceneMode.Single) Raise(activeSceneChanged, d => d(old, loaded));
        }

        // Each handler on its own: one that throws is logged and the others still run.
        static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try { call((T)d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Reset()
        {
            s_Registered.Clear();
            s_Scenes.Clear();
            s_Loaded.Clear();
            s_Requests.Clear();
            s_ActiveHandle = s_BuildingHandle = s_DontDestroyHandle = 0;
            activeSceneChanged = null;
        }
    }
}
