// Stand-in for Rewired's Rewired.InputMapper (the input library is not available here): listens for the next key
// pressed and binds it to an action in a keyboard map.
// While listening, each ReInput.Host.Update() looks at the keys that went down that frame (ReInput.Host.PressKey).
// The first one is written into the context's map: the binding to replace gets the new key (and the pole of the
// context's axis range), or, with none to replace, a new binding is added. Another binding of the same map already
// on that key is deleted (the conflict is resolved by replacing). Then InputMappedEvent is raised and, unless a
// handler already stopped it, the mapper stops (StoppedEvent). After options.timeout seconds (unscaled time) without
// a key, it stops (StoppedEvent) without mapping. A keyboard key is a button, so with a Full axis range it is only
// taken when options.allowButtonsOnFullAxisAssignment is set.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class InputMapper
    {
        static readonly List<InputMapper> s_Listening = new List<InputMapper>();

        readonly Options m_Options = new Options();
        Context m_Context;
        bool m_Listening;
        float m_StartTime;

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;

        public InputMapper() { }

        public Options options { get { return m_Options; } }

        /// <summary>Starts listening for a key to bind as the context says; a mapper already listening starts over.</summary>
        public void Start(Context context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (context.controllerMap == null) throw new ArgumentException("The mapping context has no controller map.");
            if (m_Listening) Stop();
            m_Context = context;
            m_StartTime = Time.unscaledTime;
            m_Listening = true;
            s_Listening.Add(this);
        }

        /// <summary>Stops listening and raises StoppedEvent; does nothing when not listening.</summary>
        public void Stop()
        {
            if (!m_Listening) return;
            m_Listening = false;
            s_Listening.Remove(this);
            m_Context = null;
            Action<StoppedEventData> handler = StoppedEvent;
            if (handler != null) handler(new StoppedEventData(this));
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            StoppedEvent = null;
        }

        // ---- polling (ReInput.Host.Update) ---------------------------------------------------------------------------

        internal static void PollAll(IList<KeyCode> keysDownThisFrame)
        {
            foreach (InputMapper m in s_Listening.ToArray())
                if (m.m_Listening) m.Poll(keysDownThisFrame);
        }

        internal static void ResetAll()
        {
            foreach (InputMapper m in s_Listening) m.m_Listening = false;
            s_Listening.Clear();
        }

        void Poll(IList<KeyCode> keysDownThisFrame)
        {
            Context c = m_Context;
            bool takesKeys = c.controllerMap.controllerType == ControllerType.Keyboard
                && (c.actionRange != AxisRange.Full || m_Options.allowButtonsOnFullAxisAssignment);
            if (takesKeys && keysDownThisFrame.Count > 0)
            {
                ActionElementMap mapped = Bind(c, keysDownThisFrame[0]);
                Action<InputMappedEventData> handler = InputMappedEvent;
                if (handler != null) handler(new InputMappedEventData(this, mapped));
                if (m_Listening && m_Context == c) Stop();
                return;
            }
            if (m_Options.timeout > 0f && Time.unscaledTime - m_StartTime >= m_Options.timeout) Stop();
        }

        static ActionElementMap Bind(Context c, KeyCode key)
        {
            ControllerMap map = c.controllerMap;
            Pole pole = c.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            ActionElementMap target = c.actionElementMapToReplace;
            if (target != null && target.controllerMap != map) target = null;

            foreach (ActionElementMap other in new List<ActionElementMap>(map.AllMaps))
                if (other != target && other.keyCode == key) map.RemoveElementMap(other);

            if (target == null) return map.AddElementMap(c.actionId, key, pole);
            target.actionId = c.actionId;
            target.keyCode = key;
            target.axisContribution = pole;
            return target;
        }

        // ---- nested types ---------------------------------------------------------------------------------------

        public sealed class Options
        {
            /// <summary>Seconds to listen before stopping without a mapping; 0 or less listens until stopped.</summary>
            public float timeout { get; set; } = 5f;

            /// <summary>Whether a button (any keyboard key) may be bound when the context's axis range is Full.</summary>
            public bool allowButtonsOnFullAxisAssignment { get; set; } = true;
        }

        public sealed class Context
        {
            public int actionId { get; set; }
            public ControllerMap controllerMap { get; set; }
            public AxisRange actionRange { get; set; }
            public ActionElementMap actionElementMapToReplace { get; set; }
        }

        public sealed class InputMappedEventData
        {
            internal InputMappedEventData(InputMapper inputMapper, ActionElementMap actionElementMap)
            {
                this.inputMapper = inputMapper;
                this.actionElementMap = actionElementMap;
            }

            internal InputMapper inputMapper { get; }
            internal ActionElementMap actionElementMap { get; }
        }

        public sealed class StoppedEventData
        {
            internal StoppedEventData(InputMapper inputMapper) { this.inputMapper = inputMapper; }

            internal InputMapper inputMapper { get; }
        }
    }
}
