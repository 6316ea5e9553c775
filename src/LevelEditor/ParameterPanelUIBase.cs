/*
 * Shared base for parameter panels: it holds the slider and button row prefabs, the created rows
 * and the data container being edited. A subclass's Init builds the rows for a grid type. Mount
 * then attaches a container by loading each row from its GridData and subscribing the subclass's
 * value-change and click handlers, and Unmount removes those handlers. Both tell the container
 * through OnParameterPanelMount and OnParameterPanelUnmount.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditor
{

    public abstract class ParameterPanelUIBase : MonoBehaviour
    {
        //UI reference
        [Header("Prefab")]
        [SerializeField] protected ParameterUIBase m_SliderParameterPrefab;
        [SerializeField] protected ParameterUIBase m_ButtonParameterPrefab;

        [Header("Reference")]
        [SerializeField] protected RectTransform m_ItemRoot;

        // Internal use
        protected IGridDataContainer m_GridDataContainer;
        public IGridDataContainer GridDataContainer { get { return m_GridDataContainer; } }

        protected List<ParameterUIBase> m_ParameterUIItems = new List<ParameterUIBase>();
        /// <summary>
        /// Callers get a read-only wrapper over the live list, so they see rows added later but
        /// cannot add or remove any.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<ParameterUIBase> ParameterUIItems { get { return m_ParameterUIItems.AsReadOnly(); } }

        public abstract void Init(GridType type);

        public void Mount(IGridDataContainer container)
        {
            m_GridDataContainer = container;

            foreach (var ui in ParameterUIItems)
            {
                // Load data from grid
                ui.Load(container.GridData);

                // Register
                ui.OnParameterValueChangedCallback += handleOnParameterUIValueChanged;
                ui.OnPointerClickCallback += handleOnPointerClickParameterUI;
            }

            // Event to data container
            m_GridDataContainer.OnParameterPanelMount();
        }

        /// <summary>
        /// m_GridDataContainer is not cleared, so GridDataContainer still returns the last
        /// container after Unmount.
        /// </summary>
        public void Unmount()
        {
            foreach (var ui in ParameterUIItems)
            {
                ui.OnParameterValueChangedCallback -= handleOnParameterUIValueChanged;
                ui.OnPointerClickCallback -= handleOnPointerClickParameterUI;
            }

            // Event to data container
            m_GridDataContainer.OnParameterPanelUnmount();
        }

        protected abstract void handleOnParameterUIValueChanged(GridType.GridParameterData param, int value);

        protected abstract void handleOnPointerClickParameterUI(GridInputAction action);
    }

}
