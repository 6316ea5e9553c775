// Stand-in for the inside of Unity's player loop (engine not available here): the live objects, messages found by
// name, activation (Awake/OnEnable/OnDisable), AddComponent, destruction, and one frame's phases.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Engine
    {
        // The messages a type answers, found by name on the type or a base class (private or public, no parameters).
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
            public bool RunsInFrames { get { return Start != null || FixedUpdate != null || Update != null || LateUpdate != null; } }
        }

        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_FrameComponents = new List<Component>();
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroys = new List<KeyValuePair<Object, double>>();
        static bool s_InFrame;

        // ---- messages ----------------------------------------------------------------------------------------

        internal static Messages MessagesOf(Type t)
        {
            Messages m;
            if (s_Messages.TryGetValue(t, out m)) return m;
            m = new Messages
            {
                Awake = FindMethod(t, "Awake", 0),
                OnEnable = FindMethod(t, "OnEnable", 0),
                Start = FindMethod(t, "Start", 0),
                FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                Update = FindMethod(t, "Update", 0),
                LateUpdate = FindMethod(t, "LateUpdate", 0),
                OnDisable = FindMethod(t, "OnDisable", 0),
                OnDestroy = FindMethod(t, "OnDestroy", 0),
            };
            s_Messages[t] = m;
            return m;
        }

        // The most derived instance method of that name taking paramCount parameters.
        internal static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            for (Type c = t; c != null && c != typeof(Object) && c != typeof(object); c = c.BaseType)
                foreach (MethodInfo m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount) return m;
            return null;
        }

        // Calls a message; an exception is logged and the caller goes on. A message returning IEnumerator runs as a coroutine.
        internal static void Call(Object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return;
            object result;
            try { result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e, target); return; }
            // In this stub, any message that returns IEnumerator starts a coroutine, including
            // Awake, OnEnable and Update; Unity runs only Start and a few event messages as
            // coroutines and reports a script error for the others.
            if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
                Coroutines.Start(mb, routine, m.Name);
        }

        // Sends a message to every script on an active object (OnApplicationQuit).
        internal static void SendToAll(string name)
        {
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed) Call(c, FindMethod(c.GetType(), name, 0));
            }
        }

        // ---- registry ----------------------------------------------------------------------------------------

        internal static void Register(GameObject go) { s_GameObjects.Add(go); }

        internal static void Register(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
            Messages m = MessagesOf(so.GetType());
            Call(so, m.Awake);
            if (so.m_Destroyed) return;
            so.m_EnabledState = true;
            Call(so, m.OnEnable);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) yield break;
            foreach (GameObject go in LiveGameObjects())
            {
                if (go.m_IsAsset || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (GameObject g in s_GameObjects)
            {
                if (ReferenceEquals(g, go)) return i;
                if (!g.m_Destroyed && ReferenceEquals(g.transform.parent, null) && g.m_SceneHandle == go.m_SceneHandle) i++;
            }
            return -1;
        }

        internal static void SetHierarchyScene(GameObject go, int sceneHandle, bool isAsset)
        {
            go.m_SceneHandle = sceneHandle;
            go.m_IsAsset = isAsset;
            foreach (Transform child in go.transform.m_Children) SetHierarchyScene(child.gameObject, sceneHandle, isAsset);
        }

        internal static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- components --------------------------------------------------------------------------------------

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.Name));
                return null;
            }
            if (typeof(RectTransform).IsAssignableFrom(type)) return EnsureRectTransform(go);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r == null || r == typeof(Transform)) continue;
                    if (typeof(RectTransform).IsAssignableFrom(r)) EnsureRectTransform(go);
                    else if (Object.IsNull(go.GetComponent(r)) && !r.IsAbstract && !r.IsInterface) AddComponent(go, r);
                }

            Component c = (Component)NewInstance(type);
            c.m_GameObject = go;
            Serialization.InitNullFields(c);
            go.m_Components.Add(c);
            Track(c);
            if (go.activeInHierarchy) AwakeAndEnable(c);
            return c;
        }

        internal static void Track(Component c)
        {
            if (MessagesOf(c.GetType()).RunsInFrames) s_FrameComponents.Add(c);
        }

        // Swaps a GameObject's Transform for a RectTransform holding the same place in the hierarchy.
        internal static RectTransform EnsureRectTransform(GameObject go)
        {
            Transform old = go.transform;
            if (old is RectTransform rt) return rt;
            RectTransform r = new RectTransform { m_GameObject = go, m_Awoken = true };
            r.CopyFrom(old);
            r.m_Parent = old.m_Parent;
            if (!ReferenceEquals(r.m_Parent, null)) r.m_Parent.m_Children[r.m_Parent.m_Children.IndexOf(old)] = r;
            r.m_Children.AddRange(old.m_Children);
            foreach (Transform child in r.m_Children) child.m_Parent = r;
            old.m_Children.Clear();
            go.m_Components[0] = r;
            old.m_Destroyed = true;
            return r;
        }

        // ---- activation --------------------------------------------------------------------------------------

        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now) Activate(go);
            else if (wasActive && !now) Deactivate(go);
        }

        // Awake (first time) and OnEnable for each component of an object that became active, then its active children.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!c.m_Destroyed && ReferenceEquals(c.m_GameObject, go)) AwakeAndEnable(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (child.gameObject.m_ActiveSelf && ReferenceEquals(child.m_Parent, go.transform) && !child.m_Destroyed) Activate(child.gameObject);
            }
        }

        internal static void AwakeAndEnable(Component c)
        {
            Messages m = MessagesOf(c.GetType());
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, m.Awake);
            }
            if (!c.m_Destroyed && !c.m_EnabledState && c.IsEnabledFlag && c.m_GameObject.activeInHierarchy)
            {
                c.m_EnabledState = true;
                if (!c.m_Started && m.RunsInFrames) s_PendingStart.Add(c);
                Call(c, m.OnEnable);
            }
        }

        // OnDisable for each enabled component of an object that became inactive and its children; coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) Disable(c, true);
            foreach (Transform child in go.transform.m_Children.ToArray()) Deactivate(child.gameObject);
        }

        static void Disable(Component c, bool stopCoroutines)
        {
            if (c.m_EnabledState)
            {
                c.m_EnabledState = false;
                Call(c, MessagesOf(c.GetType()).OnDisable);
            }
            if (stopCoroutines && c is MonoBehaviour mb) Coroutines.StopAllOf(mb);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || ReferenceEquals(b.m_GameObject, null) || !b.m_Awoken || !b.m_GameObject.activeInHierarchy) return;
            if (b.enabled && !b.m_EnabledState) AwakeAndEnable(b);
            else if (!b.enabled) Disable(b, false);
        }

        // ---- destruction -------------------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, delay)));
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<Object> due = new List<Object>();
                s_PendingDestroys.RemoveAll(p =>
                {
                    if (p.Value > Time.s_Time + 1e-6) return false;
                    due.Add(p.Key);
                    return true;
                });
                if (due.Count == 0) return;
                foreach (Object o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t)
                Debug.LogError("Destroying the Transform of '" + t.name + "' is not permitted; destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponent(c);
            else if (obj is ScriptableObject so)
            {
                Messages m = MessagesOf(so.GetType());
                if (so.m_EnabledState) { so.m_EnabledState = false; Call(so, m.OnDisable); }
                Call(so, m.OnDestroy);
                so.m_Destroyed = true;
                s_ScriptableObjects.Remove(so);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroying) return;
            MarkDestroying(go, true);
            if (go.activeInHierarchy) Deactivate(go);
            SendOnDestroy(go);
            Transform parent = go.transform.m_Parent;
            if (!ReferenceEquals(parent, null)) parent.m_Children.Remove(go.transform);
            MarkDestroyed(go);
        }

        static void MarkDestroying(GameObject go, bool value)
        {
            go.m_Destroying = value;
            foreach (Transform child in go.transform.m_Children) MarkDestroying(child.gameObject, value);
        }

        static void SendOnDestroy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c.m_Awoken && !c.m_Destroyed) Call(c, MessagesOf(c.GetType()).OnDestroy);
            foreach (Transform child in go.transform.m_Children.ToArray()) SendOnDestroy(child.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb) { Coroutines.StopAllOf(mb); Invoker.Cancel(mb, null); }
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) MarkDestroyed(child.gameObject);
        }

        static void DestroyComponent(Component c)
        {
            Disable(c, true);
            if (c.m_Awoken) Call(c, MessagesOf(c.GetType()).OnDestroy);
            if (!ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb) Invoker.Cancel(mb, null);
        }

        // ---- the frame ---------------------------------------------------------------------------------------

        internal static void RunFrame(float deltaTime)
        {
            if (s_InFrame) throw new InvalidOperationException("RunFrame called from inside a frame.");
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                // In this stub, time advances by the whole deltaTime, so after a long frame the
                // loop below runs as many fixed steps as fit, with no cap; Unity clamps a frame's
                // advance to Time.maximumDeltaTime.
                float scaled = deltaTime * Time.timeScale;
                Time.s_DeltaTime = scaled;
                Time.s_UnscaledTime += deltaTime;
                Time.s_Time += scaled;

                // The input devices are read once at the start of a frame (Rewired stand-in).
                Guard(Rewired.ReInput.Host.Update);
                Guard(SceneManager_ProcessLoads);

                while (Time.timeScale > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_InFixedStep = true;
                    try
                    {
                        RunStarts();
                        Each(m => m.FixedUpdate);
                        Coroutines.AfterFixedStep();
                    }
                    finally { Time.s_InFixedStep = false; }
                }

                RunStarts();
                Each(m => m.Update);
                Coroutines.StepFrame();
                Invoker.Step();
                RunStarts();
                Each(m => m.LateUpdate);
                ProcessDestroys();
                Coroutines.EndOfFrame();
                ProcessDestroys();
                Compact();
            }
            finally { s_InFrame = false; }
        }

        static void SceneManager_ProcessLoads() { SceneManagement.SceneManager.ProcessLoads(); }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Start for every enabled component that has not started yet (including ones the Starts create).
        static void RunStarts()
        {
            for (int guard = 0; guard < 100 && s_PendingStart.Count > 0; guard++)
            {
                Component[] pending = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                bool ran = false;
                foreach (Component c in pending)
                {
                    if (c.m_Destroyed || c.m_Started) continue;
                    if (!c.m_EnabledState) { s_PendingStart.Add(c); continue; }
                    c.m_Started = true;
                    ran = true;
                    Call(c, MessagesOf(c.GetType()).Start);
                }
                if (!ran) break;
            }
        }

        static void Each(Func<Messages, MethodInfo> pick)
        {
            foreach (Component c in s_FrameComponents.ToArray())
            {
                if (c.m_Destroyed || !c.m_Started || !c.m_EnabledState) continue;
                Call(c, pick(MessagesOf(c.GetType())));
            }
        }

        static void Compact()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_FrameComponents.RemoveAll(c => c.m_Destroyed);
            s_PendingStart.RemoveAll(c => c.m_Destroyed);
        }

        // Destroys every object (OnDisable/OnDestroy run) and forgets all state.
        internal static void Reset()
        {
            s_InFrame = false;
            foreach (GameObject go in LiveGameObjects())
                if (!go.m_Destroyed && ReferenceEquals(go.transform.parent, null)) DestroyGameObject(go);
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray()) DestroyNow(so);
            s_GameObjects.Clear();
            s_FrameComponents.Clear();
            s_PendingStart.Clear();
            s_ScriptableObjects.Clear();
            s_PendingDestroys.Clear();
            Coroutines.Reset();
            Invoker.Reset();
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
