// Stand-in for the engine's TextAsset: a text or binary file asset holding its bytes.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] private byte[] m_bytes = new byte[0];

        public TextAsset() { }
        public TextAsset(string _text) { m_bytes = Encoding.UTF8.GetBytes(_text ?? string.Empty); }

        /// <summary>Stand-in for the engine's import of a binary file into an asset.</summary>
        public TextAsset(byte[] _bytes) { m_bytes = (byte[])_bytes.Clone(); }

        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
    }
}
