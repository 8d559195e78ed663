// Stand-in for the engine's Sprite (placeholder for the UI controls; the services stand-in's Sprite replaces it).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
