// Stand-in for the state inside the FMOD Studio engine (loaded banks, bus volumes and mutes, playing event instances
// and their parameters, global parameters): kept in memory, readable and resettable by tests. Nothing plays.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FMOD;

namespace StandIn
{
    /// <summary>A loaded bank: its path (bank:/Name) and whether its sample data was loaded.</summary>
    public sealed class FmodBank
    {
        public string path;
        public bool sampleDataLoaded;
        internal string key;
    }

    public sealed class FmodBus
    {
        public string path;
        public float volume = 1f;
        public bool muted;
    }

    /// <summary>A playing event instance and its parameter values.</summary>
    public sealed class FmodEvent
    {
        public string path;
        public Dictionary<string, float> parameters = new Dictionary<string, float>();
    }

    public static class FmodState
    {
        internal static readonly object sync = new object();
        internal static readonly List<FmodBank> banks = new List<FmodBank>();
        internal static readonly Dictionary<string, FmodBus> buses = new Dictionary<string, FmodBus>();
        internal static readonly List<FmodEvent> events = new List<FmodEvent>();
        internal static readonly Dictionary<string, float> globals = new Dictionary<string, float>();

        /// <summary>The paths (bank:/Name) of the loaded banks, in load order.</summary>
        public static List<string> LoadedBanks()
        {
            lock (sync) return banks.Select(_b => _b.path).ToList();
        }

        /// <summary>Whether the bank at this path is loaded with its sample data.</summary>
        public static bool SampleDataLoaded(string _bankPath)
        {
            lock (sync) return banks.Any(_b => _b.path == _bankPath && _b.sampleDataLoaded);
        }

        /// <summary>A copy of a bus's volume and mute (the defaults when nothing was set on it).</summary>
        public static FmodBus Bus(string _busPath)
        {
            lock (sync)
            {
                buses.TryGetValue(_busPath, out FmodBus bus);
                return new FmodBus { path = _busPath, volume = bus?.volume ?? 1f, muted = bus?.muted ?? false };
            }
        }

        /// <summary>Copies of the event instances playing now, in start order.</summary>
        public static List<FmodEvent> PlayingEvents()
        {
            lock (sync) return events.Select(_e => new FmodEvent { path = _e.path, parameters = new Dictionary<string, float>(_e.parameters) }).ToList();
        }

        /// <summary>The global parameters set so far and their values.</summary>
        public static Dictionary<string, float> GlobalParameters()
        {
            lock (sync) return new Dictionary<string, float>(globals);
        }

        /// <summary>Forgets every bank, bus setting, playing event and global parameter.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                banks.Clear();
                buses.Clear();
                events.Clear();
                globals.Clear();
            }
        }

        /// <summary>The bank path for a file or asset name: bank:/ and the name without .bytes and .bank.</summary>
        internal static string BankPath(string _name)
        {
            string name = Path.GetFileName(_name);
            foreach (string extension in new[] { ".bytes", ".bank" })
            {
                if (name.EndsWith(extension)) name = name.Substring(0, name.Length - extension.Length);
            }
            return "bank:/" + name;
        }

        /// <summary>Loads a bank from its bytes. A bank file is a RIFF container, so other data is refused.</summary>
        internal static RESULT Load(string _name, byte[] _data, out FmodBank _bank)
        {
            _bank = null;
            if (_data == null || _data.Length < 4 || Encoding.ASCII.GetString(_data, 0, 4) != "RIFF") return RESULT.ERR_FORMAT;
            string path = BankPath(_name);
            lock (sync)
            {
                _bank = banks.FirstOrDefault(_b => _b.path == path);
                if (_bank != null) return RESULT.ERR_EVENT_ALREADY_LOADED;
                _bank = new FmodBank { path = path };
                banks.Add(_bank);
                return RESULT.OK;
            }
        }
    }
}
