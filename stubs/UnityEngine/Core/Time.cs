// Stand-in for Unity's Time (engine not available here): the clocks the host loop advances each frame and
// fixed step; deltaTime equals the fixed step inside FixedUpdate.
namespace UnityEngine
{
    public static class Time
    {
        internal static bool inFixedStep;
        internal static float frameDeltaTime, frameTime;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Unity reads a real clock here, but this stub returns unscaledTime, which advances once
        /// per frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return frameTime - levelLoadTime; } }
        internal static float levelLoadTime;
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get; internal set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDeltaTime; } }
        public static float time { get { return inFixedStep ? fixedTime : frameTime; } }
        /// <summary>
        /// Unity smooths this value, but this stub returns the last frame's delta.
        /// </summary>
        public static float smoothDeltaTime { get { return frameDeltaTime; } }

        internal static void Reset()
        {
            inFixedStep = false;
            frameDeltaTime = frameTime = unscaledDeltaTime = unscaledTime = fixedTime = levelLoadTime = 0f;
            frameCount = renderedFrameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
