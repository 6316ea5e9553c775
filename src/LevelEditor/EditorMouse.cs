/*
 * Draws a software cursor image that follows a Rewired player mouse on the editor's root canvas,
 * and hides the system cursor while the component exists. Awake binds the input module's first
 * player mouse. OnEnable and OnDisable then switch between two modes: in direct control,
 * OnScreenPositionChanged places the image at once; in the frozen mode, pointer speed is 0 and
 * Update eases the image toward the last stored target. The canvas used for the position
 * conversion is looked up again on enable and whenever the parent or canvas group changes.
 */
using Rewired.Integration.UnityUI;
using Rewired.Components;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LevelEditor {
    [RequireComponent(typeof(RectTransform))]
    public sealed class EditorMouse : UIBehaviour {
        #region Inspector Variables

        [Header("Reference")]
        [SerializeField]
        RewiredStandaloneInputModule m_InputModule;
        [SerializeField]
        Image m_PointerImage;

        [Header("Settings")]
        [Tooltip("Sets the pointer to the last sibling in the parent hierarchy. Do not enable this on multiple UIPointers under the same parent transform or they will constantly fight each other for dominance.")]
        [SerializeField]
        bool m_AutoSort = true;

        #endregion

        #region Private Variables

        RectTransform m_Canvas;

        PlayerMouse m_PlayerMouse;

        bool m_IsControlledByInput = true;

        /// <summary>
        /// Target anchored position that Update eases toward while input control is off, written by
        /// OnScreenPositionChanged only in that mode.
        /// </summary>
        Vector2 m_SmoothTargetPos;

        float m_ShowTime = 0.2f;
        float m_HideTime = 0.2f;

        TweenManager.Tweener m_CursorTwner;

        float m_AnimationTimer = 0;

        #endregion

        #region Public Properties

        public bool AutoSort {
            get {
                return m_AutoSort;
            }
            set {
                // The pointer is re-sorted only when the flag turns on; turning it off leaves the
                // sibling order as it is.
                if (value == m_AutoSort)
                    return;
                m_AutoSort = value;
                if (value)
                    transform.SetAsLastSibling();
            }
        }

        public bool IsControlledByInput { 
            get {
                return m_IsControlledByInput;
            }
        }

        public Vector2 ScreenPosition {
            get {
                return m_PlayerMouse.screenPosition;
            }
            set {
                m_PlayerMouse.screenPosition = value;
            }

        }

        public bool UseHardwarePointerPosition {
            get {
                return m_PlayerMouse.useHardwarePointerPosition;
            }
            set {
                m_PlayerMouse.useHardwarePointerPosition = value;
            }
        }

        #endregion

        #region Unity Callbacks

        /// <summary>
        /// Runs before OnEnable, so m_PlayerMouse is already bound when OnEnable calls
        /// ToggleManualInputControl.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            m_PlayerMouse = m_InputModule.PlayerMice[0];
            Cursor.visible = false;

            // Child graphics are made non-raycast so the cursor image never blocks pointer events
            // meant for the UI beneath it.
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            foreach(Graphic graphic in graphics) {
                graphic.raycastTarget = false;
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            Cursor.visible = true;
        }

        protected override void OnEnable() {
            base.OnEnable();
            ToggleManualInputControl(true);
        }

        protected override void OnDisable() {
            base.OnDisable();
            ToggleManualInputControl(false);
        }

        void Update() {
            // Keeps the pointer drawn above siblings added later; the index check avoids
            // reordering every frame.
            if(m_AutoSort && transform.GetSiblingIndex() < transform.parent.childCount - 1) transform.SetAsLastSibling();

            if(!IsControlledByInput) {
                var rectTransform = m_PointerImage.transform as RectTransform;

                Vector2 targetPos = m_SmoothTargetPos;
                Vector2 cursorPos = rectTransform.anchoredPosition;
                // A squared distance of 0.01 means that within 0.1 units the image snaps to the
                // target instead of easing forever.
                if((cursorPos - targetPos).sqrMagnitude > 0.01f) {
                    float t = EasingFunction.EaseOutExpo(0f, 1f, Time.deltaTime * 4f);
                    rectTransform.anchoredPosition = Vector2.LerpUnclamped(cursorPos, targetPos, t);
                }
                else {
                    rectTransform.anchoredPosition = targetPos;
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// true hands the pointer back to the player mouse at speed 1 and refreshes the canvas;
        /// false sets pointer speed 0 so input stops moving it, and the smoothing in Update takes
        /// over.
        /// </summary>
        public void ToggleManualInputControl(bool set) {
            m_IsControlledByInput = set;

            if(set) {
                if(m_AutoSort) transform.SetAsLastSibling();
                GetDependencies();

                m_PlayerMouse.enabled = true;
                m_PlayerMouse.pointerSpeed = 1f;

                Debug.Log("Enable Mouse");
            }
            else {
                m_PlayerMouse.pointerSpeed = 0;
            }
        }

        protected override void OnTransformParentChanged() {
            base.OnTransformParentChanged();
            GetDependencies();
        }

        protected override void OnCanvasGroupChanged() {
            base.OnCanvasGroupChanged();
            GetDependencies();
        }

        public void OnScreenPositionChanged(Vector2 screenPosition) {
            if(m_Canvas == null)
                return;

            Rect rect = m_Canvas.rect;
            // Converts screen to viewport (0..1) and then to offsets from the canvas pivot; for a
            // 1920x1080 canvas with pivot (0.5, 0.5), viewport (0.75, 0.5) gives (480, 0).
            Vector2 pos = Camera.main.ScreenToViewportPoint(screenPosition);
            pos.x = pos.x * rect.width - m_Canvas.pivot.x * rect.width;
            pos.y = pos.y * rect.height - m_Canvas.pivot.y * rect.height;
            if(IsControlledByInput) {
                (m_PointerImage.transform as RectTransform).anchoredPosition = pos;
            }
            else {
                m_SmoothTargetPos = pos;
            }
        }

        void GetDependencies() {
            // GetComponentInChildren also checks the root itself and takes the first Canvas found;
            // without one, OnScreenPositionChanged ignores updates.
            Canvas canvas = transform.root.GetComponentInChildren<Canvas>();
            m_Canvas = canvas != null ? canvas.GetComponent<RectTransform>() : null;
        }

        #endregion
    }
}
