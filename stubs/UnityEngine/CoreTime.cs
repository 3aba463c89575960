// Stand-in for UnityEngine.Time (a fixed frame step of 1/60 s; scaled by timeScale) and UnityEngine.Random.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Time here advances only when Host runs a frame, by a fixed 1/60 s each frame, instead of
    /// Unity's measured real frame time.
    /// </summary>
    public static class Time
    {
        internal const float Step = 1f / 60f;

        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_FixedTime;
        internal static int s_FrameCount;
        internal static float s_TimeScale = 1f;
        internal static bool s_InFixedUpdate;

        internal static void Reset()
        {
            s_Time = 0;
            s_UnscaledTime = 0;
            s_FixedTime = 0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_InFixedUpdate = false;
        }

        // Called once at the end of each frame.
        internal static void Advance()
        {
            s_Time += Step * s_TimeScale;
            s_UnscaledTime += Step;
            s_FrameCount++;
        }

        public static float time => (float)s_Time;

        public static float unscaledTime => (float)s_UnscaledTime;

        public static float deltaTime => s_InFixedUpdate ? fixedDeltaTime : Step * s_TimeScale;

        public static float unscaledDeltaTime => Step;

        /// <summary>
        /// This is read-only and fixed at 1/60 s here. Unity's fixedDeltaTime defaults to 0.02 s
        /// and can be set.
        /// </summary>
        public static float fixedDeltaTime => Step;

        public static float fixedUnscaledDeltaTime => Step;

        public static int frameCount => s_FrameCount;

        public static float timeScale
        {
            get => s_TimeScale;
            set
            {
                // Only negative values are refused here, while Unity also refuses values above
                // 100, as the message says.
                if (value < 0f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = value;
            }
        }
    }

    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        public static void InitState(int seed) => s_Random = new System.Random(seed);

        public static float value => (float)s_Random.NextDouble();

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)(s_Random.NextDouble() * (maxInclusive - minInclusive));

        // Upper end exclusive; min when the range is empty.
        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
    }
}
