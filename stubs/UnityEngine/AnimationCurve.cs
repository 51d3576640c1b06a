// Plain stand-ins for Unity's AnimationCurve and Keyframe: a curve through its keys, each span a cubic Hermite
// between the two keys' values and tangents; before the first key and after the last it holds their values.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public int tangentMode;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            tangentMode = 0;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time)
                    continue;
                float span = b.time - a.time;
                if (span <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
                    return a.value;
                float t = (time - a.time) / span, t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * span
                    + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * span;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
