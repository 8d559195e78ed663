// Stand-in for the engine's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage and Text hold what
// they would draw (colour, sprite, text, ...); nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        /// <summary>
        /// The engine's Image.Type also has Tiled and Filled; this stub has only Simple and Sliced.
        /// </summary>
        public enum Type
        {
            Simple = 0,
            Sliced = 1
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
    }
}
