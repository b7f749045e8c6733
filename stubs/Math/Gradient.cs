// Stand-in for the engine's Gradient and its keys (UnityEngine), written for this project: only what
// src/ calls.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Colour and alpha are blended linearly between their keys; before the first key and after the
    // last the end key holds. A new gradient is opaque white.
    public class Gradient
    {
        private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set
            {
                colors = (GradientColorKey[])value.Clone();
                System.Array.Sort(colors, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set
            {
                alphas = (GradientAlphaKey[])value.Clone();
                System.Array.Sort(alphas, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colors.Length > 0)
            {
                int i = Segment(colors.Length, k => colors[k].time, time, out float t);
                c = Color.Lerp(colors[i].color, colors[i + 1 < colors.Length ? i + 1 : i].color, t);
            }
            c.a = 1f;
            if (alphas.Length > 0)
            {
                int i = Segment(alphas.Length, k => alphas[k].time, time, out float t);
                c.a = Mathf.Lerp(alphas[i].alpha, alphas[i + 1 < alphas.Length ? i + 1 : i].alpha, t);
            }
            return c;
        }

        // Index of the key at or before time, and how far time is towards the next key (0..1).
        private static int Segment(int count, System.Func<int, float> keyTime, float time, out float t)
        {
            t = 0f;
            if (time <= keyTime(0))
            {
                return 0;
            }
            for (int i = 0; i + 1 < count; i++)
            {
                float t0 = keyTime(i);
                float t1 = keyTime(i + 1);
                if (time <= t1)
                {
                    t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return i;
                }
            }
            return count - 1;
        }
    }
}
