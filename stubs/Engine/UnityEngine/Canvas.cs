// Stand-in for the engine's Canvas: the sorting settings a UI root or nested canvas holds.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
    }
}
