// Stand-in for UnityEngine.Time: game time advanced by the stand-in's player loop (EngineLoop), one fixed
// step per frame, scaled by timeScale. realtimeSinceStartup follows the frames, unscaled.
namespace UnityEngine
{
    public static class Time
    {
        private static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This is the raw deltaTime with no smoothing, unlike Unity, which smooths it over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = EngineLoop.FrameStep;
        public static float fixedUnscaledDeltaTime { get { return EngineLoop.FrameStep; } }
        /// <summary>
        /// Advance does not clamp its step to this value, unlike Unity, which caps deltaTime at
        /// maximumDeltaTime.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get; private set; }

        internal static float levelLoadTime;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * scale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = levelLoadTime = 0f;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = EngineLoop.FrameStep;
        }
    }
}
