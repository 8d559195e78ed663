using System;
using System.Threading.Tasks;

namespace Wellatec.Ardent.Data
{
    /// <summary>
    /// Downloads one required asset and applies it to the app.
    /// </summary>
    public interface IRequiredAssetApplier
    {
        /// <summary>
        /// Called after a download has been stored and applied.
        /// </summary>
        Action onDownloadSuccess { get; set; }

        /// <summary>
        /// Downloads the asset at the storage path, replacing the stored version, and applies it.
        /// </summary>
        Task BeginDownload(string _downloadPath);

        /// <summary>
        /// Applies the stored version, or downloads it from the path when none is stored (the callback gets a status text).
        /// </summary>
        Task ApplyPreviouslyDownloaded(string _downloadPath, Action<string> _callback);
    }
}
