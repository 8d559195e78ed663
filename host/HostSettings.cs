using System;
using System.IO;

namespace Host
{
    /// <summary>The settings the host gives the client: every address points at this machine.</summary>
    public class HostSettings
    {
        public string backendHost = "http://127.0.0.1";
        public string userPort = "3000";
        public string stagingPort = "3001";
        public string analyticsUri = "http://127.0.0.1:3000/analytics";
        public string notificationServer = "127.0.0.1";
        public string dataFolder = Path.Combine(Path.GetTempPath(), "client-host");

        /// <summary>Settings from the environment (HOST_BACKEND, HOST_DATA), else the defaults.</summary>
        public static HostSettings FromEnvironment()
        {
            HostSettings settings = new HostSettings();
            settings.backendHost = Environment.GetEnvironmentVariable("HOST_BACKEND") ?? settings.backendHost;
            settings.dataFolder = Environment.GetEnvironmentVariable("HOST_DATA") ?? settings.dataFolder;
            return settings;
        }
    }
}
