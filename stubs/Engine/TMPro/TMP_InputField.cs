// Stand-in for TextMesh Pro's TMP_InputField: holds its text and the vertical scrollbar that scrolls it.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Scrollbar m_VerticalScrollbar;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
    }
}
