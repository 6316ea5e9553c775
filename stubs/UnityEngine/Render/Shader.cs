// Stand-in for Unity's UnityEngine.Shader (engine not available here): nothing is compiled or drawn. A shader is
// known by its name (Find hands back one object per name); PropertyToID gives each property name a stable id
// for this run, and NameOfID maps it back for the Material and MaterialPropertyBlock stand-ins.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();

        private Shader(string name) { this.name = name; }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                Shader s;
                if (!s_Shaders.TryGetValue(name, out s) || !s)
                {
                    s = new Shader(name);
                    s_Shaders[name] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Names.Count;
                    s_Names.Add(name);
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        internal static string NameOfID(int id)
        {
            lock (s_Ids)
            {
                return id >= 0 && id < s_Names.Count ? s_Names[id] : "#" + id;
            }
        }
    }
}
