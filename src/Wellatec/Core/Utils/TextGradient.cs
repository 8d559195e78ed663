/*
 * A UI mesh effect that recolours each text vertex by its height. It blends from bottomColor at
 * the lowest vertex to topColor at m_gradientPixels above it.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Wellatec.Core.Utils
{
    /// <summary>
    /// Applies a simple two tone (top/bottom) colour gradient over text
    /// </summary>
    public class TextGradient : BaseMeshEffect
    {
        #region Inspector Settings
        [SerializeField]
        private Color32 topColor = Color.white;

        [SerializeField]
        private Color32 bottomColor = Color.black;

        [SerializeField]
        [Tooltip("Where the gradient into the bottom colour should begin.")]
        [Min(0)]
        private float m_gradientPixels = 90;
        #endregion

        // BaseMeshEffect impl ---

        public override void ModifyMesh(VertexHelper vh)
        {
            // A non-positive gradient height returns early, which also prevents dividing by zero
            // below.
            if (!IsActive() || m_gradientPixels <= 0)
            {
                return;
            }

            List<UIVertex> vertexList = new List<UIVertex>();
            // GetUIVertexStream returns a flat triangle list, so the mesh is cleared and rebuilt
            // from that same list as a triangle stream.
            vh.GetUIVertexStream(vertexList);

            ModifyVertices(vertexList);

            vh.Clear();
            vh.AddUIVertexTriangleStream(vertexList);
        }

        public void ModifyVertices(List<UIVertex> vertexList)
        {
            int count = vertexList.Count;
            if (count == 0)
            {
                return;
            }

            // Both bounds start at the first vertex, so the scan below can begin at index 1.
            float bottomY = vertexList[0].position.y;
            float topY = vertexList[0].position.y;

            for (int i = 1; i < count; i++)
            {
                float y = vertexList[i].position.y;
                if (y > topY)
                {
                    topY = y;
                }
                else if (y < bottomY)
                {
                    bottomY = y;
                }
            }

            for (int i = 0; i < count; i++)
            {
                UIVertex vertex = vertexList[i];
                // Color32.Lerp clamps t to the range 0 to 1. With bottomY=0 and 90 pixels, a
                // vertex at y=45 gets the midway colour, and any vertex at y=90 or higher gets the
                // full topColor.
                vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / m_gradientPixels);
                vertexList[i] = vertex;
            }
        }
    }
}
