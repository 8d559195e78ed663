// Stand-in for the engine's UIVertex: one vertex of a UI mesh (position and colour).
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}
