// Stand-in for the engine's Time: every frame advances by one fixed step, so every run is repeatable.
namespace UnityEngine
{
    public static class Time
    {
        public const float Step = 1f / 30f;
        static float levelStart;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = Step;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Grows only by Step each frame here; Unity's value follows wall-clock time, whatever the
        /// frame rate.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelStart; } }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Step;
            deltaTime = Step * timeScale;
            time += deltaTime;
            unscaledTime += Step;
        }

        internal static void LevelLoaded() { levelStart = time; }

        internal static void Reset()
        {
            timeScale = 1f; deltaTime = 0f; unscaledDeltaTime = 0f; fixedDeltaTime = Step;
            time = 0f; unscaledTime = 0f; frameCount = 0; levelStart = 0f;
        }
    }
}
