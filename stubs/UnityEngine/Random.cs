// Stand-in for Unity's Random: a seeded, repeatable xorshift128 generator.
namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;
        private static int s_Seed;

        static Random()
        {
            // Seeding with 0 here makes every process draw the same sequence; Unity seeds its
            // generator randomly at startup.
            seed = 0;
        }

        public static int seed
        {
            get => s_Seed;
            set
            {
                s_Seed = value;
                s0 = (uint)value;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        private static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        public static float Range(float min, float max)
        {
            float t = value;
            return Mathf.Clamp(t * max + (1f - t) * min, Mathf.Min(min, max), Mathf.Max(min, max));
        }

        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            uint span = (uint)((long)max - min);
            return (int)(min + (long)(NextUInt() % span));
        }
    }
}
