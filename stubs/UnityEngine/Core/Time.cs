// Stand-in for Unity's UnityEngine.Time (engine not available here): the frame clock kept by the frame loop
// (EngineHost); all times are simulated, one frame advancing by EngineHost.FrameDeltaTime seconds.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;

        internal static bool s_InFixedStep;
        internal static float s_DeltaTime, s_UnscaledDeltaTime;
        internal static double s_Time, s_UnscaledTime, s_FixedTime, s_UnscaledFixedTime;
        internal static int s_FrameCount;

        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_UnscaledDeltaTime; } }
        public static float smoothDeltaTime { get { return deltaTime; } }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        public static float fixedUnscaledDeltaTime { get { return s_FixedDeltaTime; } }

        public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
        public static float fixedTime { get { return (float)s_FixedTime; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        public static float fixedUnscaledTime { get { return (float)s_UnscaledFixedTime; } }
        public static float timeSinceLevelLoad { get { return (float)(s_Time - SceneManagement.SceneManager.s_LoadTime); } }
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static bool inFixedTimeStep { get { return s_InFixedStep; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Reset()
        {
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_InFixedStep = false;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_Time = s_UnscaledTime = s_FixedTime = s_UnscaledFixedTime = 0;
            s_FrameCount = 0;
            maximumDeltaTime = 0.3333333f;
        }
    }
}
