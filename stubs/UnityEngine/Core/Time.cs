// Stand-in for Unity's UnityEngine.Time (engine not available here): the frame clock kept by the frame loop
// (EngineHost); all times are simulated, one frame advancing by EngineHost.FrameDeltaTime seconds.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;

        internal static bool s_InFixedStep;
        internal static float s_DeltaTime;
        internal static double s_Time, s_UnscaledTime, s_FixedTime;
        internal static int s_FrameCount;

        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        /// <summary>
        /// In Unity this reads the real clock and can change within a frame. Here it equals
        /// unscaledTime, the simulated frame clock, which holds still until the frame loop advances
        /// it.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
        public static int frameCount { get { return s_FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_InFixedStep = false;
            s_DeltaTime = 0f;
            s_Time = s_UnscaledTime = s_FixedTime = 0;
            s_FrameCount = 0;
        }
    }
}
