// Stand-in for Unity's UnityEngine.GameObject (engine not available here): a named node holding components
// (the first is its Transform), with active flags, tags, layers and the scene it lives in.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;          // prefab made by the host: never active in a scene, gets no messages
        internal bool m_Destroying;
        internal int m_SceneHandle;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Components.Add(new Transform { m_GameObject = this });
            m_SceneHandle = SceneManager.ActiveHandle;
            Engine.Register(this);
            if (components != null)
                foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_IsAsset || !m_ActiveSelf) return false;
                Transform p = transform.parent;
                return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.OnActiveChanged(this, was);
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is taken here, and null or empty becomes "Untagged"; Unity throws a
            // UnityException when the tag is not defined in the project.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// A plain string comparison here; Unity also logs an error when the tag is not defined in
        /// the project.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public Scene scene
        {
            get { return SceneManager.SceneFromHandle(transform.root.gameObject.m_SceneHandle); }
        }

        // ---- components --------------------------------------------------------------------------------------

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return Collect<T>(false, false, true).ToArray(); }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(Collect<T>(false, false, true));
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> l = Collect<T>(true, false, includeInactive);
            return l.Count > 0 ? l[0] : default(T);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> l = Collect<Component>(true, false, includeInactive);
            return l.Find(c => type.IsInstanceOfType(c));
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, false, includeInactive).ToArray(); }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(Collect<T>(true, false, includeInactive));
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            List<T> l = Collect<T>(false, true, includeInactive);
            return l.Count > 0 ? l[0] : default(T);
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return Collect<T>(false, true, includeInactive).ToArray(); }

        // Components of type T on this object and, as asked, its descendants (depth first) or its ancestors.
        internal List<T> Collect<T>(bool children, bool parents, bool includeInactive)
        {
            List<T> result = new List<T>();
            // A destroyed object gives an empty list here; in Unity, calling these methods on a
            // destroyed GameObject throws MissingReferenceException.
            if (m_Destroyed) return result;
            if (parents)
            {
                for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
                    if (includeInactive || t.gameObject.activeInHierarchy) AddOwn(t.gameObject, result);
            }
            // The object the search starts on is searched even when it is inactive; only inactive children are skipped.
            else if (children && !includeInactive && !activeInHierarchy) AddOwn(this, result);
            else if (children) CollectChildren(this, result, includeInactive);
            else AddOwn(this, result);
            return result;
        }

        static void CollectChildren<T>(GameObject go, List<T> result, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            AddOwn(go, result);
            foreach (Transform child in go.transform.m_Children) CollectChildren(child.gameObject, result, includeInactive);
        }

        static void AddOwn<T>(GameObject go, List<T> result)
        {
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && c is T t) result.Add(t);
        }

        // ---- finding -----------------------------------------------------------------------------------------

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (slash < 0) { if (go.name == path) return go; continue; }
                if (!ReferenceEquals(go.transform.parent, null) || go.name != first) continue;
                Transform found = go.transform.Find(path.Substring(slash + 1));
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

    }
}
