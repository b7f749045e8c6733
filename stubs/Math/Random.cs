// Stand-in for the engine's Random (UnityEngine), written for this project: only what src/ calls.
// A xorshift128 generator: after InitState(seed) the sequence is always the same.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            s0 = Mix(ref s);
            s1 = Mix(ref s);
            s2 = Mix(ref s);
            s3 = Mix(ref s);
            if ((s0 | s1 | s2 | s3) == 0)
            {
                s3 = 1;
            }
        }

        // Spreads the seed's bits over a state word (splitmix-style finalizer).
        private static uint Mix(ref uint s)
        {
            s += 0x9E3779B9u;
            uint z = s;
            z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
            z = (z ^ (z >> 13)) * 0xC2B2AE35u;
            return z ^ (z >> 16);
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

        // Uniform in 0..1, both ends included.
        public static float value => (NextUInt() & 0x7FFFFF) / (float)0x7FFFFF;

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // max is excluded; when max equals min, min is returned.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive == minInclusive)
            {
                return minInclusive;
            }
            if (maxExclusive > minInclusive)
            {
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            }
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }
    }
}
