using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Wellatec.Core.Audio;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using Evleren.Core.Utils;
using UnityEngine;

namespace Wellatec.Ardent.Networking
{
    /// <summary>A class which handles asset bundles during game runtime.</summary>
    public class AssetBundleHandler : MonoBehaviour
    {
        /// <summary>
        /// Singleton set in Awake; a second instance removes only this component, not its
        /// GameObject, and keeps the first as Instance.
        /// </summary>
        public static AssetBundleHandler Instance;
        /// <summary>
        /// Every bundle unpacked by this handler ends up here, and lookups by name or asset search
        /// only see bundles in this list.
        /// </summary>
        public List<AssetBundle> loadedAssetBundles { get; private set; } = new List<AssetBundle>();
        /// <summary>
        /// Guards against starting a second LoadFromFileAsync for a bundle ID whose load is still
        /// in flight.
        /// </summary>
        private List<string> m_bundlesCurrentlyLoading = new List<string>();
        public List<AssetBundleCreateRequest> localWebRequest = new List<AssetBundleCreateRequest>();
        private AssetBundleBankLoader m_bankLoader;

        private string m_unityVersion;
        public string bundleDirectory { get; private set; }
        public string tempBundleDirectory { get; private set; }

        public static readonly string AssetBundleFolderName = "AssetBundles";
        public static readonly string TempAssetBundleFolderName = "TempAssetBundles";

        private void Awake()
        {
            m_bankLoader = new AssetBundleBankLoader();

            // Get unity version to use in the bundle download path
            m_unityVersion = AppManager.Instance.UnityVersion;

            // get persistent data path
            bundleDirectory = Path.Combine(AppManager.Instance.persistentDataPath, AssetBundleFolderName);
            tempBundleDirectory = Path.Combine(AppManager.Instance.persistentDataPath, TempAssetBundleFolderName);


            // The paths above are set before the duplicate check, so even a component about to be
            // destroyed reads AppManager during Awake.
            if (Instance != null)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;
            }
        }
        
        private string GetBundleDownloadPath(string _platform, string _bundleID)
        {
            // Lower-cased storage key, for example "_assets/<unity version>/_ios/siren_ios" for
            // platform "_IOS" and asset "Siren".
            return (("_assets" + "/" + m_unityVersion) + "/" + _platform + "/" + _bundleID).ToLower();
        }
        
        private string GetBundleID(string _assetName, string _platform)
        {
            // The suffix is added only when the platform string is not already part of the name,
            // so "siren" becomes "siren_ios" and "siren_ios" stays as is. The check is
            // case-sensitive.
            return _assetName.Contains(_platform) ? _assetName : _assetName + _platform;
        }

