// Stand-in for the engine's UnityEngine.UI layout components: LayoutElement (preferred sizes, ignoreLayout) and the
// layout groups' settings; GridLayoutGroup places its active children in cells each frame (LateUpdate), as the
// engine's layout pass does before drawing.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    /// <summary>
    /// This stub's layout group never moves or sizes its children, unlike the engine's, and neither
    /// does HorizontalLayoutGroup below; here they only hold spacing and padding.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// The engine lays the grid out during its layout rebuild and also applies childAlignment,
    /// startCorner and startAxis. This stub has none of those settings and fills rows from the
    /// top-left on every LateUpdate.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = new Vector2(0f, 0f);
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }

        /// <summary>Anchors the laid-out children top-left, sizes them to the cell and places them left to right, top to bottom, from the padded top-left corner.</summary>
        protected virtual void LateUpdate()
        {
            RectTransform self = transform as RectTransform;
            if (self == null) return;
            List<RectTransform> children = new List<RectTransform>();
            foreach (Transform child in transform)
            {
                LayoutElement element = child.GetComponent<LayoutElement>();
                if (child is RectTransform rectChild && child.gameObject.activeInHierarchy && (element == null || !element.ignoreLayout)) children.Add(rectChild);
            }
            Rect area = self.rect;
            int columns = ColumnCount(area.width, children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                float left = area.x + m_Padding.left + (i % columns) * (m_CellSize.x + m_Spacing.x);
                float top = area.y + area.height - m_Padding.top - (i / columns) * (m_CellSize.y + m_Spacing.y);
                child.anchorMin = new Vector2(0f, 1f);
                child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = m_CellSize;
                child.localPosition = new Vector3(left + child.pivot.x * m_CellSize.x, top - (1f - child.pivot.y) * m_CellSize.y, child.localPosition.z);
            }
        }

        private int ColumnCount(float _width, int _childCount)
        {
            switch (m_Constraint)
            {
                case Constraint.FixedColumnCount: return m_ConstraintCount;
                case Constraint.FixedRowCount: return Math.Max(1, Mathf.CeilToInt(_childCount / (float)m_ConstraintCount));
                default: return Math.Max(1, (int)Math.Floor((_width - m_Padding.left - m_Padding.right + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
            }
        }
    }
}
