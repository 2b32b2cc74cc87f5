// Stand-in for UnityEngine.AnimationCurve, Keyframe and Gradient, evaluated for real: a curve
// interpolates its keys as the engine does (cubic Hermite over each key's tangents, a step where
// a tangent is infinite, clamped outside the keys); a gradient blends its colour and alpha keys.
// In an asset a curve is {"m_Curve": [{"time", "value", "inTangent", "outTangent"}, ...]} and a
// gradient {"colorKeys": [{"color", "time"}], "alphaKeys": [{"alpha", "time"}]}.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])(m_Curve ?? new Keyframe[0]).Clone(); }
            set { m_Curve = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        }

        public float Evaluate(float time)
        {
            var k = m_Curve;
            if (k == null || k.Length == 0)
                return 0f;
            // Times outside the keys always clamp to the first or last key's value in this stub,
            // whereas Unity's AnimationCurve also has preWrapMode and postWrapMode, which can loop
            // or ping-pong the curve there.
            if (time <= k[0].time)
                return k[0].value;
            if (time >= k[k.Length - 1].time)
                return k[k.Length - 1].value;
            int i = 0;
            while (time > k[i + 1].time)
                i++;
            var a = k[i];
            var b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f)
                return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
                return a.value;
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    [Serializable]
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

    [Serializable]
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

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// This stub always blends linearly between neighbouring keys, whereas Unity's Gradient
        /// also has a mode that can hold each key's colour fixed up to the next key.
        /// </summary>
        public Color Evaluate(float time)
        {
            var c = Blend(colorKeys.Select(k => (k.time, k.color)).ToArray(), time, Color.white);
            var a = Blend(alphaKeys.Select(k => (k.time, new Color(0f, 0f, 0f, k.alpha))).ToArray(), time, Color.white);
            return new Color(c.r, c.g, c.b, a.a);
        }

        static Color Blend((float time, Color value)[] keys, float time, Color none)
        {
            if (keys.Length == 0)
                return none;
            keys = keys.OrderBy(k => k.time).ToArray();
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Color.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }
}
