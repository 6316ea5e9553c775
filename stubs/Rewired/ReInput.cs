// Stand-in for Rewired's Rewired.ReInput (the input library is not available here): the static entry to the
// players, the actions, the user data store, the connected joysticks and the controller connection events.
// What Rewired reads from its editor data (players, actions, keyboard maps) and from the devices is given by the
// host's part, ReInput.Host (Host.cs).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        static readonly List<Player> s_Players = new List<Player>();
        static readonly List<InputAction> s_Actions = new List<InputAction>();
        static readonly List<Joystick> s_Joysticks = new List<Joystick>();
        internal static readonly Controller s_Keyboard = new Controller(ControllerType.Keyboard, 0, "Keyboard");
        internal static readonly Controller s_Mouse = new Controller(ControllerType.Mouse, 0, "Mouse");

        static readonly PlayerHelper s_PlayerHelper = new PlayerHelper();
        static readonly MappingHelper s_MappingHelper = new MappingHelper();
        static readonly ControllerHelper s_ControllerHelper = new ControllerHelper();
        static readonly Data.UserDataStore s_UserDataStore = new Data.UserDataStore();

        static ReInput()
        {
            // EngineHost.Reset (the engine stand-in's reset) also empties this stand-in.
            EngineHost.AddResetHook(Host.Reset);
        }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static PlayerHelper players { get { return s_PlayerHelper; } }
        public static MappingHelper mapping { get { return s_MappingHelper; } }
        public static ControllerHelper controllers { get { return s_ControllerHelper; } }
        public static Data.UserDataStore userDataStore { get { return s_UserDataStore; } }

        internal static IList<Player> AllPlayerList { get { return s_Players; } }

        internal static Player FindPlayer(int playerId)
        {
            foreach (Player p in s_Players) if (p.id == playerId) return p;
            return null;
        }

        internal static InputAction FindAction(int actionId)
        {
            foreach (InputAction a in s_Actions) if (a.id == actionId) return a;
            return null;
        }

        internal static InputAction FindAction(string actionName)
        {
            foreach (InputAction a in s_Actions) if (a.name == actionName) return a;
            return null;
        }

        internal static Joystick FindJoystick(int joystickId)
        {
            foreach (Joystick j in s_Joysticks) if (j.id == joystickId) return j;
            return null;
        }

        internal static string ActionName(int actionId)
        {
            InputAction a = FindAction(actionId);
            return a == null ? null : a.name;
        }

        public sealed class PlayerHelper
        {
            internal PlayerHelper() { }

            /// <summary>The player with this id; null (with an error logged) when there is none.</summary>
            public Player GetPlayer(int playerId)
            {
                Player p = FindPlayer(playerId);
                if (p == null) Debug.LogError("Rewired: no player with id " + playerId + ".");
                return p;
            }

            /// <summary>The players, in id order.</summary>
            public IList<Player> Players { get { return s_Players.AsReadOnly(); } }
        }

        public sealed class MappingHelper
        {
            internal MappingHelper() { }

            /// <summary>The action with this id; null when none is defined.</summary>
            public InputAction GetAction(int actionId) { return FindAction(actionId); }

            /// <summary>The action with this name; null when none is defined.</summary>
            public InputAction GetAction(string actionName) { return FindAction(actionName); }
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper() { }

            /// <summary>The connected joysticks, in connection order.</summary>
            public IList<Joystick> Joysticks { get { return s_Joysticks.AsReadOnly(); } }
        }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(int controllerId, ControllerType controllerType)
        {
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }

        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }
}
