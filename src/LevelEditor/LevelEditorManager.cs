/*
 * Sets up and runs the level editor scene. Start builds a GameObjectPool for each grid type and
 * one for placeholders, loads a level into a new LevelCanvas, fills the UI palette, selects its
 * first item and equips the Brush, in that order. Pointer callbacks from EditorInputController go
 * to whichever Tool is current, and clicks, presses and releases are held back while editor UI is
 * open. A static CommandManager holds undo and redo, driven by global input that is polled each
 * frame. The screenshot method renders the level camera into a fixed-size texture.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace LevelEditor
{
    // Contains the high-level interface to the editor
    // Manage game objects creation & deletion, etc.
    public class LevelEditorManager : MonoBehaviour
    {
        [Header("Prefab")]
        [SerializeField]
        private GridPlaceholder m_PlaceholderPrefab;
        [Header("Reference")]
        [SerializeField]
        private LevelEditorUI m_LevelEditorUI;
        [SerializeField]
        private Transform m_LevelParent;
        public Transform LevelParent { get { return m_LevelParent; } }
        [SerializeField]
        private BrushQuad m_BrushQuad;
        [Header("Camera Reference")]
        [SerializeField]
        private EditorCameraController m_CameraController;
        [SerializeField]
        private InstantCameraAdapter m_LevelScreenshotCamera;                
        /// <summary>
        /// Static, so the undo history outlives this component; Awake creates it on first use and
        /// decides on later loads whether to keep it.
        /// </summary>
        private static CommandManager s_CommandManager;
        public static CommandManager CommandManager { get { return s_CommandManager; } }
        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action<PaletteItem> OnCurrentPaletteItemChanged = (a) => { };

        private LevelCanvas m_LevelCanvas;
        private Tool m_CurrentTool;
        private Brush m_Brush;
        private GridPlaceholder m_CurrentHoveredPlaceholder;
        private GridPaletteItem m_CurrentPaletteItem;
        public GridPaletteItem CurrentPaletteItem { get { return m_CurrentPaletteItem; } }
        // Provide grid pools to gridplaceholder to dynamically
        // Change the grid they are holding
        // ** Pools should be managed by level editor manager
        private GameObjectPool m_PlaceholderPool;
        public GameObjectPool PlaceholderPool { get { return m_PlaceholderPool; } }
        /// <summary>
        /// Keyed by grid type name; every placeholder receives this dictionary to fetch its grid
        /// objects.
        /// </summary>
        private Dictionary<string, GameObjectPool> m_GridPools = new Dictionary<string, GameObjectPool>();
        public Dictionary<string, GameObjectPool> GridPools { get { return m_GridPools; } }

        private void Awake()
        {
            // On a later load the history is cleared unless the previous scene was InGame, so
            // coming back from play keeps the undo and redo steps.
            if (s_CommandManager == null)
            {
                s_CommandManager = new CommandManager();
            }
            else
            {
                //Destroying the entire scene saves our prefab from not being serialized correctly.
                // Clear manager is enough to solve that
                if (SceneLoadingManager.PrevSceneID != SceneLoadingManager.SceneID.InGame)
                    s_CommandManager.Clear();                
            }
        }
        private void OnEnable()
        {
            // The controller is created before the handlers are attached, and OnDisable detaches
            // them all before releasing it.
            EditorInputController.Create();            
            EditorInputController.OnPointerEnterGridCallback += this.handlePointerEnterGrid;
            EditorInputController.OnPointerExitGridCallback += this.handlePointerExitGrid;
            EditorInputController.OnPointerClickGridCallback += this.handlePointerClickGrid;
            EditorInputController.OnPointerDownGridCallback += this.handlePointerDownGrid;
            EditorInputController.OnPointerUpGridCallback += this.handlePointerUpGrid;
            EditorInputController.OnGlobalInputCallback += this.handleGlobalInput;
            m_LevelEditorUI.OnUIStateChanged += this.handleOnUIStateChanged;            
        }

        private void OnDisable()
        {
            EditorInputController.OnPointerEnterGridCallback -= this.handlePointerEnterGrid;
            EditorInputController.OnPointerExitGridCallback -= this.handlePointerExitGrid;
            EditorInputController.OnPointerClickGridCallback -= this.handlePointerClickGrid;
            EditorInputController.OnPointerDownGridCallback -= this.handlePointerDownGrid;
            EditorInputController.OnPointerUpGridCallback -= this.handlePointerUpGrid;
            EditorInputController.OnGlobalInputCallback -= this.handleGlobalInput;
            m_LevelEditorUI.OnUIStateChanged -= this.handleOnUIStateChanged;
            EditorInputController.Release();
        }

        // Use this for initialization
        private void Start()
        {
            AudioManager.PlayLevelEditorSceneMusic();
            InitEditor();
        }

        public void InitEditor()
        {
            // Each grid type pool and the placeholder pool are created with 200 objects.
            const int defaultPoolSize = 200;
            //Create pool
            foreach (var gridType in GridTypeManager.GridTable.Table)
            {
                // Each grid type's GridBase must be a MonoBehaviour; otherwise the as-cast gives
                // null and the next line throws.
                var gridContainer = gridType.GridBase as MonoBehaviour;
                var prefab = gridContainer.gameObject;
                // Dictionary.Add throws if two grid types share a name.
                m_GridPools.Add(gridType.Name, new GameObjectPool(prefab, defaultPoolSize));
            }
            // The callback hands the grid pools to each pooled placeholder, so the grid pools must
            // be filled before this pool is made.
            m_PlaceholderPool = new GameObjectPool(m_PlaceholderPrefab.gameObject, defaultPoolSize, 
                obj => obj.GetComponent<GridPlaceholder>().Init(m_GridPools));

            m_LevelCanvas = new LevelCanvas(this);
            // Opens the level whose id is the key of the first filtered entry.
            m_LevelCanvas.SetupLevel(LevelDataManager.AllLevels[LevelDataManager.FilteredLevelIds[0].Key]);
            // Camera setup takes the canvas, so it runs after SetupLevel.
            m_CameraController.ReloadCameraSetupForLevel(m_LevelCanvas);
            

            m_LevelEditorUI.Init();
            foreach (var gridType in GridTypeManager.GridTable.Table)
            {
                if (gridType.IsUsableInEditor)
                {
                    // Each usable grid type gets a parameter UI and a one-cell palette item built
                    // from its GridData.
                    GridData existingGrid = GridData.GetGridData(gridType.Name);

                    m_LevelEditorUI.AddGridTypeParameterUI(gridType);

                    GridPaletteItem gridItem = new GridPaletteItem(existingGrid);
                    m_LevelEditorUI.AddGridItemToPalette(gridItem);                    
                }
            }            
            // Selects the first palette item once all are added; the Brush is created afterwards,
            // so it misses this event and reads the item through CurrentPaletteItem.
            ChangeGridPaletteItem(m_LevelEditorUI.GridPalette.ItemUIs[0].Item);            

            // Create all tools
            var toolGo = new GameObject("Tools");
            toolGo.transform.SetParent(this.transform);
            // The brush lives on a child object of this manager and is equipped at once, which
            // subscribes it to palette changes.
            m_Brush = toolGo.AddComponent<Brush>();
            m_Brush.Init(this, m_LevelCanvas, m_BrushQuad);
            ChangeTool(m_Brush);

        }

        private void Update()
        {
            // Polled once per frame; undo and redo arrive through handleGlobalInput.
            EditorInputController.Instance.QueryGlobalInput();
        }

        /// <summary>
        /// Unequipping before equipping keeps only one tool subscribed; passing the current tool
        /// again unequips and re-equips it, leaving a single subscription.
        /// </summary>
        public void ChangeTool(Tool tool)
        {
            // Unequip the current tool
            if (m_CurrentTool != null)
            {                
                m_CurrentTool.Unequip();                
            }
                        
            m_CurrentTool = tool;            

            // Equip the current tool
            m_CurrentTool.Equip();
            Debug.Log("Change tool to " + m_CurrentTool.ToolName);
        }

        //eventstream UI to modify palette
        public void ChangeGridPaletteItem(GridPaletteItem item)
        {
            // The item is stored before the event is raised, so handlers such as the Brush's quad
            // update read the new item.
            m_CurrentPaletteItem = item;
            Debug.Log("Update Palette Current item - " + item.ContainerName);

            OnCurrentPaletteItemChanged((PaletteItem)item);
        }                
        
        /// <summary>
        /// Renders the screenshot camera into a temporary 960 by 540 target with a 24-bit depth
        /// buffer and copies it into a new Texture2D that the caller receives.
        /// </summary>
        public UnityEngine.Texture2D TakeScreenshotFromAdapter()
        {
            // Create a temparory RT with size that matched
            // scene aspect ratio, to offset the conversion of
            // stretched texture to narrower photo
            m_LevelScreenshotCamera.Camera.targetTexture =
                RenderTexture.GetTemporary(960, 540, 24);
            var tempRT = m_LevelScreenshotCamera.Camera.targetTexture;

            var prevRT = RenderTexture.active;            
            // ReadPixels reads from RenderTexture.active, so the target is made active before
            // rendering and reading, and the previous active texture is restored afterwards.
            RenderTexture.active = m_LevelScreenshotCamera.Camera.targetTexture;
            m_LevelScreenshotCamera.Camera.Render();
            Texture2D screenshot = new Texture2D(960, 540, TextureFormat.ARGB32, false);
            screenshot.ReadPixels(new Rect(0, 0, 960, 540), 0, 0);
            screenshot.Apply(updateMipmaps: false);            
            RenderTexture.active = prevRT;            

            // The camera is detached from the temporary texture before that texture is released.
            m_LevelScreenshotCamera.Camera.targetTexture = null;
            RenderTexture.ReleaseTemporary(tempRT);
            return screenshot;            
            
        }

        // Event Handler
        private void handlePointerEnterGrid(GridPlaceholder holder)
        {
            // Enter and exit are not gated on the UI, so the tool keeps tracking the hovered cell
            // while UI is open.
            m_CurrentHoveredPlaceholder = holder;
            m_CurrentTool.HandlePointerEnter(holder);
        }

        private void handlePointerExitGrid(GridPlaceholder holder)
        {
            m_CurrentHoveredPlaceholder = null;
            m_CurrentTool.HandlePointerExit(holder);
        }
        private void handlePointerClickGrid(GridInputAction action, GridPlaceholder placeholder)
        {
            // Clicks and presses on the grid are ignored while UI is open.
            if (m_LevelEditorUI.IsUIOn) return;

            m_CurrentTool.HandlePointerClick(action, placeholder);
        }

        private void handlePointerDownGrid(GridInputAction action, GridPlaceholder placeholder)
        {
            if (m_LevelEditorUI.IsUIOn) return;

            m_CurrentTool.HandlePointerDown(action, placeholder);
        }

        private void handlePointerUpGrid(GridInputAction action, GridPlaceholder placeholder)
        {
            // A release while UI is open never reaches the tool; it closes the UI unless the
            // action opens the parameter panel.
            if (m_LevelEditorUI.IsUIOn)
            {
                // User is allowed to click the UI,
                // Unless the action is Modify Parameter
                if (action != GridInputAction.OpenParameterPanel)
                    m_LevelEditorUI.CloseUI();

                return;                
            }

            m_CurrentTool.HandlePointerUp(action, placeholder);
        }
                
        private void handleGlobalInput(GlobalInputAction action)
        {
            switch (action)
            {
                case GlobalInputAction.Redo:
                    {
                        CommandManager.Redo();
                        break;
                    }
                case GlobalInputAction.Undo:
                    {
                        // The undo sound plays only when Undo returns true.
                        if (CommandManager.Undo())
                            AudioManager.Play3dSoundAtCamera("Undo0", 1.2f, true);
                        break;
                    }
            }
        }

        // UI eventstream Hook

        private void handleOnUIStateChanged(LevelEditorUI.UIState state)
        {
            // The brush quad is hidden whenever any UI state other than Closed is active.
            if(state != LevelEditorUI.UIState.Closed)
            {
                m_BrushQuad.gameObject.SetActive(false);            
            }
            else
            {
                m_BrushQuad.gameObject.SetActive(true);
            }          
        }

        // Button Handling
        public void ChangeBrush()
        {
            // Button handler that switches back to the brush tool.
            ChangeTool(m_Brush);
        }
    }

}
