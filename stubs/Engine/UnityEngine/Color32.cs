// Stands in for the engine's UnityEngine.Color32 (byte RGBA colour value type).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>RGBA colour with byte channels in 0..255.</summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Color32 : IEquatable<Color32>
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte _r, byte _g, byte _b, byte _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        /// <summary>Channel-wise interpolation with t clamped to 0..1; fractions are dropped.</summary>
        public static Color32 Lerp(Color32 _a, Color32 _b, float _t)
        {
            _t = Mathf.Clamp01(_t);
            return new Color32(
                (byte)(_a.r + (_b.r - _a.r) * _t),
                (byte)(_a.g + (_b.g - _a.g) * _t),
                (byte)(_a.b + (_b.b - _a.b) * _t),
                (byte)(_a.a + (_b.a - _a.a) * _t));
        }

        public bool Equals(Color32 _other) { return r == _other.r && g == _other.g && b == _other.b && a == _other.a; }
        public override bool Equals(object _other) { return _other is Color32 c && Equals(c); }
        public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }

        public override string ToString()
        {
            return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }
}
