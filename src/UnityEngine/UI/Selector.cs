/*
 * Extends Unity's Slider so that each whole-number value picks an entry from a list of strings and
 * a list of sprites, shown in a Text and an Image. Value changes reach
 * internalOnValueChangedCallback, which updates the text first and then the image, and Start
 * applies the same mapping once for the starting value. The index is the value's offset from
 * minValue, or the raw value when minValue is negative, clamped to the range 0 to maxValue. When a
 * LoopSelectorCallback on the same object has Round set, both updates are skipped at the two end
 * values, and its listener is registered ahead of the internal one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selector : Slider
    {
        [SerializeField]
        private bool m_ChangeTextOnValueChange = true;
        public bool changeTextOnValueChange { get { return m_ChangeTextOnValueChange; } set { m_ChangeTextOnValueChange = value; } }

        [SerializeField]
        private Text m_SelectText;
        public Text selectText { get { return m_SelectText; } set { m_SelectText = value; } }

        [SerializeField]
        private List<string> m_SelectTexts = new List<string>();
        public List<string> selectTexts { get { return m_SelectTexts; } set { m_SelectTexts = value; } }

        [SerializeField]
        private bool m_ChangeImageOnValueChange;
        public bool changeImageOnValueChange { get { return m_ChangeImageOnValueChange; } set { m_ChangeImageOnValueChange = value; } }

        [SerializeField]
        private Image m_SelectImage;
        public Image selectImage { get { return m_SelectImage; } set { m_SelectImage = value; } }

        [SerializeField]
        private List<Sprite> m_SelectSprites = new List<Sprite>();
        public List<Sprite> selectSprites { get { return m_SelectSprites; } set { m_SelectSprites = value; } }

        [SerializeField]
        private bool m_UseValueAsText;
        public bool useValueAsText { get { return m_UseValueAsText; } set { m_UseValueAsText = value; } }

        /// <summary>
        /// When set, the prefix, the suffix and the list entries are treated as keys passed through
        /// LocalizationManager.GetText; a value shown as a number is not passed through it.
        /// </summary>
        [SerializeField]
        private bool m_UseLocalizedText;
        public bool useLocalizedText { get { return m_UseLocalizedText; } set { m_UseLocalizedText = value; } }

        /// <summary>
        /// An optional component on the same GameObject, looked up once in Awake. When it is
        /// absent, the selector updates at every value.
        /// </summary>
        private LoopSelectorCallback m_LoopCallback;

        [SerializeField]
        private string m_TextPrefix = "";
        public string textPrefix { get { return m_TextPrefix; } set { m_TextPrefix = value; } }

        [SerializeField]
        private string m_TextSuffix = "";
        public string textSuffix { get { return m_TextSuffix; } set { m_TextSuffix = value; } }

        public event System.Action OnSelectorSelected = () => { };

        public event System.Action OnSelectorDeselected = () => { };

        /// <summary>
        /// Set with false skips the onValueChanged listeners, including the loop callback, so the
        /// display is refreshed by calling the internal callback directly with the resulting value,
        /// which the Slider may have clamped.
        /// </summary>
        public void SetValueWithoutCallback(float set)
        {
            Set(set, false);
            internalOnValueChangedCallback(value);
        }

        /// <summary>
        /// Set with true notifies all registered listeners, and the display refresh is also run
        /// directly afterwards.
        /// </summary>
        public void SetValueWithCallback(float set)
        {
            Set(set, true);
            internalOnValueChangedCallback(value);
        }

        protected override void Awake()
        {
            base.Awake();
            m_LoopCallback = GetComponent<LoopSelectorCallback>();
        }

        /// <summary>
        /// Applies the same mapping as changedTextIndex and changeImageIndex to the starting value,
        /// because no value change has fired yet.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (changeTextOnValueChange && selectText)
            {
                // For example, minValue 2, maxValue 5 and value 4 give index 2. With minValue -3
                // and value -1, the raw value -1 is used and clamps to 0.
                int index = (int)(value - minValue);

                if (minValue < 0)
                {
                    index = (int)value;
                }

                if (index < 0)
                {
                    index = 0;
                }
                else if (index > maxValue)
                {
                    index = (int)maxValue;
                }
                // With a Round loop callback, the end values are left to that callback and the
                // text is not changed.
                if (m_LoopCallback == null || !m_LoopCallback.Round || (value != maxValue && value != minValue))
                {
                    if (m_UseLocalizedText)
                    {
                        string prefixAndSuffix = LocalizationManager.GetText(textPrefix, "", this);
                        string suffixAndSuffix = LocalizationManager.GetText(textSuffix, "", this);

                        if (useValueAsText)
                        {
                            selectText.text = prefixAndSuffix + ((int)value).ToString() + suffixAndSuffix;
                        }
                        else
                        {
                            selectText.text = prefixAndSuffix + LocalizationManager.GetText(selectTexts[index], "", this) + suffixAndSuffix;
                        }
                    }
                    else
                    {
                        if (useValueAsText)
                        {
                            selectText.text = textPrefix + ((int)value).ToString() + textSuffix;
                        }
                        else
                        {
                            selectText.text = textPrefix + selectTexts[index] + textSuffix;
                        }
                    }
                }
            }

            if (changeImageOnValueChange && selectImage)
            {
                int index = (int)(value - minValue);

                if (minValue < 0)
                {
                    index = (int)value;
                }

                if (index < 0)
                {
                    index = 0;
                }
                else if (index > maxValue)
                {
                    index = (int)maxValue;
                }
                if (m_LoopCallback == null || !m_LoopCallback.Round || (value != maxValue && value != minValue))
                {
                    selectImage.sprite = selectSprites[index];
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Registered before the internal listener so that the loop callback runs first on each
            // change. OnDisable removes both, so enabling the selector again does not stack
            // duplicate listeners.
            if (m_LoopCallback != null)
            {
                //Sequence matters
                onValueChanged.AddListener(m_LoopCallback.onValueChanged);
            }
            onValueChanged.AddListener(internalOnValueChangedCallback);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            onValueChanged.RemoveListener(internalOnValueChangedCallback);
            if (m_LoopCallback != null)
            {
                //Sequence matters
                onValueChanged.RemoveListener(m_LoopCallback.onValueChanged);
            }
        }

        /// <summary>
        /// Raises OnSelectorSelected after the base Selectable handling.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            OnSelectorSelected();
        }

        /// <summary>
        /// Raises OnSelectorDeselected after the base Selectable handling.
        /// </summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            OnSelectorDeselected();
        }

        //Use a internal onvaluechanged listener so that we are pretty sure of the orders
        private void internalOnValueChangedCallback(float value)
        {
            changedTextIndex(value);
            changeImageIndex(value);
        }

        private void changedTextIndex(float value)
        {
            if (changeTextOnValueChange && selectText)
            {
                int index = (int)(value - minValue);

                if (minValue < 0)
                {
                    index = (int)value;
                }

                if (index < 0)
                {
                    index = 0;
                }
                else if (index > maxValue)
                {
                    index = (int)maxValue;
                }
                // This is checked after the index is computed but before any text is written, so
                // at the end values of a Round selector the previous text stays in place.
                if (m_LoopCallback != null && m_LoopCallback.Round && (value == maxValue || value == minValue))
                {
                    return;
                }
                if (m_UseLocalizedText)
                {
                    string prefixAndSuffix = LocalizationManager.GetText(textPrefix, "", this);
                    string suffixAndSuffix = LocalizationManager.GetText(textSuffix, "", this);

                    if (useValueAsText)
                    {
                        selectText.text = prefixAndSuffix + ((int)value).ToString() + suffixAndSuffix;
                    }
                    else
                    {
                        selectText.text = prefixAndSuffix + LocalizationManager.GetText(selectTexts[index], "", this) + suffixAndSuffix;
                    }
                }
                else
                {
                    if (useValueAsText)
                    {
                        // The cast truncates toward zero, so a value of 2.7 shows as 2.
                        selectText.text = textPrefix + ((int)value).ToString() + textSuffix;
                    }
                    else
                    {
                        // The index is clamped against maxValue, not against the list length, so
                        // selectTexts needs an entry for every index the value can produce.
                        selectText.text = textPrefix + selectTexts[index] + textSuffix;
                    }
                }
            }
        }

        private void changeImageIndex(float value)
        {
            // Here the Round check comes first, unlike in changedTextIndex, but the result is the
            // same: no sprite change at either end value.
            if (m_LoopCallback != null && m_LoopCallback.Round && (value == maxValue || value == minValue))
            {
                return;
            }
            if (changeImageOnValueChange && selectImage)
            {
                int index = (int)(value - minValue);

                if (minValue < 0)
                {
                    index = (int)value;
                }

                if (index < 0)
                {
                    index = 0;
                }
                else if (index > maxValue)
                {
                    index = (int)maxValue;
                }
                // Like selectTexts, selectSprites needs an entry for every index up to the clamped
                // maximum.
                selectImage.sprite = selectSprites[index];
            }
        }
    }
}
