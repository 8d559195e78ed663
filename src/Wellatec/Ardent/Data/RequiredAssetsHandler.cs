using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Evleren.Core.Postgres;
using UnityEngine;

namespace Wellatec.Ardent.Data
{
    /// <summary>
    /// Brings the required assets (table requiredasset) up to date: an asset whose listed version is newer than the
    /// one stored on this device is downloaded, any other is applied from disk. The stored version of each asset is
    /// kept in PlayerPrefs under "RequiredAssetVersion_" + its requiredasset path.
    /// </summary>
    public class RequiredAssetsHandler
    {
        private const string VersionKeyPrefix = "RequiredAssetVersion_";

        public async Task BeginUpdateProcess()
        {
            List<DBRequiredAsset> requiredAssets = await PostgreSQLAccessor.Instance.GetRequestData<List<DBRequiredAsset>>(PostgreSQLAccessor.Instance.GetBaseURI<DBRequiredAsset>());
            if (requiredAssets == null)
            {
                Debug.LogWarning($"{nameof(RequiredAssetsHandler)}: Could not read the required assets.");
                return;
            }

            foreach (DBRequiredAsset requiredAsset in requiredAssets)
            {
                await UpdateAsset(requiredAsset);
            }
        }

        private async Task UpdateAsset(DBRequiredAsset _requiredAsset)
        {
            // The FMOD master banks are the only required asset this build has an applier for.
            if (Path.GetFileNameWithoutExtension(_requiredAsset.requiredasset) != "FMODMasterBanks")
            {
                Debug.LogWarning($"{nameof(RequiredAssetsHandler)}: No applier for required asset {_requiredAsset.requiredasset}.");
                return;
            }

            IRequiredAssetApplier applier = new FMODMasterBankApplier();
            bool downloaded = false;
            applier.onDownloadSuccess = () => downloaded = true;

            string versionKey = VersionKeyPrefix + _requiredAsset.requiredasset;
            try
            {
                if (_requiredAsset.versionnumber > PlayerPrefs.GetInt(versionKey, -1))
                {
                    Debug.Log($"{nameof(RequiredAssetsHandler)}: Downloading version {_requiredAsset.versionnumber} of {_requiredAsset.requiredasset}.");
                    await applier.BeginDownload(_requiredAsset.requiredasset);
                }
                else
                {
                    await applier.ApplyPreviouslyDownloaded(_requiredAsset.requiredasset, _status => Debug.Log($"{nameof(RequiredAssetsHandler)}: {_requiredAsset.requiredasset}: {_status}"));
                }
            }
            catch (Exception exception)
            {
                Debug.LogError($"{nameof(RequiredAssetsHandler)}: Updating {_requiredAsset.requiredasset} failed: {exception.Message}");
            }

            // The download callback may run off the main thread, so the version is recorded here, after the await.
            if (downloaded) PlayerPrefs.SetInt(versionKey, _requiredAsset.versionnumber);
        }
    }
}
