// Stand-in for Unity's UnityEngine.Graphics, UnityEngine.Gizmos and UnityEngine.RenderSettings (engine not
// available here): nothing is drawn. Blit copies the source's pixels into the destination (the material's
// effect is not applied); Gizmos and RenderSettings hold the values set on them.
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
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;

        internal static void ResetStandIn() { ambientIntensity = 1f; }
    }
}
