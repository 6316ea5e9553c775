// Stand-in for Unity's Object.Instantiate (engine not available here): clones a GameObject hierarchy (or a
// ScriptableObject / other asset), copying fields as serialization would and remapping inner references.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

            GameObject source = original as GameObject;
            if (source == null && original is Component comp) source = comp.gameObject;
            if (source != null)
            {
                GameObject clone = CloneGameObject(source, parent, worldPositionStays, position, rotation, map);
                return (Object)map[original];
            }

            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Engine.NewInstance(original.GetType());
                Serialization.CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                Serialization.InitNullFields(copy);
                Engine.Register((ScriptableObject)copy);
                return copy;
            }
            copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            copy.NewIdentity();
            Serialization.CopyFields(original, copy, map, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneGameObject(GameObject source, Transform parent, bool worldPositionStays, Vector3? position,
            Quaternion? rotation, Dictionary<object, object> map)
        {
            GameObject root = Shell(source, map);
            root.name = source.name + "(Clone)";

            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (!(pair.Key is Component c) || c is Transform) continue;
                Serialization.CopyFields(c, pair.Value, map, 0);
                if (c is Behaviour b) ((Behaviour)pair.Value).SetEnabledQuietly(b.enabled);
                Serialization.InitNullFields(pair.Value);
            }

            Transform rt = root.transform;
            if (!ReferenceEquals(parent, null))
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                Engine.SetHierarchyScene(root, parent.gameObject.m_SceneHandle, parent.gameObject.m_IsAsset);
            }
            if (position.HasValue)
            {
                rt.rotation = rotation.Value;
                rt.position = position.Value;
            }
            else if (!ReferenceEquals(parent, null) && worldPositionStays)
            {
                rt.rotation = source.transform.rotation;
                rt.position = source.transform.position;
            }

            if (root.activeInHierarchy) Engine.Activate(root);
            return root;
        }

        // A copy of the object and its children with their components, not yet active (no messages sent).
        static GameObject Shell(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_ActiveSelf = false;
            map[source] = go;
            if (source.transform is RectTransform) Engine.EnsureRectTransform(go);
            go.transform.CopyFrom(source.transform);
            map[source.transform] = go.transform;
            go.tag = source.tag;
            go.layer = source.layer;

            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = (Component)Engine.NewInstance(c.GetType());
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                Engine.Track(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = Shell(child.gameObject, map);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            go.m_ActiveSelf = source.m_ActiveSelf;
            return go;
        }
    }
}
