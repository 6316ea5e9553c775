/*
 * Implements the brush tool: pointer events forwarded by LevelEditorManager paint, remove and copy
 * grids on the LevelCanvas through commands run by the shared CommandManager. A press records the
 * start cell and the action. A one-cell paint or a remove gathers every cell the pointer enters
 * into one PaintManyGrids, which TerminateCurrentAction executes on release. A larger palette item
 * paints its whole block as a separate command on each press or enter. A copy press ends by
 * turning the rectangle between the start cell and the last hovered cell into a new palette item,
 * and the BrushQuad is redrawn after these steps and whenever the palette item changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditor
{
    // Paint on placeholder (or grid object?), show quad (shader? line?) to indicate
    // which grid is going to be dealt with
    public class Brush : Tool
    {
        public override string ToolName { get { return "brush"; } }
        private CommandManager m_CommandManager;
        
        private GridInputAction m_CurrentAction = GridInputAction.None;
        /// <summary>
        /// Set on each pointer down and cleared in TerminateCurrentAction; it is the fixed corner
        /// of the copy rectangle.
        /// </summary>
        private GridPlaceholder m_PressStartPlaceholder;
        private GridPlaceholder m_CurrentHoveredPlaceholder;
        /// <summary>
        /// Setting null on pointer exit leaves m_LastHoveredPlaceholder untouched, so the copy
        /// rectangle and single-cell command names still have an end cell after the pointer leaves
        /// the grid.
        /// </summary>
        private GridPlaceholder CurrentHoveredPlaceholder
        {
            get { return m_CurrentHoveredPlaceholder; }
            set
            {
                m_CurrentHoveredPlaceholder = value;
                if(m_CurrentHoveredPlaceholder != null)
                {
                    m_LastHoveredPlaceholder = m_CurrentHoveredPlaceholder;
                }
            }
        }
        private GridPlaceholder m_LastHoveredPlaceholder;

        // Special Commands Prepared
        private PaintManyGrids m_MultiplePaintCommand;

        public void Init(LevelEditorManager lvlEditorManager, LevelCanvas lvl, BrushQuad brushQuad)
        {
            m_LevelEditorManager = lvlEditorManager;
            m_LevelCanvas = lvl;
            m_BrushQuad = brushQuad;            
        }
        
        /// <summary>
        /// Subscribes to palette changes so the quad follows the selected item while this tool is
        /// current; Unequip removes the same handler, so an Equip and Unequip pair leaves no extra
        /// subscription.
        /// </summary>
        public override void Equip()
        {
            m_LevelEditorManager.OnCurrentPaletteItemChanged += handleOnCurrentPaletteItemChanged;
        }

        public override void Unequip()
        {
            m_LevelEditorManager.OnCurrentPaletteItemChanged -= handleOnCurrentPaletteItemChanged;
        }

        public override void HandlePointerEnter(GridPlaceholder placeholder)
        {
            CurrentHoveredPlaceholder = placeholder;
            // Entering a cell during a press extends it: one-cell paints and removes add to the
            // pending command, while larger items stamp their whole block again.
            if (m_CurrentAction == GridInputAction.Paint)
            {

                if (m_LevelEditorManager.CurrentPaletteItem.Size == Vector2Int.one)
                {
                    singlePainting(m_LevelEditorManager.CurrentPaletteItem.GridDatas[0]);
                }
                else
                {
                    blockPainting();
                }
            }
            else if (m_CurrentAction == GridInputAction.Remove)
            {
                singlePainting(GridTypeManager.SharedEmptyGrid);
            }            

            m_BrushQuad.Toggle(true);
            updateBrushQuad(m_CurrentAction);
        }

        public override void HandlePointerExit(GridPlaceholder placeholder)
        {
            CurrentHoveredPlaceholder = null;
            // During a copy the red selection quad stays visible while the pointer moves between
            // cells.
            if(m_CurrentAction != GridInputAction.Copy)
            {
                m_BrushQuad.Toggle(false);
            }                        
        }

        // Any click that's detected by the quick press
        // algorithm in EditorInputController, which is used to 
        // detect quick, single press gesture that is unable to be registered
        // with the down and up method (While ignoring PointerDrag event)
        public override void HandlePointerClick(GridInputAction action, GridPlaceholder placeholder)
        {
        }

        /// <summary>
        /// Calling TerminateCurrentAction first commits any command still pending from an earlier
        /// press and resets the action, so state from a previous press is not carried into this
        /// one.
        /// </summary>
        public override void HandlePointerDown(GridInputAction action, GridPlaceholder placeholder)
        {
            // Logical fallback
            TerminateCurrentAction();

            m_PressStartPlaceholder = placeholder;
            CurrentHoveredPlaceholder = placeholder;
            m_CurrentAction = action;

            if (action == GridInputAction.Paint)
            {
                // if brush size is one, then do a specialized multiple paint
                if (m_LevelEditorManager.CurrentPaletteItem.Size == Vector2Int.one)
                {
                    // The accumulator is created only here, so every one-cell paint in this drag
                    // joins a single command; larger items need none because blockPainting
                    // executes at once.
                    m_MultiplePaintCommand = new PaintManyGrids("Paint Multiple Grids, begins at " + CurrentHoveredPlaceholder.Position, m_LevelCanvas);
                    singlePainting(m_LevelEditorManager.CurrentPaletteItem.GridDatas[0]);
                }
                else
                {
                    blockPainting();
                }
            }
            else if (action == GridInputAction.Remove)
            {
                m_MultiplePaintCommand = new PaintManyGrids("Remove Multiple Grids, begins at " + CurrentHoveredPlaceholder.Position, m_LevelCanvas);
                singlePainting(GridTypeManager.SharedEmptyGrid);
            }
            // A Copy press paints nothing; it only starts the red selection quad.
            updateBrushQuad(action);
        }

        public override void HandlePointerUp(GridInputAction action, GridPlaceholder placeholder)
        {            
            TerminateCurrentAction();
            
        }

        public override void TerminateCurrentAction()
        {
            if (m_CurrentAction == GridInputAction.Paint)
            {
                if(m_MultiplePaintCommand != null)
                {
                    // With exactly one painted cell the generic name is replaced by one naming the
                    // painted type and the last hovered cell.
                    if (m_MultiplePaintCommand.PaintCount == 1)
                    {
                        m_MultiplePaintCommand.CommandName = "Paint " +
                            m_LevelEditorManager.CurrentPaletteItem.GridDatas[0].TypeName + " at " + m_LastHoveredPlaceholder.Position;
                    }
                    // Executing on release makes the whole drag one command; the field is then
                    // cleared so the next press starts a fresh one.
                    LevelEditorManager.CommandManager.ExecuteCommand(m_MultiplePaintCommand);
                    m_MultiplePaintCommand = null;
                }
                
            }
            else if (m_CurrentAction == GridInputAction.Remove)
            {
                if (m_MultiplePaintCommand != null)
                {                    
                    if (m_MultiplePaintCommand.PaintCount == 1)
                    {
                        m_MultiplePaintCommand.CommandName = "Remove Grid at " + m_LastHoveredPlaceholder.Position;
                    }
                    LevelEditorManager.CommandManager.ExecuteCommand(m_MultiplePaintCommand);
                    m_MultiplePaintCommand = null;
                }                
            }
            else if (m_CurrentAction == GridInputAction.Copy)
            {
                if (m_LastHoveredPlaceholder != null)
                {
                    // The rectangle spans the press-start cell and the last hovered cell in either
                    // drag direction; anchor is the last hovered cell's offset from the rectangle
                    // origin, so blockPainting later puts that cell under the pointer.
                    RectInt range = MathUtil.GetRectInt(m_LastHoveredPlaceholder.Position, m_PressStartPlaceholder.Position);
                    Vector2Int anchor = m_LastHoveredPlaceholder.Position - range.position;
                    // One is added per axis so both corner cells are counted, matching the quad
                    // size in updateBrushQuad: corners (2,3) and (4,3) give a 3 by 1 item.
                    Vector2Int paletteSize = range.size + Vector2Int.one;
                    // copy ! as GridPaletteItem
                    List<GridData> copiedList = new List<GridData>();

                    // Iterate through the grids and copy them in order
                    for (int x = 0; x < paletteSize.x; x++)
                        for (int y = 0; y < paletteSize.y; y++)
                        {
                            // With x outer and y inner, cell (x, y) is stored at index x * height
                            // + y, the same layout blockPainting reads with posDiff.x *
                            // full.size.y + posDiff.y.
                            Vector2Int loc = range.position + new Vector2Int (x, y);
                            var placeholder = m_LevelCanvas.GetPlaceholderAt(loc);
                            // Clones keep the new palette item independent of later edits to the
                            // canvas.
                            copiedList.Add(placeholder.GridData.Clone());
                        }

                    GridPaletteItem copiedItem = new GridPaletteItem(copiedList, paletteSize, anchor);
                    // Switching the palette item is routed through the command manager like the
                    // paint commands.
                    LevelEditorManager.CommandManager.ExecuteCommand(new ChangeCurrentPaletteItem("Change current palette item to " + 
                        copiedItem.ContainerName, m_LevelEditorManager, copiedItem));                    
                }
                              
            }
            // The quad falls back to paint mode and the state resets to None, so enter events
            // after release neither paint nor remove.
            updateBrushQuad(GridInputAction.Paint);
            m_CurrentAction = GridInputAction.None;
            m_PressStartPlaceholder = null;
        }

        private void singlePainting(GridData data)
        {            
                        
            // Records the cell's current GridData as the previous value and the given data as the
            // new one; the sub-command goes into m_MultiplePaintCommand, which the pointer-down
            // handler must have created for this press.
            PaintGrid sub_paint = new PaintGrid(
                "Paint " + m_LevelEditorManager.CurrentPaletteItem.GridDatas[0].TypeName + " at " + CurrentHoveredPlaceholder.Position,
                m_LevelCanvas,
                CurrentHoveredPlaceholder.Position,
                CurrentHoveredPlaceholder.GridData,
                data);
            m_MultiplePaintCommand.AddPaintGrid(sub_paint, true);
            return;
        }

        // This algorithm defines how bigger-than-one-grid brush being handled
        private void blockPainting() 
        {            
            // Local variables used as parameters
            List<Vector2Int> locs = new List<Vector2Int>();
            List<GridData> previous = new List<GridData>();
            List<GridData> updated = new List<GridData>();            
            // This is the block's origin: the hovered cell minus the item's anchor. Example: size
            // (3,2), item anchor (1,0), hovered (5,5) gives origin (4,5), covering x 4 to 6 and y
            // 5 to 6.
            Vector2Int anchor = CurrentHoveredPlaceholder.Position - m_LevelEditorManager.CurrentPaletteItem.Anchor;
            RectInt full = new RectInt(anchor, m_LevelEditorManager.CurrentPaletteItem.Size);
            // Clipping to the level bounds drops cells outside the level; only the remaining cells
            // are painted.
            RectInt actual = RectIntExtension.Intersected(full, m_LevelCanvas.LevelBoundsRect);
            


            foreach (Vector2Int pos in actual.allPositionsWithin)
            {
                // The actual height and width difference between current and actual rectangle, to link
                // the parameter to proper palette item grid
                Vector2Int posDiff = pos - anchor;
                                
                locs.Add(pos);
                previous.Add(m_LevelCanvas.GetPlaceholderAt(pos).GridData.Clone());
                // In that example, pos (6,5) gives posDiff (2,0) and index 2 * 2 + 0 = 4, the cell
                // the copy loop stores for column 2, row 0.
                updated.Add(m_LevelEditorManager.CurrentPaletteItem.GridDatas[posDiff.x * full.size.y + posDiff.y].Clone());
            }
            PaintManyGrids paint = new PaintManyGrids(
                "Paint Multiple Grids at Rect" + actual,
                m_LevelCanvas, locs, previous, updated);

            // Each call executes its own command, so dragging a large item gives one command per
            // entered cell.
            LevelEditorManager.CommandManager.ExecuteCommand(paint);
        }


        private void updateBrushQuad(GridInputAction action)
        {
            // When Remove, there is no copied item, show the location at which grid is removed
            if (action == GridInputAction.Remove)
            {
                if (CurrentHoveredPlaceholder != null)
                {
                    // The cell's world x and z become the quad's 2D centre; a remove always marks
                    // a single cell.
                    Vector2 quad_pos = new Vector2(CurrentHoveredPlaceholder.transform.position.x, CurrentHoveredPlaceholder.transform.position.z);
                    m_BrushQuad.SetColor(Color.blue);
                    m_BrushQuad.SetCenter(quad_pos);
                    m_BrushQuad.SetSize(Vector2.one);
                }                
            }
            else if(action == GridInputAction.Copy)
            {
                // The centre is the world midpoint of the two corner cells; the size is their
                // absolute cell difference plus one.
                Vector3 quad_pos = (m_LastHoveredPlaceholder.transform.position + m_PressStartPlaceholder.transform.position) / 2;
                Vector2Int rect_size = m_LastHoveredPlaceholder.Position - m_PressStartPlaceholder.Position;
                if (rect_size.x < 0) rect_size.x *= -1;
                if (rect_size.y < 0) rect_size.y *= -1;
                rect_size = rect_size + Vector2Int.one;
                
                m_BrushQuad.SetColor(Color.red);
                m_BrushQuad.SetCenter(new Vector2(quad_pos.x, quad_pos.z));
                m_BrushQuad.SetSize(new Vector2(rect_size.x, rect_size.y));
            }
            else if (CurrentHoveredPlaceholder != null)
            {
                Vector3 quad_pos = CurrentHoveredPlaceholder.transform.position;

                // Shifting the centre by half of (size - 1) makes the quad cover the whole item
                // instead of centring on the hovered cell.
                Vector3 quad_adjust = new Vector3(
                    (m_LevelEditorManager.CurrentPaletteItem.Size.x - 1) / 2f,
                    1,
                    (m_LevelEditorManager.CurrentPaletteItem.Size.y - 1) / 2f
                    ) * 1;
                // If anchor is (0, 0) then the adjustment of quad is directed to center-right
                quad_pos.x += m_LevelEditorManager.CurrentPaletteItem.Anchor.x == 0 ? quad_adjust.x : -quad_adjust.x;
                // Example: size (3,1) with anchor (0,0) moves x by +1, covering the hovered cell
                // and the two to its right; a non-zero anchor component moves that axis the other
                // way, so anchor x 2 moves x by -1.
                quad_pos.z += m_LevelEditorManager.CurrentPaletteItem.Anchor.y == 0 ? quad_adjust.z : -quad_adjust.z;

                m_BrushQuad.SetColor(Color.blue);
                m_BrushQuad.SetCenter(
                    new Vector2(quad_pos.x, quad_pos.z)
                );

                m_BrushQuad.SetSize(new Vector2(
                    m_LevelEditorManager.CurrentPaletteItem.Size.x,
                    m_LevelEditorManager.CurrentPaletteItem.Size.y) * 1);
            }
        }

        // Event Handler

        private void handleOnCurrentPaletteItemChanged(PaletteItem item)
        {
            // Redraws the quad for the new item using whichever action is in progress.
            updateBrushQuad(m_CurrentAction);
        }
    }
}
