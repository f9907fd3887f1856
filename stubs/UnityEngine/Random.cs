// Stand-in for the engine's Random: a seeded generator (System.Random inside, fixed default seed) so every run is repeatable.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object _lock = new object();
        internal const int DefaultSeed = 12345;
        private static int _seed = DefaultSeed;
        private static System.Random _rng = new System.Random(DefaultSeed);

        public static int seed
        {
            get { return _seed; }
            set { lock (_lock) { _seed = value; _rng = new System.Random(value); } }
        }

        // In [0, 1], both ends included.
        public static float value
        {
            get { lock (_lock) { return _rng.NextInt64(0, (1L << 24) + 1) / 16777216f; } }
        }

        // Max included.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // Max excluded; min when they are equal; in (max, min] when max is below min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            lock (_lock)
            {
                if (min < max) return _rng.Next(min, max);
                return min - _rng.Next(0, min - max);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
