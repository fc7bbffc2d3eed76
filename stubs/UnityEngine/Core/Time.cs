// Stand-in for Unity's Time (UnityEngine engine stand-in): a fixed step of 1/Application.targetFrameRate (30 when unset) per frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;

        public static float time => (float)_time;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            unscaledDeltaTime = 1f / rate;
            deltaTime = unscaledDeltaTime * timeScale;
            _time += 1.0 / rate * timeScale;
            frameCount++;
        }

        internal static void Reset()
        {
            _time = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
