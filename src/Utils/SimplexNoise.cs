using System;

namespace Fenvivel.Utils
{
    /// <summary>
    /// Simplex noise in one and two dimensions, returning values in about -1 to 1. The gradients
    /// come from a permutation table shuffled from Seed, so the same seed always gives the same
    /// terrain.
    /// </summary>
    public static class SimplexNoise
    {
        // Skew and unskew factors between the square grid and the triangle grid in 2D.
        private static readonly float F2 = 0.5f * ((float)Math.Sqrt(3) - 1);
        private static readonly float G2 = (3 - (float)Math.Sqrt(3)) / 6;

        private static int seed;

        /// <summary>
        /// 512 entries: a shuffle of 0..255 written twice, so that perm[i + perm[j]] needs no
        /// wrapping. The whole array is replaced when the seed changes, so a generation running
        /// on another thread reads either the old table or the new one.
        /// </summary>
        private static int[] perm = BuildPermutation(0);

        public static int Seed
        {
            get { return seed; }
            set
            {
                seed = value;
                perm = BuildPermutation(value);
            }
        }

        public static float Generate(float x)
        {
            var p = perm;
            int i0 = (int)Math.Floor(x);
            int i1 = i0 + 1;
            float x0 = x - i0;
            float x1 = x0 - 1;

            float t0 = 1 - x0 * x0;
            t0 *= t0;
            float n0 = t0 * t0 * Gradient(p[i0 & 255], x0);

            float t1 = 1 - x1 * x1;
            t1 *= t1;
            float n1 = t1 * t1 * Gradient(p[i1 & 255], x1);

            // The largest possible sum is 8 * (3/4)^4 = 2.53, so this scales it into -1..1.
            return 0.395f * (n0 + n1);
        }

        public static float Generate(float x, float y)
        {
            var p = perm;

            // Find the triangle that holds the point: skew to the square grid, floor, unskew.
            float s = (x + y) * F2;
            int i = (int)Math.Floor(x + s);
            int j = (int)Math.Floor(y + s);
            float t = (i + j) * G2;
            float x0 = x - (i - t);
            float y0 = y - (j - t);

            // Lower triangle (x0 > y0) goes through corner (1,0), the upper one through (0,1).
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = x0 > y0 ? 0 : 1;

            float x1 = x0 - i1 + G2;
            float y1 = y0 - j1 + G2;
            float x2 = x0 - 1 + 2 * G2;
            float y2 = y0 - 1 + 2 * G2;

            int ii = i & 255;
            int jj = j & 255;

            float n0 = Corner(p[ii + p[jj]], x0, y0);
            float n1 = Corner(p[ii + i1 + p[jj + j1]], x1, y1);
            float n2 = Corner(p[ii + 1 + p[jj + 1]], x2, y2);

            return 40 * (n0 + n1 + n2);
        }

        private static int[] BuildPermutation(int seed)
        {
            var random = new Random(seed);
            var values = new int[256];
            for (int i = 0; i < 256; i++)
                values[i] = i;

            // Fisher-Yates shuffle.
            for (int i = 255; i > 0; i--)
            {
                int k = random.Next(i + 1);
                int swap = values[i];
                values[i] = values[k];
                values[k] = swap;
            }

            var result = new int[512];
            for (int i = 0; i < 512; i++)
                result[i] = values[i & 255];
            return result;
        }

        /// <summary>
        /// Contribution of one triangle corner, which fades to 0 at distance sqrt(0.5).
        /// </summary>
        private static float Corner(int hash, float x, float y)
        {
            float t = 0.5f - x * x - y * y;
            if (t < 0)
                return 0;
            t *= t;
            return t * t * Gradient(hash, x, y);
        }

        /// <summary>
        /// One of 16 gradients: 1 to 8, either sign.
        /// </summary>
        private static float Gradient(int hash, float x)
        {
            int h = hash & 15;
            float grad = 1 + (h & 7);
            if ((h & 8) != 0)
                grad = -grad;
            return grad * x;
        }

        /// <summary>
        /// One of 8 gradients, (±1, ±2) and (±2, ±1).
        /// </summary>
        private static float Gradient(int hash, float x, float y)
        {
            int h = hash & 7;
            float u = h < 4 ? x : y;
            float v = h < 4 ? y : x;
            return ((h & 1) != 0 ? -u : u) + ((h & 2) != 0 ? -2 * v : 2 * v);
        }
    }
}