        /// <summary>Downloads an asset bundle file from firebase, while showing a loading window.</summary>
        /// <param name="_assetName">The file to download.</param>
        /// <param name="_skipUnpacking">If the handler will unpack the downloaded asset immediately or skip straight to return result.</param>
        /// <param name="_showLoadingScreen">If true, the loading screen is shown during download. If false, the loading screen is skipped during download. Note that unpacking assets will still show the loading screen.</param>
        /// <returns>whether or not the process has completed successfully.</returns>
        public async Task<bool> DownloadAssetBundleFromFirebase(string _assetName, bool _showLoadingScreen = true, bool _skipUnpacking = false)
        {
            string platform = AppManager.PlatformSwitch(); // Gets format - _IOS _Android etc
            var bundleId = GetBundleID(_assetName, platform); // The full bundle name. Ex. siren_ios
            var bundleDownloadPath = GetBundleDownloadPath(platform, bundleId);

            // Check and Create Asset Bundle directory if it does not exist yet.
            if (!Directory.Exists(bundleDirectory)) Directory.CreateDirectory(bundleDirectory);
            
            if (!Directory.Exists(tempBundleDirectory)) Directory.CreateDirectory(tempBundleDirectory);

            // The download lands in the temp folder first and only moves into the bundle folder
            // after success, so a partial file never counts as cached.
            string tempFileDestination  = tempBundleDirectory + "/" + bundleId;
            string finalFileDestination =  bundleDirectory + "/" + bundleId;
            
            // With _skipUnpacking the caller (the multi-download path) shows its own combined
            // progress, so the single-bundle screen is not opened.
            if (_showLoadingScreen && !_skipUnpacking) AppManager.Instance.downloadManager.BeginDownloadProcess(bundleId);

            bool unpackIsDone = false;
            bool unpackSuccessResult = false;

            // If the file does not already exist, continue download from firebase.
            // if it exists, move along. Load file if specified.
            if (!CoreFileIO.CheckFileExists(finalFileDestination))
            {
                // Download only; the file is cached but not loaded into memory.
                if (_skipUnpacking)
                    return await InitialiseFirebaseDownload(bundleDownloadPath, tempFileDestination, finalFileDestination);

                // Return false if the file failed to download.
                if(await InitialiseFirebaseDownload(bundleDownloadPath, tempFileDestination, finalFileDestination))
                {
                    // Coroutines and AssetBundle loading must start on Unity's main thread, while
                    // this async method may resume elsewhere.
                    Dispatcher.RunOnMainThread(() =>
                    {
                        if (_showLoadingScreen) AppManager.Instance.downloadManager.BeginUnpackLoadingBar(_showLoadingScreen);

                        StartCoroutine(UnpackAssetBundle(bundleId, (unPackSuccessful, filePath) => 
                        {
                            unpackSuccessResult = unPackSuccessful;
                            unpackIsDone = true;

                            if (_showLoadingScreen) AppManager.Instance.downloadManager.HideDownloadBar();
                            if(unpackSuccessResult)
                                m_bankLoader.LoadUnpackedFMODBanks(loadedAssetBundles);
                        }));
                    });

                    // Polls every 100 ms until the coroutine callback fires. If the callback never
                    // fires, this loop never ends.
                    while(!unpackIsDone)
                    {
                        await Task.Delay(100);
                    }

                    // FMOD banks are loaded inside the callback here, but after the wait in the
                    // cached-file branch below.
                    return unpackSuccessResult;
                }
                else return false;
            }

            // File already exists, no need to download.

            if (_skipUnpacking)
                return true;

            Dispatcher.RunOnMainThread(() =>
            {
                if (_showLoadingScreen) AppManager.Instance.downloadManager.BeginUnpackLoadingBar(_showLoadingScreen);

                StartCoroutine(UnpackAssetBundle(bundleId, (unPackSuccessful, filePath) =>
                {
                    unpackSuccessResult = unPackSuccessful;
                    unpackIsDone = true;

                    if (_showLoadingScreen) AppManager.Instance.downloadManager.HideDownloadBar();
                }));
            });

            while (!unpackIsDone)
            {
                await Task.Delay(100);
            }

            if (unpackSuccessResult)
                m_bankLoader.LoadUnpackedFMODBanks(loadedAssetBundles);

            return unpackSuccessResult;
        }

        /// <summary>Downloads multiple asset bundles.</summary>
        /// <returns>True if all downloads were successful. False if at least one download failed.</returns>
        public async Task<bool> DownloadMultipleAssetBundlesFromFirebase(List<string> _assets, bool _showLoadingScreen = true)
        {
            // Duplicates are removed first; otherwise the unpack wait below would count a repeated
            // name twice and two downloads would race for the same temp file.
            _assets = _assets.Distinct().ToList();

            // Display download meter if it is not already displayed (called here if we call multiple downloads simultaneously)
            if(_showLoadingScreen)
                AppManager.Instance.downloadManager.BeginDownloadProcess(_assets);

            // Check and Create Asset Bundle directory if it does not exist yet.
            if (!Directory.Exists(bundleDirectory)) Directory.CreateDirectory(bundleDirectory);

            // Create a list of download tasks.
            var downloadTasks = new List<Task<bool>>();

            foreach (var bundle in _assets)
            {
                // Queue all downloads into task list first.
                downloadTasks.Add(DownloadAssetBundleFromFirebase(bundle, _showLoadingScreen, true));
            }

            // Wait for all tasks to complete
            await Task.WhenAll(downloadTasks);

            // If a result is not true, the task failed. 
            if (downloadTasks.Any(downloadTask => downloadTask.Result == false))
                return false;

            // All downloads were successful

            // UNPACK HERE
            if(_showLoadingScreen)
                AppManager.Instance.downloadManager.BeginUnpackLoadingBar(true);

            // Start all tasks, wait for them to finish in a similar way to above
            var unpackTaskList = new List<(bool, string)>();

            foreach(var bundle in _assets)
            {
                var platform = AppManager.PlatformSwitch();

                var bundleId = GetBundleID(bundle, platform);

                Dispatcher.RunOnMainThread(() => 
                {
                    StartCoroutine(UnpackAssetBundle(bundleId, (unPackSuccessful, filePath) =>
                    {
                        // Each callback adds one entry, and the loop below waits until the count
                        // equals the number of assets.
                        unpackTaskList.Add((unPackSuccessful, bundle));
                    }));
                });
            }

            // Wait for unpack allocations to finis
            while (unpackTaskList.Count != _assets.Count)
            {
                await Task.Delay(100);
            }

            if(_showLoadingScreen) 
                AppManager.Instance.downloadManager.HideDownloadBar();

            // Success only if all Tasks Results Should all be true.
            var successResult = !unpackTaskList.Any(unpackTaskResult => unpackTaskResult.Item1 == false);

            // Banks are loaded once after all bundles are unpacked, not once per bundle.
            if(successResult)
                m_bankLoader.LoadUnpackedFMODBanks(loadedAssetBundles); 

            return successResult;
        }

