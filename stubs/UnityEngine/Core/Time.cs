// Stand-in for the Unity engine: UnityEngine.Time on a simulated clock (a fixed frame step; timeScale scales game time).
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f, frameDelta, unscaledFrameDelta, gameTime, fixedClock;
        static bool inFixed;
        static double realtime;
        public static float timeScale { get => scale; set => scale = Mathf.Max(0f, value); }
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => unscaledFrameDelta;
        public static float time => inFixed ? fixedClock : gameTime;
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static double realtimeSinceStartupAsDouble => realtime;

        internal static void Reset() { scale = 1f; frameDelta = unscaledFrameDelta = gameTime = fixedClock = 0f; realtime = 0d; unscaledTime = 0f; frameCount = 0; fixedDeltaTime = 0.02f; inFixed = false; }
        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledFrameDelta = seconds; unscaledTime += seconds; realtime += seconds;
            // Nothing caps the step here. Unity clamps deltaTime to Time.maximumDeltaTime, which
            // is a third of a second by default.
            frameDelta = seconds * scale; gameTime += frameDelta;
        }
        internal static void BeginFixed() { inFixed = true; fixedClock += fixedDeltaTime; }
        internal static void EndFixed() { inFixed = false; }
    }
}
