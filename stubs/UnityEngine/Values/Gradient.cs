// Stand-in for Unity's Gradient (UnityEngine engine stand-in): colour and alpha keys, evaluated as Unity does.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Nothing can set the keys or mode, so Evaluate always returns opaque white. Unity's
        /// Gradient exposes these members.
        /// </summary>
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        private GradientMode _mode = GradientMode.Blend;

        public Color Evaluate(float time)
        {
            Color c = Sample(_colorKeys, time, k => k.time, k => k.color, (a, b, t) => Color.Lerp(a, b, t));
            c.a = Sample(_alphaKeys, time, k => k.time, k => k.alpha, (a, b, t) => a + (b - a) * t);
            return c;
        }

        private T Sample<TKey, T>(TKey[] keys, float time, Func<TKey, float> timeOf, Func<TKey, T> valueOf, Func<T, T, float, T> lerp)
        {
            if (keys.Length == 0) return valueOf(default);
            if (time <= timeOf(keys[0])) return valueOf(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                float t1 = timeOf(keys[i]);
                if (time > t1) continue;
                if (_mode == GradientMode.Fixed) return valueOf(keys[i]);
                float t0 = timeOf(keys[i - 1]);
                return lerp(valueOf(keys[i - 1]), valueOf(keys[i]), t1 > t0 ? (time - t0) / (t1 - t0) : 1f);
            }
            return valueOf(keys[keys.Length - 1]);
        }
    }
}
