// Stand-in for Unity's UnityEngine.TextMesh (engine not available here): nothing is drawn; it holds its text.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
