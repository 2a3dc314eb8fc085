// Stand-in for UnityEngine.Time (Unity engine): game time advancing by a fixed step per frame, and the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        /// <summary>The fixed step of game time per frame (Unity's captureDeltaTime); 1/60 s by default.</summary>
        public static float captureDeltaTime { get; set; } = 1f / 60f;

        public static int frameCount { get; private set; }

        public static float time { get; private set; }

        public static float deltaTime => captureDeltaTime;

        public static float smoothDeltaTime => captureDeltaTime;

        public static float timeSinceLevelLoad => time;

        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            frameCount++;
            if (frameCount > 1)
            {
                time += captureDeltaTime;
            }
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
        }
    }
}
