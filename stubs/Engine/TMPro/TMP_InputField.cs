// Stand-in for TextMesh Pro's TMP_InputField: holds its text, the vertical scrollbar that scrolls it, and the event
// fired with the text when an edit ends.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public class SubmitEvent : UnityEvent<string> { }

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
    }
}
