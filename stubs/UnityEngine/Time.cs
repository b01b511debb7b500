// Stand-in for the Unity engine (Time): not Unity's code; simulated time, each frame advances by EngineLoop.FrameStep times timeScale.
namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; } = EngineLoop.FrameStep;
        public static float unscaledDeltaTime => EngineLoop.FrameStep;
        public static float smoothDeltaTime => deltaTime;
        public static float time => (float)s_time;
        public static float unscaledTime => (float)s_unscaledTime;
        /// <summary>
        /// Real time here is the simulated unscaled time, unlike Unity, where it follows the wall
        /// clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => (float)(s_time - s_levelLoadTime);
        public static int frameCount { get; private set; }

        private static double s_time, s_unscaledTime, s_levelLoadTime;

        internal static void BeginFrame() => deltaTime = EngineLoop.FrameStep * timeScale;

        internal static void EndFrame()
        {
            s_time += deltaTime;
            s_unscaledTime += EngineLoop.FrameStep;
            frameCount++;
        }

        internal static void LevelLoaded() => s_levelLoadTime = s_time;

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = EngineLoop.FrameStep;
            s_time = s_unscaledTime = s_levelLoadTime = 0.0;
            frameCount = 0;
        }
    }
}
