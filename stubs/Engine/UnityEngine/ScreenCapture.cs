// Stand-in for the engine's ScreenCapture: nothing is drawn here, so a capture is a blank (opaque black) texture of the
// Screen size.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        internal static readonly Color32 blank = new Color32(0, 0, 0, 255);

        public static Texture2D CaptureScreenshotAsTexture()
        {
            Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
            texture.Fill(blank);
            return texture;
        }
    }
}
