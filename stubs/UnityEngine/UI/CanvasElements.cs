// Stand-in for Unity's UnityEngine.UI.CanvasUpdate, ICanvasElement, LayoutRebuilder and GraphicRaycaster
// (engine not available here): there is no layout or drawing pass, so rebuilding has nothing to compute.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Stages of a canvas rebuild.</summary>
    public enum CanvasUpdate
    {
        Layout = 1,
    }

    /// <summary>An element rebuilt by the canvas update passes.</summary>
    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);

        void LayoutComplete();

        void GraphicUpdateComplete();
    }

    public class LayoutRebuilder
    {
        /// <summary>Layout groups are not part of the stand-in, so sizes and positions stay as they were set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>The raycaster of a canvas; scripts turn it on and off to let the canvas take pointer input.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
