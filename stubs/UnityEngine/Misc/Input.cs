// Stand-in for Unity's UnityEngine.Input (engine not available here): there are no devices. The host's part
// presses and releases keys with HostPressKey/HostReleaseKey and moves the mouse with HostSetMousePosition.
// A key pressed through the host reads as down (GetKeyDown, anyKeyDown) during the frame after the press call
// (Time.frameCount + 1), held (GetKey) until released, and up (GetKeyUp) the frame after the release call.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> s_Held = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> s_Released = new Dictionary<KeyCode, int>();
        private static Vector3 s_MousePosition;

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetKey(KeyCode key)
        {
            int frame;
            return s_Held.TryGetValue(key, out frame) && Time.frameCount >= frame;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return s_Held.TryGetValue(key, out frame) && Time.frameCount == frame;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            int frame;
            return s_Released.TryGetValue(key, out frame) && Time.frameCount == frame;
        }

        public static bool anyKey
        {
            get
            {
                foreach (var kv in s_Held) if (Time.frameCount >= kv.Value) return true;
                return false;
            }
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (var kv in s_Held) if (Time.frameCount == kv.Value) return true;
                return false;
            }
        }

        /// <summary>Host's part: presses a key; it reads as down during the next frame.</summary>
        public static void HostPressKey(KeyCode key)
        {
            if (!s_Held.ContainsKey(key)) s_Held[key] = Time.frameCount + 1;
            s_Released.Remove(key);
        }

        /// <summary>Host's part: releases a key; it reads as up during the next frame.</summary>
        public static void HostReleaseKey(KeyCode key)
        {
            if (s_Held.Remove(key)) s_Released[key] = Time.frameCount + 1;
        }

        /// <summary>Host's part: moves the mouse (pixels, origin bottom-left).</summary>
        public static void HostSetMousePosition(Vector3 position) { s_MousePosition = position; }

        /// <summary>Host's part: forgets every key and the mouse position.</summary>
        public static void HostReset()
        {
            s_Held.Clear();
            s_Released.Clear();
            s_MousePosition = Vector3.zero;
        }
    }
}
