/*
 * Coordinates the level editor's UI states (closed, grid list, tool list, parameter panel) and
 * keeps the editor cursor and event-system selection in step with the active input device. Input
 * arrives through static EditorInputController events. The GridList global action toggles the grid
 * list, and an OpenParameterPanel click on a grid placeholder mounts that type's parameter panel
 * above the placeholder. Every open or close ends with toggleUIMode, so a joystick user gets a
 * selected UI element while a mouse user gets the hardware pointer and no selection. Update tracks
 * selection changes, pins the joystick cursor to the selected element and keeps an open panel over
 * its placeholder each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired.Integration.UnityUI;

namespace LevelEditor
{
    public class LevelEditorUI : MonoBehaviour
    {
        [Header("Reference")]
        [SerializeField] private LevelEditorManager m_LevelEditorManager = default;
        [SerializeField] private EditorCameraController m_CameraController = default;
        [SerializeField] private EditorMouse m_EditorMouse = default;
        [SerializeField] private EventSystem m_EventSystem = default;
        /// <summary>
        /// Projects placeholder positions to the screen to place the parameter panel.
        /// </summary>
        [SerializeField] private Camera m_Camera = default;

        [Header("UIReference")]
        [SerializeField] private Canvas m_Canvas = default;
        [Space]
        [SerializeField] private RectTransform m_ParameterUIRoot = default;
        [Space]
        [SerializeField] private GridPaletteUI m_GridPalette = default;
        [Space]
        [SerializeField] private RectTransform m_ToolListRoot = default;
        [SerializeField] private Selectable m_ToolListFirstSelectable = default;
        [Header("Prefab")]
        [SerializeField] private ParameterPanelUI m_ParameterUIListPrefab = default;
        [SerializeField] private GridPaletteItemUI m_GridPaletteItemPrefab = default;

        /// <summary>
        /// One panel per grid type name; registering a name twice makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, ParameterPanelUI> m_ParameterPanels = new Dictionary<string, ParameterPanelUI>();
        /// <summary>
        /// Read by closeParameterUI to return to the grid list when the panel was opened from it.
        /// </summary>
        private UIState m_PrevUIState;
        private UIState m_UIState;
        private ParameterPanelUI m_CurrentParameterPanel;
        private List<GridPaletteItemUI> m_GridPaletteItemUIs = new List<GridPaletteItemUI>();
        private float m_GridPaletteHeight;
        private Selectable m_GridListFirstSelectable;

        /// <summary>
        /// Last selection seen by Update, kept to detect changes in the event system's selection.
        /// </summary>
        private GameObject m_CurrentSelectedGameObject;
        /// <summary>
        /// UI rect the joystick cursor is pinned to, or null when nothing is selected.
        /// </summary>
        private RectTransform m_CurrentCursorTarget;

        private TweenManager.Tweener m_ParameterTwner;
        private TweenManager.Tweener m_GridListTwner;
        private TweenManager.Tweener m_ToolListTwner;

        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check.
        /// </summary>
        public event Action<UIState> OnUIStateChanged = delegate (UIState a) { };
        public event Action<GameObject> OnCurrentSelectedGameObjectChanged = delegate (GameObject a) { };

        public enum UIState
        {
            /// <summary>
            /// Zero, so a fresh component starts Closed.
            /// </summary>
            Closed = 0,
            GridList,
            ToolList,
            ParameterPanel,
        }

        public EditorMouse EditorMouse { get => m_EditorMouse; }
        public GridPaletteUI GridPalette { get => m_GridPalette; }

        public UIState State
        {
            get => m_UIState;
            // The previous state is recorded only on a real change, but the event fires on every
            // assignment, even of the same value.
            private set
            {
                if (m_UIState != value)
                {
                    m_PrevUIState = m_UIState;
                    m_UIState = value;
                }

                OnUIStateChanged(m_UIState);
            }
        }

        public bool IsUIOn { get => State != UIState.Closed; }

        public void Init()
        {
            // Must run before palette items change, so the palette receives the manager's change
            // events.
            m_GridPalette.Init(m_LevelEditorManager);
        }

        private void OnEnable()
        {
            EditorInputController.OnPointerClickGridCallback += handleOnClickGridPlaceholder;
            EditorInputController.OnLastActiveInputDeviceChanged += handleLastActiveInputDeviceChanged;
            EditorInputController.OnGlobalInputCallback += handleInput;
            m_CameraController.OnOperateCamera += handleOnOperateCamera;
            // Routes this class's own selection-change event to the cursor handler; Update is what
            // raises it.
            OnCurrentSelectedGameObjectChanged += handleOnCurrentSelectedGameObjectChanged;
        }

        private void OnDisable()
        {
            EditorInputController.OnPointerClickGridCallback -= handleOnClickGridPlaceholder;
            EditorInputController.OnLastActiveInputDeviceChanged -= handleLastActiveInputDeviceChanged;
            EditorInputController.OnGlobalInputCallback -= handleInput;
            m_CameraController.OnOperateCamera -= handleOnOperateCamera;
            OnCurrentSelectedGameObjectChanged -= handleOnCurrentSelectedGameObjectChanged;
        }


        private void Start()
        {
            // Applies the current device once at startup, before any device-change event arrives.
            handleLastActiveInputDeviceChanged(InputControlManager.Instance.MainPlayerLastActiveInputDevice);
        }

        private void Update()
        {
            // Raised before the stored value is updated, and the handler reads the new object from
            // its argument.
            if (m_CurrentSelectedGameObject != m_EventSystem.currentSelectedGameObject)
            {
                OnCurrentSelectedGameObjectChanged(m_EventSystem.currentSelectedGameObject);
                m_CurrentSelectedGameObject = m_EventSystem.currentSelectedGameObject;
            }

            // Re-pins the cursor every frame, so it follows the target even while that UI element
            // moves or animates.
            if (IsUIOn && EditorInputController.Instance.LastActiveInputDevice == InputDevice.Joystick)
            {
                if (m_CurrentCursorTarget != null)
                {
                    m_EditorMouse.ScreenPosition = RectTransformUtility.WorldToScreenPoint(null, m_CurrentCursorTarget.position);
                }
            }

            // Keeps the panel over its placeholder while the camera or object moves. The y value
            // is shifted down by the pixel height: with 1080 pixels and a projected y of 700, y
            // becomes -380, then -362 after the 18-unit lift. Pivot (0.5, 0) puts the panel's
            // bottom centre at that point.
            if (State == UIState.ParameterPanel)
            {
                Vector3 pos = m_Camera.WorldToScreenPoint((m_CurrentParameterPanel.GridDataContainer as GridPlaceholder).transform.position + Vector3.up * 0.3f);
                pos.y -= m_Camera.pixelHeight;
                m_ParameterUIRoot.pivot = new Vector2(0.5f, 0f);
                m_ParameterUIRoot.anchoredPosition = pos + Vector3.up * 18f;
                m_ParameterUIRoot.sizeDelta = m_CurrentParameterPanel.PanelSize;
            }
        }

        public void AddGridItemToPalette(GridPaletteItem item)
        {
            m_GridPalette.AddItem(item);
        }

        /// <summary>
        /// Call once per grid type before any placeholder of that type can open. The panel starts
        /// hidden, and its close request closes it with the normal animation.
        /// </summary>
        public void AddGridTypeParameterUI(GridType type)
        {
            ParameterPanelUI panelUI = Instantiate(m_ParameterUIListPrefab, m_ParameterUIRoot).GetComponent<ParameterPanelUI>();
            panelUI.Init(type);
            m_ParameterPanels.Add(type.Name, panelUI);
            panelUI.Canvas.enabled = false;
            panelUI.OnRequestCloseParameterUI += handleOnRequestCloseParameterPanel;
        }

        #region Event handler

        private void handleInput(GlobalInputAction inputAction)
        {
            // Only the GridList action is handled, as an open/close toggle.
            if (inputAction == GlobalInputAction.GridList)
            {
                if (State != UIState.GridList)
                    openGridList();
                else
                    closeGridList();
            }
        }

        private void handleOnCurrentSelectedGameObjectChanged(GameObject newObj)
        {
            if (newObj != null)
            {
                // Moves the cursor only while a joystick is active and some UI is open; a null
                // selection always clears the target.
                if (IsUIOn && EditorInputController.Instance.LastActiveInputDevice == InputDevice.Joystick)
                {
                    Debug.Log("Change, should move curosr to here");
                    EditorSelectable selectable = newObj.GetComponent<EditorSelectable>();
                    if(selectable != null)
                    {
                        // An EditorSelectable can name its own rect for the cursor; any other
                        // object falls back to its own transform.
                        m_CurrentCursorTarget = selectable.CursorTargetRectTrasnform;
                    }
                    else
                    {
                        m_CurrentCursorTarget = newObj.transform as RectTransform;
                    }

                    // Moves the cursor at once rather than waiting for the next Update.
                    m_EditorMouse.ScreenPosition = RectTransformUtility.WorldToScreenPoint(null, m_CurrentCursorTarget.position);
                }
            }
            else
            {
                m_CurrentCursorTarget = null;
            }
        }

        private void handleLastActiveInputDeviceChanged(InputDevice device)
        {
            // Switching to mouse leaves UI mode even while UI is open. Switching to joystick
            // re-enters UI mode only if some UI is open.
            if (device == InputDevice.MouseAndKeyboard)
            {
                m_EditorMouse.UseHardwarePointerPosition = true;
                toggleUIMode(false);
            }
            else if (device == InputDevice.Joystick)
            {
                m_EditorMouse.UseHardwarePointerPosition = false;
                if (IsUIOn)
                    toggleUIMode(true);
            }
        }

        private void handleOnClickGridPlaceholder(GridInputAction action, GridPlaceholder placeholder)
        {
            // Clicking the placeholder whose panel is open closes it with the normal animation.
            // Clicking another placeholder closes the current panel instantly and opens the new
            // one.
            if (action == GridInputAction.OpenParameterPanel)
            {
                bool shouldOpenPanelUI = false;

                if (State == UIState.ParameterPanel)
                {
                    if (m_CurrentParameterPanel.GridDataContainer != placeholder)
                        shouldOpenPanelUI = true;
                    closeParameterUI(shouldOpenPanelUI);
                }
                else
                    shouldOpenPanelUI = true;

                if (shouldOpenPanelUI)
                {
                    ParameterPanelUI panelUI = openParameterUI(placeholder);
                    // Same placement as in Update, done now so the panel is already in place on
                    // its first frame.
                    Vector3 pos = m_Camera.WorldToScreenPoint((placeholder as GridPlaceholder).transform.position + Vector3.up * 0.3f);
                    pos.y -= m_Camera.pixelHeight;
                    m_ParameterUIRoot.pivot = new Vector2(0.5f, 0f);
                    m_ParameterUIRoot.anchoredPosition = pos + Vector3.up * 18f;
                    m_ParameterUIRoot.sizeDelta = panelUI.PanelSize;
                }
            }
        }

        private void handleOnRequestCloseParameterPanel()
        {
            closeParameterUI();
        }

        /// <summary>
        /// Any camera operation closes an open panel instantly.
        /// </summary>
        private void handleOnOperateCamera()
        {
            if (State == UIState.ParameterPanel)
                closeParameterUI(true);
        }

        /// <summary>
        /// Closes the grid list or the parameter panel; in the Closed and ToolList states it does
        /// nothing.
        /// </summary>
        public void CloseUI()
        {
            if (State == UIState.GridList)
                closeGridList();
            else if (State == UIState.ParameterPanel)
                closeParameterUI();
        }

        #endregion

        /// <summary>
        /// With true and a joystick, manual cursor input is turned off and the first element of the
        /// open view is selected. With false, manual cursor input is restored and the selection is
        /// cleared.
        /// </summary>
        private void toggleUIMode(bool set)
        {
            if (set)
            {
                if (EditorInputController.Instance.LastActiveInputDevice == InputDevice.Joystick)
                {
                    if (m_EditorMouse.IsControlledByInput)
                        m_EditorMouse.ToggleManualInputControl(false);

                    if (State == UIState.GridList)
                        m_EventSystem.SetSelectedGameObject(m_GridPalette.FirstSelectable.gameObject);
                    else if (State == UIState.ParameterPanel)
                        m_EventSystem.SetSelectedGameObject(m_CurrentParameterPanel.ParameterUIItems[0].gameObject);
                }
            }
            else
            {
                if (!m_EditorMouse.IsControlledByInput)
                    m_EditorMouse.ToggleManualInputControl(true);

                m_EventSystem.SetSelectedGameObject(null);
            }
        }

        private void openGridList()
        {
            // The open panel is closed first, so State moves from the panel's return state to
            // GridList.
            if (State == UIState.ParameterPanel)
                closeParameterUI();
            State = UIState.GridList;
            toggleUIMode(IsUIOn);
        }

        private void closeGridList()
        {
            State = UIState.Closed;
            toggleUIMode(IsUIOn);
        }

        private ParameterPanelUI openParameterUI(IGridDataContainer container)
        {
            // 小的palette裡也會有同樣型態的parameterui
            State = UIState.ParameterPanel;
            // Requires a panel registered for this type with AddGridTypeParameterUI; the indexer
            // throws otherwise.
            m_CurrentParameterPanel = m_ParameterPanels[container.GridData.TypeName];
            m_CurrentParameterPanel.Mount(container);
            m_CurrentParameterPanel.Show();
            // Runs after Show, so a joystick selection lands on the newly mounted panel's first
            // item.
            toggleUIMode(IsUIOn);

            return m_CurrentParameterPanel;
        }

        private void closeParameterUI(bool instantClose = false)
        {
            // Pending edits are committed by the panel before it is unmounted.
            if (m_CurrentParameterPanel != null)
                m_CurrentParameterPanel.ExecuteUpdateCommand();
            // Returns to the grid list if the panel was opened from it. Example: GridList, then
            // open panel (previous state GridList), then close, back to GridList.
            if (m_PrevUIState == UIState.GridList)
                State = UIState.GridList;
            else
                State = UIState.Closed;
            m_CurrentParameterPanel.Unmount();
            m_CurrentParameterPanel.Hide(instantClose);
            m_CurrentParameterPanel = null;

            toggleUIMode(IsUIOn);
        }
    }
}
