// Stands in for the engine's UnityEngine.Random (static random number source).
namespace UnityEngine
{
    /// <summary>Random numbers in the engine's ranges.</summary>
    public static class Random
    {
        /// <summary>An int from _min (inclusive) to _max (exclusive); _min when they are equal.</summary>
        public static int Range(int _min, int _max)
        {
            if (_min < _max)
            {
                return System.Random.Shared.Next(_min, _max);
            }
            // Reversed bounds: the range is (_max, _min].
            return _min == _max ? _min : _max + 1 + System.Random.Shared.Next(_min - _max);
        }

        /// <summary>A float between _min and _max, both inclusive.</summary>
        public static float Range(float _min, float _max)
        {
            return _min + (_max - _min) * (float)System.Random.Shared.NextDouble();
        }
    }
}
