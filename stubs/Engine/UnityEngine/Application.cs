// Stand-in for the engine's Application: the data folders, platform and network settings (settable by the host and
// tests), and records of OpenURL and Quit instead of opening a browser or ending the process.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_persistentDataPath;
        private static string s_streamingAssetsPath;

        /// <summary>Where the app keeps its files; a setting, created on first use.</summary>
        public static string persistentDataPath
        {
            get { return Ensure(s_persistentDataPath ?? Path.Combine(DataRoot(), "persistent")); }
            set { s_persistentDataPath = value; }
        }

        /// <summary>Read-only files shipped with the app; a setting, created on first use.</summary>
        public static string streamingAssetsPath
        {
            get { return Ensure(s_streamingAssetsPath ?? Path.Combine(DataRoot(), "StreamingAssets")); }
            set { s_streamingAssetsPath = value; }
        }

        /// <summary>A setting: the platform the player reports (a desktop player by default).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>A setting: how the network can be reached (by default through the local network).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>A setting: the engine version string.</summary>
        public static string unityVersion { get; set; } = "2021.3.5f1";
        /// <summary>A setting: the app's version string.</summary>
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The last address given to OpenURL (null when none).</summary>
        public static string lastOpenedURL { get; private set; }
        /// <summary>Whether Quit was called; the stand-in does not end the process.</summary>
        public static bool quitRequested { get; private set; }

        public static void OpenURL(string _url)
        {
            lastOpenedURL = _url;
            Debug.Log("Application.OpenURL: " + _url);
        }

        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("Application.Quit requested");
        }

        /// <summary>Forgets the OpenURL and Quit records.</summary>
        public static void ResetRecords()
        {
            lastOpenedURL = null;
            quitRequested = false;
        }

        private static string DataRoot() { return Path.Combine(Path.GetTempPath(), "standin-engine"); }

        private static string Ensure(string _path)
        {
            Directory.CreateDirectory(_path);
            return _path;
        }
    }
}
