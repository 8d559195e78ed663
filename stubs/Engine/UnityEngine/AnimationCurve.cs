// Stands in for the engine's UnityEngine.AnimationCurve and Keyframe (a curve of keys evaluated over time).
using System;

namespace UnityEngine
{
    /// <summary>One key of a curve: a value at a time, with the slopes into and out of it.</summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float _time, float _value)
        {
            time = _time;
            value = _value;
            inTangent = 0f;
            outTangent = 0f;
        }
    }

    /// <summary>Keys in ascending time, joined by cubic Hermite segments; held at the end values outside them.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] _keys)
        {
            keys = _keys ?? new Keyframe[0];
        }

        public float Evaluate(float _time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (_time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe k0 = keys[i - 1];
                Keyframe k1 = keys[i];
                if (_time > k1.time)
                {
                    continue;
                }
                float dt = k1.time - k0.time;
                if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                {
                    // An infinite tangent makes a step: the value holds until the next key.
                    return _time < k1.time ? k0.value : k1.value;
                }
                float s = (_time - k0.time) / dt;
                float s2 = s * s;
                float s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                    + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
