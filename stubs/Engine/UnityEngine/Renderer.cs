// Stand-in for the engine's Renderer, SkinnedMeshRenderer, SpriteRenderer and Collider: data holders (nothing is drawn
// or simulated); bounds is the world box around a settable local box moved by the Transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private Bounds m_localBounds;

        /// <summary>Returns a copy of the array, as in the engine.</summary>
        public Material[] materials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public void GetMaterials(List<Material> _materials)
        {
            _materials.Clear();
            _materials.AddRange(m_Materials);
        }

        /// <summary>The box of the drawn mesh in local space (a setting of the host's scene).</summary>
        public Bounds localBounds { get { return m_localBounds; } set { m_localBounds = value; } }
        public Bounds bounds { get { return WorldBounds.Of(transform, m_localBounds); } }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Collider : Component
    {
        [SerializeField] private Bounds m_localBounds;

        /// <summary>The collider's box in local space (a setting of the host's scene).</summary>
        public Bounds localBounds { get { return m_localBounds; } set { m_localBounds = value; } }
        public Bounds bounds { get { return WorldBounds.Of(transform, m_localBounds); } }
    }

    internal static class WorldBounds
    {
        /// <summary>The axis-aligned world box holding the eight corners of the local box.</summary>
        internal static Bounds Of(Transform _transform, Bounds _local)
        {
            Vector3 min = _local.min, max = _local.max;
            Bounds world = new Bounds(_transform.TransformPoint(min), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
            {
                Vector3 point = new Vector3((corner & 1) != 0 ? max.x : min.x, (corner & 2) != 0 ? max.y : min.y, (corner & 4) != 0 ? max.z : min.z);
                world.Encapsulate(new Bounds(_transform.TransformPoint(point), Vector3.zero));
            }
            return world;
        }
    }
}
