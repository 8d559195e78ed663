// Stand-in for the Google Play OBB downloader plugin: expansion files live in an "obb" folder under persistentDataPath;
// on this machine there is none unless one is put there.
using System.IO;
using System.Linq;
using UnityEngine;

public interface IGooglePlayObbDownloader
{
    int ObbVersion { get; }
    string GetExpansionFilePath();
    string GetMainOBBPath();
}

public static class GooglePlayObbDownloadManager
{
    private static readonly GooglePlayObbDownloader s_downloader = new GooglePlayObbDownloader();

    public static IGooglePlayObbDownloader GetGooglePlayObbDownloader() { return s_downloader; }

    private sealed class GooglePlayObbDownloader : IGooglePlayObbDownloader
    {
        /// <summary>The installed version code (the stand-in's app is version 1).</summary>
        public int ObbVersion { get { return 1; } }

        public string GetExpansionFilePath() { return Path.Combine(Application.persistentDataPath, "obb"); }

        /// <summary>The main expansion file of this version, or null when there is none.</summary>
        public string GetMainOBBPath()
        {
            string folder = GetExpansionFilePath();
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "main." + ObbVersion + ".*.obb").FirstOrDefault() : null;
        }
    }
}
