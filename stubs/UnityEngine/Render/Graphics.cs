// Stand-in for Unity's UnityEngine.Graphics, UnityEngine.Gizmos and UnityEngine.RenderSettings (engine not
// available here): nothing is drawn. Blit copies the source's pixels into the destination (the material's
// effect is not applied); Gizmos and RenderSettings hold the values set on them
// (back to the start values on EngineHost.Reset).
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            RenderTexture target = dest != null ? dest : RenderTexture.active;
            RenderTexture src = source as RenderTexture;
            if (target != null && src != null && !ReferenceEquals(src, target)) target.CopyFrom(src);
        }
    }

    public static class Gizmos
    {
        static Gizmos() { EngineHost.AddResetHook(() => color = Color.white); }

        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class RenderSettings
    {
        static RenderSettings() { EngineHost.AddResetHook(() => ambientIntensity = 1f); }

        public static float ambientIntensity { get; set; } = 1f;
    }
}
