// Stand-in for Unity's UnityEngine.LayerMask (engine not available here). The project's layer table is not
// available, so Unity's built-in layers are known by name and each other layer name gets the next free user
// layer (8..31) the first time it is asked for; the same name always gives the same layer within a run.
// NameToLayer gives -1 once the 24 user layers are used up.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_Builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        private static readonly Dictionary<string, int> s_UserLayers = new Dictionary<string, int>();

        static LayerMask() { EngineHost.AddResetHook(ResetStandIn); }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < s_Builtin.Length; i++)
                if (s_Builtin[i] == layerName) return i;
            lock (s_UserLayers)
            {
                int layer;
                if (s_UserLayers.TryGetValue(layerName, out layer)) return layer;
                layer = 8 + s_UserLayers.Count;
                if (layer > 31) return -1;
                s_UserLayers[layerName] = layer;
                return layer;
            }
        }

        private static void ResetStandIn()
        {
            lock (s_UserLayers) s_UserLayers.Clear();
        }
    }
}
