/*
 * Base row for one grid parameter in the panel. It shows the parameter name and current value,
 * tints its panel image on selection or hover, and passes pointer and move events on to a child
 * selectable that the subclass supplies. Init binds the parameter definition and its default
 * value, and Load then binds a GridData and reads the stored value. Each assignment to
 * ParameterValue updates the value text and raises OnParameterValueChangedCallback. Clicks are
 * reported as a GridInputAction cast from the pointer's button index, and UpdateGridData writes
 * the current value back into the bound GridData.
 */
using Rewired.Integration.UnityUI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LevelEditor
{

    public abstract class ParameterUIBase : EditorSelectable, IPointerClickHandler
    {
        //UI reference
        [Header("Reference")]
        [SerializeField] private Image m_PanelImage;
        [SerializeField] private Text m_ParameterNameText;
        [SerializeField] private Text m_ParameterValueText;

        [Header("Settings")]
        [SerializeField] private Color m_OnColor;
        [SerializeField] private Color m_OffColor;

        protected GridType.GridParameterData m_ParameterData;
        protected GridData m_TargetGridData;

        private int m_ParameterValue;
        public int ParameterValue
        {
            get { return m_ParameterValue; }
            protected set
            {
                m_ParameterValue = value;
                // Every set, including those from Init and Load, goes through
                // onParameterValueChanged, so any current subscriber hears loaded values too.
                onParameterValueChanged(value);
            }
        }

        private bool m_IsSelected;
        public bool IsSelected
        {
            get { return m_IsSelected; }
            protected set
            {
                m_IsSelected = value;
            }
        }

        public abstract Selectable ChildSelectable { get; }

        public event Action<GridType.GridParameterData, int> OnParameterValueChangedCallback = (a, b) => { };
        public event Action<GridInputAction> OnPointerClickCallback = (a) => { };

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            toggleUI(true);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            toggleUI(false);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            // The child selectable gets the same hover, so its own state transitions follow the
            // row's.
            ChildSelectable.OnPointerEnter(eventData);

            toggleUI(true);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            ChildSelectable.OnPointerExit(eventData);

            toggleUI(false);
        }

        public override void OnMove(AxisEventData eventData)
        {
            base.OnMove(eventData);
            // The same move event goes to both the row and its child, and each applies its own
            // handling of it.
            ChildSelectable.OnMove(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var playerEventData = eventData as PlayerPointerEventData;
            if (playerEventData != null)
            {
                // The button index is cast directly, so GridInputAction values must match pointer
                // button indices, including the one ParameterPanelUI treats as OpenParameterPanel.
                OnPointerClickCallback((GridInputAction)playerEventData.buttonIndex);
            }
        }

        public void UpdateGridData()
        {
            // Load must have run first, since m_TargetGridData is set only there.
            m_TargetGridData.ChangeParameterValue(m_ParameterData.ParamName, ParameterValue);
        }

        public void Init(int index, GridType.GridParameterData parameter)
        {
            m_ParameterData = parameter;
            m_ParameterNameText.text = m_ParameterData.ParamName;
            // The default is assigned before any GridData is loaded; updateUIElement then pushes
            // it to the child control.
            ParameterValue = parameter.DefaultValue;

            updateUIElement();
        }

        public void Load(GridData grid)
        {
            m_TargetGridData = grid;
            ParameterValue = grid.GetParameterValue(m_ParameterData.ParamName);

            updateUIElement();
        }

        protected abstract void updateUIElement();

        protected virtual void onParameterValueChanged(int value)
        {
            if (m_ParameterData != null)
            {
                if (m_ParameterData.UIType == GridType.ParameterUIType.ValueSlider)
                {
                    m_ParameterValueText.text = ParameterValue.ToString();
                }
                else
                {
                    // Button-type parameters show a label, with entries indexed from MinValue:
                    // with MinValue 1, a value of 3 reads TabButtonEntries[2].
                    m_ParameterValueText.text = m_ParameterData.TabButtonEntries[ParameterValue - m_ParameterData.MinValue];
                }
            }
            else
            {
                // When no parameter data is bound yet, the number is shown as it is.
                m_ParameterValueText.text = ParameterValue.ToString();
            }

            OnParameterValueChangedCallback(m_ParameterData, value);
        }

        private void toggleUI(bool set)
        {
            IsSelected = set;

            // Selection and hover both drive this one flag, so whichever call comes last sets the
            // tint.
            m_PanelImage.color = IsSelected ? m_OnColor : m_OffColor;
        }
    }

}
