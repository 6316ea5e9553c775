// Stand-in for Unity's serialization as it shows to scripts (engine not available here): which fields are
// serialized, filling null serialized collections/classes (AddComponent, CreateInstance), and the field copy
// Instantiate makes, pointing references into the original hierarchy at the clone's counterparts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        const int MaxDepth = 10;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_StandIns = typeof(Object).Assembly;
        static readonly object Skip = new object();

        // The engine's own base classes: their state is handled by the engine, not copied field by field.
        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject) || t == typeof(object);
        }

        static IEnumerable<FieldInfo> InstanceFields(Type type)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsStatic && !f.IsLiteral) yield return f;
        }

        // Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1) return IsSerializableType(t.GetElementType(), false);
            if (allowCollection && IsList(t)) return IsSerializableType(t.GetGenericArguments()[0], false);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsValueType) return t.IsSerializable || t.Assembly == s_StandIns;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return !t.IsAbstract;
            return t.IsSerializable && !t.IsAbstract && !IsSystem(t);
        }

        static bool IsSystem(Type t) { return t.Namespace != null && t.Namespace.StartsWith("System"); }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // Null serialized fields holding a serializable class, UnityEvent, List or array get an empty instance.
        internal static void InitNullFields(object target) { InitNullFields(target, 0); }

        static void InitNullFields(object target, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in InstanceFields(target.GetType()))
            {
                if (!IsSerialized(f)) continue;
                Type t = f.FieldType;
                if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t) || IsSerializableType(t, false)) value = Engine.NewInstance(t);
                    else continue;
                    f.SetValue(target, value);
                }
                if (!t.IsArray && !IsList(t) && !(value is UnityEventBase)) InitNullFields(value, depth + 1);
            }
        }

        // ---- the copy Instantiate makes ----------------------------------------------------------------------

        // Copies src's fields into dst (same type). Game types copy their serialized fields; the stand-ins' own
        // types copy all their fields. References found in map are replaced by their counterparts.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in InstanceFields(src.GetType()))
            {
                bool standIn = f.DeclaringType.Assembly == s_StandIns;
                if (!standIn && !IsSerialized(f)) continue;
                object copy = CopyValue(f.GetValue(src), map, depth, standIn);
                if (!ReferenceEquals(copy, Skip)) f.SetValue(dst, copy);
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth, bool standIn)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object o)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Delegate) return Skip;
            // The clone gets a new event instance and none of the original's listeners carry over,
            // whereas Unity's Instantiate keeps an event's persistent (serialized) listeners and
            // drops only the runtime ones.
            if (v is UnityEventBase) return Engine.NewInstance(t);   // runtime listeners are not part of a copy
            if (depth >= MaxDepth) return standIn ? v : Skip;
            if (t.IsValueType)
            {
                if (!HasReferences(t)) return v;
                object box = RuntimeHelpers.GetObjectValue(v);
                CopyStructFields(v, box, map, depth + 1, standIn);
                return box;
            }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array a = (Array)v, copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, depth + 1, standIn);
                    if (!ReferenceEquals(e, Skip)) copy.SetValue(e, i);
                }
                return copy;
            }
            if (IsList(t))
            {
                IList l = (IList)v, copy = (IList)Activator.CreateInstance(t);
                foreach (object item in l)
                {
                    object e = CopyValue(item, map, depth + 1, standIn);
                    copy.Add(ReferenceEquals(e, Skip) ? null : e);
                }
                return copy;
            }
            if (t.IsSerializable && !t.IsAbstract && !IsSystem(t))
            {
                object copy = Engine.NewInstance(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return standIn ? v : Skip;
        }

        static void CopyStructFields(object src, object dstBox, Dictionary<object, object> map, int depth, bool standIn)
        {
            foreach (FieldInfo f in src.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object copy = CopyValue(f.GetValue(src), map, depth, standIn || f.DeclaringType.Assembly == s_StandIns || !f.IsPrivate);
                if (!ReferenceEquals(copy, Skip)) f.SetValue(dstBox, copy);
            }
        }

        static readonly Dictionary<Type, bool> s_HasReferences = new Dictionary<Type, bool>();

        static bool HasReferences(Type t)
        {
            bool r;
            if (s_HasReferences.TryGetValue(t, out r)) return r;
            s_HasReferences[t] = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum) continue;
                if (!ft.IsValueType || HasReferences(ft)) { r = true; break; }
            }
            s_HasReferences[t] = r;
            return r;
        }
    }
}
