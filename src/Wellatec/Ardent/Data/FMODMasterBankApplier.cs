/*
 * Loads downloaded FMOD bank files into the FMOD Studio runtime. It points the base applier at a
 * FMODMasterBanks zip under the required-assets folder, so the base success handler moves and
 * unzips it before calling ApplyUpdatedAsset. Each file in that folder is loaded as a bank along
 * with its sample data, and loading stops at the first failure. On success, UI sounds are enabled,
 * buses are fetched and the fire emitter is started on the main thread; on any failure it throws.
 */
using Wellatec.Core.Audio;
using FMOD.Studio;
using FMODUnity;
using System;
using System.IO;
using UnityEngine;

namespace Wellatec.Ardent.Data
{
    /// <summary>
    /// The FMOD MasterBank IRequiredDataApplier class. Download or apply an asset.
    /// </summary>
    public class FMODMasterBankApplier : BaseAssetApplier
    {
        protected override string fileName
        {
            get { return "FMODMasterBanks"; }
        }

        protected override string fileDestination
        {
            // The ".zip" here makes the base success handler unzip it, while file listing uses the
            // parent folder, e.g. .../Required Assets/FMODMasterBanks.
            get { return Path.Combine(base.fileDestination, "FMODMasterBanks", fileName + ".zip"); }
        }

        /// <summary>
        /// Load FMOD Bank into FMOD Environment.
        /// </summary>
        protected override void ApplyUpdatedAsset()
        {
            // An empty folder never reaches the loop, because GetDownloadedFilePaths calls
            // OnApplyProcessFailed, which throws here.
            bool result = true;

            // The zip is deleted once unpacked, so every file in the folder is passed to FMOD as a
            // bank.
            foreach (var filePath in GetDownloadedFilePaths())
            {
                Debug.Log($"{nameof(FMODMasterBankApplier)}: Loading bank file at {filePath}.");

                FMOD.Studio.System system = RuntimeManager.StudioSystem;

                var loadResult = system.loadBankFile(filePath, FMOD.Studio.LOAD_BANK_FLAGS.NORMAL, out var bank);

                if (loadResult == FMOD.RESULT.OK)
                {
                    Debug.Log($"{nameof(FMODMasterBankApplier)}: Loading bank file sample data at {filePath}.");

                    var sampleResult = bank.loadSampleData();

                    if (sampleResult == FMOD.RESULT.OK)
                        continue;
                    else
                    {
                        Debug.Log($"{nameof(FMODMasterBankApplier)}: Loading bank file {filePath} sample data failed: {sampleResult}.");

                        result = false;

                        break;
                    }
                }
                else if (loadResult == FMOD.RESULT.ERR_EVENT_ALREADY_LOADED)
                {
                    // An already-loaded bank counts as success, so applying a second time does not
                    // fail.
                    Debug.Log($"{nameof(FMODMasterBankApplier)}: Already loaded {filePath}.");
                    continue;
                }
                else
                {
                    Debug.LogError($"{nameof(FMODMasterBankApplier)}: Loading bank file {filePath} failed: {loadResult}.");

                    result = false;

                    break;
                }
            }

            if (result)
            {
                AudioSettingsController.Instance.ToggleUISoundsEnabled(true);
                AudioSettingsController.Instance.GetBuses();
                // This is queued through Dispatcher, so the emitter starts after this method
                // returns.
                Dispatcher.RunOnMainThread(() => {
                    UIAudioController.Instance.StartFireEmitter();
                });
            }
            else
            {
                OnApplyProcessFailed("Master Bank was not loaded into FMOD correctly!");
            }
        }

        protected override void OnApplyProcessFailed(string _reason = "")
        {
            // Throwing passes the failure to whoever called ApplyUpdatedAsset, such as the base
            // success handler or ApplyPreviouslyDownloaded.
            throw new Exception("FMOD Master Bank application process failed. " + _reason);
        }
    }
}
