// Stand-in for Unity's UnityEngine.ScriptableObject (engine not available here): a data object living outside
// scenes; CreateInstance applies the serialization rule and sends Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_EnabledState;

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            ScriptableObject so = (ScriptableObject)Engine.NewInstance(type);
            so.name = "";
            Serialization.InitNullFields(so);
            Engine.Register(so);
            return so;
        }
    }
}
