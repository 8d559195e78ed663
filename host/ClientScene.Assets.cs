using System.Collections.Generic;
using UnityEngine;
using Wellatec.Ardent.Networking;
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;

namespace Host
{
    public partial class ClientScene
    {
        public AssetBundleHandler assetBundleHandler;
        public DownloadManager downloadManager;
        public AndroidOBBInitialiser obbInitialiser;

        /// <summary>The Vuforia datasets the boot scene's ExtractDatasetFromOBB copies out of the streaming assets.</summary>
        public static readonly string[] Datasets = { "HighFantasy", "PrintAndPlay" };

        /// <summary>Asset bundles, required assets and downloads (boot scene).</summary>
        private void BuildAssets(Transform _root)
        {
            assetBundleHandler = Child(_root, "AssetBundleHandler").AddComponent<AssetBundleHandler>();

            // Beside the AppManager; its window is the loading overlay with a download bar inside.
            downloadManager = appManager.gameObject.AddComponent<DownloadManager>();
            WindowScheme loading = Window<LoadingVM>("DownloadLoading");
            Child(loading.windowPrefab.transform, "LoadingBar", true).AddComponent<LoadingBarVM>();
            Set(downloadManager, "m_loadingWindowScheme", loading);

            // The scene's Android start-up event calls UnpackDatasetsFromStreamingAssets; nothing in the code does.
            GameObject obb = Child(_root, "AndroidOBBInitialiser");
            Set(obb.AddComponent<ExtractDatasetFromOBB>(), "m_datasetsToUnpack", new List<string>(Datasets));
            obbInitialiser = obb.AddComponent<AndroidOBBInitialiser>();
        }
    }
}
