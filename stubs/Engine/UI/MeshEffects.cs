// Stand-in for the engine's UnityEngine.UI mesh effects: VertexHelper (a UI mesh as vertices and triangle indices),
// BaseMeshEffect (a component that edits its graphic's mesh) and Shadow.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        /// <summary>Fills the list with one vertex per triangle corner.</summary>
        public void GetUIVertexStream(List<UIVertex> _stream)
        {
            _stream.Clear();
            foreach (int index in m_Indices) _stream.Add(m_Vertices[index]);
        }

        /// <summary>Adds triangles given as consecutive triples of vertices.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> _verts)
        {
            int start = m_Vertices.Count;
            m_Vertices.AddRange(_verts);
            for (int i = 0; i + 2 < _verts.Count; i += 3)
            {
                m_Indices.Add(start + i);
                m_Indices.Add(start + i + 1);
                m_Indices.Add(start + i + 2);
            }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper _vh);
    }

    /// <summary>Adds a copy of the mesh behind it, moved by effectDistance and tinted effectColor.</summary>
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
        public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }

        public override void ModifyMesh(VertexHelper _vh)
        {
            if (!IsActive()) return;
            List<UIVertex> stream = new List<UIVertex>();
            _vh.GetUIVertexStream(stream);
            List<UIVertex> shadowed = new List<UIVertex>(stream.Count * 2);
            foreach (UIVertex vertex in stream)
            {
                UIVertex copy = vertex;
                copy.position = new Vector3(vertex.position.x + m_EffectDistance.x, vertex.position.y + m_EffectDistance.y, vertex.position.z);
                copy.color = m_EffectColor;
                shadowed.Add(copy);
            }
            shadowed.AddRange(stream);
            _vh.Clear();
            _vh.AddUIVertexTriangleStream(shadowed);
        }
    }
}
