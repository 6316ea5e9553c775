// Stand-in for Unity's UnityEngine.Light (engine not available here): nothing is lit; the light holds the values
// set on it, starting from Unity's defaults for a new light.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float spotAngle { get; set; } = 30f;
    }
}
