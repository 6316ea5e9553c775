// Stand-in for Unity's UnityEngine.Random (engine not available here): one global xorshift128 generator.
// InitState(seed) makes the sequence repeat; Range(int,int) excludes max, Range(float,float) includes both ends.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, value is private here, so it is reached only through Range and
    /// insideUnitCircle.
    /// </summary>
    public static class Random
    {
        private static uint s_X, s_Y, s_Z, s_W;

        static Random() { InitState((int)DateTime.UtcNow.Ticks); }

        public static void InitState(int seed)
        {
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        private static uint NextUInt()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y;
            s_Y = s_Z;
            s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        // Uniform in [0, 1], both ends included.
        private static float value { get { return (NextUInt() & 0x7FFFFFu) / 8388607f; } }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % span));
            }
            // Reversed bounds: a value in (maxExclusive, minInclusive].
            uint rspan = (uint)((long)minInclusive - maxExclusive);
            return (int)(minInclusive - (long)(NextUInt() % rspan));
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }
    }
}
