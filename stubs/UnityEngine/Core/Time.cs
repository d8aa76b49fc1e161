// Stand-in for UnityEngine.Time (Unity engine): simulated clock advanced by Host.Frame.
namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, fixedTimeField;
        static bool inFixed;
        static int fixedSteps;

        public static float deltaTime => inFixed ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float time => inFixed ? fixedTimeField : timeField;
        static float timeField;
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // Not capped at maximumDeltaTime here, while Unity caps deltaTime, and with it the
            // advance of time, at that value.
            scaledDelta = dt * timeScale;
            fixedSteps = 0;
            smoothDeltaTime = frameCount == 1 ? scaledDelta : smoothDeltaTime + (scaledDelta - smoothDeltaTime) * 0.2f;
            timeField += scaledDelta;
            unscaledTime += dt;
            // Grows only by the simulated dt here, while Unity reads the real clock, so its value
            // also moves within and between frames.
            realtimeSinceStartup += dt;
        }
        // FixedUpdate steps catch the fixed clock up with the frame's clock (at most maximumDeltaTime's worth a frame).
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixedTimeField + fixedDeltaTime > timeField + 1e-5f) { inFixed = false; return false; }
            if (++fixedSteps > System.Math.Max(1, (int)(maximumDeltaTime / fixedDeltaTime)))
            { fixedTimeField = timeField; inFixed = false; return false; }  // Unity drops steps beyond maximumDeltaTime
            fixedTimeField += fixedDeltaTime;
            inFixed = true;
            return true;
        }
        internal static void EndFixedSteps() => inFixed = false;
        internal static void Reset()
        {
            scaledDelta = fixedTimeField = timeField = 0f;
            unscaledDeltaTime = smoothDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            inFixed = false;
        }
    }
}
