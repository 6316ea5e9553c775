// Stand-in for Unity's UnityEngine.Projector (engine not available here): nothing is projected; it holds the
// values set on it. material is the material used as is (Unity makes no per-projector copy).
namespace UnityEngine
{
    public sealed class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public float aspectRatio { get; set; } = 1f;
    }
}