        // Private Methods
        private async Task<bool> InitialiseFirebaseDownload(string _bundleFirebasePath, string _tempFileDestination, string _finalFileDestination)
        {
            bool downloadResult = false;

            // Passes true for the third argument, _monitorProgress, so the failure and not-found
            // callbacks below are used. A leftover temp file is deleted before the download.
            await FirebaseFriends.GetFileFromStoragePathAsync(_bundleFirebasePath, _tempFileDestination, true, _callbackFunction: () =>
            {
                downloadResult = true;
              
            }, _errorCallback: () =>
            {
                downloadResult = false;
                AppManager.Instance.downloadManager.HideDownloadBar();
            }, _downloadTaskBar: null,
            
            _fileNotFoundCallback: () =>
            {
                downloadResult = false;
                AppManager.Instance.downloadManager.HideDownloadBar();
                InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup(
                "File Not Found",
                "Failed to download file: " + _bundleFirebasePath + ". File was not found on firebase storage.");

                BugsnagUnity.Bugsnag.Notify(new FileNotFoundException("File Not Found in Storage: " + _bundleFirebasePath));
            });

            // Stays false unless the success callback ran before the await returned.
            if(!downloadResult)
            {
                Debug.LogWarning("Asset Failed to Download. Asset: " + Path.GetFileName(_tempFileDestination));
                return false;
            }

            // move file to final directory location after temp download, happens quick enough that process doesn't need to be shown during loading.
            File.Move(_tempFileDestination, _finalFileDestination);

            // add delay prior to return for ease of process regardless.
            await Task.Delay(100); // 0.1 second delay

            return downloadResult;
        }

        private IEnumerator UnpackAssetBundle(string _bundleID, System.Action<bool, string> _onFinished)
        {
            // Waits for the load in flight, then finishes with its bundle below.
            if (IsBundleLoading(_bundleID))
            {
                Debug.LogWarning("Attempted to load an asset bundle while it was currently loading: " + _bundleID);
                while (IsBundleLoading(_bundleID)) yield return null;
            }

            AssetBundle localBundle;

            // A bundle that is already loaded is reused, because Unity refuses to load the same
            // bundle file twice.
            if (IsBundleLoaded(_bundleID))
            {
                localBundle = FindLoadedBundle(_bundleID);
            }
            else
            {
                m_bundlesCurrentlyLoading.Add(_bundleID);

                var localrequest = AssetBundle.LoadFromFileAsync(Path.Combine(bundleDirectory, _bundleID));
                localWebRequest.Add(localrequest);

                yield return localrequest;

                //A wait is needed for the assetbundles to properly unpack
                yield return new WaitForFixedUpdate();

                // false keeps any existing bundle of this name in place; only the new request's
                // bundle is added.
                localBundle = CacheLoadedAssetBundle(localrequest, _bundleID, false);

                // Removed after caching so no window exists where the bundle is neither loading
                // nor loaded.
                m_bundlesCurrentlyLoading.Remove(_bundleID);
            }

            //At this point, the local bundle may be null if the download failed/it couldn't find an asset bundle
            if(localBundle == null)
            {
                InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup(
                "Error Unpacking", 
                "Ardent Roleplay has encountered an error unpacking an asset. Please clear cache and try again.");
                BugsnagUnity.Bugsnag.Notify(new System.Exception("Failed to unpack file: " + _bundleID));
                _onFinished.Invoke(false, _bundleID);

            }
            else // unpack success.
            {
                _onFinished(true, _bundleID);
            }
        }

        private AssetBundle CacheLoadedAssetBundle(AssetBundleCreateRequest _getFileRequest, string _bundleID, bool _unloadOldBundle)
        {
            // With _unloadOldBundle the old bundle is removed from the list before Unload(true),
            // so no lookup returns an unloaded bundle.
            if (_unloadOldBundle)
            {
                //Unload old version, this does not remove the loading item.
                var bundle = FindLoadedBundle(_bundleID);
                if (bundle != null)
                {
                    loadedAssetBundles.Remove(bundle);
                    bundle.Unload(true);
                }
            }

            // return the finished request
            var loadedBundle = _getFileRequest.assetBundle;

            // A failed load yields null, which is never added to the list.
            if (loadedBundle != null) loadedAssetBundles.Add(loadedBundle);
            return loadedBundle;
        }

