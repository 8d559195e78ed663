// Stands in for the engine's UnityEngine.Mathf (float maths helpers).
using System;

namespace UnityEngine
{
    /// <summary>Float maths with the engine's semantics.</summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float _f) { return (float)Math.Sin(_f); }

        public static float Atan(float _f) { return (float)Math.Atan(_f); }

        public static float Clamp(float _value, float _min, float _max)
        {
            return _value < _min ? _min : (_value > _max ? _max : _value);
        }

        public static float Clamp01(float _value)
        {
            return Clamp(_value, 0f, 1f);
        }

        /// <summary>Linear interpolation with t clamped to 0..1.</summary>
        public static float Lerp(float _a, float _b, float _t)
        {
            return _a + (_b - _a) * Clamp01(_t);
        }

        /// <summary>Rounds to the nearest integer; halves go to the even one.</summary>
        public static int RoundToInt(float _f) { return (int)Math.Round(_f); }

        public static int CeilToInt(float _f) { return (int)Math.Ceiling(_f); }

        /// <summary>True when the two differ by less than a tiny relative tolerance.</summary>
        public static bool Approximately(float _a, float _b)
        {
            return Math.Abs(_b - _a) < Math.Max(1e-6f * Math.Max(Math.Abs(_a), Math.Abs(_b)), float.Epsilon * 8f);
        }
    }
}
