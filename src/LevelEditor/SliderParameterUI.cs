/*
 * Parameter row that wraps a Unity Slider as its child selectable. Drag, drag-start and canvas
 * rebuild calls that reach the row are passed straight to the slider. The slider's value changes
 * are truncated to int and written to ParameterValue. updateUIElement sets the slider's range from
 * the parameter's min and max and its value from ParameterValue.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LevelEditor
{

    public class SliderParameterUI : ParameterUIBase, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        [Header("Slider Reference")]
        [SerializeField] private Slider m_Slider;

        public override Selectable ChildSelectable { get { return m_Slider; } }

        protected override void OnEnable()
        {
            base.OnEnable();

            m_Slider.onValueChanged.AddListener(onSliderValueChanged);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // RemoveAllListeners removes every runtime listener on the slider, not only the one
            // added in OnEnable.
            m_Slider.onValueChanged.RemoveAllListeners();
        }

        public void OnDrag(PointerEventData eventData)
        {
            m_Slider.OnDrag(eventData);
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            m_Slider.OnInitializePotentialDrag(eventData);
        }

        public void Rebuild(CanvasUpdate executing)
        {
            m_Slider.Rebuild(executing);
        }

        public void LayoutComplete()
        {
            m_Slider.LayoutComplete();
        }

        public void GraphicUpdateComplete()
        {
            m_Slider.GraphicUpdateComplete();
        }

        private void onSliderValueChanged(float value)
        {
            // The cast truncates, so 2.7 becomes 2; the base setter then updates the text and
            // raises the value-changed event.
            ParameterValue = (int)value;
        }

        protected override void updateUIElement()
        {
            // The range is set before the value, so the value is clamped against the new bounds
            // rather than the old ones.
            m_Slider.minValue = m_ParameterData.MinValue;
            m_Slider.maxValue = m_ParameterData.MaxValue;

            // While enabled, assigning a different slider value fires onValueChanged, which sets
            // ParameterValue again to the same number.
            m_Slider.value = ParameterValue;
        }
    }

}
