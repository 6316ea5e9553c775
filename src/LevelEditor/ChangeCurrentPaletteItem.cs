/*
 * Wraps a palette-item switch as an undoable command: the constructor snapshots the manager's
 * current item, Execute and Redo apply the new item, and Undo restores the snapshot.
 */
using UnityEngine;

namespace LevelEditor
{
    public class ChangeCurrentPaletteItem: Command
    {
        private LevelEditorManager m_Manager;
        private GridPaletteItem m_OldGridPaletteItem;
        private GridPaletteItem m_NewGridPaletteItem;

        public ChangeCurrentPaletteItem(string name, LevelEditorManager mgr, GridPaletteItem newItem) : base(name)
        {
            this.m_Manager = mgr;
            // The old item is read here rather than in Execute, so the command must be built
            // before the manager's current item changes.
            m_OldGridPaletteItem = m_Manager.CurrentPaletteItem;
            m_NewGridPaletteItem = newItem;
        }

        public override void Execute()
        {
            m_Manager.ChangeGridPaletteItem(m_NewGridPaletteItem);
        }

        public override void Redo()
        {
            m_Manager.ChangeGridPaletteItem(m_NewGridPaletteItem);
        }

        public override void Undo()
        {
            m_Manager.ChangeGridPaletteItem(m_OldGridPaletteItem);
        }
    }
}
