// Stand-in for the Vuforia, RenderHeads.Media.AVProVideo and AssetBundles (bundle manager) SDKs: the client only names
// these namespaces in `using` lines and calls nothing in them, so each holds one internal placeholder type that lets the
// namespace exist.
namespace Vuforia
{
    internal static class NamespacePlaceholder { }
}

namespace RenderHeads.Media.AVProVideo
{
    internal static class NamespacePlaceholder { }
}

namespace AssetBundles
{
    internal static class NamespacePlaceholder { }
}
