// Stand-in for Rewired's controllers (Rewired.Controller, Rewired.Joystick, Rewired.ControllerType; the input library
// is not available here): the devices the host's part (ReInput.Host) connects. A joystick keeps the vibration the
// game asks of it so the host can read it back.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2
    }

    /// <summary>Called when a player's last active controller changes.</summary>
    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

    public class Controller
    {
        internal Controller(ControllerType type, int id, string name)
        {
            this.type = type;
            this.id = id;
            this.name = name;
        }

        public ControllerType type { get; }
        public int id { get; }
        internal string name { get; }
        internal bool isConnected { get; set; } = true;

        public override string ToString() { return name + " (" + type + " " + id + ")"; }
    }

    public sealed class Joystick : Controller
    {
        // motor index -> (level, unscaled time it stops at; +infinity for no time limit)
        readonly Dictionary<int, KeyValuePair<float, double>> m_Vibration = new Dictionary<int, KeyValuePair<float, double>>();

        internal Joystick(int id, string name) : base(ControllerType.Joystick, id, name) { }

        internal void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            double until = duration > 0f ? Time.unscaledTime + (double)duration : double.PositiveInfinity;
            m_Vibration[motorIndex] = new KeyValuePair<float, double>(Mathf.Clamp01(motorLevel), until);
        }

        internal float GetVibration(int motorIndex)
        {
            KeyValuePair<float, double> v;
            if (!isConnected || !m_Vibration.TryGetValue(motorIndex, out v)) return 0f;
            return Time.unscaledTime < v.Value ? v.Key : 0f;
        }
    }
}
