// Plain stand-in for Unity's Gradient: colour keys and alpha keys, blended linearly between neighbouring keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// These are public fields in the stub, so writing into an element of these arrays changes
        /// the gradient at once; Unity's colorKeys and alphaKeys are properties that hand out
        /// copies, so changes only take effect when the keys are set back.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey { color = Color.white }, new GradientColorKey { color = Color.white, time = 1f } };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey { alpha = 1f }, new GradientAlphaKey { alpha = 1f, time = 1f } };

        public Color Evaluate(float time)
        {
            Color c = Blend(colorKeys, k => k.time, k => k.color, time);
            c.a = Blend(alphaKeys, k => k.time, k => new Color(0f, 0f, 0f, k.alpha), time).a;
            return c;
        }

        private static Color Blend<T>(T[] keys, Func<T, float> timeOf, Func<T, Color> colorOf, float time)
        {
            if (keys.Length == 0)
                return Color.white;
            for (int i = 0; i < keys.Length; i++)
                if (time <= timeOf(keys[i]))
                {
                    if (i == 0)
                        return colorOf(keys[0]);
                    float from = timeOf(keys[i - 1]), span = timeOf(keys[i]) - from;
                    return Color.Lerp(colorOf(keys[i - 1]), colorOf(keys[i]), span > 0f ? (time - from) / span : 1f);
                }
            return colorOf(keys[keys.Length - 1]);
        }
    }
}
