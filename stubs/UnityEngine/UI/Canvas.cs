// Stand-in for Unity's UnityEngine.Canvas and UnityEngine.CanvasGroup (engine not available here): nothing is
// drawn; they hold the values set on them.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        /// <summary>Whether this canvas sorts by its own sortingOrder instead of its parent's.</summary>
        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool blocksRaycasts { get; set; } = true;
    }
}
