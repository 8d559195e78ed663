// Stand-in for the engine's Camera: holds its view settings; Render draws nothing (no renderer here) but clears its
// target texture to the background colour, so a read-back gives a blank frame.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_fieldOfView = 60f;
        [SerializeField] private Color m_backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] private RenderTexture m_targetTexture;

        public float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = Mathf.Clamp(value, 1e-05f, 179f); } }
        public Color backgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_targetTexture; } set { m_targetTexture = value; } }

        public void Render()
        {
            if (m_targetTexture != null)
            {
                m_targetTexture.Fill(m_backgroundColor);
            }
        }
    }
}
