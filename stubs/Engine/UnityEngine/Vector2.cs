// Stands in for the engine's UnityEngine.Vector2 (2D vector value type).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Two-component float vector with the engine's public fields.</summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        /// <summary>Linear interpolation with t clamped to 0..1.</summary>
        public static Vector2 Lerp(Vector2 _a, Vector2 _b, float _t)
        {
            _t = Mathf.Clamp01(_t);
            return new Vector2(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t);
        }

        public static float Distance(Vector2 _a, Vector2 _b)
        {
            return (_a - _b).magnitude;
        }

        public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
        public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }

        public static implicit operator Vector2(Vector3 _v) { return new Vector2(_v.x, _v.y); }

        /// <summary>
        /// No == operator is defined here, unlike the engine's approximate one, so values compare
        /// only through Equals, which is exact.
        /// </summary>
        public bool Equals(Vector2 _other) { return x.Equals(_other.x) && y.Equals(_other.y); }
        public override bool Equals(object _other) { return _other is Vector2 v && Equals(v); }
        public override int GetHashCode() { return HashCode.Combine(x, y); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
        }
    }
}
