/*
 * Records undoable painting of cells on a LevelCanvas. PaintGrid holds one cell's position with
 * its before and after GridData and applies either state with a chosen placeholder animation.
 * PaintManyGrids gathers PaintGrid commands so a single undo or redo covers the whole batch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditor
{
    public class PaintGrid : Command
    {
        private LevelCanvas m_Canvas;
        private Vector2Int m_Position;
        private GridData m_OldGridData;
        private GridData m_NewGridData;

        public Vector2Int Position { get { return m_Position; } }

        public PaintGrid(string name, LevelCanvas canvas, Vector2Int position, GridData oldGridData, GridData newGridData) : base(name)
        {
            this.m_Canvas = canvas;
            m_Position = position;
            m_OldGridData = oldGridData.Clone();
            m_NewGridData = newGridData.Clone();
        }

        public override void Execute()
        {
            ExecuteBuild();
        }

        public override void Redo()
        {
            ExecuteBuild();
        }

        public override void Undo()
        {
            // The old data is restored with the Recover animation.
            m_Canvas.GetPlaceholderAt(m_Position).ChangeGridData(m_OldGridData.Clone(), GridPlaceholder.ChangeGridAnim.Recover);
        }

        public void ExecuteNone()
        {
            m_Canvas.GetPlaceholderAt(m_Position).ChangeGridData(m_NewGridData.Clone(), GridPlaceholder.ChangeGridAnim.None);
        }

        public void ExecuteBuild()
        {
            // If the canvas has no placeholder at the position, the build is skipped without
            // notice. Unity's object check treats both null and destroyed objects as false.
            if (m_Canvas.GetPlaceholderAt(m_Position))
            {
                m_Canvas.GetPlaceholderAt(m_Position).ChangeGridData(m_NewGridData.Clone(), GridPlaceholder.ChangeGridAnim.Build);
            }
        }

        public void ExecuteGroupBuild()
        {
            m_Canvas.GetPlaceholderAt(m_Position).ChangeGridData(m_NewGridData.Clone(), GridPlaceholder.ChangeGridAnim.GroupBuild);
        }
    }

    public class PaintManyGrids:Command
    {
        private LevelCanvas m_Canvas;

        private List<PaintGrid> m_PaintGrids = new List<PaintGrid>();
        public int PaintCount
        {
            get
            {
                return m_PaintGrids.Count;
            }
        }

        /// <summary>
        /// The three lists are read by one index, so when positions is given the other two must be
        /// at least as long. Each cell is applied with GroupBuild during construction, so Execute
        /// has nothing left to do.
        /// </summary>
        public PaintManyGrids(string name, LevelCanvas canvas, List<Vector2Int> positions = null, List<GridData> oldGridDatas = null, List<GridData> newGridDatas = null) : base(name)
        {
            this.m_Canvas = canvas;

            if (positions != null)
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    Vector2Int position = positions[i];
                    GridData oldGridData = oldGridDatas[i];
                    GridData newGridData = newGridDatas[i];

                    PaintGrid t = new PaintGrid($"Paint {newGridData.TypeName} at {position}", m_Canvas, position, oldGridData, newGridData);
                    t.ExecuteGroupBuild();
                    m_PaintGrids.Add(t);
                }
            }
        }

        public override void Execute()
        {
                      
        }

        /// <summary>
        /// Redo replays every cell with GroupBuild, as construction did, rather than calling each
        /// PaintGrid's own Redo.
        /// </summary>
        public override void Redo()
        {
            for (int i = 0; i < m_PaintGrids.Count; i++)
            {
                m_PaintGrids[i].ExecuteGroupBuild();
            }
        }

        /// <summary>
        /// Cells are undone in insertion order. The constructor does not remove duplicates, so if
        /// two entries share a cell, the later entry's old data is what remains.
        /// </summary>
        public override void Undo()
        {
            for (int i = 0; i < m_PaintGrids.Count; i++)
            {
                m_PaintGrids[i].Undo();
            }
        }

        /// <summary>
        /// A position already in the batch is dropped, so a cell's undo target stays the data from
        /// its first paint. executeBuild decides whether the cell is built now with the Build
        /// animation.
        /// </summary>
        public void AddPaintGrid(PaintGrid paintGridCommand, bool executeBuild)
        {
            for (int i = 0; i < m_PaintGrids.Count; i++)
            {
                if (m_PaintGrids[i].Position == paintGridCommand.Position)
                {
                    return;
                }
            }

            if (executeBuild == true)
            {
                paintGridCommand.ExecuteBuild();
            }

            m_PaintGrids.Add(paintGridCommand);
        }
    }
}
