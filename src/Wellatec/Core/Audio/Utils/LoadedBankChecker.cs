/*
 * Logs once at start how many banks the FMOD Studio system has loaded, and each bank's path, or
 * that none are loaded.
 */
using FMODUnity;
using UnityEngine;

namespace Wellatec.Core.Audio.Utils
{
    public class LoadedBankChecker : MonoBehaviour
    {
        private void Start()
        {
            // Because this runs in Start, it shows only the banks that are loaded by the time this
            // component starts.
            RuntimeManager.StudioSystem.getBankList(out var banks);
            if (banks.Length != 0)
            {
                Debug.Log($"{nameof(LoadedBankChecker)}: There are currently {banks.Length} banks loaded:");
                foreach (var bank in banks)
                {
                    // A failing getPath gives a null name, and that is what is logged.
                    bank.getPath(out string bankName);
                    Debug.Log(bankName);
                }
            }
            else { Debug.Log("LoadedBankChecker: There are no banks currently loaded."); }
        }
    }
}
