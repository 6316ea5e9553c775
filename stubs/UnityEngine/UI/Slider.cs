// Stand-in for Unity's UnityEngine.UI.Slider (engine not available here): a Selectable holding a value
// clamped to [minValue, maxValue] (rounded when wholeNumbers), raising onValueChanged when it changes, and
// stepped by moves along its axis when no neighbour lies that way. Nothing is drawn and there is no layout,
// so dragging has no track to measure against and leaves the value as it is.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        // Set as the scene sets it: which axis the slider lies along and which end is the minimum.
        [SerializeField]
        Direction m_Direction = Direction.LeftToRight;

        [SerializeField]
        float m_MinValue = 0f;

        [SerializeField]
        float m_MaxValue = 1f;

        // Set as the scene sets it: values are rounded to whole numbers.
        [SerializeField]
        bool m_WholeNumbers = false;

        [SerializeField]
        float m_Value;

        [SerializeField]
        SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>Changing a bound re-clamps the value, raising onValueChanged if that changes it.</summary>
        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue == value) return;
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue == value) return;
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } }

        float ClampValue(float input)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
                clamped = Mathf.Round(clamped);
            return clamped;
        }

        void Set(float input)
        {
            Set(input, true);
        }

        /// <summary>Stores the clamped input; when it differs from the old value and sendCallback, raises onValueChanged.</summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("Slider.value", this);
                m_OnValueChanged.Invoke(newValue);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // A serialized value outside the range is brought into it silently.
            Set(m_Value, false);
        }

        bool IsHorizontal { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft; } }

        bool IsReversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

        float StepSize { get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; } }

        /// <summary>
        /// A move along the slider's axis with no neighbour that way steps the value (one unit for whole
        /// numbers, a tenth of the range otherwise); any other move navigates.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }

            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (IsHorizontal && FindSelectableOnLeft() == null)
                        Set(IsReversed ? value + StepSize : value - StepSize);
                    else
                        base.OnMove(eventData);
                    break;
                case MoveDirection.Right:
                    if (IsHorizontal && FindSelectableOnRight() == null)
                        Set(IsReversed ? value - StepSize : value + StepSize);
                    else
                        base.OnMove(eventData);
                    break;
                case MoveDirection.Up:
                    if (!IsHorizontal && FindSelectableOnUp() == null)
                        Set(IsReversed ? value - StepSize : value + StepSize);
                    else
                        base.OnMove(eventData);
                    break;
                case MoveDirection.Down:
                    if (!IsHorizontal && FindSelectableOnDown() == null)
                        Set(IsReversed ? value + StepSize : value - StepSize);
                    else
                        base.OnMove(eventData);
                    break;
            }
        }

        // With automatic navigation the slider's own axis adjusts the value rather than leaving it.
        public override Selectable FindSelectableOnLeft()
        {
            if (navigation.mode == Navigation.Mode.Automatic && IsHorizontal) return null;
            return base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            if (navigation.mode == Navigation.Mode.Automatic && IsHorizontal) return null;
            return base.FindSelectableOnRight();
        }

        public override Selectable FindSelectableOnUp()
        {
            if (navigation.mode == Navigation.Mode.Automatic && !IsHorizontal) return null;
            return base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnDown()
        {
            if (navigation.mode == Navigation.Mode.Automatic && !IsHorizontal) return null;
            return base.FindSelectableOnDown();
        }

        /// <summary>No track to measure the pointer against here, so the value is left as it is.</summary>
        public virtual void OnDrag(PointerEventData eventData) { }

        /// <summary>Nothing to prepare without a track to drag along.</summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        public virtual void Rebuild(CanvasUpdate executing) { }

        public virtual void LayoutComplete() { }

        public virtual void GraphicUpdateComplete() { }
    }
}
