// Stand-in for Unity's UnityEngine.Time (engine not available here): simulated clock advanced by EngineLoop by a fixed
// 1/60 s per frame (scaled by timeScale for the game clock).
namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 60.0;

        internal static double s_Time;
        internal static double s_UnscaledTime;
        static int s_FrameCount;
        static float s_TimeScale = 1f;

        public static float time => (float)s_Time;
        public static float deltaTime => (float)(FrameSeconds * s_TimeScale);
        public static float unscaledTime => (float)s_UnscaledTime;
        public static float unscaledDeltaTime => (float)FrameSeconds;
        public static float realtimeSinceStartup => (float)s_UnscaledTime;
        public static int frameCount => s_FrameCount;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void BeginFrame() => s_FrameCount++;

        internal static void Advance()
        {
            s_Time += FrameSeconds * s_TimeScale;
            s_UnscaledTime += FrameSeconds;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_UnscaledTime = 0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
