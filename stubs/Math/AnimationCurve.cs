// Stand-in for the engine's AnimationCurve and Keyframe (UnityEngine), written for this project:
// only what src/ calls.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        // Both tangents are 0, so the curve is flat at this key.
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }
    }

    public class AnimationCurve
    {
        private Keyframe[] sorted = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Returns a copy; setting stores a copy sorted by time.
        public Keyframe[] keys
        {
            get => (Keyframe[])sorted.Clone();
            set
            {
                sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // Cubic Hermite between the two keys around time; the end values hold outside the keys.
        // An infinite tangent makes the segment a step that keeps the left key's value.
        public float Evaluate(float time)
        {
            if (sorted.Length == 0)
            {
                return 0f;
            }
            if (time <= sorted[0].time)
            {
                return sorted[0].value;
            }
            int last = sorted.Length - 1;
            if (time >= sorted[last].time)
            {
                return sorted[last].value;
            }
            int i = 1;
            while (sorted[i].time < time)
            {
                i++;
            }
            Keyframe k0 = sorted[i - 1];
            Keyframe k1 = sorted[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value
                + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value
                + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
