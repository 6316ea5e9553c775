using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace LevelEditor
{
    // Used by LevelEditor manager to hold currently selected gridtype
    // Such as nail, door or bloodstain etc. to paint on LevelCanvas
    [Serializable]
    public class GridPaletteItem : PaletteItem, IGridDataContainer
    {
        /// <summary>
        /// Items holding more than one grid are reported as "ManyGrids" instead of a single type
        /// name.
        /// </summary>
        public string ContainerName
        {
            get
            {
                return "GridPaletteItem-" +
                    ((m_GridDatas.Count > 1) ? "ManyGrids" : GridData.TypeName);
            }
        }

        /// <summary>
        /// This assumes the list is not empty. Both constructors put in at least one entry only if
        /// the list passed in is not empty.
        /// </summary>
        public GridData GridData
        {
            get { return m_GridDatas[0]; }
            
        }


        private List<GridData> m_GridDatas = new List<GridData>();
        public event Action<GridPaletteItem> OnUpdateGridPaletteItem = (a) => { };

        /// <summary>
        /// A single-grid item is 1x1 with its anchor at (0,0); Brush treats a size of one as the
        /// single-paint path.
        /// </summary>
        public GridPaletteItem(GridData grid)
        {
            UpdateData(grid);
        }

        public GridPaletteItem(List<GridData> gridList, Vector2Int size, Vector2Int anchor)
        {
            UpdateData(gridList, size, anchor);
        }        

        public void UpdateData(GridData grid)
        {
            m_Anchor = Vector2Int.zero;
            m_Size = Vector2Int.one;
            m_GridDatas = new List<GridData>(); m_GridDatas.Add(grid);
            OnUpdateGridPaletteItem(this);   
        }

        /// <summary>
        /// The list is stored by reference, not copied. Its order is column-major: the index is x *
        /// size.y + y, matching how Brush fills and reads it.
        /// </summary>
        public void UpdateData(List<GridData> gridList, Vector2Int size, Vector2Int anchor)
        {
            m_Anchor = anchor;
            m_Size = size;
            m_GridDatas = gridList;
            OnUpdateGridPaletteItem(this);
        }




        // Properties that should determine self-painting states
        // GridData and their current values hold by this class should be an 1-1 copy of
        // Level Canvas; once changed/paint on the Level Canvas, this data should store a copy
        // rather than a reference
        public ReadOnlyCollection<GridData> GridDatas { get { return m_GridDatas.AsReadOnly();} }
                                    

        public void OnParameterValueChanged(Dictionary<string, int> oldParams, Dictionary<string, int> newParams)
        {
        }

        // Custom behaviors upon registry / removal of event UI from TypeParameterUI
        public void OnParameterPanelMount()
        {

        }

        public void OnParameterPanelUnmount()
        {

        }      
    }



}
