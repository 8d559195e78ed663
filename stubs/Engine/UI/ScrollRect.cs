// Stand-in for the engine's UnityEngine.UI ScrollRect and Scrollbar: the scrolled content and the scroll positions
// (0..1); nothing is drawn or moved on screen.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }

        /// <summary>Scroll position, each axis 0..1 (y 1 is the top).</summary>
        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;

        /// <summary>Handle position, 0..1.</summary>
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
    }
}
