// Stand-in for the engine's RectOffset: the four edge offsets a layout group pads its children with.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }
}
