// Stand-in for Rewired's Rewired.Integration.UnityUI.RewiredStandaloneInputModule (the input library is not
// available here), with this project's DummySelectable: the UI input module that drives the EventSystem's selection
// from Rewired players' actions. Each frame the EventSystem calls Process: a direction newly pressed on the
// horizontal or vertical action of one of the module's players sends a move event to the selected object; with
// nothing selected, DummySelectable (when set) is selected first and the move is sent to it, so that its navigation
// leads to a menu's first button. Otherwise a newly pressed submit or cancel action sends a submit or cancel event
// to the selected object. The action names and player ids are the component's settings (the scene's part).
using System.Collections.Generic;
using Rewired.Components;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        [SerializeField] private InputManager m_RewiredInputManager;
        [SerializeField] private int[] m_RewiredPlayerIds = new int[] { 0 };
        [SerializeField] private string m_HorizontalAxis = "UIHorizontal";
        [SerializeField] private string m_VerticalAxis = "UIVertical";
        [SerializeField] private string m_SubmitButton = "UISubmit";
        [SerializeField] private string m_CancelButton = "UICancel";
        [SerializeField] private List<PlayerMouse> m_PlayerMice = new List<PlayerMouse>();
        [SerializeField] private GameObject m_DummySelectable;

        public InputManager RewiredInputManager { get { return m_RewiredInputManager; } set { m_RewiredInputManager = value; } }

        /// <summary>The ids of the players whose actions drive the UI.</summary>
        public string horizontalAxis { get { return m_HorizontalAxis; } set { m_HorizontalAxis = value; } }
        public string verticalAxis { get { return m_VerticalAxis; } set { m_VerticalAxis = value; } }
        public string submitButton { get { return m_SubmitButton; } set { m_SubmitButton = value; } }
        public string cancelButton { get { return m_CancelButton; } set { m_CancelButton = value; } }

        /// <summary>The player pointers this module uses.</summary>
        public List<PlayerMouse> PlayerMice { get { return m_PlayerMice; } }

        /// <summary>The object selected when a move arrives while nothing is selected (null: such a move is dropped).</summary>
        public GameObject DummySelectable { get { return m_DummySelectable; } set { m_DummySelectable = value; } }

        public override void Process()
        {
            EventSystem es = eventSystem;
            if (es == null || !es.sendNavigationEvents) return;
            if (SendMoveEvent(es)) return;
            SendButtonEvents(es);
        }

        bool SendMoveEvent(EventSystem es)
        {
            float x = 0f, y = 0f;
            foreach (Player p in Players())
            {
                if (p.GetButtonDown(m_HorizontalAxis)) x = 1f;
                else if (p.GetNegativeButtonDown(m_HorizontalAxis)) x = -1f;
                if (p.GetButtonDown(m_VerticalAxis)) y = 1f;
                else if (p.GetNegativeButtonDown(m_VerticalAxis)) y = -1f;
                if (x != 0f || y != 0f) break;
            }
            if (x == 0f && y == 0f) return false;

            GameObject selected = es.currentSelectedGameObject;
            if (selected == null)
            {
                if (m_DummySelectable == null) return false;
                es.SetSelectedGameObject(m_DummySelectable, GetBaseEventData());
                selected = m_DummySelectable;
            }

            AxisEventData data = GetAxisEventData(x, y, 0.6f);
            if (data.moveDir == MoveDirection.None) return false;
            ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
            return data.used;
        }

        void SendButtonEvents(EventSystem es)
        {
            GameObject selected = es.currentSelectedGameObject;
            if (selected == null) return;
            bool submit = false, cancel = false;
            foreach (Player p in Players())
            {
                submit |= p.GetButtonDown(m_SubmitButton);
                cancel |= p.GetButtonDown(m_CancelButton);
            }
            if (submit) ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
            if (cancel && es.currentSelectedGameObject != null)
                ExecuteEvents.Execute(es.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.cancelHandler);
        }

        IEnumerable<Player> Players()
        {
            foreach (int id in m_RewiredPlayerIds)
            {
                Player p = ReInput.FindPlayer(id);
                if (p != null) yield return p;
            }
        }
    }
}
