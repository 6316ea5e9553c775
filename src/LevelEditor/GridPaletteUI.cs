/*
 * Builds and animates the grid palette panel. Each added palette item gets a button under the
 * palette root, and each single-cell grid type also gets one parameter panel, shared by all items
 * of that type. Init must run before any selection change, because it subscribes to the manager's
 * current-palette-item event. A qualifying button click issues a ChangeCurrentPaletteItem command,
 * and the manager's change event then drives the preview image, name text, panel mounting and
 * slide animations. The drawer button tweens the mask height between a collapsed and an expanded
 * height, and the panel's own width is tweened between 200 and 400. Each animation kind has one
 * tweener field, aborted before a new tween of that kind starts and cleared on completion.
 */
using Rewired.Integration.UnityUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
	public class GridPaletteUI : MonoBehaviour
    {
        /// <summary>
        /// Only its height is animated, between m_HideHeight and m_ShowHeight; its width is kept as
        /// it is.
        /// </summary>
        [SerializeField] private RectTransform m_MaskRect = default;
        /// <summary>
        /// Parent for every instantiated item button.
        /// </summary>
        [SerializeField] private RectTransform m_PaletteRoot = default;
        /// <summary>
        /// Parent for the per-type parameter panels created in AddItem.
        /// </summary>
        [SerializeField] private RectTransform m_ParameterPanelRoot = default;
        [SerializeField] private EditorSelectableButton m_DrawerButton = default;
        [Space]
        [SerializeField] private RectTransform m_CurrentGridRoot = default;
        [SerializeField] private Image m_CurrentGridImage = default;
        [SerializeField] private Text m_CurrentGridNameText = default;
        [Header("Prefab")]
        [SerializeField] private GridPaletteItemUI m_GridPaletteItemPrefab = default;
        [SerializeField] private PaletteParameterPanelUI m_ParameterPanelUIPrefab = default;
        [Header("Resources")]
        [SerializeField] private Sprite m_MultipleGridsSprite = default;
        /// <summary>
        /// Matched against the type name of an item's first grid data; the first matching entry
        /// wins, and no match gives a null sprite.
        /// </summary>
        [SerializeField] private List<GridSpriteSet> m_GridSpriteSets = default;
        /// <summary>
        /// Item buttons in the order they were added; the count sets the expanded drawer height.
        /// </summary>
        private List<GridPaletteItemUI> m_GridPaletteItemUIs = new List<GridPaletteItemUI>();
        private LevelEditorManager m_LevelEditorManager;
        /// <summary>
        /// Keyed by grid type name and filled only for single-cell items, so multi-cell-only types
        /// have no entry.
        /// </summary>
        private Dictionary<string, PaletteParameterPanelUI> m_ParameterPanelUIs = new Dictionary<string, PaletteParameterPanelUI>();
        /// <summary>
        /// Panel mounted for the current item, or null; when the drawer collapses, a non-null value
        /// keeps the width at 400.
        /// </summary>
        private PaletteParameterPanelUI m_CurrentParameterPanelUI;
        /// <summary>
        /// Set to the first button added and never replaced; LevelEditorUI selects it when a
        /// joystick user opens the grid list.
        /// </summary>
        private Selectable m_FirstSelectable;

        /// <summary>
        /// Vertical offset the parameter panel starts from when it slides into place.
        /// </summary>
        private const float c_TitleHeight = 50f;
        private const float c_CurrentGridPanelHeight = 130f;
        private const float c_DrawerButtonHeight = 30f;
        private float m_GridPaletteHeight;
        /// <summary>
        /// Starts true, so the first drawer click collapses the palette.
        /// </summary>
        private bool m_IsOn = true;
        /// <summary>
        /// The collapsed height is fixed; the expanded height starts equal to it, so the drawer has
        /// no travel until AddItem grows it.
        /// </summary>
        private float m_HideHeight = 210f;
        private float m_ShowHeight = 210f;
        /// <summary>
        /// Each tweener is non-null only while its tween runs; the completion callbacks reset it to
        /// null.
        /// </summary>
        private TweenManager.Tweener m_GridImagePopTwner;
        private TweenManager.Tweener m_ChangeGridParameterTwner;
        private TweenManager.Tweener m_DrawerTwner;
        private TweenManager.Tweener m_MainRectWidthTwner;

        /// <summary>
        /// AsReadOnly wraps the live list, so callers see later additions but cannot modify it.
        /// </summary>
        public ReadOnlyCollection<GridPaletteItemUI> ItemUIs { get => m_GridPaletteItemUIs.AsReadOnly(); }
        public Selectable FirstSelectable { get => m_FirstSelectable; }

        private void OnEnable()
        {
            // Subscribed only while enabled, so a disabled palette ignores the drawer button.
            m_DrawerButton.OnExecute += handleOnClickDrawer;
        }

        private void OnDisable()
        {
            m_DrawerButton.OnExecute -= handleOnClickDrawer;
        }

        public void Init(LevelEditorManager manager)
        {
            m_LevelEditorManager = manager;
            // Subscribes with no matching unsubscribe here, so each call adds one more handler.
            m_LevelEditorManager.OnCurrentPaletteItemChanged += handleOnCurrentPaletteItemChanged;
        }

        public void AddItem(GridPaletteItem item)
        {
            GridPaletteItemUI paletteItemUI = Instantiate(m_GridPaletteItemPrefab, m_PaletteRoot).GetComponent<GridPaletteItemUI>();
            // The sprite comes from the item's first grid data type, so multi-cell items show the
            // sprite of their first grid.
            paletteItemUI.Init(item, getPaletteItemSprite(item));
            // Clicks are filtered by input action in handleOnClickGridPaletteItemUI before
            // anything changes.
            paletteItemUI.OnClickCallback += handleOnClickGridPaletteItemUI;

            // Only single-cell items get a parameter panel, keyed by grid type name; a second
            // single-cell item of the same type shares the panel already made for that type.
            if (item.Size == Vector2Int.one && !m_ParameterPanelUIs.ContainsKey(item.GridData.TypeName))
            {
                // The panel is built from the type looked up by name and stored under type.Name,
                // the key later used to mount it.
                GridType type = GridTypeManager.GridTable.GetGridTypeByName(item.GridData.TypeName);
                PaletteParameterPanelUI parameterPanel = Instantiate(m_ParameterPanelUIPrefab, m_ParameterPanelRoot).GetComponent<PaletteParameterPanelUI>();
                parameterPanel.Init(type);
                // Panels start hidden; handleOnCurrentPaletteItemChanged enables one only when it
                // has parameter items.
                parameterPanel.Canvas.enabled = false;
                m_ParameterPanelUIs.Add(type.Name, parameterPanel);
            }

            m_GridPaletteItemUIs.Add(paletteItemUI);
            if (m_FirstSelectable == null) m_FirstSelectable = paletteItemUI;

            // Five buttons per row, 80 units per row, above a 210 base. With 7 items: ceil(7 / 5)
            // = 2 rows, 160 units, expanded height 370.
            int verticalCount = Mathf.CeilToInt(m_GridPaletteItemUIs.Count / 5f);
            m_GridPaletteHeight = verticalCount * 80;
            m_ShowHeight = 210f + m_GridPaletteHeight;
        }

        private void handleOnClickDrawer()
        {
            // The state flips first, so it decides the direction even when a previous drawer tween
            // is cut short.
            m_IsOn = !m_IsOn;

            if (m_DrawerTwner != null)
            {
                m_DrawerTwner.Abort();
                m_DrawerTwner = null;
            }

            if (m_IsOn)
            {
                // Both ends come from the fixed heights rather than the current height, so
                // interrupting a tween restarts from an end. Expanding always widens the panel to
                // 400.
                m_DrawerTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 6f,
                    delegate (float progress)
                    {
                        m_MaskRect.sizeDelta = new Vector2(m_MaskRect.sizeDelta.x, Mathf.LerpUnclamped(m_HideHeight, m_ShowHeight, progress));
                    },
                    delegate ()
                    {
                        m_DrawerTwner = null;
                    });

                playWidthResizeAnimation(true);
            }
            else
            {
                m_DrawerTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 6f,
                    delegate (float progress)
                    {
                        // 1 - progress runs the same curve backwards, from the expanded height
                        // down to the collapsed one.
                        m_MaskRect.sizeDelta = new Vector2(m_MaskRect.sizeDelta.x, Mathf.LerpUnclamped(m_HideHeight, m_ShowHeight, 1f - progress));
                    },
                    delegate ()
                    {
                        m_DrawerTwner = null;
                    });

                // A collapsed palette stays 400 wide only while a parameter panel is mounted;
                // otherwise it shrinks to 200.
                playWidthResizeAnimation(m_CurrentParameterPanelUI != null);
            }

        }

        private void handleOnClickGridPaletteItemUI(PlayerPointerEventData pointerEventData, GridPaletteItemUI itemUI)
        {
            // The pointer button index is cast to a GridInputAction and passed through the
            // controller's modifier mapping. Only a result of ChangeCurrentPaletteItem acts, and
            // it acts by issuing a command; the UI itself changes only in
            // handleOnCurrentPaletteItemChanged.
            GridInputAction action = (GridInputAction)pointerEventData.buttonIndex;
            if (EditorInputController.Instance.GetModifiedGridInputAction(action) == GridInputAction.ChangeCurrentPaletteItem)
            {
                GridPaletteItem paletteItem = itemUI.Item;
                LevelEditorManager.CommandManager.ExecuteCommand(new ChangeCurrentPaletteItem("Change current palette item to " + paletteItem.ContainerName, m_LevelEditorManager, paletteItem));
            }
        }

        private void handleOnCurrentPaletteItemChanged(PaletteItem item)
        {
            GridPaletteItem gridPaletteItem = item as GridPaletteItem;

            // The previous panel is hidden and unmounted first, so at most one panel is mounted at
            // any time.
            if (m_CurrentParameterPanelUI != null)
            {
                m_CurrentParameterPanelUI.Canvas.enabled = false;
                m_CurrentParameterPanelUI.Unmount();
                m_CurrentParameterPanelUI = null;
            }

            if (gridPaletteItem.Size == Vector2Int.one)
            {
                // switch on the correct palette item ui
                GridPaletteItemUI gridPaletteItemUI = getPaletteItemUIOfType(gridPaletteItem.GridData.TypeName);
                // Rebinds the first single-cell button of this type to the chosen item.
                gridPaletteItemUI.AssignGridPaletteItem(gridPaletteItem);
                m_CurrentGridImage.sprite = getPaletteItemSprite(gridPaletteItem);
                m_CurrentGridNameText.text = gridPaletteItem.GridData.TypeName;

                // if there is parameter panel
                if (gridPaletteItem.GridData.Parameters.Count > 0)
                {
                    // The panel for this type was created in AddItem when a single-cell item of
                    // the type was added.
                    m_CurrentParameterPanelUI = m_ParameterPanelUIs[gridPaletteItem.GridData.TypeName];
                    m_CurrentParameterPanelUI.Mount(gridPaletteItem);
                }
            }
            else
            {
                m_CurrentGridImage.sprite = m_MultipleGridsSprite;
                m_CurrentGridNameText.text = "many-grids";
            }

            // Restarting the pop on every change replays the 1.2 to 1 scale even when changes come
            // quickly.
            if (m_GridImagePopTwner != null)
            {
                m_GridImagePopTwner.Abort();
                m_GridImagePopTwner = null;
            }

            m_GridImagePopTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuad, 4f,
                delegate (float progress)
                {
                    m_CurrentGridImage.transform.localScale = Vector3.one * Mathf.LerpUnclamped(1.2f, 1f, progress);
                },
                delegate ()
                {
                    m_GridImagePopTwner = null;
                });

            // Captured once before the tween, so a slide that was interrupted continues from
            // wherever the preview stopped.
            Vector2 currentGridPosition = m_CurrentGridRoot.anchoredPosition;
            // The panel is shown only if one was mounted above and it actually has parameter UI
            // items; a mounted panel without items stays hidden.
            if (gridPaletteItem.Size == Vector2Int.one && m_CurrentParameterPanelUI != null && m_CurrentParameterPanelUI.ParameterUIItems.Count > 0)
            {
                m_CurrentParameterPanelUI.Canvas.enabled = true;
                if (m_ChangeGridParameterTwner != null)
                {
                    m_ChangeGridParameterTwner.Abort();
                    m_ChangeGridParameterTwner = null;
                }

                m_ChangeGridParameterTwner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 6f,
                    delegate (float progress)
                    {
                        // Alpha rises linearly, while the positions follow EaseOutCubic of the
                        // same progress. The panel drops from 50 units above its rest point, and
                        // the preview shifts to x = -150 to make room.
                        m_CurrentParameterPanelUI.CanvasGroup.alpha = progress;
                        ((m_CurrentParameterPanelUI.transform) as RectTransform).anchoredPosition = Vector2.LerpUnclamped(Vector2.up * c_TitleHeight, Vector2.zero, EasingFunction.EaseOutCubic(0f, 1f, progress));
                        m_CurrentGridRoot.anchoredPosition = Vector2.LerpUnclamped(currentGridPosition, new Vector2(-150f, 0f), EasingFunction.EaseOutCubic(0f, 1f, progress));
                    },
                    delegate ()
                    {
                        m_ChangeGridParameterTwner = null;
                    });
            }
            else
            {
                if (m_ChangeGridParameterTwner != null)
                {
                    m_ChangeGridParameterTwner.Abort();
                    m_ChangeGridParameterTwner = null;
                }

                m_ChangeGridParameterTwner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 6f,
                    delegate (float progress)
                    {
                        // No panel to show, so only the preview slides back to the origin.
                        m_CurrentGridRoot.anchoredPosition = Vector2.LerpUnclamped(currentGridPosition, new Vector2(0f, 0f), EasingFunction.EaseOutCubic(0f, 1f, progress));
                    },
                    delegate ()
                    {
                        m_ChangeGridParameterTwner = null;
                    });
            }

            // Only a collapsed drawer adapts its width to the panel; an expanded drawer keeps the
            // 400 width it set.
            if(!m_IsOn) playWidthResizeAnimation( m_CurrentParameterPanelUI != null);
        }

        /// <summary>
        /// Returns the first single-cell item whose type matches, or null.
        /// </summary>
        private GridPaletteItemUI getPaletteItemUIOfType(string gridType)
        {
            foreach (var item in ItemUIs)
            {
                if (item.Item.Size == Vector2Int.one && item.Item.GridData.TypeName == gridType)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Linear search by the first grid data's type name. An item whose first grid is of type
        /// "Wall" gets the sprite of the first set listed as "Wall", or null if none is.
        /// </summary>
        private Sprite getPaletteItemSprite(GridPaletteItem item)
        {
            foreach (var pair in m_GridSpriteSets)
            {
                if (pair.Type == item.GridDatas[0].TypeName)
                    return pair.Sprite;
            }
            return null;
        }

        private void playWidthResizeAnimation(bool fullSize)
        {
            if (m_MainRectWidthTwner != null)
            {
                m_MainRectWidthTwner.Abort();
                m_MainRectWidthTwner = null;
            }

            // This component's transform is used as a RectTransform; its width is what the tween
            // changes.
            RectTransform rectTrans = transform as RectTransform;
            float mainRectWidth = rectTrans.sizeDelta.x;
            // Starts from the current width, so switching targets mid-tween continues smoothly
            // toward 400 for full size or 200 otherwise.
            m_MainRectWidthTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 6f,
                delegate (float progress)
                {
                    var delta = rectTrans.sizeDelta;
                    delta.x = Mathf.LerpUnclamped(mainRectWidth, fullSize ? 400 : 200, progress);
                    rectTrans.sizeDelta = delta;
                },
                delegate ()
                {
                    m_MainRectWidthTwner = null;
                });
        }

        /// <summary>
        /// Serializable so the inspector can edit the type-to-sprite list in m_GridSpriteSets.
        /// </summary>
        [System.Serializable]
        private struct GridSpriteSet
        {
            [GridTypeAttribute]
            public string Type;
            public Sprite Sprite;
        }
	}
}
