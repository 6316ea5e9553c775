// Stand-in for Unity's UnityEngine.SystemLanguage, RuntimePlatform and ThreadPriority enums (engine not
// available here), with Unity's values.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        Japanese = 22,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        Android = 11,
        LinuxPlayer = 13,
    }

    public enum ThreadPriority
    {
        Normal = 2,
        High = 4,
    }
}
