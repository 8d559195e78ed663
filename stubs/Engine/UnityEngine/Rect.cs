// Stands in for the engine's UnityEngine.Rect (2D rectangle value type).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Rectangle given by its corner position and its size.</summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float _x, float _y, float _width, float _height)
        {
            x = _x;
            y = _y;
            width = _width;
            height = _height;
        }

        /// <summary>
        /// Position can only be read here, while Unity's Rect also lets it be set.
        /// </summary>
        public Vector2 position { get { return new Vector2(x, y); } }

        public void Set(float _x, float _y, float _width, float _height)
        {
            this = new Rect(_x, _y, _width, _height);
        }

        public static bool operator ==(Rect _a, Rect _b) { return _a.Equals(_b); }
        public static bool operator !=(Rect _a, Rect _b) { return !_a.Equals(_b); }

        public bool Equals(Rect _other)
        {
            return x.Equals(_other.x) && y.Equals(_other.y) && width.Equals(_other.width) && height.Equals(_other.height);
        }

        public override bool Equals(object _other) { return _other is Rect r && Equals(r); }
        public override int GetHashCode() { return HashCode.Combine(x, y, width, height); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
