// Stand-in for the FMOD for Unity runtime manager (namespace FMODUnity): the Studio system, banks loaded from
// TextAssets (keyed by asset name) and bus lookup; the state lives in StandIn.FmodState. Nothing plays.
using System;
using System.Linq;
using FMOD;
using FMOD.Studio;
using StandIn;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem { get { return new FMOD.Studio.System(); } }

        /// <summary>Loads a bank from the asset's bytes; loading the same asset name again only adds the sample data.</summary>
        public static void LoadBank(TextAsset _asset, bool _loadSamples = false)
        {
            lock (FmodState.sync)
            {
                FmodBank bank = FmodState.banks.FirstOrDefault(_b => _b.key == _asset.name);
                if (bank == null)
                {
                    RESULT result = FmodState.Load(_asset.name, _asset.bytes, out bank);
                    if (result != RESULT.OK && result != RESULT.ERR_EVENT_ALREADY_LOADED) throw new BankLoadException(_asset.name, result);
                    bank.key = _asset.name;
                }
                if (_loadSamples) bank.sampleDataLoaded = true;
            }
        }

        /// <summary>Unloads the bank loaded under this asset name.</summary>
        public static void UnloadBank(string _bankName)
        {
            lock (FmodState.sync)
            {
                FmodBank bank = FmodState.banks.FirstOrDefault(_b => _b.key == _bankName);
                FmodState.banks.Remove(bank);
            }
        }

        /// <summary>A bus of the loaded banks: any bus:/ path once a bank is loaded.</summary>
        public static Bus GetBus(string _path)
        {
            if (_path == null || !_path.StartsWith("bus:/", StringComparison.Ordinal) || FmodState.LoadedBanks().Count == 0)
            {
                throw new BusNotFoundException(_path);
            }
            return new Bus(_path);
        }
    }

    public class BankLoadException : Exception
    {
        public BankLoadException(string _path, RESULT _result) : base("Could not load bank '" + _path + "': " + _result) { }
    }

    public class BusNotFoundException : Exception
    {
        public BusNotFoundException(string _path) : base("Could not find bus '" + _path + "'") { }
    }
}
