// Stand-in for the engine's Sprite: a named region of a texture; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object
    {
        [SerializeField] private Texture2D m_texture;
        [SerializeField] private Rect m_rect;

        private Sprite() { }

        public Texture2D texture { get { return m_texture; } }
        public Rect rect { get { return m_rect; } }

        public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot)
        {
            return new Sprite { m_texture = _texture, m_rect = _rect };
        }
    }
}
