using System.Collections.Generic;

namespace LevelEditor
{
    /// <summary>
    /// Something whose grid data the parameter panel edits: a placeholder on the canvas or a
    /// palette entry.
    /// </summary>
    public interface IGridDataContainer
    {
        string ContainerName { get; }
        GridData GridData { get; }
        void OnParameterValueChanged(Dictionary<string, int> oldParams, Dictionary<string, int> newParams);
        void OnParameterPanelMount();
        void OnParameterPanelUnmount();
    }
}
