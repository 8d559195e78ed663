// Stand-in for the engine's Sprite: a named region of a texture; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object
    {
        private Sprite() { }

        public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot) { return new Sprite(); }
    }
}
