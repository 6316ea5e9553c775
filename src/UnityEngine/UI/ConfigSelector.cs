using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Selector that allows the user to select from a given range of integers
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ConfigSelector : Selectable
    {
        /// <summary>
        /// Event type used by the <see cref="ConfigSelector"/>
        /// </summary>
        [Serializable]
        public class ConfigSelectorEvent : UnityEvent<int> {}

        /// <summary>
        /// Direction of the <see cref="ConfigSelector"/>
        /// </summary>
        public enum Orientation
        {
            /// <summary>
            /// Horizontal steps the value with Left/Right moves, Vertical with Up/Down; see OnMove.
            /// </summary>
            Horizontal,
            Vertical
        }

        // Inspector settings
        [SerializeField]
        private Button m_AdditionButton;

        [SerializeField]
        private Button m_SubstractionButton;

        [SerializeField]
        private Orientation m_Orientation = Orientation.Horizontal;

        /// <summary>
        /// MaxValue is inclusive. MinValue is expected not to exceed it, since clampValue and the
        /// text table index both assume MinValue &lt;= MaxValue.
        /// </summary>
        [SerializeField]
        private int m_MaxValue = 1;

        [Space]
        [SerializeField]
        private int m_MinValue = 0;

        /// <summary>
        /// When true, stepping past one end wraps to the other end instead of clamping, and both
        /// buttons always stay interactable.
        /// </summary>
        [SerializeField]
        private bool m_LoopValue = false;

        /// <summary>
        /// Serialized directly, so an inspector value outside [MinValue, MaxValue] is only clamped
        /// on the next Set.
        /// </summary>
        [SerializeField]
        protected int m_Value;

        [Space]

        [SerializeField]
        private ConfigSelectorEvent m_OnValueChanged = new ConfigSelectorEvent();

        [Space]

        [SerializeField]
        private bool m_UpdateTextToValueOnValueChanged;

        [SerializeField]
        private Text m_UpdateText;

        [SerializeField]
        private bool m_UseTextTable;

        /// <summary>
        /// With m_UseTextTable, entry i labels value MinValue + i. Missing entries are padded with
        /// empty strings at display time.
        /// </summary>
        [SerializeField]
        private List<string> m_TextTable;

        /// <summary>
        /// Process in AddValue/Set
        /// 1 if m_Value get bigger; -1 if m_Value get smaller; 0 otherwise
        /// </summary>
        /// <summary>
        /// 是否有经过触碰/操控
        /// 0:Still, 1:Add, -1:Substract
        /// </summary>
        private int m_Direction = 0;

        /// <summary>
        /// The min allowed value
        /// </summary>
        public int MinValue
        {
            get { return m_MinValue; }
            set
            {
                // Re-running Set on the current value re-clamps it into the new range. If the
                // clamped value differs, onValueChanged fires.
                if (SetStruct(ref m_MinValue, value))
                {
                    Set(m_Value);
                    UpdateVisuals();
                }
            }
        }

        /// <summary>
        /// The max allowed value
        /// </summary>
        public int MaxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (SetStruct(ref m_MaxValue, value))
                {
                    Set(m_Value);
                    UpdateVisuals();
                }
            }
        }

        /// <summary>
        /// Changing looping does not re-clamp m_Value; it only refreshes button interactability and
        /// text.
        /// </summary>
        public bool LoopValue
        {
            get { return m_LoopValue; }
            set
            {
                SetStruct(ref m_LoopValue, value);
                UpdateVisuals();
            }
        }

        /// <summary>
        /// The current position of the config selector.
        /// </summary>
        public virtual int value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        /// <summary>
        /// Array that record the Text of current Value
        /// </summary>
        /// <value>Current text display in highlight</value>
        public List<string> TextTable
        {
            get { return m_TextTable; }
            set { m_TextTable = value; }
        }

        /// <summary>
        /// The function to be called or the function called when the value of Config Selector has changed
        /// </summary>
        public ConfigSelectorEvent onValueChanged { get { return m_OnValueChanged; } }

        /// <summary>
        /// Process in AddValue/Set
        /// 1 if m_Value get bigger; -1 if m_Value get smaller; 0 otherwise
        /// </summary>
        public int Direction { get { return m_Direction; } }

        /// <summary>
        /// Process that add "change" to the m_value of current Config Selector
        /// </summary>
        /// <param name="change">interger value that would be added to the m_value</param>
        public void AddValue(int change)
        {
            // Goes through the value setter, so the result is clamped or wrapped exactly like Set.
            value = value + change;
            Debug.Log(change);
        }

        /// <summary>
        /// Process that set the parameter "input" to the m_value of current Config Selector
        /// as forceUpdateVisuals as false and sendCallback as true
        /// </summary>
        /// <param name="input">interger value that would be set to the m_value</param>
        public void Set(int input)
        {
            // Skips the visual refresh when the clamped value is unchanged, and notifies listeners
            // only on a real change.
            Set(input, false, true);
        }

        /// <summary>
        /// Process that set the parameter "input" to the m_value of current Config Selector
        /// with forceUpdateVisuals and sendCallback value
        /// </summary>
        /// <param name="input">interger value that would be set to the m_value</param>
        /// <param name="forceUpdateVisuals">if the UpdateVisual Method would be called</param>
        /// <param name="sendCallback">if the current value would be sent to callback</param>
        public void Set(int input, bool forceUpdateVisuals, bool sendCallback)
        {
            // Update Direction
            if (input > m_Value)
            {
                // Direction compares the raw input with the old value before clamping or wrapping.
                // With looping, going from MaxValue up to MinValue still reports 1.
                m_Direction = 1;
            }
            else if (input < m_Value)
            {
                m_Direction = -1;
            }
            else
            {
                m_Direction = 0;
            }

            int clampedInput = clampValue(input);

            // If the stepped position is not going to change and we don't have to force update, return
            if(!forceUpdateVisuals && m_Value == clampedInput)
                return;

            m_Value = clampedInput;
            UpdateVisuals();
            if (sendCallback)
            {
                // Update the config selector
                UISystemProfilerApi.AddMarker("ConfigSelector.value", this);
                // Listeners receive the clamped value, not the raw input.
                m_OnValueChanged.Invoke(clampedInput);
            }
        }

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
                    // The value only steps when no neighbouring selectable exists in that
                    // direction and the move matches the orientation. Otherwise navigation moves
                    // focus instead.
                    if (FindSelectableOnLeft() == null)
                    {
                        if (m_Orientation == Orientation.Horizontal)
                        {
                            Set(value - 1);
                            return;
                        }
                    }
                    else
                    {
                        base.OnMove(eventData);
                        return;
                    }
                    // A cross-axis move at an edge breaks out of the switch without changing the
                    // value or passing the event to the base class.
                    break;
                case MoveDirection.Right:
                    if (FindSelectableOnRight() == null)
                    {
                        if (m_Orientation == Orientation.Horizontal)
                        {
                            Set(value + 1);
                            return;
                        }
                    }
                    else
                    {
                        base.OnMove(eventData);
                        return;
                    }
                    break;
                case MoveDirection.Up:
                    if (FindSelectableOnUp() == null)
                    {
                        // Up increases the value in vertical orientation, matching Right in
                        // horizontal orientation.
                        if (m_Orientation == Orientation.Vertical)
                        {
                            Set(value + 1);
                            return;
                        }
                    }
                    else
                    {
                        base.OnMove(eventData);
                        return;
                    }
                    break;
                case MoveDirection.Down:
                    if (FindSelectableOnDown() == null)
                    {
                        if (m_Orientation == Orientation.Vertical)
                        {
                            Set(value - 1);
                            return;
                        }
                    }
                    else
                    {
                        base.OnMove(eventData);
                        return;
                    }
                    break;
                default:
                    base.OnMove(eventData);
                    break;
            }
        }

        void UpdateVisuals()
        {
            changedTextIndex(m_Value);

            if (!LoopValue)
            {
                if (m_AdditionButton != null)
                {
                    // Without looping, the button that would push past a bound is disabled exactly
                    // at that bound.
                    m_AdditionButton.interactable = m_Value != MaxValue;
                }
                if (m_SubstractionButton != null)
                {
                    m_SubstractionButton.interactable = m_Value != MinValue;
                }
            }
            else
            {
                if (m_AdditionButton != null)
                {
                    m_AdditionButton.interactable = true;
                }
                if (m_SubstractionButton != null)
                {
                    m_SubstractionButton.interactable = true;
                }
            }
        }

        int clampValue(int input)
        {
            if (LoopValue)
            {
                int clampedValue = input;
                if (input > MaxValue)
                {
                    // Wraps by the overshoot. Example with range 0..4: input 5 gives 0 + (5 - 4) -
                    // 1 = 0. This is correct only for overshoots within one range width; input 10
                    // gives 5, still outside the range.
                    clampedValue = MinValue + (input - MaxValue) - 1;
                }
                else if (input < MinValue)
                {
                    // Mirror of the upper wrap. Example with range 0..4: input -1 gives 4 - (0 -
                    // -1) + 1 = 4.
                    clampedValue = MaxValue - (MinValue - input) + 1;
                }
                return clampedValue;
            }

            // Without looping, the value is saturated at the bounds.
            return Mathf.Clamp(input, MinValue, MaxValue);
        }

        /// <summary>
        /// Returns true only when the stored value actually changed, so callers can skip redundant
        /// re-clamping and refreshing.
        /// </summary>
        static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        void changedTextIndex(int value)
        {
            // Text updates only when the flag is set and a Text component is assigned; otherwise
            // nothing is shown.
            if (m_UpdateTextToValueOnValueChanged && m_UpdateText)
            {
                if (m_UseTextTable)
                {
                    // One label is needed per value in the inclusive range. Example: range 2..5
                    // needs 4 entries, and value 3 uses index 1.
                    int textLength = MaxValue - MinValue + 1;
                    if (m_TextTable.Count < textLength)
                    {
                        // Pads the table in place, so the serialized list grows to the range size
                        // the first time it is displayed.
                        for (int i = m_TextTable.Count; i < textLength; i++)
                        {
                            m_TextTable.Add(string.Empty);
                        }
                    }
                    int index = value - MinValue;
                    m_UpdateText.text = m_TextTable[index];
                }
                else
                {
                    m_UpdateText.text = value.ToString();
                }
            }
            else
            {
                return;
            }
        }
    }
}
