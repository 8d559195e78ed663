using Wellatec.Core.Exceptions;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using Evleren.Core.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace Wellatec.Ardent.Data
{
    /// <summary>
    /// The base IRequiredAssetApplier class. Download or apply an asset.
    /// </summary>
    public abstract class BaseAssetApplier : IRequiredAssetApplier
    {
        protected virtual string fileName
        {
            get { return "RequiredAsset"; }
        }

        protected virtual string tempFileDestination
        {
            // For example, with fileName "FMODMasterBanks" the temp path is <persistent
            // data>/TempRequiredAssetDownloads/FMODMasterBanks.zip.
            get { return Path.Combine(AppManager.Instance.persistentDataPath, "TempRequiredAssetDownloads", fileName + ".zip"); }
        }

        protected virtual string fileDestination
        {
            get { return Path.Combine(AppManager.Instance.persistentDataPath, "Required Assets"); }
        }

        public Action onDownloadSuccess { get; set; }

        /// <summary>
        /// Delete previous version, download latest version at the given download path, move the newly downloaded version to the appropriate directory.
        /// </summary>
        public async Task BeginDownload(string _downloadPath)
        {
            // 1. Check file path directories exist on both the temp file destination, and the destination.
            // This prevents moving a file to a directory that does not exist yet.
            CoreFileIO.CheckFileDirectory(tempFileDestination, true);
            // The directories are created before the download because File.Move fails if the
            // target folder does not exist.
            CoreFileIO.CheckFileDirectory(fileDestination, true);

            // 2. Download from firebase storage
            await FirebaseFriends.GetFileFromStoragePathAsync(
                _targetStoragePath: _downloadPath, 
                _localTargetPath: tempFileDestination, 
                _monitorProgress: true,
                _callbackFunction: OnDownloadSuccess,
                _errorCallback: () => OnDownloadFailed("Download Failed."),
                _downloadTaskBar: null, _fileNotFoundCallback: () => OnDownloadFailed("File was not found.")
            );
        }

        /// <summary>
        /// The core method called by the download process.
        /// </summary>
        protected virtual void OnDownloadSuccess()
        {
            // Order matters: the old directory is wiped before the move, because File.Move fails
            // if the destination file exists.
            DeletePreviousVersion();
            MoveNewVersionToDestination();

            // Unzipping happens only when the destination path itself names a .zip file, as in
            // FMODMasterBankApplier.
            if(fileDestination.Contains(".zip"))
                CoreFileIO.UnzipCompressedFile(fileDestination);

            ApplyUpdatedAsset();

            onDownloadSuccess?.Invoke();
        }

        /// <summary>
        /// Deletes the previously downloaded version.
        /// </summary>
        private void DeletePreviousVersion()
        {
            // Check if the directory exists
            if (!Directory.Exists(Path.GetDirectoryName(fileDestination))) return;

            // Delete the directory
            Directory.Delete(Path.GetDirectoryName(fileDestination), recursive: true);

            // Create new directory
            CoreFileIO.CheckFileDirectory(fileDestination, true);
        }

        /// <summary>
        /// Move the downloaded file to final destination.
        /// </summary>
        private void MoveNewVersionToDestination()
        {
            if (CoreFileIO.CheckFileExists(tempFileDestination))
                File.Move(tempFileDestination, fileDestination);
        }

        /// <summary>
        /// The core method called by the download process if it fails.
        /// </summary>
        protected virtual void OnDownloadFailed(string _message)
        {
            // Throws from inside the storage callback, so how it surfaces depends on how the
            // download helper invokes its callbacks.
            throw new DownloadFailedException($"{GetType().Name}: {_message}");
        }

        protected virtual void ApplyUpdatedAsset()
        {
            
        }

        /// <summary>
        /// Apply a previously downloaded version, or download if the version does not exist.
        /// </summary>
        public virtual async Task ApplyPreviouslyDownloaded(string _downloadPath, Action<string> _callback)
        {
            // handle folders with multiple files, or single zip
            if (Directory.Exists(Path.GetDirectoryName(fileDestination)) && Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(fileDestination)).Count() > 0)
            {
                // Any entry in the destination folder counts as already downloaded; versions are
                // not compared here.
                ApplyUpdatedAsset();
            }
            else
            {
                _callback?.Invoke("Downloading...");
                await BeginDownload(_downloadPath);
            }
        }

        /// <summary>
        /// Called when the apply process fails.
        /// </summary>
        protected virtual void OnApplyProcessFailed(string _reason = "")
        {
        }

        /// <summary>
        /// Returns downloaded file paths.
        /// </summary>
        /// <returns></returns>
        protected List<string> GetDownloadedFilePaths()
        {
            List<string> files = CoreFileIO.GetFilesFromDirectoryFull(Path.GetDirectoryName(fileDestination));

            // Derived classes decide whether an empty folder is an error; the base class ignores
            // it and returns the empty list.
            if (files.Count <= 0) OnApplyProcessFailed($"No files in directory ({fileDestination})!");

            return files;
        }
    }
}
