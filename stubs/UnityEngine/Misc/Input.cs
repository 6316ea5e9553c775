// Stand-in for Unity's UnityEngine.Input (engine not available here): there are no devices. The host's part
// presses and releases keys with HostPressKey/HostReleaseKey; a key pressed through the host reads as down
// (GetKeyDown, anyKeyDown) during the frame after the press call (Time.frameCount + 1) only.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> s_PressFrame = new Dictionary<KeyCode, int>();

        static Input() { EngineHost.AddResetHook(() => s_PressFrame.Clear()); }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return s_PressFrame.TryGetValue(key, out frame) && Time.frameCount == frame;
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (var kv in s_PressFrame) if (Time.frameCount == kv.Value) return true;
                return false;
            }
        }

        /// <summary>Host's part: presses a key; it reads as down during the next frame.</summary>
        public static void HostPressKey(KeyCode key)
        {
            if (!s_PressFrame.ContainsKey(key)) s_PressFrame[key] = Time.frameCount + 1;
        }

        /// <summary>Host's part: releases a key, so that a later press reads as down again.</summary>
        public static void HostReleaseKey(KeyCode key) { s_PressFrame.Remove(key); }
    }
}
