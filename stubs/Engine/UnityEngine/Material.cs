// Stand-in for the engine's Material and Shader: named assets; nothing is drawn with them.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material(Shader _shader) { }
    }

    public class Shader : Object
    {
        private Shader() { }

        /// <summary>Every shader name is known here (there are no shader files to miss).</summary>
        public static Shader Find(string _name) { return new Shader { name = _name }; }
    }
}
