/*
 * Uploads a file from the app's persistent data folder to a storage path under the current user's
 * folder. When the upload's completion callback runs, it logs the source and target and then
 * invokes the caller's callback.
 */
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using System;
using UnityEngine;

public class UploadFileHandler : MonoBehaviour
{
    public async void UploadFileToFirebase(string _filePath, string _uploadFileName, string _guidFileName, Action _callBack)
    {
        string targetPath = $"userData/{AppManager.Instance.currentUserId}/{_uploadFileName}";
        string localPath = $"{Application.persistentDataPath}/{_guidFileName}";
        Debug.Log("Start uploading Data");

        await FirebaseFriends.UploadFileToStoragePath(targetPath, localPath, false, () =>
        {
                Debug.LogFormat("{0} Uploaded to {1} from {2}", _uploadFileName, targetPath, localPath);
                _callBack.Invoke();
        });
    }
}
