// Stands in for the engine's UnityEngine.Bounds (axis-aligned bounding box value type).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Axis-aligned box kept as centre and half-size (extents).</summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 m_center;
        private Vector3 m_extents;

        public Bounds(Vector3 _center, Vector3 _size)
        {
            m_center = _center;
            m_extents = _size / 2f;
        }

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
        public Vector3 size { get { return m_extents * 2f; } set { m_extents = value / 2f; } }
        public Vector3 min { get { return m_center - m_extents; } }
        public Vector3 max { get { return m_center + m_extents; } }

        /// <summary>Grows this box to hold _bounds as well.</summary>
        public void Encapsulate(Bounds _bounds)
        {
            Vector3 lo = min, hi = max, otherLo = _bounds.min, otherHi = _bounds.max;
            lo = new Vector3(Math.Min(lo.x, otherLo.x), Math.Min(lo.y, otherLo.y), Math.Min(lo.z, otherLo.z));
            hi = new Vector3(Math.Max(hi.x, otherHi.x), Math.Max(hi.y, otherHi.y), Math.Max(hi.z, otherHi.z));
            m_extents = (hi - lo) / 2f;
            m_center = lo + m_extents;
        }

        /// <summary>
        /// This stub has no == or != operators, unlike Unity's Bounds, so compare with Equals.
        /// </summary>
        public bool Equals(Bounds _other) { return m_center.Equals(_other.m_center) && m_extents.Equals(_other.m_extents); }
        public override bool Equals(object _other) { return _other is Bounds b && Equals(b); }
        public override int GetHashCode() { return HashCode.Combine(m_center, m_extents); }

        public override string ToString()
        {
            return "Center: " + m_center + ", Extents: " + m_extents;
        }
    }
}
