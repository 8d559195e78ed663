// Stand-in for Sirenix.OdinInspector: files import the namespace but use none of its attributes, so it holds only this marker.
namespace Sirenix.OdinInspector
{
    internal sealed class NamespaceMarker
    {
    }
}
