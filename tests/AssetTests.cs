using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using BugsnagUnity;
using Evleren.Core.FirebaseFriends;
using Firebase.Storage;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Ardent.Networking;
using Wellatec.Core.UI.ViewModels;
using Xunit;

/// <summary>Asset bundles from storage, the download bar, required assets, dataset unpacking and the cache.</summary>
public class AssetTests : ClientTest
{
    public AssetTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>The app has started (its first frame has run) before a user does anything.</summary>
    private AssetBundleHandler Started()
    {
        RunUntil(() => MenuLoads() == 1);
        return scene.assetBundleHandler;
    }

    /// <summary>The storage path the client asks for a bundle on this platform (LinuxPlayer) and engine version.</summary>
    public static string ServerBundle(string _name)
    {
        return Path.Combine(FirebaseStorage.root, "_assets", "202135f1", "standalonelinux64", _name + "standalonelinux64");
    }

    /// <summary>A bank as its bytes come in a bundle: a RIFF container.</summary>
    private static TextAsset Bank(string _name)
    {
        return new TextAsset(Encoding.ASCII.GetBytes("RIFF" + _name)) { name = _name };
    }

    private static string Persistent(params string[] _parts)
    {
        return Path.Combine(new[] { Application.persistentDataPath }.Concat(_parts).ToArray());
    }

    /// <summary>Whether a dialogue with this header is open.</summary>
    public static bool Shown(string _header)
    {
        return Object.FindObjectsOfType<DialogueBoxVM>().Any(_d => _d.headerText == _header);
    }

    [Fact]
    public void BundlesDownloadOnceLoadWithTheirBanksAndUnload()
    {
        AssetBundleHandler handler = Started();
        AssetBundle.WriteFile(ServerBundle("siren"), "assets/stages/siren.prefab", "assets/fmodbanks/siren.bytes");
        AssetBundle.WriteFile(ServerBundle("forest"), "assets/stages/forest.prefab", "assets/fmodbanks/forest.bytes");
        AssetBundle.WriteFile(ServerBundle("cave"), "assets/stages/caveentrance.prefab");
        AssetBundle.RegisterAsset("sirenstandalonelinux64", "assets/fmodbanks/siren.bytes", Bank("siren"));
        AssetBundle.RegisterAsset("foreststandalonelinux64", "assets/fmodbanks/forest.bytes", Bank("forest"));

        Assert.True(Run(() => handler.DownloadAssetBundleFromFirebase("siren")));
        Assert.True(File.Exists(Persistent("AssetBundles", "sirenstandalonelinux64")));
        Assert.Empty(Directory.GetFiles(Persistent("TempAssetBundles")));
        Assert.Equal(new[] { "bank:/siren" }, FmodState.LoadedBanks());

        // A cached bundle is not fetched again: the server copy is gone.
        File.Delete(ServerBundle("siren"));
        Assert.True(Run(() => handler.DownloadAssetBundleFromFirebase("siren")));

        Assert.True(Run(() => handler.DownloadMultipleAssetBundlesFromFirebase(new List<string> { "forest", "cave", "forest" })));
        Do(() =>
        {
            Assert.Equal(3, handler.loadedAssetBundles.Count);
            Assert.IsType<GameObject>(handler.LoadObjectFromBundle("siren"));
            (Object asset, AssetBundle bundle) = handler.LoadObjectFromBundleAndReturnBundle("caveentrance");
            Assert.Equal("caveentrance", asset.name);
            Assert.Same(handler.FindLoadedBundle("CAVE"), bundle);
            Assert.NotNull(handler.LoadObjectFromBundle("forest", "forest"));
            Assert.NotNull(handler.LoadObjectFromBundle("forest", "Forest"));
            Assert.Null(handler.LoadObjectFromBundle(handler.FindLoadedBundle("siren"), "caveentrance"));
        });
        Assert.Equal(new[] { "bank:/siren", "bank:/forest" }, FmodState.LoadedBanks());

        // Not on the server: false, the error popup, a report, nothing cached.
        Assert.False(Run(() => handler.DownloadAssetBundleFromFirebase("ghost")));
        RunUntil(() => Shown("File Not Found"));
        Assert.Contains(Bugsnag.notified, _e => _e is FileNotFoundException);
        Assert.False(File.Exists(Persistent("AssetBundles", "ghoststandalonelinux64")));
        Assert.False(Run(() => handler.DownloadMultipleAssetBundlesFromFirebase(new List<string> { "forest", "ghost" })));

        Do(() => handler.UnloadAllAssetBundles(true, true));
        Assert.Empty(handler.loadedAssetBundles);
        Assert.Empty(FmodState.LoadedBanks());

        // Two loads of the same cached bundle at once both finish with it loaded.
        System.Threading.Tasks.Task<bool> first = null, second = null;
        Do(() =>
        {
            first = handler.DownloadAssetBundleFromFirebase("forest", false);
            second = handler.DownloadAssetBundleFromFirebase("forest", false);
        });
        RunUntil(() => first.IsCompleted && second.IsCompleted);
        Assert.True(first.Result && second.Result);
        Assert.Single(handler.loadedAssetBundles);
    }

