// Stand-in for Unity's UnityEngine.Collider and UnityEngine.BoxCollider (engine not available here): there is no
// physics; a box collider holds its size.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }
}
