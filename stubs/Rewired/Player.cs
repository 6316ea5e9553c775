// Stand-in for Rewired's Rewired.Player (the input library is not available here): a player's action values, its
// controllers and its controller maps.
// An action's value in a frame is the larger in size of: the value the host's part set for it by name
// (ReInput.Host.SetButton/SetAxis), and the keys held on the keyboard that this player's keyboard maps bind
// to it (+1 for a positive, -1 for a negative binding, summed and clamped), when the player has the keyboard.
// Values are taken once a frame by ReInput.Host.Update(); "Down"/"Up" compare that frame with the one before.
// An action is positive ("button") when its value is above 0 and negative below 0.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        readonly Dictionary<string, float> m_HostValues = new Dictionary<string, float>();
        Dictionary<string, float> m_Current = new Dictionary<string, float>();
        Dictionary<string, float> m_Previous = new Dictionary<string, float>();
        readonly ControllerHelper m_Controllers;

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            m_Controllers = new ControllerHelper(this);
        }

        public int id { get; }
        internal string name { get; }
        public ControllerHelper controllers { get { return m_Controllers; } }

        // ---- action values ---------------------------------------------------------------------------------------

        public bool GetButton(string actionName) { return Value(m_Current, actionName) > 0f; }

        public bool GetButtonDown(string actionName) { return Value(m_Current, actionName) > 0f && !(Value(m_Previous, actionName) > 0f); }
        public bool GetButtonDown(int actionId) { return GetButtonDown(ReInput.ActionName(actionId)); }

        public bool GetButtonUp(string actionName) { return !(Value(m_Current, actionName) > 0f) && Value(m_Previous, actionName) > 0f; }

        public bool GetNegativeButtonDown(string actionName) { return Value(m_Current, actionName) < 0f && !(Value(m_Previous, actionName) < 0f); }
        public bool GetNegativeButtonDown(int actionId) { return GetNegativeButtonDown(ReInput.ActionName(actionId)); }

        public bool GetNegativeButtonUp(string actionName) { return !(Value(m_Current, actionName) < 0f) && Value(m_Previous, actionName) < 0f; }

        public float GetAxis(string actionName) { return Value(m_Current, actionName); }

        public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName)
        {
            return new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));
        }

        /// <summary>Vibrates every joystick this player holds: motor level 0..1 for duration seconds (0: until changed).</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            foreach (Joystick j in m_Controllers.JoystickList) j.SetVibration(motorIndex, motorLevel, duration);
        }

        static float Value(Dictionary<string, float> values, string actionName)
        {
            float v;
            return actionName != null && values.TryGetValue(actionName, out v) ? v : 0f;
        }

        // ---- host side ---------------------------------------------------------------------------------------

        internal void SetHostValue(string actionName, float value)
        {
            if (value == 0f) m_HostValues.Remove(actionName);
            else m_HostValues[actionName] = value;
        }

        /// <summary>Takes this frame's values: the last frame's become the previous ones.</summary>
        internal void TakeFrame(HashSet<KeyCode> heldKeys)
        {
            Dictionary<string, float> keyboard = new Dictionary<string, float>();
            if (m_Controllers.hasKeyboard)
            {
                foreach (ControllerMap map in m_Controllers.maps.MapList)
                {
                    if (map.controllerType != ControllerType.Keyboard) continue;
                    foreach (ActionElementMap e in map.AllMaps)
                    {
                        if (!heldKeys.Contains(e.keyCode)) continue;
                        string action = ReInput.ActionName(e.actionId);
                        if (action == null) continue;
                        keyboard.TryGetValue(action, out float sum);
                        keyboard[action] = sum + (e.axisContribution == Pole.Negative ? -1f : 1f);
                    }
                }
            }

            Dictionary<string, float> next = new Dictionary<string, float>();
            foreach (KeyValuePair<string, float> kv in keyboard)
            {
                float v = Mathf.Clamp(kv.Value, -1f, 1f);
                if (v != 0f) next[kv.Key] = v;
            }
            foreach (KeyValuePair<string, float> kv in m_HostValues)
            {
                float kb;
                next.TryGetValue(kv.Key, out kb);
                if (Math.Abs(kv.Value) > Math.Abs(kb)) next[kv.Key] = kv.Value;
            }

            m_Previous = m_Current;
            m_Current = next;
        }

        /// <summary>Whether a held key newly pressed this frame is bound in one of this player's keyboard maps.</summary>
        internal bool BindsAnyKey(IEnumerable<KeyCode> keys)
        {
            if (!m_Controllers.hasKeyboard) return false;
            foreach (ControllerMap map in m_Controllers.maps.MapList)
            {
                if (map.controllerType != ControllerType.Keyboard) continue;
                foreach (ActionElementMap e in map.AllMaps)
                    foreach (KeyCode k in keys)
                        if (e.keyCode == k) return true;
            }
            return false;
        }

        public override string ToString() { return name + " (" + id + ")"; }

        // ---- controllers ---------------------------------------------------------------------------------------

        public sealed class ControllerHelper
        {
            readonly Player m_Player;
            readonly List<Joystick> m_Joysticks = new List<Joystick>();
            readonly MapHelper m_Maps;
            Controller m_LastActive;
            PlayerActiveControllerChangedDelegate m_LastActiveChanged;

            internal ControllerHelper(Player player)
            {
                m_Player = player;
                m_Maps = new MapHelper();
            }

            internal List<Joystick> JoystickList { get { return m_Joysticks; } }

            /// <summary>The joysticks this player holds, in the order they were given.</summary>
            public IList<Joystick> Joysticks { get { return m_Joysticks.AsReadOnly(); } }

            // Whether the keyboard drives this player's keyboard maps (true for a new player), and whether it has the mouse.
            internal bool hasKeyboard { get; set; } = true;
            internal bool hasMouse { get; set; }

            public MapHelper maps { get { return m_Maps; } }

            /// <summary>Gives the controller to this player; a joystick must be connected. With removeFromOtherPlayers the
            /// joystick is taken from any other player holding it.</summary>
            public void AddController(ControllerType controllerType, int controllerId, bool removeFromOtherPlayers)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: hasKeyboard = true; return;
                    case ControllerType.Mouse: hasMouse = true; return;
                    case ControllerType.Joystick:
                        Joystick j = ReInput.FindJoystick(controllerId);
                        if (j == null)
                        {
                            Debug.LogError("Rewired: no joystick with id " + controllerId + " is connected.");
                            return;
                        }
                        if (removeFromOtherPlayers)
                            foreach (Player other in ReInput.AllPlayerList)
                                if (other != m_Player) other.controllers.m_Joysticks.Remove(j);
                        if (!m_Joysticks.Contains(j)) m_Joysticks.Add(j);
                        return;
                }
            }

            public void RemoveController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: hasKeyboard = false; return;
                    case ControllerType.Mouse: hasMouse = false; return;
                    case ControllerType.Joystick: m_Joysticks.RemoveAll(j => j.id == controllerId); return;
                }
            }

            public bool ContainsController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return hasKeyboard;
                    case ControllerType.Mouse: return hasMouse;
                    case ControllerType.Joystick: return m_Joysticks.Exists(j => j.id == controllerId);
                }
                return false;
            }

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback) { m_LastActiveChanged += callback; }

            public void RemoveLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback) { m_LastActiveChanged -= callback; }

            internal void SetLastActive(Controller controller)
            {
                if (controller == null || controller == m_LastActive) return;
                m_LastActive = controller;
                PlayerActiveControllerChangedDelegate d = m_LastActiveChanged;
                if (d != null) d(m_Player, controller);
            }

            internal void ClearLastActive(Controller controller)
            {
                if (m_LastActive == controller) m_LastActive = null;
            }
        }

        // ---- controller maps -------------------------------------------------------------------------------------

        public sealed class MapHelper
        {
            readonly List<ControllerMap> m_Maps = new List<ControllerMap>();

            internal MapHelper() { }

            internal List<ControllerMap> MapList { get { return m_Maps; } }

            /// <summary>The map of this type for the controller, category and layout; null when the player has none.</summary>
            public T GetMap<T>(int controllerId, string categoryName, string layoutName) where T : ControllerMap
            {
                foreach (ControllerMap m in m_Maps)
                    if (m is T && m.controllerId == controllerId && m.categoryName == categoryName && m.layoutName == layoutName)
                        return (T)m;
                return null;
            }
        }
    }
}