    [Fact]
    public void DownloadBarShowsDownloadThenUnpackFromItsOwnFiles()
    {
        AssetBundleHandler handler = Started();
        // A developer's bar lists the assets it downloads.
        Do(() => scene.appManager.isDev = true);
        // Megabytes of asset names, so the bar counts megabytes.
        AssetBundle.WriteFile(ServerBundle("cards_01"), Enumerable.Range(0, 90000).Select(_i => "assets/cards/card" + _i.ToString("D6") + ".prefab").ToArray());
        AssetBundle.WriteFile(ServerBundle("cards_02"), Enumerable.Range(0, 40000).Select(_i => "assets/cards/card" + _i.ToString("D6") + ".prefab").ToArray());

        foreach (string bundle in new[] { "cards_01", "cards_02" })
        {
            float megabytes = new FileInfo(ServerBundle(bundle)).Length / 1048576f;
            List<string> texts = new List<string>();
            List<string> progress = new List<string>();
            List<string> listed = new List<string>();
            System.Threading.Tasks.Task<bool> download = null;
            Do(() => download = handler.DownloadAssetBundleFromFirebase(bundle));
            RunUntil(() =>
            {
                LoadingVM window = Object.FindObjectOfType<LoadingVM>();
                if (window != null && window.showLoadingBar && !texts.Contains(window.loadingText)) texts.Add(window.loadingText);
                LoadingBarVM bar = window != null ? window.GetComponentInChildren<LoadingBarVM>() : null;
                if (bar != null && !progress.Contains(bar.progressText)) progress.Add(bar.progressText);
                if (bar != null && !listed.Contains(bar.debugText)) listed.Add(bar.debugText);
                return download.IsCompleted;
            });
            Assert.True(download.Result);
            Assert.Equal(new[] { "Downloading Files...", "Unpacking Files..." }, texts);
            Assert.Contains(listed, _text => _text.StartsWith(bundle));
            // The second bar counts only its own file, not the one before.
            Assert.Contains($"{megabytes:F2}/{megabytes:F2}MB", progress);
            Assert.Contains("100%", progress);
            RunUntil(() => Object.FindObjectOfType<LoadingVM>() == null);
        }

        // Not on the server: the bar closes and forgets the asset.
        Assert.False(Run(() => handler.DownloadMultipleAssetBundlesFromFirebase(new List<string> { "cards_01", "ghost" })));
        RunUntil(() => Object.FindObjectOfType<LoadingVM>() == null);
        Assert.Empty(scene.downloadManager.currentAssets);
    }

