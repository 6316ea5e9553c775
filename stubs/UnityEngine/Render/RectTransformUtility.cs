// Stand-in for Unity's UnityEngine.RectTransformUtility (engine not available here): screen projection of world
// points; with no camera (overlay canvases) a world point is already in screen pixels.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }
}
