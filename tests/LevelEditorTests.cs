/*
 * Builds the level editor scene by hand and drives it through pointer event calls and Rewired
 * actions. OpenEditor boots to the title and fills an inactive root with the camera, camera
 * controller, brush, placeholder prefab, event system, palette, parameter popup, LevelEditorUI and
 * LevelEditorManager, linking them by reflection. It then activates the root and runs one frame,
 * after which the manager holds its LevelCanvas. The tests read cells by coordinates and check
 * painting, erasing, copying, undo and redo through LevelEditorManager.CommandManager. They also
 * check the parameter popups, camera clamping, the grid list on a gamepad, and the way modifiers
 * map pointer buttons to grid actions.
 */
using System;
using System.Collections;
using System.Linq;
using LevelEditor;
using Rewired.Components;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class LevelEditorTests
{
    /// <summary>
    /// Holds handles to the objects OpenEditor wires up. At looks a placeholder up by cell, Type
    /// gives the grid type name of that cell, and Button builds a pointer event for a button index.
    /// The tests use 0 for the left button and 1 for the right.
    /// </summary>
    private sealed class Editor
    {
        public LevelEditorManager Manager;
        public LevelEditorUI UI;
        public LevelCanvas Canvas;
        public Camera Camera;
        public EventSystem Events;
        public GridPlaceholder At(int x, int y) { return Canvas.GetPlaceholderAt(new Vector2Int(x, y)); }
        public string Type(int x, int y) { return At(x, y).GridData.TypeName; }
        public PlayerPointerEventData Button(int index) { return new PlayerPointerEventData(Events) { buttonIndex = index }; }
    }

    /// <summary>
    /// Builds a 300x40 prefab row with a slider, a panel image and name and value texts, all wired
    /// into a SliderParameterUI. The palette panel and the cell popup each get their own row.
    /// </summary>
    private static SliderParameterUI SliderRowPrefab()
    {
        GameObject row = EngineHost.CreatePrefab("SliderRow", typeof(RectTransform));
        ((RectTransform)row.transform).sizeDelta = new Vector2(300, 40);
        var slider = Boot.Add<Slider>("Slider", row.transform);
        var panel = Boot.Add<Image>("Panel", row.transform);
        var name = Boot.Add<Text>("Name", row.transform);
        var value = Boot.Add<Text>("Value", row.transform);
        var ui = row.AddComponent<SliderParameterUI>();
        Boot.Set(ui, "m_Slider", slider);
        Boot.Set(ui, "m_PanelImage", panel);
        Boot.Set(ui, "m_ParameterNameText", name);
        Boot.Set(ui, "m_ParameterValueText", value);
        return ui;
    }

    /// <summary>Boots to the title, then builds the level editor scene's objects and runs its Start.</summary>
    private static Editor OpenEditor()
    {
        // Boots to the title first, so the editor scene is built in a world that has already gone
        // through the game's startup.
        Boot.CreatePreLoadScene();
        Assert.True(Boot.RunToTitle());
        var e = new Editor();
        var root = new GameObject("LevelEditor");
        // The root stays inactive until every field is set. Activating it then wakes all the
        // components with their references in place.
        root.SetActive(false);

        e.Camera = Boot.Add<Camera>("EditorCamera", root.transform);
        e.Camera.orthographic = true;
        e.Camera.orthographicSize = 8f;
        e.Camera.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
        // The camera tilts down 60 degrees and sits 20 units behind the origin along its forward
        // axis, so it looks at the origin.
        e.Camera.transform.position = -e.Camera.transform.forward * 20f;
        var adapter = e.Camera.gameObject.AddComponent<InstantCameraAdapter>();
        var cameraController = Boot.Add<EditorCameraController>("CameraController", root.transform);
        Boot.Set(cameraController, "m_Camera", e.Camera);
        Boot.Set(cameraController, "m_InstantCameraAdapter", adapter);

        var quad = Boot.Add<BrushQuad>("BrushQuad", root.transform);
        var projector = Boot.Add<Projector>("Projector", quad.transform);
        // The projector gets a material built from the Projector/Light shader.
        projector.material = new Material(Shader.Find("Projector/Light"));
        Boot.Set(quad, "m_Projector", projector);
        var levelParent = new GameObject("Level").transform;
        levelParent.SetParent(root.transform, false);

        // The placeholder prefab carries an anchor renderer, an empty-cell dummy and a box
        // collider. The manager instantiates it for each cell.
        GameObject placeholder = EngineHost.CreatePrefab("GridPlaceholder");
        var anchor = Boot.Add<MeshRenderer>("Anchor", placeholder.transform);
        var dummy = new GameObject("EmptyDummy");
        dummy.transform.SetParent(placeholder.transform, false);
        placeholder.AddComponent<BoxCollider>();
        var placeholderPrefab = placeholder.AddComponent<GridPlaceholder>();
        Boot.Set(placeholderPrefab, "m_Anchor", anchor.transform);
        Boot.Set(placeholderPrefab, "m_EmptyGridDummy", dummy);

        // UI: event system with the Rewired input module and its pointer, the canvas, cursor, palette and popup root.
        e.Events = Boot.Add<EventSystem>("EditorEventSystem", root.transform);
        var module = e.Events.gameObject.AddComponent<RewiredStandaloneInputModule>();
        // The Rewired input module reads pointers from this PlayerMouse, and EditorMouse is given
        // the module below.
        module.PlayerMice.Add(Boot.Add<PlayerMouse>("PlayerMouse", root.transform));
        var canvas = Boot.Add<Canvas>("EditorCanvas", root.transform);
        var mouse = Boot.Add<EditorMouse>("EditorMouse", canvas.transform);
        Boot.Set(mouse, "m_InputModule", module);
        Boot.Set(mouse, "m_PointerImage", Boot.Add<Image>("Pointer", mouse.transform));

        GameObject itemPrefab = EngineHost.CreatePrefab("GridPaletteItem", typeof(RectTransform));
        var itemImage = Boot.Add<Image>("Image", itemPrefab.transform);
        Boot.Set(itemPrefab.AddComponent<GridPaletteItemUI>(), "m_GridImage", itemImage);
        GameObject palettePanelPrefab = EngineHost.CreatePrefab("PaletteParameterPanel", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        var palettePanelItems = Boot.Add<RectTransform>("Items", palettePanelPrefab.transform);
        var palettePanel = palettePanelPrefab.AddComponent<PaletteParameterPanelUI>();
        Boot.Set(palettePanel, "m_ItemRoot", palettePanelItems);
        Boot.Set(palettePanel, "m_SliderParameterPrefab", SliderRowPrefab());

        var palette = Boot.Add<GridPaletteUI>("GridPalette", canvas.transform);
        Boot.Set(palette, "m_MaskRect", Boot.Add<RectTransform>("Mask", palette.transform));
        Boot.Set(palette, "m_PaletteRoot", Boot.Add<RectTransform>("Palette", palette.transform));
        Boot.Set(palette, "m_ParameterPanelRoot", Boot.Add<RectTransform>("Parameters", palette.transform));
        Boot.Set(palette, "m_DrawerButton", Boot.Add<EditorSelectableButton>("Drawer", palette.transform));
        Boot.Set(palette, "m_CurrentGridRoot", Boot.Add<RectTransform>("CurrentGrid", palette.transform));
        Boot.Set(palette, "m_CurrentGridImage", Boot.Add<Image>("CurrentGridImage", palette.transform));
        Boot.Set(palette, "m_CurrentGridNameText", Boot.Add<Text>("CurrentGridName", palette.transform));
        Boot.Set(palette, "m_GridPaletteItemPrefab", itemPrefab.GetComponent<GridPaletteItemUI>());
        Boot.Set(palette, "m_ParameterPanelUIPrefab", palettePanel);
        Type spriteSet = typeof(GridPaletteUI).GetNestedType("GridSpriteSet", System.Reflection.BindingFlags.NonPublic);
        // GridSpriteSet is a nonpublic nested type. The field gets an empty List of it, built
        // through reflection.
        Boot.Set(palette, "m_GridSpriteSets", Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(spriteSet)));

        // Prefab for the cell parameter popup: a root group, a 300x30 top button and a 20-high
        // bottom bar with its pointer. Items go under the root.
        GameObject popupPrefab = EngineHost.CreatePrefab("ParameterPanel", typeof(RectTransform), typeof(Canvas));
        var popupRoot = Boot.Add<CanvasGroup>("Root", popupPrefab.transform);
        var top = Boot.Add<EditorSelectableButton>("Top", popupRoot.transform);
        ((RectTransform)top.transform).sizeDelta = new Vector2(300, 30);
        var bottom = Boot.Add<RectTransform>("Bottom", popupRoot.transform);
        bottom.sizeDelta = new Vector2(300, 20);
        var popup = popupPrefab.AddComponent<ParameterPanelUI>();
        Boot.Set(popup, "m_Root", popupRoot.transform);
        Boot.Set(popup, "m_TopItem", top.transform);
        Boot.Set(popup, "m_BotItem", bottom);
        Boot.Set(popup, "m_BotPointer", Boot.Add<RectTransform>("Pointer", bottom));
        Boot.Set(popup, "m_ItemRoot", popupRoot.transform);
        Boot.Set(popup, "m_SliderParameterPrefab", SliderRowPrefab());

        e.UI = Boot.Add<LevelEditorUI>("LevelEditorUI", root.transform);
        e.Manager = Boot.Add<LevelEditorManager>("LevelEditorManager", root.transform);
        Boot.Set(e.UI, "m_LevelEditorManager", e.Manager);
        Boot.Set(e.UI, "m_CameraController", cameraController);
        Boot.Set(e.UI, "m_EditorMouse", mouse);
        Boot.Set(e.UI, "m_EventSystem", e.Events);
        Boot.Set(e.UI, "m_Camera", e.Camera);
        Boot.Set(e.UI, "m_Canvas", canvas);
        Boot.Set(e.UI, "m_ParameterUIRoot", Boot.Add<RectTransform>("ParameterUIRoot", canvas.transform));
        Boot.Set(e.UI, "m_GridPalette", palette);
        Boot.Set(e.UI, "m_ParameterUIListPrefab", popup);
        Boot.Set(e.Manager, "m_PlaceholderPrefab", placeholderPrefab);
        Boot.Set(e.Manager, "m_LevelEditorUI", e.UI);
        Boot.Set(e.Manager, "m_LevelParent", levelParent);
        Boot.Set(e.Manager, "m_BrushQuad", quad);
        Boot.Set(e.Manager, "m_CameraController", cameraController);
        // Activation and one frame run Start, which creates the LevelCanvas that the asserts below
        // require.
        root.SetActive(true);
        EngineHost.RunFrame();
        e.Canvas = Boot.Get<LevelCanvas>(e.Manager, "m_LevelCanvas");
        Assert.NotNull(e.Canvas);
        return e;
    }

    /// <summary>
    /// Fails if any logged entry is an exception, including ones the editor only logged.
    /// </summary>
    private static void AssertNoException()
    {
        Assert.DoesNotContain(EngineHost.Log, entry => entry.Type == LogType.Exception);
    }

    /// <summary>
    /// Holds the action for the given number of frames, then releases it. The extra frame lets the
    /// release be read before the next Press.
    /// </summary>
    private static void Press(string action, int frames = 1)
    {
        Rewired.ReInput.Host.SetButton(0, action, true);
        EngineHost.RunFrames(frames);
        Rewired.ReInput.Host.SetButton(0, action, false);
        EngineHost.RunFrame();
    }

    /// <summary>
    /// Sets a button and runs one frame. Modifiers stay held until a matching Hold with false.
    /// </summary>
    private static void Hold(string action, bool down)
    {
        Rewired.ReInput.Host.SetButton(0, action, down);
        EngineHost.RunFrame();
    }

    // The Rewired action "Paint" is read by this name, though ChangeCurrentPaletteItem shares its value.
    [Fact]
    public void PaintActionKeepsItsName()
    {
        // Paint and ChangeCurrentPaletteItem have the same value. This pins that the value's name
        // is still "Paint".
        Assert.Equal("Paint", GridInputAction.Paint.ToString());
        Assert.Equal(GridInputAction.Paint, GridInputAction.ChangeCurrentPaletteItem);
    }

    // Open a level, pick a palette item, paint a stroke, erase, copy a block and stamp it, undo and redo by
    // the Rewired actions; the legality of what is on the canvas follows.
    [Fact]
    public void EditorPaintsErasesCopiesUndoesAndRedoes()
    {
        using (new World())
        {
            Editor e = OpenEditor();
            Level original = e.Canvas.OriginalLevel;
            // One placeholder for each grid of the opened level.
            Assert.Equal(original.Grids.Length, e.Canvas.LevelGridPlaceholders.Count);
            Assert.Equal(original.Grids[1].TypeName, e.Type(0, 1));
            // Cells are centered on the origin. Cell (0,1) sits at x = -(SizeX-1)/2 and z =
            // 1-(SizeY-1)/2, so a 5-wide level puts column 0 at x = -2. Grids[1] is cell (0,1), so
            // the grid index is x*SizeY + y.
            Assert.Equal(new Vector3(-(original.SizeX - 1) / 2f, 0f, 1 - (original.SizeY - 1) / 2f), e.At(0, 1).transform.localPosition);
            Assert.Equal(Boot.GridTypeNames.Length, e.UI.GridPalette.ItemUIs.Count);
            Assert.Equal("basic", e.Manager.CurrentPaletteItem.GridData.TypeName);
            int available = e.Canvas.LevelAvailableCount;

            // A left click on the "master" palette entry makes it current (one undo step).
            GridPaletteItemUI master = e.UI.GridPalette.ItemUIs.First(i => i.Item.GridData.TypeName == "master");
            // Selecting a palette entry is itself an undo step.
            master.OnPointerClick(e.Button(0));
            Assert.Same(master.Item, e.Manager.CurrentPaletteItem);

            // A stroke over two cells is one command.
            e.At(1, 1).OnPointerEnter(e.Button(0));
            e.At(1, 1).OnPointerDown(e.Button(0));
            e.At(1, 1).OnPointerExit(e.Button(0));
            e.At(1, 2).OnPointerEnter(e.Button(0));
            e.At(1, 2).OnPointerUp(e.Button(0));
            Assert.Equal("master", e.Type(1, 1));
            Assert.Equal("master", e.Type(1, 2));
            Assert.Equal(2, LevelEditorManager.CommandManager.LatestCommandIndex + 1);

            // Modifier + left erases.
            Hold("ButtonModifier", true);
            e.At(1, 1).OnPointerDown(e.Button(0));
            e.At(1, 1).OnPointerUp(e.Button(0));
            Assert.Equal("empty", e.Type(1, 1));
            Assert.Equal(available - 1, e.Canvas.LevelAvailableCount);

            // Modifier + right drag copies the 2x3 block from (0,0) to (1,2) into the palette.
            e.At(0, 0).OnPointerDown(e.Button(1));
            e.At(1, 2).OnPointerEnter(e.Button(1));
            e.At(1, 2).OnPointerUp(e.Button(1));
            Hold("ButtonModifier", false);
            Assert.Equal(new Vector2Int(2, 3), e.Manager.CurrentPaletteItem.Size);
            Assert.Equal("many-grids", Boot.Get<Text>(e.UI.GridPalette, "m_CurrentGridNameText").text);

            // Stamping with the release cell (1,2) as anchor on (4,4) fills (3..4, 2..4).
            string[] copied = e.Manager.CurrentPaletteItem.GridDatas.Select(g => g.TypeName).ToArray();
            string before = e.Type(3, 2);
            e.At(4, 4).OnPointerEnter(e.Button(0));
            e.At(4, 4).OnPointerDown(e.Button(0));
            e.At(4, 4).OnPointerUp(e.Button(0));
            Assert.Equal(copied[0], e.Type(3, 2));
            Assert.Equal("empty", e.Type(4, 3));
            Assert.Equal("master", e.Type(4, 4));

            // Undo by the Rewired action: the stamp, the copy, the erase.
            Press("Undo");
            Assert.Equal(before, e.Type(3, 2));
            Press("Undo");
            Assert.Same(master.Item, e.Manager.CurrentPaletteItem);
            Press("Undo");
            Assert.Equal("master", e.Type(1, 1));
            Assert.Equal(available, e.Canvas.LevelAvailableCount);
            Press("Redo");
            Assert.Equal("empty", e.Type(1, 1));

            // The canvas as a level: two touching masters without slaves break the rules until undone.
            Func<LevelLegalityChecker.IllegalLevelCase> check = () =>
            {
                Level level = Level.Factory.CreateLevel("edited", e.Canvas.LevelGridPlaceholders.Select(p => p.GridData).ToArray(), e.Canvas.LevelSize, e.Canvas.LevelSettings);
                return LevelLegalityChecker.Check(ref level);
            };
            // Undoing the erase again brings back two touching masters with no slave. Two more
            // undos remove the stroke and the palette select, which makes the level legal again.
            Press("Undo");
            Assert.Equal(LevelLegalityChecker.IllegalLevelCase.MasterNeighbors, check());
            Press("Undo");
            Press("Undo");
            Assert.Equal(original.Grids[1 * original.SizeY + 1].TypeName, e.Type(1, 1));
            Assert.Equal(LevelLegalityChecker.IllegalLevelCase.None, check());
            AssertNoException();
        }
    }

    // A right click opens a cell's parameter popup; slider edits apply at once and close as one undo step;
    // the palette's own panel edits the item that later paints clone.
    [Fact]
    public void ParameterPopupEditsCellAsOneUndoStep()
    {
        using (new World())
        {
            Editor e = OpenEditor();
            // A right click opens the popup for that cell.
            e.At(2, 2).OnPointerClick(e.Button(1));
            Assert.Equal(LevelEditorUI.UIState.ParameterPanel, e.UI.State);
            var popup = Boot.Get<ParameterPanelUI>(e.UI, "m_CurrentParameterPanel");
            Assert.Same(e.At(2, 2), popup.GridDataContainer);
            Assert.True(popup.Canvas.enabled);

            // Each slider change applies at once. Item 0 drives GridGroup and item 1 drives
            // TriggerId, and the new group 5 joins the canvas's existing groups.
            Boot.Get<Slider>(popup.ParameterUIItems[0], "m_Slider").value = 3;
            Boot.Get<Slider>(popup.ParameterUIItems[1], "m_Slider").value = 4;
            Boot.Get<Slider>(popup.ParameterUIItems[0], "m_Slider").value = 5;
            Assert.Equal(5, e.At(2, 2).GridData.GetParameterValue("GridGroup"));
            Assert.Contains(5, e.Canvas.ExistingGridGroups);

            // While the popup is open a press paints nothing; the release closes it.
            e.At(0, 1).OnPointerDown(e.Button(0));
            e.At(0, 1).OnPointerUp(e.Button(0));
            Assert.Equal(e.Canvas.OriginalLevel.Grids[1].TypeName, e.Type(0, 1));
            Assert.Equal(LevelEditorUI.UIState.Closed, e.UI.State);
            Assert.Equal(0, LevelEditorManager.CommandManager.LatestCommandIndex);

            // One undo reverts both parameters and drops group 5, and redo restores TriggerId 4.
            Press("Undo");
            Assert.Equal(0, e.At(2, 2).GridData.GetParameterValue("GridGroup"));
            Assert.Equal(0, e.At(2, 2).GridData.GetParameterValue("TriggerId"));
            Assert.DoesNotContain(5, e.Canvas.ExistingGridGroups);
            Press("Redo");
            Assert.Equal(4, e.At(2, 2).GridData.GetParameterValue("TriggerId"));

            // The palette panel writes into the current item; a later paint clones it.
            var palettePanel = Boot.Get<PaletteParameterPanelUI>(e.UI.GridPalette, "m_CurrentParameterPanelUI");
            // Sets GridGroup 7 on the current "basic" palette item. The painted cell gets the
            // value but its own copy of the GridData.
            Boot.Get<Slider>(palettePanel.ParameterUIItems[0], "m_Slider").value = 7;
            e.At(0, 1).OnPointerEnter(e.Button(0));
            e.At(0, 1).OnPointerDown(e.Button(0));
            e.At(0, 1).OnPointerUp(e.Button(0));
            Assert.Equal("basic", e.Type(0, 1));
            Assert.Equal(7, e.At(0, 1).GridData.GetParameterValue("GridGroup"));
            Assert.NotSame(e.Manager.CurrentPaletteItem.GridData, e.At(0, 1).GridData);
            AssertNoException();
        }
    }

    // A parameter edit on a painted cell stays with the cell: once undone, redoing the paint under it gives back the
    // painted data as it was, not as the edit left it.
    [Fact]
    public void RedonePaintKeepsItsDataAfterParameterEditIsUndone()
    {
        using (new World())
        {
            Editor e = OpenEditor();
            string before = e.Type(1, 1);
            // Five undo steps follow: select basic, paint, parameter edit, select spike, paint
            // spike.
            e.UI.GridPalette.ItemUIs.First(i => i.Item.GridData.TypeName == "basic").OnPointerClick(e.Button(0));
            e.At(1, 1).OnPointerEnter(e.Button(0));
            e.At(1, 1).OnPointerDown(e.Button(0));
            e.At(1, 1).OnPointerUp(e.Button(0));
            Assert.Equal("basic", e.Type(1, 1));

            e.At(1, 1).OnPointerClick(e.Button(1));
            var popup = Boot.Get<ParameterPanelUI>(e.UI, "m_CurrentParameterPanel");
            Boot.Get<Slider>(popup.ParameterUIItems[0], "m_Slider").value = 5;
            Assert.Equal(5, e.At(1, 1).GridData.GetParameterValue("GridGroup"));
            e.At(0, 1).OnPointerDown(e.Button(0));
            e.At(0, 1).OnPointerUp(e.Button(0));
            Assert.Equal(LevelEditorUI.UIState.Closed, e.UI.State);

            e.UI.GridPalette.ItemUIs.First(i => i.Item.GridData.TypeName == "spike").OnPointerClick(e.Button(0));
            e.At(1, 1).OnPointerEnter(e.Button(0));
            e.At(1, 1).OnPointerDown(e.Button(0));
            e.At(1, 1).OnPointerUp(e.Button(0));
            Assert.Equal("spike", e.Type(1, 1));

            // Undoing all five restores the original cell. Redoing two brings back the palette
            // select and the basic paint, with group 0 and not the later edit's 5.
            for (int i = 0; i < 5; i++) Press("Undo");
            Assert.Equal(before, e.Type(1, 1));
            Press("Redo");
            Press("Redo");
            Assert.Equal("basic", e.Type(1, 1));
            Assert.Equal(0, e.At(1, 1).GridData.GetParameterValue("GridGroup"));
            Assert.DoesNotContain(5, e.Canvas.ExistingGridGroups);
            AssertNoException();
        }
    }

    // The camera pans by the Rewired axes with its look-at point held inside the level's corner cells, zooms
    // within [5, max], and any camera operation closes the popup.
    [Fact]
    public void CameraPansWithinLevelAndZoomIsClamped()
    {
        using (new World())
        {
            Editor e = OpenEditor();
            float fitted = e.Camera.orthographicSize;
            Vector3 corner = e.At(e.Canvas.LevelSize.x - 1, e.Canvas.LevelSize.y - 1).transform.position;

            // Full X and Y axes for 60 frames push the view past the far corner. The look-at
            // point, where the camera's forward ray meets the y = 0 plane, must stop at that
            // corner cell's x and z.
            Rewired.ReInput.Host.SetAxis(0, "CameraX", 1f);
            Rewired.ReInput.Host.SetAxis(0, "CameraY", 1f);
            EngineHost.RunFrames(60);
            Rewired.ReInput.Host.SetAxis(0, "CameraX", 0f);
            Rewired.ReInput.Host.SetAxis(0, "CameraY", 0f);
            var ray = new Ray(e.Camera.transform.position, e.Camera.transform.forward);
            new Plane(Vector3.up, 0).Raycast(ray, out float distance);
            Vector3 lookAt = ray.GetPoint(distance);
            Assert.Equal(corner.x, lookAt.x, 3);
            Assert.Equal(corner.z, lookAt.z, 3);

            e.At(2, 2).OnPointerClick(e.Button(1));
            Assert.Equal(LevelEditorUI.UIState.ParameterPanel, e.UI.State);
            // Any zoom closes the open popup. The 300 settling frames then let the size reach its
            // lower limit, 5.
            Rewired.ReInput.Host.SetAxis(0, "ZoomCamera", 1f);
            EngineHost.RunFrames(10);
            Assert.Equal(LevelEditorUI.UIState.Closed, e.UI.State);
            Rewired.ReInput.Host.SetAxis(0, "ZoomCamera", 0f);
            EngineHost.RunFrames(300);
            Assert.Equal(5f, e.Camera.orthographicSize);

            // Zooming out stops at the larger of 10 and the size the editor fitted at start.
            Rewired.ReInput.Host.SetAxis(0, "ZoomCamera", -1f);
            EngineHost.RunFrames(20);
            Rewired.ReInput.Host.SetAxis(0, "ZoomCamera", 0f);
            EngineHost.RunFrames(300);
            Assert.Equal(Math.Max(10f, fitted), e.Camera.orthographicSize, 3);
            AssertNoException();
        }
    }

    // A one-cell stroke released after the pointer left the grid (the release goes to the pressed cell) is still
    // committed as one undo step.
    [Fact]
    public void StrokeReleasedOffTheGridIsCommitted()
    {
        using (new World())
        {
            Editor e = OpenEditor();
            string before = e.Type(1, 1);
            e.UI.GridPalette.ItemUIs.First(i => i.Item.GridData.TypeName == "spike").OnPointerClick(e.Button(0));
            e.At(1, 1).OnPointerEnter(e.Button(0));
            // The exit comes before the release, yet the release on the pressed cell still commits
            // the stroke under this command name.
            e.At(1, 1).OnPointerDown(e.Button(0));
            e.At(1, 1).OnPointerExit(e.Button(0));
            e.At(1, 1).OnPointerUp(e.Button(0));
            Assert.Equal("spike", e.Type(1, 1));
            Assert.Equal("Paint spike at (1, 1)", LevelEditorManager.CommandManager.LatestCommand.CommandName);
            Press("Undo");
            Assert.Equal(before, e.Type(1, 1));
        }
    }

    // The grid list opened by the Rewired action swallows grid presses; on a gamepad it selects the first palette
    // entry and the cursor follows the selection; switching back to the mouse restores the hardware pointer.
    [Fact]
    public void GridListOnGamepadSelectsFirstPaletteEntry()
    {
        using (new World())
        {
            Editor e = OpenEditor();
            // Joystick 7 becomes player 0's active controller, so the editor marks the joystick as
            // the last device and the cursor stops following the hardware pointer.
            Rewired.ReInput.Host.ConnectJoystick(7, "Pad", 0);
            Rewired.ReInput.Host.SetActiveController(0, Rewired.ControllerType.Joystick, 7);
            Assert.Equal(InputDevice.Joystick, EditorInputController.Instance.LastActiveInputDevice);
            Assert.False(e.UI.EditorMouse.UseHardwarePointerPosition);

            // The grid list selects the first palette entry and moves the cursor to that entry's
            // screen point. The null camera converts the point as for a screen-space overlay.
            Press("GridList");
            Assert.Equal(LevelEditorUI.UIState.GridList, e.UI.State);
            GameObject first = e.UI.GridPalette.ItemUIs[0].gameObject;
            Assert.Same(first, e.Events.currentSelectedGameObject);
            Assert.Equal((Vector2)RectTransformUtility.WorldToScreenPoint(null, first.transform.position), e.UI.EditorMouse.ScreenPosition);
            string before = e.Type(1, 1);
            // A cell press while the list is open paints nothing, and the release closes the list.
            e.At(1, 1).OnPointerDown(e.Button(0));
            Assert.Equal(before, e.Type(1, 1));
            e.At(1, 1).OnPointerUp(e.Button(0));
            Assert.Equal(LevelEditorUI.UIState.Closed, e.UI.State);

            // Switching back to the mouse restores the hardware pointer and clears the selection.
            Rewired.ReInput.Host.SetActiveController(0, Rewired.ControllerType.Mouse);
            Assert.True(e.UI.EditorMouse.UseHardwarePointerPosition);
            Assert.Null(e.Events.currentSelectedGameObject);
            AssertNoException();
        }
    }

    // Pointer buttons map to grid actions; the button modifier shifts them, the camera modifier voids them.
    [Theory]
    [InlineData(0, null, GridInputAction.Paint)]
    [InlineData(1, null, GridInputAction.OpenParameterPanel)]
    [InlineData(0, "ButtonModifier", GridInputAction.Remove)]
    [InlineData(1, "ButtonModifier", GridInputAction.Copy)]
    [InlineData(0, "CameraModifier", GridInputAction.None)]
    public void PointerButtonsMapToGridActions(int button, string modifier, GridInputAction expected)
    {
        using (new World())
        {
            Editor e = OpenEditor();
            // The modifier is held before the lookup. The button index cast to GridInputAction is
            // the unmodified action: 0 is Paint and 1 is OpenParameterPanel.
            if (modifier != null) Hold(modifier, true);
            Assert.Equal(expected, EditorInputController.Instance.GetModifiedGridInputAction((GridInputAction)button));
        }
    }
}
