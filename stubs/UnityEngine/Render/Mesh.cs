// Stand-in for Unity's UnityEngine.Mesh and UnityEngine.MeshFilter (engine not available here): a mesh holds its
// local bounds (as set by whoever made it); a filter holds its mesh.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
