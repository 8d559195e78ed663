using UnityEngine;
using UnityEngine.Networking;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading.Tasks;
using Evleren.Core.FirebaseFriends;
using Firebase.Storage;
using Firebase;
using Evleren.Core;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using UnityEngine.SceneManagement;

public class AndroidOBBInitialiser : MonoBehaviour
{
    [Obsolete]
    async void DownloadOBB()
    {
        // Fixed five-second wait before querying the downloader; any existing main expansion file
        // is deleted only once the download has replaced it.
        await Task.Delay(5000);

        IGooglePlayObbDownloader googleDownloaderInstance = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader();

        string existingObbPath = googleDownloaderInstance.GetMainOBBPath();
        Debug.LogWarning($"ANDROID GOOGLE OBB PATH: {existingObbPath}");


        string obbFolderPath = googleDownloaderInstance.GetExpansionFilePath();
        Debug.Log($"OBB FOLDER: {obbFolderPath}");

        // OBB version we want to download.
        string obbFileName = string.Format("main.{0}.com.Wellatec.ArdentRoleplay.obb", googleDownloaderInstance.ObbVersion);
        // Remote path is built from the downloader's ObbVersion, so the file in storage must be
        // named for the installed version.
        string firebasePath = "AndroidOBB/Developer/Test/" + obbFileName;
        Debug.Log($"Firebase Download path:{firebasePath}");

        // Path to our Android OBB Folder
        string localOBBPath = System.IO.Path.Combine(obbFolderPath, obbFileName);
        Debug.Log($"Local Download path:{localOBBPath}");

        // The file is downloaded beside the existing one, which it replaces only on success. Failure
        // only logs a warning; the menu below still loads either way.
        bool downloaded = false;
        await FirebaseFriends.GetFileFromStoragePathAsync(firebasePath, localOBBPath + ".download", false, () => { downloaded = true; Debug.Log("OBB Finished successfully"); }, _errorCallback: () => Debug.LogWarning("OBB NOT FOUND"), _downloadTaskBar: null);

        await Task.Delay(10);

        if (downloaded && !string.IsNullOrEmpty(existingObbPath))
        {
            Debug.Log("Deleting Existing OBB");
            System.IO.File.Delete(existingObbPath);
            await Task.Delay(10);
        }
        if (downloaded) System.IO.File.Move(localOBBPath + ".download", localOBBPath);



        // Continuations after awaits may not be on Unity's main thread, so menu loading is
        // dispatched there.
        Dispatcher.RunOnMainThread(AppManager.Instance.LoadMenu);
    }

    #region Android Specific Asset Loading

    public void UnpackDatasetsFromStreamingAssets()
    {
        ExtractDatasetFromOBB ex = GetComponent<ExtractDatasetFromOBB>();
        // Requires an ExtractDatasetFromOBB component on the same GameObject; the menu loads when
        // unpacking finishes.
        StartCoroutine(ex.UnpackDatasets(AppManager.Instance.LoadMenu));
    }
    #endregion
}
