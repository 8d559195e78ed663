// Stand-in for the FMOD low-level and Studio API handles (namespaces FMOD, FMOD.Studio): result codes, the Studio system
// (loading bank files, listing banks), banks and buses; their state lives in StandIn.FmodState. Nothing plays.
using System.IO;
using System.Linq;
using StandIn;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_EVENT_ALREADY_LOADED,
        ERR_FILE_NOT_FOUND,
        ERR_FORMAT,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM
    }
}

namespace FMOD.Studio
{
    [global::System.Flags]
    public enum LOAD_BANK_FLAGS
    {
        NORMAL = 0
    }

    public struct System
    {
        /// <summary>Loads a bank file; a bank with the same name already loaded gives ERR_EVENT_ALREADY_LOADED.</summary>
        public RESULT loadBankFile(string _filename, LOAD_BANK_FLAGS _flags, out Bank _bank)
        {
            _bank = default(Bank);
            if (!File.Exists(_filename)) return RESULT.ERR_FILE_NOT_FOUND;
            RESULT result = FmodState.Load(_filename, File.ReadAllBytes(_filename), out FmodBank bank);
            if (result == RESULT.OK) _bank = new Bank(bank.path);
            return result;
        }

        public RESULT getBankList(out Bank[] _array)
        {
            _array = FmodState.LoadedBanks().Select(_p => new Bank(_p)).ToArray();
            return RESULT.OK;
        }
    }

    /// <summary>A handle to a loaded bank (default: no bank).</summary>
    public struct Bank
    {
        private readonly string m_path;

        internal Bank(string _path) { m_path = _path; }

        public RESULT loadSampleData()
        {
            lock (FmodState.sync)
            {
                string path = m_path;
                FmodBank bank = FmodState.banks.FirstOrDefault(_b => path != null && _b.path == path);
                if (bank == null) return RESULT.ERR_INVALID_HANDLE;
                bank.sampleDataLoaded = true;
                return RESULT.OK;
            }
        }

        public RESULT getPath(out string _path)
        {
            string path = m_path;
            bool loaded = path != null && FmodState.LoadedBanks().Contains(path);
            _path = loaded ? path : null;
            return loaded ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>A handle to a mixer bus (default: no bus).</summary>
    public struct Bus
    {
        private readonly string m_path;

        internal Bus(string _path) { m_path = _path; }

        public RESULT setMute(bool _mute)
        {
            if (m_path == null) return RESULT.ERR_INVALID_HANDLE;
            lock (FmodState.sync) State().muted = _mute;
            return RESULT.OK;
        }

        public RESULT setVolume(float _volume)
        {
            if (m_path == null) return RESULT.ERR_INVALID_HANDLE;
            if (float.IsNaN(_volume) || _volume < 0f) return RESULT.ERR_INVALID_PARAM;
            lock (FmodState.sync) State().volume = _volume;
            return RESULT.OK;
        }

        private FmodBus State()
        {
            if (!FmodState.buses.TryGetValue(m_path, out FmodBus bus)) FmodState.buses[m_path] = bus = new FmodBus { path = m_path };
            return bus;
        }
    }
}