    /// <summary>The master banks' zip in the Storage stand-in folder, where the required asset row names it; gives its path.</summary>
    public static string MasterBanksZip()
    {
        string zip = Path.Combine(FirebaseStorage.root, "required", "FMODMasterBanks.zip");
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            foreach (string bank in new[] { "Master.bank", "Master.strings.bank" })
            {
                using (Stream stream = archive.CreateEntry(bank).Open()) stream.Write(Encoding.ASCII.GetBytes("RIFF" + bank));
            }
        }
        return zip;
    }

    [Fact]
    public void RequiredBanksDownloadWhenNewerAndApplyFromDiskOtherwise()
    {
        string zip = MasterBanksZip();
        Rows("insert into requiredasset values ($1, $2, $3), ($4, $5, $6)", "required/FMODMasterBanks.zip", 2, "link", "required/Fonts.zip", 1, "link");
        string versionKey = "RequiredAssetVersion_required/FMODMasterBanks.zip";

        // The app's start runs the update: version 2 is newer than none, so it is downloaded, unzipped and loaded.
        RunUntil(() => PlayerPrefs.GetInt(versionKey, -1) == 2);
        Assert.Equal(new[] { "bank:/Master", "bank:/Master.strings" }, FmodState.LoadedBanks());
        Assert.True(FmodState.SampleDataLoaded("bank:/Master.strings"));
        Assert.Equal(new[] { "Master.bank", "Master.strings.bank" }, Directory.GetFiles(Persistent("Required Assets", "FMODMasterBanks")).Select(Path.GetFileName).OrderBy(_f => _f));
        Assert.Contains(EngineLoop.log, _l => _l.message.Contains("No applier for required asset required/Fonts.zip"));

        // The current version is applied from disk on the next start (the server copy is gone).
        File.Delete(zip);
        FmodState.Reset();
        Reboot();
        RunUntil(() => FmodState.LoadedBanks().Count == 2);

        // A newer version that is not on the server fails and keeps the stored one.
        Rows("update requiredasset set versionnumber = 3 where requiredasset = $1", "required/FMODMasterBanks.zip");
        Reboot();
        RunUntil(() => EngineLoop.log.Any(_l => _l.message.Contains("Updating required/FMODMasterBanks.zip failed")));
        Assert.Equal(2, PlayerPrefs.GetInt(versionKey, -1));
        Assert.Equal(2, Directory.GetFiles(Persistent("Required Assets", "FMODMasterBanks")).Length);
    }

    /// <summary>Starts the app again on the same data folder.</summary>
    private void Reboot()
    {
        Do(() => scene = ClientScene.Boot(new HostSettings { dataFolder = dataFolder }));
    }

    private static int MenuLoads()
    {
        return SceneManager.loadedScenes.Count(_s => _s == ClientScene.BuildScenes[2]);
    }

    [Fact]
    public void DatasetsUnpackFromStreamingAssetsThenTheMenuLoads()
    {
        Started();
        foreach (string dataset in ClientScene.Datasets)
        {
            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Vuforia"));
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Vuforia", dataset + ".dat"), dataset + " data");
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Vuforia", dataset + ".xml"), "<" + dataset + "/>");
        }

        Do(() => scene.obbInitialiser.UnpackDatasetsFromStreamingAssets());
        RunUntil(() => MenuLoads() == 2);
        Assert.Equal("HighFantasy data", File.ReadAllText(Persistent("Vuforia", "HighFantasy.dat")));
        Assert.Equal("<PrintAndPlay/>", File.ReadAllText(Persistent("Vuforia", "PrintAndPlay.xml")));

        // An older copy is replaced.
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Vuforia", "HighFantasy.dat"), "new");
        Do(() => scene.obbInitialiser.UnpackDatasetsFromStreamingAssets());
        RunUntil(() => MenuLoads() == 3);
        Assert.Equal("new", File.ReadAllText(Persistent("Vuforia", "HighFantasy.dat")));

        // A file missing from the streaming assets keeps the copy there is.
        File.Delete(Path.Combine(Application.streamingAssetsPath, "Vuforia", "HighFantasy.dat"));
        Do(() => scene.obbInitialiser.UnpackDatasetsFromStreamingAssets());
        RunUntil(() => MenuLoads() == 4);
        Assert.Equal("new", File.ReadAllText(Persistent("Vuforia", "HighFantasy.dat")));
    }

    [Fact]
    public void ObbDownloadReplacesTheExpansionFileThenTheMenuLoads()
    {
        Started();
        string obbName = "main.1.com.Wellatec.ArdentRoleplay.obb";
        Directory.CreateDirectory(Persistent("obb"));
        File.WriteAllText(Persistent("obb", obbName), "old");
        Directory.CreateDirectory(Path.Combine(FirebaseStorage.root, "AndroidOBB", "Developer", "Test"));
        File.WriteAllText(Path.Combine(FirebaseStorage.root, "AndroidOBB", "Developer", "Test", obbName), "new");
        MethodInfo downloadObb = typeof(AndroidOBBInitialiser).GetMethod("DownloadOBB", BindingFlags.Instance | BindingFlags.NonPublic);

        // No code calls it (an obsolete step): it is run as its scene once did.
        Do(() => downloadObb.Invoke(scene.obbInitialiser, null));
        RunUntil(() => MenuLoads() == 2, 20);
        Assert.Equal("new", File.ReadAllText(Persistent("obb", obbName)));

        // Not on the server: the expansion file there is stays, and the menu still loads.
        File.Delete(Path.Combine(FirebaseStorage.root, "AndroidOBB", "Developer", "Test", obbName));
        Do(() => downloadObb.Invoke(scene.obbInitialiser, null));
        RunUntil(() => MenuLoads() == 3, 20);
        Assert.Equal("new", File.ReadAllText(Persistent("obb", obbName)));
    }

    [Fact]
    public void ClearCacheRemovesBundlesAndRenders()
    {
        AssetBundleHandler handler = Started();
        AssetBundle.WriteFile(ServerBundle("siren"), "assets/stages/siren.prefab");
        Assert.True(Run(() => handler.DownloadAssetBundleFromFirebase("siren", false)));
        Directory.CreateDirectory(Persistent("TempAssetBundles"));
        File.WriteAllText(Persistent("TempAssetBundles", "partial"), "x");
        Directory.CreateDirectory(Persistent("ImageRenders", "Characters"));
        File.WriteAllText(Persistent("ImageRenders", "stage.png"), "x");
        File.WriteAllText(Persistent("ImageRenders", "Characters", "hero.png"), "x");
        File.WriteAllText(Persistent("keep.txt"), "x");

        SettingsMenuVM settings = null;
        Do(() => settings = scene.interfaceFactory.CreateNewInterface(scene.Window<SettingsMenuVM>("SettingsMenu")).GetComponent<SettingsMenuVM>());
        Do(() => settings.OnClearCacheButtonPressed());
        Assert.False(Directory.Exists(Persistent("AssetBundles")));
        Assert.False(Directory.Exists(Persistent("TempAssetBundles")));
        Assert.Empty(Directory.GetFiles(Persistent("ImageRenders"), "*", SearchOption.AllDirectories));
        Assert.True(File.Exists(Persistent("keep.txt")));
        Assert.True(Shown("Cache Cleared"));

        // Without the bundle handler only the renders are cleared.
        Directory.CreateDirectory(Persistent("AssetBundles"));
        File.WriteAllText(Persistent("ImageRenders", "stage.png"), "x");
        Do(() => Object.DestroyImmediate(scene.assetBundleHandler));
        Do(() => settings.OnClearCacheButtonPressed());
        Assert.True(Directory.Exists(Persistent("AssetBundles")));
        Assert.False(File.Exists(Persistent("ImageRenders", "stage.png")));
    }
}
