// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (engine not available here): holds the selection,
// sends OnDeselect/OnSelect through ExecuteEvents when it changes, and each frame lets the input module on its
// GameObject process input. `current` is the last enabled event system (or the one last set as current).
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // Enabled event systems; the last one is `current`.
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField]
        GameObject m_FirstSelected;

        [SerializeField]
        bool m_sendNavigationEvents = true;

        GameObject m_CurrentSelected;
        BaseInputModule m_CurrentInputModule;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                // Drops systems destroyed without being disabled first.
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[s_EventSystems.Count - 1] : null;
            }
            set
            {
                // Only an enabled event system can become current; anything else leaves it unchanged.
                int index = s_EventSystems.IndexOf(value);
                if (index < 0) return;
                s_EventSystems.RemoveAt(index);
                s_EventSystems.Add(value);
            }
        }

        /// <summary>The object the input module selects when it activates with nothing selected.</summary>
        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        /// <summary>Whether the input module should send move, submit and cancel events.</summary>
        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        /// <summary>True while SetSelectedGameObject is delivering its OnDeselect/OnSelect.</summary>
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>
        /// Sends OnDeselect to the old selection, then OnSelect to the new one. A call made while another is
        /// delivering its events is refused with an error.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                    return;

                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Remove(this);
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// Only the current event system works in a frame: it lets the first enabled input module on its GameObject
        /// process input. A module that has just become the active one is activated instead, and processes from
        /// the next frame on.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this)
                return;

            BaseInputModule active = null;
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module != null && module.IsActive())
                {
                    active = module;
                    break;
                }
            }

            if (active != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null)
                    m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = active;
                if (m_CurrentInputModule != null)
                    m_CurrentInputModule.ActivateModule();
                return;
            }

            if (m_CurrentInputModule != null)
                m_CurrentInputModule.Process();
        }
    }
}
