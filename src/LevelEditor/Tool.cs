/*
 * Abstract base for editor tools: LevelEditorManager keeps one current tool, calls Unequip and
 * Equip when switching, and forwards grid pointer events to it. Subclasses set the three protected
 * references themselves, as Brush.Init does.
 */
using UnityEngine;


using System;

namespace LevelEditor
{
    // Brush tool : Create and execute command
    // Call methods within levelCanvas for grid modification
    [Serializable]
    public abstract class Tool : MonoBehaviour
    {
        public abstract string ToolName { get; }

        protected LevelEditorManager m_LevelEditorManager;
        protected LevelCanvas m_LevelCanvas;        
        protected BrushQuad m_BrushQuad;   
        public abstract void Equip();        

        public abstract void Unequip();       

        public abstract void HandlePointerEnter(GridPlaceholder placholder);

        public abstract void HandlePointerExit(GridPlaceholder placeholder);

        public abstract void HandlePointerClick(GridInputAction action, GridPlaceholder placeholder);

        public abstract void HandlePointerUp(GridInputAction action, GridPlaceholder placeholder);

        public abstract void HandlePointerDown(GridInputAction action, GridPlaceholder placeholder);

        /// <summary>
        /// Brush calls this on pointer up and at the start of each press.
        /// </summary>
        public abstract void TerminateCurrentAction();
    }
}
