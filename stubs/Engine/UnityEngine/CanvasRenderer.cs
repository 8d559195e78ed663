// Stand-in for the engine's CanvasRenderer: the component a UI graphic draws through (nothing is drawn here).
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
    }
}
