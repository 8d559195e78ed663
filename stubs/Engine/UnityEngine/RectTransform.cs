// Stand-in for the engine's RectTransform: a Transform with anchors, pivot and size; rect comes from the parent's
// rect and the anchors, anchoredPosition is the pivot's offset from the anchor reference point.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        /// <summary>The size beyond the span between the anchors.</summary>
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        /// <summary>The rectangle in local space: the anchors' span of the parent rect plus sizeDelta, placed around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Rect parentRect = ParentRect();
                float width = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentRect.width;
                float height = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentRect.height;
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        private Rect ParentRect()
        {
            RectTransform parentRect = parent as RectTransform;
            return parentRect == null ? new Rect(0f, 0f, 0f, 0f) : parentRect.rect;
        }

        /// <summary>The point of the anchors' span that the pivot is measured from.</summary>
        private Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect();
            float x = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float y = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(parentRect.x + x * parentRect.width, parentRect.y + y * parentRect.height);
        }
    }
}
