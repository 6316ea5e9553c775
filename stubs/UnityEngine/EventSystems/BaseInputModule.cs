// Stand-in for Unity's UnityEngine.EventSystems.BaseInputModule (engine not available here): the base of input
// modules; the EventSystem on the same GameObject activates one and calls its Process each frame.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        EventSystem m_EventSystem;
        AxisEventData m_AxisEventData;
        BaseEventData m_BaseEventData;

        /// <summary>The EventSystem on this module's GameObject.</summary>
        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                    m_EventSystem = GetComponent<EventSystem>();
                return m_EventSystem;
            }
        }

        /// <summary>Reads input and sends the events; called by the EventSystem each frame while active.</summary>
        public abstract void Process();

        /// <summary>
        /// Called when the EventSystem makes this its active module. As Unity's standalone modules do, it selects
        /// the EventSystem's firstSelectedGameObject when nothing is selected yet.
        /// </summary>
        public virtual void ActivateModule()
        {
            EventSystem es = eventSystem;
            if (es == null || es.currentSelectedGameObject != null || es.firstSelectedGameObject == null)
                return;
            es.SetSelectedGameObject(es.firstSelectedGameObject, GetBaseEventData());
        }

        /// <summary>Called when the EventSystem stops using this module.</summary>
        public virtual void DeactivateModule() { }

        // The larger axis gives the direction; inside deadZone it is None.
        static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone)
                return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y))
                return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        /// <summary>Reused axis event data, reset and filled with the move vector and its direction.</summary>
        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null)
                m_AxisEventData = new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        /// <summary>Reused plain event data, reset.</summary>
        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null)
                m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }
    }
}
