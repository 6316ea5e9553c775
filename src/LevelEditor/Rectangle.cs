using UnityEngine;

namespace LevelEditor
{
    /// <summary>
    /// Every handler here does nothing; only Equip has an effect, loading the "basic" grid data.
    /// </summary>
    public class Rectangle : Tool
    {
        public override string ToolName { get { return "rectangle"; } }

        private GridInputAction m_CurrentAction = GridInputAction.None;
        private GridData m_CurrentBrush;
        private GridPlaceholder m_PressStartPlaceholder;
        private GridPlaceholder m_CurrentHoveredPlaceholder;

        private PaintManyGrids m_MultiplePaintCommand;         

        public void Init(LevelEditorManager lvlEditorManager, LevelCanvas lvl, BrushQuad brushQuad)
        {
            m_LevelEditorManager = lvlEditorManager;
            m_LevelCanvas = lvl;
            m_BrushQuad = brushQuad;            
        }

        public override void Equip()
        {
            // The brush is fetched again on every equip, not stored once.
            m_CurrentBrush = GridData.GetGridData("basic");
        }

        public override void Unequip()
        {
            
        }

        public override void HandlePointerEnter(GridPlaceholder placeholder)
        {

        }

        public override void HandlePointerExit(GridPlaceholder placeholder)
        {

        }

        // Any click that's detected by the quick press
        // algorithm in EditorInputController, which is used to 
        // detect quick, single press gesture that is unable to be registered
        // with the down and up method (While ignoring PointerDrag event)
        public override void HandlePointerClick(GridInputAction action, GridPlaceholder placeholder)
        {
        }

        public override void HandlePointerDown(GridInputAction action, GridPlaceholder placeholder)
        {

        }

        public override void HandlePointerUp(GridInputAction action, GridPlaceholder placeholder)
        {            

        }

        public override void TerminateCurrentAction()
        {

        }
    }
}
