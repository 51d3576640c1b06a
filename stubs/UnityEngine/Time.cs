// Plain stand-in for Unity's Time: the frame runner's clock. Scaled time moves by the frame's length times timeScale.
namespace UnityEngine
{
    /// <summary>
    /// Each frame adds its unscaled length times timeScale to time; within a fixed step only
    /// deltaTime switches, so time keeps the frame's value here, unlike Unity, which gives
    /// fixedTime there.
    /// </summary>
    public static class Time
    {
        private static float _deltaTime, _fixedTime;
        private static bool _inFixedStep;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }
        public static float fixedTime { get { return _fixedTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        internal static float levelLoadTime;

        internal static void BeginFrame(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            unscaledTime += unscaled;
            _deltaTime = unscaled * timeScale;
            time += _deltaTime;
        }

        internal static void BeginFixedStep()
        {
            _fixedTime += fixedDeltaTime;
            _inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            _inFixedStep = false;
        }

        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = _deltaTime = _fixedTime = 0f;
            levelLoadTime = 0f;
            timeScale = 1f;
            _inFixedStep = false;
        }
    }
}
