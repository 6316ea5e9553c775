/*
 * Holds the editing state of one level: its placeholders in row-major order, its size, a copy of
 * its settings, the number of ownable grids and how many cells use each grid group. SetupLevel
 * returns any previous placeholders to the manager's pool and builds one placeholder per grid. It
 * then subscribes to each placeholder, so later edits keep the ownable count, the goal and the
 * group counters in step.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LevelEditor {
    [Serializable]
    public class LevelCanvas {
        private LevelEditorManager m_Editor;
        private LevelSettings m_LevelSettings;
        private Level m_OriginalLevel;
        private int m_LevelAvailableCount;
        private List<GridPlaceholder> m_LevelGridPlaceholders = new List<GridPlaceholder>();
        private Vector2Int m_LevelSize = new Vector2Int(10, 10);
        /// <summary>
        /// Number of cells per grid group, indexed by group id; SetupLevel sizes it to 128 entries.
        /// </summary>
        private List<int> m_GridGroupCounters = new List<int>();

        public ReadOnlyCollection<GridPlaceholder> LevelGridPlaceholders { get {
                return m_LevelGridPlaceholders.AsReadOnly();
            }
        }
        public Vector2Int LevelSize { get { return m_LevelSize; } }
        public LevelSettings LevelSettings { get { return m_LevelSettings; } }
        public Level OriginalLevel { get { return m_OriginalLevel; } }
        public RectInt LevelBoundsRect { get {
                return new RectInt(Vector2Int.zero, new Vector2Int(LevelSize.x, LevelSize.y));
            } }
        public int LevelAvailableCount { get { return m_LevelAvailableCount; } private set {
                m_LevelAvailableCount = value;
            } }
        /// <summary>
        /// Lists the ids whose counter is above zero; for example, counters [5, 0, 2] give [0, 2].
        /// </summary>
        public ReadOnlyCollection<int> ExistingGridGroups {
            get {
                List<int> existingGroups = new List<int>();
                int groupId = 0;
                foreach(var item in m_GridGroupCounters) {
                    if(item > 0) {
                        existingGroups.Add(groupId);
                    }
                    groupId++;
                }
                return existingGroups.AsReadOnly();
            }
        }

        #region Private Functions

        public LevelCanvas(LevelEditorManager mgr) {
            m_Editor = mgr;
        }

        public GridPlaceholder GetPlaceholderAt(Vector2Int pos) {
            // Out-of-range positions return null instead of throwing; in a 10x8 level, (2, 3)
            // reads index 2 * 8 + 3 = 19.
            if(pos.x < 0 || pos.x >= LevelSize.x || pos.y < 0 || pos.y >= LevelSize.y) {
                return null;
            }
            return m_LevelGridPlaceholders[pos.x * LevelSize.y + pos.y];
        }

        /// <summary>
        /// 按照原始Level和LevelEditor设置初始化关卡编辑状态
        /// </summary>
        public void SetupLevel(Level lvl) {
            m_OriginalLevel = lvl;
            m_LevelSize = lvl.Size;
            m_LevelSettings = new LevelSettings(lvl.Settings);
            m_GridGroupCounters = new List<int>();
            // Group ids in the level must lie in 0..127, or the counter updates throw
            // ArgumentOutOfRangeException.
            for(int i = 0; i < 128; i++) {
                m_GridGroupCounters.Add(0);
            }

            // 创建
            LevelAvailableCount = 0;
            if(m_LevelGridPlaceholders.Count > 0) {
                for(int i = 0; i < m_LevelGridPlaceholders.Count; ++i) {
                    var placeholder = m_LevelGridPlaceholders[i];
                    // Unsubscribing before recycling stops a reused placeholder from calling these
                    // handlers more than once per change.
                    placeholder.OnGridDataChanged -= handleOnPlaceholderGridDataChanged;
                    placeholder.OnGridDataParameterValueChangedCallback -= handleOnPlacholderGridDataParameterValueChanged;
                    m_Editor.PlaceholderPool.RecycleObject(placeholder.gameObject);
                }
                m_LevelGridPlaceholders.Clear();
            }

            for(int i = 0; i < lvl.Grids.Length; ++i) {
                var grid = lvl.Grids[i];

                int r, c;
                // Splits the flat index back into row and column, the inverse of GetPlaceholderAt:
                // index 19 with LevelSize.y 8 gives (2, 3).
                r = i / LevelSize.y;
                c = i % LevelSize.y;
                var placeholder = m_Editor.PlaceholderPool.GetObject<GridPlaceholder>();
                placeholder.gameObject.name = "GridPlaceholder-" + new Vector2Int(r, c);
                placeholder.transform.SetParent(m_Editor.LevelParent);
                placeholder.Position = new Vector2Int(r, c);
                // Centres the grid on LevelParent with 1-unit spacing; with 10 rows, row 0 sits at
                // -4.5 and row 9 at 4.5.
                placeholder.transform.localPosition = new Vector3(
                    (r - (LevelSize.x - 1) / 2f) * 1f,
                    0f,
                    (c - (LevelSize.y - 1) / 2f) * 1f
                );
                // Works on a clone so edits do not change the original level's grid data.
                var gridData = grid.Clone();
                placeholder.ChangeGridData(gridData);
                if(gridData.GridType.IsOwnable) {
                    LevelAvailableCount += 1;
                }
                m_GridGroupCounters[grid.GridGroup]++;

                // Handlers are attached after the initial ChangeGridData, so that first assignment
                // is counted directly above instead of through the handler.
                placeholder.OnGridDataChanged += handleOnPlaceholderGridDataChanged;
                placeholder.OnGridDataParameterValueChangedCallback += handleOnPlacholderGridDataParameterValueChanged;

                m_LevelGridPlaceholders.Add(placeholder);
            }
        }

        private void handleOnPlaceholderGridDataChanged(GridData oldGrid, GridData newGrid) {
            if(oldGrid.GridType.IsOwnable) {
                LevelAvailableCount--;
            }
            if(newGrid.GridType.IsOwnable) {
                LevelAvailableCount++;
            }
            // Keeps the goal within 1 and the current number of ownable grids after every change.
            LevelSettings.Goal = Mathf.Clamp(m_LevelSettings.Goal, 1, LevelAvailableCount);

            int oldId = oldGrid.GridGroup;
            int newId = newGrid.GridGroup;
            if(oldId != newId) {
                // Moves one count from the old group to the new one only when the id actually
                // changed.
                m_GridGroupCounters[oldId]--;
                m_GridGroupCounters[newId]++;
            }
        }

        private void handleOnPlacholderGridDataParameterValueChanged(Dictionary<string, int> oldParams, Dictionary<string, int> newParams) {
            // Both dictionaries must contain the "GridGroup" key, or the lookup throws
            // KeyNotFoundException.
            int oldId = oldParams["GridGroup"];
            int newId = newParams["GridGroup"];
            if(oldId != newId) {
                m_GridGroupCounters[oldId]--;
                m_GridGroupCounters[newId]++;
            }
        }

        #endregion
    }
}
