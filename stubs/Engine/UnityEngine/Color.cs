// Stands in for the engine's UnityEngine.Color (float RGBA colour value type).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>RGBA colour with float channels in 0..1.</summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        /// <summary>
        /// This stub has only the four-channel constructor, while Unity's Color also takes r, g, b
        /// with alpha 1.
        /// </summary>
        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 235f / 255f, 4f / 255f, 1f); } }

        /// <summary>Each channel clamped to 0..1 and rounded to 0..255.</summary>
        public static implicit operator Color32(Color _c)
        {
            return new Color32(ToByte(_c.r), ToByte(_c.g), ToByte(_c.b), ToByte(_c.a));
        }

        public static implicit operator Color(Color32 _c)
        {
            return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f);
        }

        private static byte ToByte(float _channel)
        {
            return (byte)Math.Round(Mathf.Clamp01(_channel) * 255f);
        }

        /// <summary>
        /// This stub has no == operator, unlike Unity, where == compares approximately and Equals
        /// exactly.
        /// </summary>
        public bool Equals(Color _other) { return r.Equals(_other.r) && g.Equals(_other.g) && b.Equals(_other.b) && a.Equals(_other.a); }
        public override bool Equals(object _other) { return _other is Color c && Equals(c); }
        public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }
}
