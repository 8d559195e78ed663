// Stand-in for the engine's TextAsset: a text or binary file asset holding its bytes.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] private byte[] m_bytes = new byte[0];

        public TextAsset() { }

        /// <summary>Stand-in for the engine's import of a binary file into an asset.</summary>
        public TextAsset(byte[] _bytes) { m_bytes = (byte[])_bytes.Clone(); }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
    }
}
