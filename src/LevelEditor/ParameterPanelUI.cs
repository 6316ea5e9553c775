/*
 * Builds and animates the panel used to edit a grid's parameters. Init adds one slider or button
 * row for each editable common parameter and then for each editable parameter of the given grid
 * type, links their up/down navigation and sizes the panel to fit; the base class's Mount then
 * binds a data container. Value changes are collected into one pending UpdateGridDataContainer
 * command, which ExecuteUpdateCommand runs through the editor's command manager. Clicks with
 * button index 1, the top close button and row clicks mapped to OpenParameterPanel all raise
 * OnRequestCloseParameterUI. Show and Hide play slide-and-fade tweens, each cancelling any tween
 * still running.
 */
using Rewired;
using Rewired.Integration.UnityUI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LevelEditor
{

    [RequireComponent(typeof(Canvas))]
    public class ParameterPanelUI : ParameterPanelUIBase, IPointerClickHandler
    {
        //UI reference
        [Header("ParameterPanelUI")]
        [Header("Reference"), SerializeField] private RectTransform m_Root;
        [SerializeField] private RectTransform m_TopItem;
        [SerializeField] private RectTransform m_BotItem;
        [SerializeField, Space] private RectTransform m_BotPointer;

        // Internal use
        private Canvas m_Canvas;
        public Canvas Canvas { get { return m_Canvas; } }

        private CanvasGroup m_CanvasGroup;
        public CanvasGroup CanvasGroup { get { return m_CanvasGroup; } }

        private Vector2 m_PanelSize;
        public Vector2 PanelSize { get { return m_PanelSize; } }

        private UpdateGridDataContainer m_UpdateParameterCommand;

        private TweenManager.Tweener m_Twner;

        // Events
        public event Action OnRequestCloseParameterUI = () => { };

        private void Awake()
        {
            m_Canvas = GetComponent<Canvas>();
            // m_Root needs a CanvasGroup, because Show and Hide fade the panel through it.
            m_CanvasGroup = m_Root.GetComponent<CanvasGroup>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            var playerEventData = eventData as PlayerPointerEventData;
            if (playerEventData != null
                && playerEventData.buttonIndex == 1)
            {
                RequestCloseParameterPanelUI();
            }
        }

        public override void Init(GridType type)
        {
            // Create UI element for each parameter
            int index = 0;

            // The size starts again from zero on each call, but rows are appended to
            // m_ParameterUIItems, so Init is expected to run once per panel.
            m_PanelSize = Vector2.zero;

            // Top & bot item height
            m_PanelSize.y += m_TopItem.sizeDelta.y + m_BotItem.sizeDelta.y;

            // Common parameter
            foreach (var paramData in GridTypeManager.GridTable.CommonParameters)
            {
                if (paramData.IsEditable)
                {
                    // Slider UI
                    var ui = paramData.UIType == GridType.ParameterUIType.ValueSlider ?
                        Instantiate(m_SliderParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>() :
                        Instantiate(m_ButtonParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>();

                    ui.Init(index, paramData);
                    m_ParameterUIItems.Add(ui);
                    // Each row's height is added to the total. For example, a top of 40 and a
                    // bottom of 30 plus three rows 50 high give a panel height of 220.
                    m_PanelSize.y += (ui.transform as RectTransform).sizeDelta.y;

                    index++;
                }
            }

            // Individual parameter
            foreach (var paramData in type.Parameters)
            {
                if (paramData.IsEditable)
                {
                    // Slider UI
                    var ui = paramData.UIType == GridType.ParameterUIType.ValueSlider ?
                        Instantiate(m_SliderParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>() :
                        Instantiate(m_ButtonParameterPrefab, m_ItemRoot).GetComponent<ParameterUIBase>();

                    ui.Init(index, paramData);
                    m_ParameterUIItems.Add(ui);
                    m_PanelSize.y += (ui.transform as RectTransform).sizeDelta.y;

                    // index carries on across both loops, so individual parameters are numbered
                    // after the common ones.
                    index++;
                }
            }

            // Update top close parameter button navigation
            var topButton = m_TopItem.GetComponent<EditorSelectableButton>();
            topButton.OnExecute += RequestCloseParameterPanelUI;
            // This needs at least one editable parameter; with an empty list, the [0] access
            // throws ArgumentOutOfRangeException.
            topButton.SetNavigation(NavigationDirection.Down, ParameterUIItems[0]);

            // Update navigation
            for (int i = 0; i < ParameterUIItems.Count; i++)
            {
                // The first row links up to the close button, and the last row's down link is
                // null. With three rows, row 0 links to the close button and row 1, and row 2
                // links to row 1 and nothing below.
                var upSelectable = i <= 0 ? (Selectable)topButton : ParameterUIItems[i - 1];
                var current = ParameterUIItems[i];
                var downSelectable = i < ParameterUIItems.Count - 1 ? ParameterUIItems[i + 1] : null;

                current.SetNavigation(NavigationDirection.Up, upSelectable);
                current.SetNavigation(NavigationDirection.Down, downSelectable);
            }

            // Bot item as the end
            m_BotItem.SetAsLastSibling();

            // Panel size
            m_PanelSize.x = m_TopItem.sizeDelta.x;
            (transform as RectTransform).sizeDelta = PanelSize;
        }

        public void RequestCloseParameterPanelUI()
        {
            OnRequestCloseParameterUI();
        }

        public void Show()
        {
            // Abort if there is a tween playing
            if (m_Twner != null)
            {
                // Stopping the old tween first keeps a running Hide's onFinish from disabling the
                // canvas after Show has started.
                m_Twner.Abort();
                m_Twner = null;
            }

            // Immediatley set enable
            Canvas.enabled = true;
            // overrideSorting with order -1 gives this canvas its own sorting order, drawn behind
            // canvases with a higher order.
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = -1;

            // Play tween
            m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, duration: 6f, onUpdate: (progress) =>
            {
                // The offset falls from 60 toward 0 as EaseOutExpo rises, so the panel slides down
                // into place. Alpha reaches 1 at progress 2/3, since 1.5 × 2/3 = 1.
                float t = (1 - EasingFunction.EaseOutExpo(0, 1, progress)) * (60f);
                m_Root.anchoredPosition = new Vector2(0, t);
                m_CanvasGroup.alpha = Mathf.Clamp01(progress * 1.5f);
            }, onFinish: () =>
            {
                m_Twner = null;
            });
        }

        public void Hide(bool instantHide)
        {
            // If instantly hide
            if (instantHide)
            {
                m_CanvasGroup.alpha = 0f;
                Canvas.enabled = false;
                return;
            }

            // Abort if there is a tween playing
            if (m_Twner != null)
            {
                m_Twner.Abort();
                m_Twner = null;
            }

            // Play tween
            m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, duration: 6f, onUpdate: (progress) =>
            {
                // The panel rises from 0 to 30 while alpha falls linearly to 0. The canvas is
                // disabled only in onFinish, once the fade is done.
                float t = EasingFunction.EaseOutSine(0, 1, progress) * 30f;
                m_Root.anchoredPosition = new Vector2(0, t);
                m_CanvasGroup.alpha = 1f - progress;
            }, onFinish: () =>
            {
                Canvas.enabled = false;
                m_Twner = null;
            });
        }

        public void ExecuteUpdateCommand()
        {
            // If there are change, update the data
            if (m_UpdateParameterCommand != null)
            {
                // The pending command runs once and is then dropped, so the next value change
                // starts a new command; with no changes, nothing runs.
                LevelEditorManager.CommandManager.ExecuteCommand(m_UpdateParameterCommand);
                m_UpdateParameterCommand = null;
            }
        }

        protected override void handleOnParameterUIValueChanged(GridType.GridParameterData param, int value)
        {
            // The first change after mounting, or after ExecuteUpdateCommand, creates a command
            // for the mounted container. Later changes are recorded on that same command, so
            // several edits run as one command.
            if (m_UpdateParameterCommand == null)
            {
                m_UpdateParameterCommand = new UpdateGridDataContainer(m_GridDataContainer.ContainerName, m_GridDataContainer);
            }

            m_UpdateParameterCommand.ChangeParameterValue(param.ParamName, value);
        }

        protected override void handleOnPointerClickParameterUI(GridInputAction action)
        {
            // The action comes from ParameterUIBase casting the pointer button index, so a row
            // click with the button mapped to OpenParameterPanel closes the panel.
            if (action == GridInputAction.OpenParameterPanel)
            {
                RequestCloseParameterPanelUI();
            }
        }
    }

}
