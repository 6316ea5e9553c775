// Stand-in for Rewired's actions and controller maps (Rewired.InputAction, ControllerMap, KeyboardMap,
// ActionElementMap, AxisRange, Pole; the input library is not available here). A keyboard map binds keys to
// actions; the bindings are what drives a player's actions from the keyboard (see Player) and what the InputMapper
// rewrites. The maps and actions themselves are made by the host's part (ReInput.Host).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rewired
{
    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public sealed class InputAction
    {
        internal InputAction(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int id { get; }
        public string name { get; }

        public override string ToString() { return name + " (" + id + ")"; }
    }

    public class ControllerMap
    {
        readonly List<ActionElementMap> m_Elements = new List<ActionElementMap>();

        internal ControllerMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.categoryName = categoryName;
            this.layoutName = layoutName;
        }

        internal ControllerType controllerType { get; }
        internal int controllerId { get; }
        internal string categoryName { get; }
        internal string layoutName { get; }

        internal IList<ActionElementMap> AllMaps { get { return m_Elements.AsReadOnly(); } }

        /// <summary>The bindings of button elements (on a keyboard every key is a button), in the order they were made.</summary>
        public IList<ActionElementMap> ButtonMaps { get { return m_Elements.AsReadOnly(); } }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
        {
            foreach (ActionElementMap e in m_Elements.ToArray())
                if (e.actionId == actionId) yield return e;
        }

        public bool ContainsElementMap(int elementMapId) { return GetElementMap(elementMapId) != null; }

        /// <summary>The binding with this id; null when the map has none.</summary>
        public ActionElementMap GetElementMap(int elementMapId)
        {
            foreach (ActionElementMap e in m_Elements) if (e.id == elementMapId) return e;
            return null;
        }

        internal ActionElementMap AddElementMap(int actionId, KeyCode keyCode, Pole axisContribution)
        {
            ActionElementMap e = new ActionElementMap(this, actionId, keyCode, axisContribution);
            m_Elements.Add(e);
            return e;
        }

        internal bool RemoveElementMap(ActionElementMap e)
        {
            if (!m_Elements.Remove(e)) return false;
            e.controllerMap = null;
            return true;
        }

        internal void ClearElementMaps()
        {
            foreach (ActionElementMap e in m_Elements) e.controllerMap = null;
            m_Elements.Clear();
        }
    }

    public sealed class KeyboardMap : ControllerMap
    {
        internal KeyboardMap(string categoryName, string layoutName) : base(ControllerType.Keyboard, 0, categoryName, layoutName) { }
    }

    /// <summary>One binding of a controller map: an element (here a keyboard key) driving an action.</summary>
    public sealed class ActionElementMap
    {
        static int s_NextId;

        internal ActionElementMap(ControllerMap map, int actionId, KeyCode keyCode, Pole axisContribution)
        {
            id = s_NextId++;
            controllerMap = map;
            this.actionId = actionId;
            this.keyCode = keyCode;
            this.axisContribution = axisContribution;
        }

        public int id { get; }
        internal ControllerMap controllerMap { get; set; }
        internal int actionId { get; set; }
        internal Pole axisContribution { get; set; }

        /// <summary>The key bound; setting it changes which key drives the action.</summary>
        public KeyCode keyCode { get; set; }

        /// <summary>The display name of the bound key, e.g. "Up Arrow", "W", "1", "Left Shift".</summary>
        public string elementIdentifierName { get { return KeyName(keyCode); } }

        /// <summary>Whether a remapping field for this axis range shows this binding: a key shows in the Positive or
        /// Negative field of its axis contribution and never in a Full-axis field.</summary>
        public bool ShowInField(AxisRange fieldAxisRange)
        {
            switch (fieldAxisRange)
            {
                case AxisRange.Positive: return axisContribution == Pole.Positive;
                case AxisRange.Negative: return axisContribution == Pole.Negative;
                default: return false;
            }
        }

        internal static string KeyName(KeyCode key)
        {
            string s = key.ToString();
            if (s.StartsWith("Alpha") && s.Length > 5 && char.IsDigit(s[5])) return s.Substring(5);
            StringBuilder b = new StringBuilder(s.Length + 4);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (i > 0)
                {
                    char p = s[i - 1];
                    bool wordStart = (char.IsUpper(c) && char.IsLower(p)) || (char.IsDigit(c) && char.IsLetter(p));
                    if (wordStart) b.Append(' ');
                }
                b.Append(c);
            }
            return b.ToString();
        }

        public override string ToString() { return "ActionElementMap " + id + ": " + elementIdentifierName + " -> action " + actionId + " (" + axisContribution + ")"; }
    }
}
