/*
 * Represents one editable cell of the level grid. It shows a pooled GridBase chosen by the current
 * GridData's type name and a small anchor marker above it, and forwards pointer events to
 * EditorInputController. Init must supply the pools before the first ChangeGridData. That call
 * recycles the previous instance into its type's pool, fetches and configures a new one, plays an
 * optional build or recover animation and then raises OnGridDataChanged with the old and new data.
 * Parameter edits reach the instance through OnParameterValueChanged and are passed on to
 * listeners, while SetWobbling and SetLockon drive the anchor's colour and bobbing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired.Integration.UnityUI;

namespace LevelEditor {
    public class GridPlaceholder : MonoBehaviour, IGridDataContainer, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {
        /// <summary>
        /// Starts with an empty handler, so the event can be raised without a null check even when
        /// nothing else is subscribed.
        /// </summary>
        public event Action<GridData, GridData> OnGridDataChanged = (a, b) => { };
        public event Action<Dictionary<string, int>, Dictionary<string, int>> OnGridDataParameterValueChangedCallback = (a, b) => { };

        #region Private Functions

        [SerializeField]
        private Transform m_Anchor;

        [SerializeField]
        private GameObject m_EmptyGridDummy;

        private MeshRenderer m_AnchorRenderer;
        private BoxCollider m_Collider;
        /// <summary>
        /// Keyed by GridData.TypeName and replaced wholesale by Init.
        /// </summary>
        private Dictionary<string, GameObjectPool> m_GridPools = new Dictionary<string, GameObjectPool>();

        private GridData m_GridData;
        private GridBase m_GridInstance;
        private Vector2Int m_Position;

        private bool m_IsWobbling;
        private bool m_IsLockon;

        Color m_NotLockonAnchorColor = Color.white;
        Color m_LockonAnchorColor = new Color(1f, 0.9843137f, 0f);


        private static Vector3 m_NotHoveredAnchorScale = new Vector3(0.1f, 0.1f, 0.1f);
        private static Vector3 m_HoveredAnchorScale = new Vector3(0.18f, 0.18f, 0.18f);

        /// <summary>
        /// Resting local height of the anchor, used both as the base of the wobble and as the
        /// target when wobbling stops.
        /// </summary>
        private float m_InitialAnchorHeight = 0.2f;

        private TweenManager.Tweener m_PopTwner;

        private TweenManager.Tweener m_BuildTwner;
        #endregion

        #region Unity Callbacks

        private void Awake() {
            m_Collider = GetComponent<BoxCollider>();
            // Slightly under one unit wide, so cells spaced 1 unit apart leave a small gap between
            // their pointer targets.
            m_Collider.size = new Vector3(0.95f, 0.32f, 0.95f);

            m_AnchorRenderer = m_Anchor.GetComponentInChildren<MeshRenderer>();

            m_Anchor.transform.localScale = m_NotHoveredAnchorScale;
        }

        private void Update() {
            if(m_IsWobbling) {
                float time = Time.realtimeSinceStartup;

                Vector3 pos = m_Anchor.transform.position;
                Vector3 newPos = m_Anchor.transform.localPosition;

                float speed = 2f;
                float amplitude = 0.1f;

                // The phase uses the anchor's world x + z, so adjacent cells bob out of step like
                // a wave; the target height swings between 0.1 and 0.3.
                newPos.y = m_InitialAnchorHeight + Mathf.Sin(pos.x + pos.z + speed * time) * amplitude;

                m_Anchor.transform.localPosition = Vector3.Lerp(m_Anchor.transform.localPosition, newPos, Time.deltaTime * 5f);
            }
        }

        public void OnParameterValueChanged(Dictionary<string, int> oldParams, Dictionary<string, int> newParams) {
            // The instance is refreshed from the parameters stored on the current GridData, not
            // from newParams.
            m_GridInstance.SetUpParameters(GridData.Parameters);
            OnGridDataParameterValueChangedCallback(oldParams, newParams);
        }

        public void OnParameterPanelMount() {
            SetLockon(true);
        }

        public void OnParameterPanelUnmount() {
            SetLockon(false);
        }
        #endregion

        public void OnPointerEnter(PointerEventData eventData) {
            EditorInputController.OnPointerEnterGrid(this);
            AudioManager.Play3dSoundAtCamera("EditorGridHovered0", 0.5f, false);
        }

        public void OnPointerExit(PointerEventData eventData) {
            EditorInputController.OnPointerExitGrid(this);
            AudioManager.Play3dSoundAtCamera("EditorGridHovered0", 0.3f, false);
        }

        public void OnPointerClick(PointerEventData eventData) {
            // Click, down and up are forwarded only when the event comes from a Rewired player
            // pointer; any other event data is ignored.
            var _eventData = eventData as PlayerPointerEventData;
            if(_eventData != null) {
                EditorInputController.OnPointerClickGrid(_eventData, this);
            }
        }

        public void OnPointerDown(PointerEventData eventData) {
            var _eventData = eventData as PlayerPointerEventData;
            if(_eventData != null) {
                EditorInputController.OnPointerDownGrid(_eventData, this);
            }
        }

        public void OnPointerUp(PointerEventData eventData) {
            var _eventData = eventData as PlayerPointerEventData;
            if(_eventData != null) {
                EditorInputController.OnPointerUpGrid(_eventData, this);
            }
        }

        public void Init(Dictionary<string, GameObjectPool> pools) {
            m_GridPools = pools;
        }

        public void ChangeGridData(GridData data, ChangeGridAnim animType = ChangeGridAnim.None) {
            // Recycling must happen before m_GridData is replaced, because the pool is picked by
            // the old data's type name; it is skipped while no instance exists yet.
            if(m_GridInstance != null) {
                recycleGridInstance(m_GridData, m_GridInstance);
            }

            var oldData = m_GridData;
            m_GridData = data;
            m_GridInstance = getGridInstance(m_GridData);
            m_GridInstance.transform.SetParent(transform);
            m_GridInstance.transform.localPosition = Vector3.zero;

            if(animType == ChangeGridAnim.Build) {
                // Build passes a random value between 0.8 and 1.2 as the second argument, while
                // GroupBuild passes a fixed 1.
                AudioManager.Play3dSoundAtCamera("Build0", UnityEngine.Random.Range(0.8f, 1.2f), true);
                playBuildGridAnim();
            }
            else if(animType == ChangeGridAnim.GroupBuild){
                AudioManager.Play3dSoundAtCamera("Build0", 1f, true);
                playBuildGridAnim();
            }
            else if(animType == ChangeGridAnim.Recover) {
                playRecoverGridAnim();
            }
            m_EmptyGridDummy.SetActive(m_GridData.TypeName == "empty");

            // Raised last, after the new instance is in place; oldData is null if this placeholder
            // never held data before.
            OnGridDataChanged(oldData, m_GridData);
        }

        public void SetWobbling(bool enable) {
            m_IsWobbling = enable;
            if(m_IsWobbling) {
                m_AnchorRenderer.material.color = m_LockonAnchorColor;
            }
            else {
                m_AnchorRenderer.material.color = m_NotLockonAnchorColor;
                var pos = m_Anchor.transform.localPosition;
                // Eases the anchor back to its resting height from wherever the wobble left it.
                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuad, 6f,
                    (progress) => {
                        m_Anchor.transform.localPosition = Vector3.LerpUnclamped(pos, new Vector3(0f, m_InitialAnchorHeight, 0f), progress);
                    }
                );
            }
        }

        public void SetLockon(bool enable) {
            m_IsLockon = enable;
            if(m_IsLockon) {
                m_AnchorRenderer.material.SetFloat("_Alpha", 0.8f);
                // While wobbling, the anchor already shows the lockon colour, so the colour is
                // left alone here.
                if(!m_IsWobbling) {
                    m_AnchorRenderer.material.color = m_LockonAnchorColor;
                }
            }
            else {
                m_AnchorRenderer.material.SetFloat("_Alpha", 0.8f);
                if(!m_IsWobbling) {
                    m_AnchorRenderer.material.color = m_NotLockonAnchorColor;
                }
            }
        }

        public void SetHover(bool enable) {
        }

        private void playBuildGridAnim() {
            // Build and recover share m_BuildTwner, so starting either one aborts the other and
            // they never animate the instance at the same time.
            if(m_BuildTwner != null) {
                m_BuildTwner.Abort();
                m_BuildTwner = null;
            }

            m_BuildTwner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 6f,
                (progress) => {
                    // EaseOutSine(1, 0, progress) falls from 1 to 0, so the instance drops from
                    // 0.8 units above the cell to rest on it; the completion callback snaps it to
                    // zero.
                    m_GridInstance.transform.localPosition = new Vector3(0, 0.8f * EasingFunction.EaseOutSine(1, 0, progress), 0);
                },
                () => {
                    m_GridInstance.transform.localPosition = Vector3.zero;
                    m_BuildTwner = null;
                }
            );
        }

        private void playRecoverGridAnim() {
            if(m_BuildTwner != null) {
                m_BuildTwner.Abort();
                m_BuildTwner = null;
            }

            m_BuildTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuart, 5f,
                (progress) => {
                    // Grows the instance outward in x and z from zero width while its height stays
                    // at 1.
                    m_GridInstance.transform.localScale = new Vector3(progress, 1, progress);
                },
                () => {
                    m_GridInstance.transform.localScale = Vector3.one;
                    m_BuildTwner = null;
                }
            );
        }


        private GridBase getGridInstance(GridData gridData) {
            // The dictionary indexer throws KeyNotFoundException if no pool is registered for the
            // type name.
            var gridBase = m_GridPools[gridData.TypeName].GetObject<GridBase>();
            gridBase.SetUpParameters(gridData.Parameters);
            return gridBase;
        }

        private void recycleGridInstance(GridData gridData, GridBase grid) {
            m_GridPools[gridData.TypeName].RecycleObject(grid.gameObject);
        }

        #region Public Properties

        public string ContainerName {
            // Matches the GameObject name that LevelCanvas.SetupLevel gives each placeholder.
            get { return "GridPlaceholder-" + Position.ToString(); }
        }

        public GridData GridData {
            get {
                return m_GridData;
            }
        }

        public GridBase GridInstance {
            get {
                return m_GridInstance;
            }
        }

        public Vector2Int Position {
            get {
                return m_Position;
            }
            set {
                m_Position = value;
            }
        }

        public enum ChangeGridAnim {
            None,
            Build,
            GroupBuild,
            Recover
        }
        #endregion
    }
}
