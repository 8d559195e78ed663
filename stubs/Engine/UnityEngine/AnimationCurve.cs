// Stands in for the engine's UnityEngine.AnimationCurve and Keyframe (a curve of keys evaluated over time).
using System;

namespace UnityEngine
{
    /// <summary>One key of a curve: a value at a time (with flat tangents, as the engine gives this constructor).</summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float _time, float _value)
        {
            time = _time;
            value = _value;
        }
    }

    /// <summary>Keys in ascending time, joined by cubic Hermite segments with flat tangents; held at the end values outside them.</summary>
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
                float s = (_time - k0.time) / (k1.time - k0.time);
                return k0.value + (k1.value - k0.value) * s * s * (3f - 2f * s);
            }
            return keys[keys.Length - 1].value;
        }
    }
}
