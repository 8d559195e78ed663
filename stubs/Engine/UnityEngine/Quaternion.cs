// Stands in for the engine's UnityEngine.Quaternion (rotation value type).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Rotation quaternion with the engine's public fields; Euler angles in degrees, applied Z, then X, then Y.</summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float _x, float _y, float _z, float _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>Rotation of z degrees about Z, then x about X, then y about Y.</summary>
        public static Quaternion Euler(float _x, float _y, float _z)
        {
            double hx = _x * Math.PI / 360.0, hy = _y * Math.PI / 360.0, hz = _z * Math.PI / 360.0;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }

        public static Quaternion Euler(Vector3 _euler)
        {
            return Euler(_euler.x, _euler.y, _euler.z);
        }

        /// <summary>Rotation of _angle degrees about _axis.</summary>
        public static Quaternion AngleAxis(float _angle, Vector3 _axis)
        {
            Vector3 n = _axis.normalized;
            if (n == Vector3.zero)
            {
                return identity;
            }
            double half = _angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        /// <summary>The opposite rotation (the conjugate, for a unit quaternion).</summary>
        public static Quaternion Inverse(Quaternion _q)
        {
            return new Quaternion(-_q.x, -_q.y, -_q.z, _q.w);
        }

        /// <summary>Euler angles in degrees, each in 0..360, such that Euler(eulerAngles) gives this rotation.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                double qx = x, qy = y, qz = z, qw = w;
                double n = qx * qx + qy * qy + qz * qz + qw * qw;
                double s = n > 0.0 ? 2.0 / n : 0.0;
                // Rotation matrix rows used by the Z-X-Y decomposition.
                double r00 = 1.0 - s * (qy * qy + qz * qz);
                double r02 = s * (qx * qz + qw * qy);
                double r10 = s * (qx * qy + qw * qz);
                double r11 = 1.0 - s * (qx * qx + qz * qz);
                double r12 = s * (qy * qz - qw * qx);
                double r20 = s * (qx * qz - qw * qy);
                double r22 = 1.0 - s * (qx * qx + qy * qy);

                double sinX = Math.Max(-1.0, Math.Min(1.0, -r12));
                double ex = Math.Asin(sinX);
                double ey, ez;
                if (Math.Abs(sinX) < 0.999999)
                {
                    ey = Math.Atan2(r02, r22);
                    ez = Math.Atan2(r10, r11);
                }
                else
                {
                    // Gimbal lock: Y and Z turn about the same axis, so Z is taken as 0.
                    ey = Math.Atan2(-r20, r00);
                    ez = 0.0;
                }
                return new Vector3(Wrap360(ex), Wrap360(ey), Wrap360(ez));
            }
        }

        private static float Wrap360(double _radians)
        {
            double degrees = (_radians * 180.0 / Math.PI) % 360.0;
            if (degrees < 0.0)
            {
                degrees += 360.0;
            }
            // Adding 0 turns -0 into 0.
            float result = (float)degrees + 0f;
            return result >= 360f ? 0f : result;
        }

        /// <summary>Applies _rhs first, then _lhs.</summary>
        public static Quaternion operator *(Quaternion _lhs, Quaternion _rhs)
        {
            return new Quaternion(
                _lhs.w * _rhs.x + _lhs.x * _rhs.w + _lhs.y * _rhs.z - _lhs.z * _rhs.y,
                _lhs.w * _rhs.y + _lhs.y * _rhs.w + _lhs.z * _rhs.x - _lhs.x * _rhs.z,
                _lhs.w * _rhs.z + _lhs.z * _rhs.w + _lhs.x * _rhs.y - _lhs.y * _rhs.x,
                _lhs.w * _rhs.w - _lhs.x * _rhs.x - _lhs.y * _rhs.y - _lhs.z * _rhs.z);
        }

        /// <summary>Rotates the point by this (unit) rotation.</summary>
        public static Vector3 operator *(Quaternion _q, Vector3 _p)
        {
            float xx = _q.x * _q.x, yy = _q.y * _q.y, zz = _q.z * _q.z;
            float xy = _q.x * _q.y, xz = _q.x * _q.z, yz = _q.y * _q.z;
            float wx = _q.w * _q.x, wy = _q.w * _q.y, wz = _q.w * _q.z;
            return new Vector3(
                (1f - 2f * (yy + zz)) * _p.x + 2f * (xy - wz) * _p.y + 2f * (xz + wy) * _p.z,
                2f * (xy + wz) * _p.x + (1f - 2f * (xx + zz)) * _p.y + 2f * (yz - wx) * _p.z,
                2f * (xz - wy) * _p.x + 2f * (yz + wx) * _p.y + (1f - 2f * (xx + yy)) * _p.z);
        }

        public bool Equals(Quaternion _other) { return x.Equals(_other.x) && y.Equals(_other.y) && z.Equals(_other.z) && w.Equals(_other.w); }
        public override bool Equals(object _other) { return _other is Quaternion q && Equals(q); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }
    }
}
