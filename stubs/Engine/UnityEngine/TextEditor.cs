// Stand-in for the engine's TextEditor and GUIUtility.systemCopyBuffer: text with a selection; the clipboard is kept
// in memory (no system clipboard here).
namespace UnityEngine
{
    public class TextEditor
    {
        private string m_text = string.Empty;
        private int m_selectStart;
        private int m_selectEnd;

        public string text { get { return m_text; } set { m_text = value ?? string.Empty; } }

        public void SelectAll()
        {
            m_selectStart = 0;
            m_selectEnd = text.Length;
        }

        /// <summary>Puts the selected text on the clipboard; does nothing when nothing is selected.</summary>
        public void Copy()
        {
            int from = System.Math.Min(m_selectStart, m_selectEnd), to = System.Math.Min(System.Math.Max(m_selectStart, m_selectEnd), text.Length);
            if (to > from)
            {
                GUIUtility.systemCopyBuffer = text.Substring(from, to - from);
            }
        }
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard's text.</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
