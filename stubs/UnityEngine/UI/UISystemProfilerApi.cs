// Stand-in for Unity's UnityEngine.UISystemProfilerApi (engine not available here): there is no profiler,
// so a marker is not recorded anywhere.
namespace UnityEngine
{
    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }
}
