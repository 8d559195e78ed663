// Stand-in for the engine's Material and Shader: named assets; nothing is drawn with them.
namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;

        public Material(Shader _shader) { m_Shader = _shader; }
        private Material() { }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
    }

    public class Shader : Object
    {
        private Shader() { }

        /// <summary>Every shader name is known here (there are no shader files to miss).</summary>
        public static Shader Find(string _name) { return new Shader { name = _name }; }
    }
}
