// HOST'S PART of the Rewired stand-in (no Rewired counterpart): what Rewired's editor data and the input devices
// would give. The start program and the tests use only this class; the game reads input back only through
// Rewired's own members (ReInput, Player, maps, InputMapper, ...).
//
//   Setup (Rewired's editor data):
//     Reset()                                  forget players, actions, maps, joysticks, held keys and subscribers
//     AddPlayer(name)                          a player, ids 0, 1, 2, ... in call order; it has the keyboard
//     DefineAction(id, name)                   an action
//     DefineActions(typeof(RewiredConsts.Action))   one action per public const int field (name = field name)
//     BindKey(playerId, action, key[, pole, category, layout])   a binding in the player's keyboard map
//                                              (the map is made on first use; "Default"/"Default" unless given)
//   Devices:
//     SetButton(playerId, action, down)        an action's button held or not, from any device (by name)
//     SetAxis(playerId, action, value)         an action's axis value, from any device (by name)
//     PressKey(key) / ReleaseKey(key)          a keyboard key held or let go (drives bound actions and the InputMapper)
//     MoveMouse(screenPosition)                the hardware mouse position (PlayerMouse follows it)
//     ConnectJoystick(id, name[, assignToPlayerId])   raises ControllerConnectedEvent (the joystick is given to the
//                                              player first, as Rewired's auto-assignment would)
//     DisconnectJoystick(id)                   takes it from every player, raises ControllerDisconnectedEvent
//     SetActiveController(playerId, type[, controllerId])   the player's last active controller (raises the
//                                              player's last-active-controller delegates on a change)
//     GetVibration(joystickId, motorIndex)     the motor level the game set on a joystick, 0 when stopped
//   Frame:
//     Update()                                 once a frame, before the game's scripts run (the engine's frame loop
//                                              calls it): takes every player's action values for the frame (so
//                                              GetButtonDown/Up compare with the frame before), makes the keyboard the
//                                              last active controller of players binding a newly pressed key, and
//                                              lets a listening InputMapper see the keys pressed since the last Update.
// Changes made through SetButton/SetAxis/PressKey/ReleaseKey are seen by the game from the next Update().
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        static readonly HashSet<KeyCode> s_HeldKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_HeldLastFrame = new HashSet<KeyCode>();
        static readonly List<KeyCode> s_PressOrder = new List<KeyCode>();
        internal static Vector2 s_MouseScreenPosition;

        public static class Host
        {
            public static void Reset()
            {
                s_Players.Clear();
                s_Actions.Clear();
                foreach (Joystick j in s_Joysticks) j.isConnected = false;
                s_Joysticks.Clear();
                s_HeldKeys.Clear();
                s_HeldLastFrame.Clear();
                s_PressOrder.Clear();
                s_MouseScreenPosition = Vector2.zero;
                InputMapper.ResetAll();
                ControllerConnectedEvent = null;
                ControllerDisconnectedEvent = null;
            }

            public static Player AddPlayer(string name)
            {
                Player p = new Player(s_Players.Count, name);
                s_Players.Add(p);
                return p;
            }

            public static InputAction DefineAction(int id, string name)
            {
                if (FindAction(id) != null) throw new ArgumentException("Rewired: action id " + id + " is already defined.");
                if (FindAction(name) != null) throw new ArgumentException("Rewired: action \"" + name + "\" is already defined.");
                InputAction a = new InputAction(id, name);
                s_Actions.Add(a);
                return a;
            }

            public static void DefineActions(Type constants)
            {
                foreach (FieldInfo f in constants.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (f.IsLiteral && f.FieldType == typeof(int))
                        DefineAction((int)f.GetRawConstantValue(), f.Name);
            }

            public static ActionElementMap BindKey(int playerId, string action, KeyCode key, Pole pole = Pole.Positive,
                string category = "Default", string layout = "Default")
            {
                Player p = RequirePlayer(playerId);
                InputAction a = FindAction(action);
                if (a == null) throw new ArgumentException("Rewired: action \"" + action + "\" is not defined.");
                KeyboardMap map = p.controllers.maps.GetMap<KeyboardMap>(0, category, layout);
                if (map == null)
                {
                    map = new KeyboardMap(category, layout);
                    p.controllers.maps.MapList.Add(map);
                }
                return map.AddElementMap(a.id, key, pole);
            }

            public static void SetButton(int playerId, string action, bool down)
            {
                RequirePlayer(playerId).SetHostValue(action, down ? 1f : 0f);
            }

            public static void SetAxis(int playerId, string action, float value)
            {
                RequirePlayer(playerId).SetHostValue(action, Mathf.Clamp(value, -1f, 1f));
            }

            public static void PressKey(KeyCode key)
            {
                if (s_HeldKeys.Add(key)) s_PressOrder.Add(key);
            }

            public static void ReleaseKey(KeyCode key)
            {
                s_HeldKeys.Remove(key);
                s_PressOrder.Remove(key);
            }

            public static void MoveMouse(Vector2 screenPosition) { s_MouseScreenPosition = screenPosition; }

            public static Joystick ConnectJoystick(int id, string name, int assignToPlayerId = -1)
            {
                if (FindJoystick(id) != null) throw new ArgumentException("Rewired: joystick " + id + " is already connected.");
                Joystick j = new Joystick(id, name);
                s_Joysticks.Add(j);
                if (assignToPlayerId >= 0) RequirePlayer(assignToPlayerId).controllers.AddController(ControllerType.Joystick, id, true);
                Action<ControllerStatusChangedEventArgs> handler = ControllerConnectedEvent;
                if (handler != null) handler(new ControllerStatusChangedEventArgs(id, ControllerType.Joystick));
                return j;
            }

            public static void DisconnectJoystick(int id)
            {
                Joystick j = FindJoystick(id);
                if (j == null) throw new ArgumentException("Rewired: joystick " + id + " is not connected.");
                foreach (Player p in s_Players)
                {
                    p.controllers.RemoveController(ControllerType.Joystick, id);
                    p.controllers.ClearLastActive(j);
                }
                s_Joysticks.Remove(j);
                j.isConnected = false;
                Action<ControllerStatusChangedEventArgs> handler = ControllerDisconnectedEvent;
                if (handler != null) handler(new ControllerStatusChangedEventArgs(id, ControllerType.Joystick));
            }

            public static void SetActiveController(int playerId, ControllerType type, int controllerId = 0)
            {
                Controller c;
                switch (type)
                {
                    case ControllerType.Keyboard: c = s_Keyboard; break;
                    case ControllerType.Mouse: c = s_Mouse; break;
                    case ControllerType.Joystick:
                        c = FindJoystick(controllerId);
                        if (c == null) throw new ArgumentException("Rewired: joystick " + controllerId + " is not connected.");
                        break;
                    default: throw new ArgumentException("Rewired: no " + type + " controller here.");
                }
                RequirePlayer(playerId).controllers.SetLastActive(c);
            }

            public static float GetVibration(int joystickId, int motorIndex)
            {
                Joystick j = FindJoystick(joystickId);
                return j == null ? 0f : j.GetVibration(motorIndex);
            }

            public static void Update()
            {
                List<KeyCode> newlyDown = new List<KeyCode>();
                foreach (KeyCode k in s_PressOrder)
                    if (!s_HeldLastFrame.Contains(k)) newlyDown.Add(k);
                s_HeldLastFrame.Clear();
                s_HeldLastFrame.UnionWith(s_HeldKeys);

                foreach (Player p in s_Players.ToArray())
                {
                    p.TakeFrame(s_HeldKeys);
                    if (newlyDown.Count > 0 && p.BindsAnyKey(newlyDown)) p.controllers.SetLastActive(s_Keyboard);
                }

                InputMapper.PollAll(newlyDown);
            }

            static Player RequirePlayer(int playerId)
            {
                Player p = FindPlayer(playerId);
                if (p == null) throw new ArgumentException("Rewired: no player with id " + playerId + ".");
                return p;
            }
        }
    }
}