        /// <summary>Checks if the given bundle is already loaded or not.</summary>
        private bool IsBundleLoaded(string _bundleID)
        {
            return FindLoadedBundle(_bundleID) != null;
        }

        /// <summary>Checks if the given bundle is currently loading or not.</summary>
        private bool IsBundleLoading(string _bundleID)
        {
            return m_bundlesCurrentlyLoading.Contains(_bundleID);
        }

        /// <summary>Checks if a loaded asset bundle with the given name exists in currently loaded bundles. Returns null if not found.</summary>
        public AssetBundle FindLoadedBundle(string _bundleName)
        {
            // Accepts either a bare asset name or a full bundle ID, and matches it against bundle
            // names ignoring case.
            _bundleName = GetBundleID(_bundleName, AppManager.PlatformSwitch());
            return loadedAssetBundles.Find(bundle => bundle.name.Equals(_bundleName, System.StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>Unloads all loaded asset bundles.</summary>
        /// <param name="_unloadFMODBanks">Unloads the asset bundles containing the FMOD banks. Does nothing if flag is false.</param>
        public void UnloadAllAssetBundles(bool _unloadExistingObjects = true, bool _unloadFMODBanks = false)
        {
            foreach (var bundle in loadedAssetBundles)
            {
                // true also destroys objects already loaded from these bundles; false leaves them
                // alive but detached.
                bundle.Unload(_unloadExistingObjects);
            }

            loadedAssetBundles.Clear();

            if (_unloadFMODBanks)
                m_bankLoader.UnloadFMODBanks();

            // Forced collection after unloading, so memory freed by the unloads is reclaimed at
            // once.
            System.GC.Collect();
        }

        /// <summary>Loads an object from a loaded Asset Bundle.</summary>
        /// <param name="_assetName">Name of the asset being requested.</param>
        /// <param name="_bundleName">Optional: Name of asset bundle being searched for. This will speed up the search when called externally.</param>
        /// <returns>Object of asset loaded.</returns>
        public Object LoadObjectFromBundle(string _assetName, string _bundleName = "")
        {
            var (objectFound, bundle) = LoadObjectFromBundleAndReturnBundle(_assetName, _bundleName);
            return objectFound;
        }

        /// <summary>Loads an object from a loaded Asset Bundle. Additionally returns the asset bundle that the object was loaded from.</summary>
        /// <param name="_assetName">Name of the asset being requested.</param>
        /// <param name="_bundleName">Optional: Name of asset bundle being searched for. This will speed up the search when called externally.</param>
        /// <returns>Object of asset loaded.</returns>
        public (Object asset, AssetBundle bundle) LoadObjectFromBundleAndReturnBundle(string _assetName, string _bundleName = "")
        {
            if (loadedAssetBundles.Count == 0)
            {
                Debug.LogWarning("No Loaded Asset Bundles. Cannot instantiate any object.");
                return (null, null); // can't find anything if no assets are loaded in
            }

            AssetBundle foundLoadedBundle;

            if (string.IsNullOrEmpty(_bundleName))
            {
                // Without a bundle name the first loaded bundle that contains the asset is used,
                // so if names repeat, load order decides which one wins.
                foundLoadedBundle = loadedAssetBundles.Find(bundle => bundle.Contains(_assetName));
            }
            else
            {
                _bundleName = GetBundleID(_bundleName, AppManager.PlatformSwitch());
                // As in FindLoadedBundle, the match ignores case.
                foundLoadedBundle = loadedAssetBundles.Find(bundle => bundle.name.Equals(_bundleName, System.StringComparison.CurrentCultureIgnoreCase));
            }

            if (foundLoadedBundle != null)
            {
                var newAsset = foundLoadedBundle.LoadAsset(_assetName);
                return (newAsset, foundLoadedBundle);
            }

            Debug.LogWarning("No object with the name " + _assetName + " was found in any loaded bundles");
            return (null, null);
        }

        public Object LoadObjectFromBundle(AssetBundle _bundle, string _assetName)
        {
            if (!loadedAssetBundles.Contains(_bundle))
            {
                Debug.LogError("Couldn't find given bundle in loaded list. " + _bundle.name);
                return null;
            }

            if (_bundle.Contains(_assetName))
            {
                return _bundle.LoadAsset(_assetName);
            }

            return null;
        }
    }
}
