// Stand-in for Unity 4's Time: game time advanced by Engine.Step, never by the wall clock. Written for this project.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeExact;
        internal static bool inFixedStep;
        static double realTime;
        static float frameDelta;

        public static float time { get { return (float)timeExact; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return (float)realTime; } }
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            frameCount++;
            // Nothing caps this step, unlike Unity, where deltaTime never exceeds
            // Time.maximumDeltaTime.
            frameDelta = seconds * timeScale;
            timeExact += frameDelta;
            realTime += seconds;
        }

        internal static void Clear()
        {
            timeExact = realTime = 0;
            frameDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }
    }
}
