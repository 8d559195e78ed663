using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Asset bundles, required assets and downloads (boot scene).</summary>
        private void BuildAssets(Transform _root)
        {
            Child(_root, "AssetBundleHandler").AddComponent<Wellatec.Ardent.Networking.AssetBundleHandler>();
            Set(Child(_root, "DownloadManager").AddComponent<DownloadManager>(), "m_loadingWindowScheme", Window<Wellatec.Core.UI.ViewModels.LoadingVM>("DownloadLoadingWindow"));
        }
    }
}
