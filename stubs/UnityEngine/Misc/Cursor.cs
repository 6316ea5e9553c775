// Stand-in for Unity's UnityEngine.Cursor (engine not available here): holds the visibility set.
namespace UnityEngine
{
    public static class Cursor
    {
        static Cursor() { EngineHost.AddResetHook(() => visible = true); }

        public static bool visible { get; set; } = true;
    }
}
