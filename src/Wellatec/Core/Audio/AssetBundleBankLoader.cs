/*
 * Loads FMOD banks stored as TextAssets in already-loaded asset bundles and records their names so
 * they can be unloaded together. Names already recorded are skipped on later loads, and unloading
 * releases every recorded bank and empties the record.
 */
using System;
using System.Linq;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

namespace Wellatec.Core.Audio
{
    /// <summary>
    /// This library unpacks and loads FMOD banks from an assetbundle.
    /// </summary>
    public class AssetBundleBankLoader
    {
        #region Private Members
        /// <summary>
        /// Names of the bank assets loaded through this instance, used to keep the same bank from
        /// being loaded twice.
        /// </summary>
        List<string> m_loadedBanks = new List<string>();
        #endregion

        #region Public Methods
        public void LoadUnpackedFMODBanks(List<AssetBundle> _loadedAssetBundles)
        {
            const string className = "AssetBundleBankLoader";

            Debug.Log($"{className}: Loading FMOD banks. (Currently loaded: {m_loadedBanks.Count})");

            int numBanksLoaded = 0;

            foreach (AssetBundle bundle in _loadedAssetBundles)
            {
                // Only asset paths containing 'fmodbanks' are treated as banks, and other assets
                // in the bundle are ignored.
                var bankPathNames = bundle.GetAllAssetNames().ToList().FindAll(name => name.Contains("fmodbanks"));
                foreach (string bankPath in bankPathNames)
                {
                    TextAsset bankReference = bundle.LoadAsset<TextAsset>(bankPath);
                    if (!m_loadedBanks.Contains(bankReference.name))
                    {
                        FMODUnity.RuntimeManager.LoadBank(bankReference, false);
                        m_loadedBanks.Add(bankReference.name);
                        ++numBanksLoaded;
                    }
                }
            }

            Debug.Log($"{className}: Loaded {numBanksLoaded} new banks. (Currently loaded: {m_loadedBanks.Count})");
        }

        public void UnloadFMODBanks()
        {
            Debug.Log($"AssetBundleBankLoader: Unloading FMOD banks.");

            foreach (string bank in m_loadedBanks)
            {
                FMODUnity.RuntimeManager.UnloadBank(bank);
            }

            // Emptying the list lets a later LoadUnpackedFMODBanks load the same banks again.
            m_loadedBanks.Clear();
        }
        #endregion
    }
}
