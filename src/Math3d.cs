using UnityEngine;

/// <summary>
/// 3D maths helpers.
/// </summary>
public static class Math3d
{
    /// <summary>
    /// Adds _newRotation to the running sum _cumulative and returns the normalised average of the
    /// _addAmount rotations summed so far. A rotation on the other hemisphere from _firstRotation is
    /// negated first (q and -q are the same rotation), so the sum does not cancel out.
    /// </summary>
    public static Quaternion AverageQuaternion(ref Vector4 _cumulative, Quaternion _newRotation, Quaternion _firstRotation, int _addAmount)
    {
        float dot = _newRotation.x * _firstRotation.x + _newRotation.y * _firstRotation.y + _newRotation.z * _firstRotation.z + _newRotation.w * _firstRotation.w;
        float sign = dot < 0f ? -1f : 1f;

        _cumulative.x += sign * _newRotation.x;
        _cumulative.y += sign * _newRotation.y;
        _cumulative.z += sign * _newRotation.z;
        _cumulative.w += sign * _newRotation.w;

        float x = _cumulative.x / _addAmount;
        float y = _cumulative.y / _addAmount;
        float z = _cumulative.z / _addAmount;
        float w = _cumulative.w / _addAmount;

        float length = (float)System.Math.Sqrt(x * x + y * y + z * z + w * w);
        if (length <= 0f)
        {
            return Quaternion.identity;
        }

        return new Quaternion(x / length, y / length, z / length, w / length);
    }
}
