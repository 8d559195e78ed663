/*
 * Exercises the client's audio through a running scene: FMOD banks loaded from asset bundles, the
 * ambience controller and its parameters, bus settings kept per role, UI sounds that wait for the
 * master banks, the ambience preview popup and the settings menu. Calls that touch the scene go
 * through Do, and RunUntil or EngineLoop.RunFrames advance frames until a result shows. Assertions
 * read FmodState for banks, playing events, buses and global parameters, and EngineLoop.log for
 * the messages the components write.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evleren.Ardent.Data;
using FMODUnity;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.Audio;
using Wellatec.Core.Audio.Utils;
using Wellatec.Core.UI.ViewModels;
using Xunit;

public class AudioTests : ClientTest
{
    public AudioTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>Loads a bundle file listing the assets; each fmodbanks asset holds a RIFF bank named as the engine
    /// names an imported asset (its file name without extension).</summary>
    private AssetBundle Bundle(string _name, params string[] _assets)
    {
        // The bundle file goes under this test's data folder, and RegisterAsset uses the same
        // _name as its key, so the load below finds the bank assets registered here.
        string path = Path.Combine(dataFolder, "bundles", _name);
        AssetBundle.WriteFile(path, _assets);
        // Only paths containing fmodbanks get a bank, so a prefab such as
        // assets/stages/siren.prefab is listed in the bundle but has no registered asset.
        foreach (string asset in _assets.Where(_a => _a.Contains("fmodbanks")))
        {
            // GetFileNameWithoutExtension turns assets/fmodbanks/master.strings.bank.bytes into
            // master.strings.bank, which the tests below expect to load as bank:/master.strings.
            AssetBundle.RegisterAsset(_name, asset, new TextAsset(Encoding.ASCII.GetBytes("RIFF\0\0\0\0FEV ")) { name = Path.GetFileNameWithoutExtension(asset) });
        }
        AssetBundleCreateRequest request = null;
        // The request is started inside a frame, then frames run until isDone, so assetBundle is
        // read only after the load has finished.
        Do(() => request = AssetBundle.LoadFromFileAsync(path));
        RunUntil(() => request.isDone);
        return request.assetBundle;
    }

    /// <summary>
    /// Matches a substring in any message logged so far, so a message from an earlier frame still
    /// counts.
    /// </summary>
    private static bool Logged(string _text)
    {
        return EngineLoop.log.Any(_l => _l.message.Contains(_text));
    }

    private static FmodEvent Playing(string _path)
    {
        // Null when the event is not playing; SingleOrDefault throws if two instances of the same
        // path play at once.
        return FmodState.PlayingEvents().SingleOrDefault(_e => _e.path == _path);
    }

    [Fact]
    public void BanksLoadFromBundlesOnceAndTheCheckersLogThem()
    {
        // One frame before any bank loads lets the scene's checkers report the empty state.
        EngineLoop.RunFrames(1);
        Assert.True(Logged("LoadedBankChecker: There are no banks currently loaded."));
        Assert.True(Logged("EmitterPlayingChecker: Event emitter on FireEmitter is not playing."));

        AssetBundle core = Bundle("core", "assets/fmodbanks/master.bank.bytes", "assets/fmodbanks/master.strings.bank.bytes", "assets/stages/siren.prefab");
        // The same bank packed in a second bundle loads once.
        AssetBundle siren = Bundle("siren", "assets/fmodbanks/master.bank.bytes", "assets/fmodbanks/siren.bank.bytes");
        // core holds two banks and siren two, with master in both, so five bank assets give three
        // new banks.
        AssetBundleBankLoader loader = new AssetBundleBankLoader();
        Do(() => loader.LoadUnpackedFMODBanks(new List<AssetBundle> { core, siren }));
        Assert.Equal(new[] { "bank:/master", "bank:/master.strings", "bank:/siren" }, FmodState.LoadedBanks());
        Assert.True(Logged("AssetBundleBankLoader: Loaded 3 new banks. (Currently loaded: 3)"));

        // The ambience plays before the checker is added, so the checker on AmbienceController
        // finds its emitter playing.
        Do(() => scene.ambience.PlayAmbience("event:/AMB/Forest"));
        Do(() => new GameObject("BankCheck").AddComponent<LoadedBankChecker>());
        Do(() => scene.ambience.gameObject.AddComponent<EmitterPlayingChecker>());
        // A checker on an object without an emitter says so.
        Do(() => new GameObject("NoEmitter").AddComponent<EmitterPlayingChecker>());
        EngineLoop.RunFrames(2);
        Assert.True(Logged("LoadedBankChecker: There are currently 3 banks loaded:"));
        // Each loaded bank path is logged as a message of its own after the count line, hence the
        // exact comparison.
        Assert.Contains(EngineLoop.log, _l => _l.message == "bank:/master.strings");
        Assert.True(Logged("EmitterPlayingChecker: Event emitter on AmbienceController is playing."));
        Assert.True(Logged("EmitterPlayingChecker: Could not find event emitter on NoEmitter."));

        // Unloading through the same loader that loaded the banks leaves none loaded.
        Do(() => loader.UnloadFMODBanks());
        Assert.Empty(FmodState.LoadedBanks());
    }

    [Fact]
    public void AmbiencePlaysStopsAndTakesParametersOnlyForItsEvent()
    {
        AmbienceController ambience = scene.ambience;
        Do(() => ambience.PlayAmbience("event:/AMB/Forest"));
        // A second request for the event already playing neither starts another instance nor logs
        // again.
        Do(() => ambience.PlayAmbience("event:/AMB/Forest"));
        Assert.Single(FmodState.PlayingEvents());
        Assert.Single(EngineLoop.log, _l => _l.message == "AmbienceController: Now playing event:/AMB/Forest.");

        // The last argument picks a parameter on the playing event (false) or a global parameter
        // (true).
        Do(() => ambience.ChangeParameter("event:/AMB/Forest", "wind", 0.5f, false));
        // A parameter for an ambience that is not the one playing is ignored.
        Do(() => ambience.ChangeParameter("event:/AMB/Cave", "wind", 0.9f, false));
        // The global change is dropped as well, since its event is not the one playing, so the
        // global list stays empty.
        Do(() => ambience.ChangeParameter("event:/AMB/Cave", "rain", 1f, true));
        Assert.Equal(0.5f, Playing("event:/AMB/Forest").parameters["wind"]);
        Assert.Empty(FmodState.GlobalParameters());

        Do(() => ambience.ChangeParameter("event:/AMB/Forest", "time", 12f, true));
        Do(() => ambience.ChangeParameter("event:/AMB/Forest", "time", 18f, true));
        Assert.Equal(18f, FmodState.GlobalParameters()["time"]);
        // Two changes to the same global parameter leave a single StudioGlobalParameterTrigger on
        // the controller.
        Assert.Single(ambience.GetComponents<StudioGlobalParameterTrigger>());
        Assert.Equal(18f, ambience.GetCurrentValueOfGlobalParameter("time"));
        // -1 is the answer for a global parameter that was never set.
        Assert.Equal(-1f, ambience.GetCurrentValueOfGlobalParameter("rain"));

        // A path without AMB is warned about but plays, in place of the last one.
        Do(() => ambience.PlayAmbience("event:/Music/Theme"));
        Assert.True(Logged("does not contain 'AMB' - event:/Music/Theme"));
        Assert.Equal(new[] { "event:/Music/Theme" }, FmodState.PlayingEvents().Select(_e => _e.path));

        // After a stop the same path starts again, so stopping also clears the current event.
        Do(() => ambience.StopAmbience());
        Assert.Empty(FmodState.PlayingEvents());
        Do(() => ambience.PlayAmbience("event:/Music/Theme"));
        Assert.NotNull(Playing("event:/Music/Theme"));
    }

    [Fact]
    public void BusChoicesAreKeptPerRoleAndAppliedOnSessionStart()
    {
        // GetBuses runs after the master bank is loaded, so the buses it looks up exist.
        AssetBundle core = Bundle("core", "assets/fmodbanks/master.bank.bytes");
        Do(() => new AssetBundleBankLoader().LoadUnpackedFMODBanks(new List<AssetBundle> { core }));
        AudioSettingsController settings = scene.audioSettings;
        Do(() => settings.GetBuses());

        // The second argument picks the role: true sets the GM choice, false the player's, and
        // each mutes its bus right away.
        Do(() => settings.ToggleGlobalBusEnabled(false, true));
        Do(() => settings.TogglePersonalBusEnabled(false, false));
        Assert.True(FmodState.Bus("bus:/Global").muted);
        Assert.True(FmodState.Bus("bus:/Personal").muted);
        // Only the GM's global choice is stored under gmGlobalBusEnabled; the player's global and
        // the GM's personal choice stay enabled.
        Assert.Equal(0, PlayerPrefs.GetInt("gmGlobalBusEnabled", 1));
        Assert.True(settings.playerGlobalBusEnabled);
        Assert.True(settings.gmPersonalBusEnabled);
        Assert.False(settings.playerPersonalBusEnabled);

        // false applies the player's choices (global on, personal off) and true the GM's (global
        // off, personal on).
        Do(() => settings.ToggleBusesEnabledOnSessionStart(false));
        Assert.False(FmodState.Bus("bus:/Global").muted);
        Assert.True(FmodState.Bus("bus:/Personal").muted);
        Do(() => settings.ToggleBusesEnabledOnSessionStart(true));
        Assert.True(FmodState.Bus("bus:/Global").muted);
        Assert.False(FmodState.Bus("bus:/Personal").muted);
        Assert.False(settings.gmGlobalBusEnabled);

        // The volume reaches the UI bus and is stored under uiSoundsVolume.
        Do(() => settings.ChangeUISoundsBusVolume(0.25f));
        Assert.Equal(0.25f, FmodState.Bus("bus:/UI").volume);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("uiSoundsVolume", 1f));

        // A second controller (a scene carrying one again) removes only itself.
        GameObject copy = null;
        // A frame passes so the copy's start runs; Instance still points at the scene's controller
        // and only the copy's component is gone.
        Do(() => copy = new GameObject("AudioSettingsCopy", typeof(AudioSettingsController)));
        EngineLoop.RunFrames(1);
        Assert.Same(settings, AudioSettingsController.Instance);
        Assert.Null(copy.GetComponent<AudioSettingsController>());
    }

    [Fact]
    public void UISoundsPlayOnceTheMasterBanksAreApplied()
    {
        // Without the master banks nothing plays: they are listed as a required asset, but not on the server yet, so
        // the start's update fails.
        Rows("insert into requiredasset values ($1, $2, $3)", "required/FMODMasterBanks.zip", 1, "link");
        // Waits for both the menu and the failed update, so the sound calls below run with no
        // master banks loaded.
        RunUntil(() => scene.menu != null && Logged("Updating required/FMODMasterBanks.zip failed"));
        Do(() => scene.menu.PlayConfirmUISound());
        Do(() => scene.uiAudio.PlayUISound(UISounds.e_loading, false));
        Do(() => scene.uiAudio.StartFireEmitter());
        // None of the three calls started an event.
        Assert.Empty(FmodState.PlayingEvents());
        Do(() => scene.uiAudio.StopLoadingSound());
        Do(() => scene.uiAudio.StopFireEmitter());
        // With no loading sound playing, the stop call logs nothing.
        Assert.False(Logged("Stopping loading sound"));

        // On the server, the master banks are applied on the next start: the fire loop starts, a menu button's confirm
        // plays on the click emitter and a loading window plays the loading sound on its own.
        AssetTests.MasterBanksZip();
        // The app starts again on the same data folder, so the required asset row is read again
        // and the zip is now found.
        Do(() => scene = Host.ClientScene.Boot(new Host.HostSettings { dataFolder = dataFolder }));
        RunUntil(() => Playing("event:/!USER/UI_Fire") != null && scene.menu != null);
        Do(() => scene.menu.PlayConfirmUISound());
        Do(() => scene.interfaceFactory.CreateNewInterface(scene.Window<LoadingVM>("Loading")).GetComponent<LoadingVM>().Setup("Loading"));
        // The fire loop starts first on boot, then the confirm, then the loading sound that the
        // window's Setup starts.
        Assert.Equal(new[] { "event:/!USER/UI_Fire", "event:/!USER/UI_Confirm", "event:/!USER/UI_Load" }, FmodState.PlayingEvents().Select(_e => _e.path));
        Do(() => scene.uiAudio.StopLoadingSound());
        Assert.True(Logged("Stopping loading sound"));

        // A copy with one emitter says it cannot play the loading sound, and the scene's controller stays.
        Do(() => new GameObject("UIAudioCopy", typeof(UIAudioController)));
        // A UIAudioController whose object has a single StudioEventEmitter logs this line, and the
        // scene's controller stays the instance.
        Assert.True(Logged("UIAudioController: Could only find one StudioEventEmitter on UIAudioCopy!"));
        Assert.Same(scene.uiAudio, UIAudioController.Instance);
    }

    [Fact]
    public void AmbiencePreviewPlaysAStagesAmbiencesAndAppliesTheirFmodParameters()
    {
        scene.Load("GMCreationKit");
        ViewStateScriptable stage = ScriptableObject.CreateInstance<ViewStateScriptable>();
        // One local parameter, one global and one hidden, each with a default that the checks
        // below look for.
        stage.Ambiences.Add(new Ambience
        {
            ambienceName = "Forest",
            ambiencePath = "event:/AMB/Forest",
            parameterList =
            {
                new ArdentAmbienceParameter { eventParameter = "wind_strength", paramDisplayName = "Wind Strength", paramDefaultValue = 0.3f, paramMax = 1f },
                new ArdentAmbienceParameter { eventParameter = "time_of_day", paramDisplayName = "Time of Day", isGlobal = true, paramDefaultValue = 12f, paramMax = 24f },
                new ArdentAmbienceParameter { eventParameter = "storm", paramDisplayName = "Storm", paramHidden = true, paramDefaultValue = 0.2f, paramMax = 1f }
            }
        });
        stage.Ambiences.Add(new Ambience { ambienceName = "Cave", ambiencePath = "event:/AMB/Cave" });
        Do(() =>
        {
            ViewStateSelector selector = new GameObject("Stage").AddComponent<ViewStateSelector>();
            selector.viewstateScriptable = stage;
            // The selector is put in the encounter manager's m_viewSelect, which the popup reads
            // to find the stage's ambiences.
            Host.ClientScene.Set(scene.encounterManager, "m_viewSelect", selector);
            scene.encounterManager.OpenAmbiencePreviewPopup();
        });
        AmbiencePreviewPopupVM popup = scene.interfaceFactory.GetComponentInChildren<AmbiencePreviewPopupVM>();
        // A heading row comes first, then one button per ambience in the stage's order.
        Assert.Equal(new[] { "Ambience", "Forest", "Cave" }, popup.ambienceButtons.Select(_b => _b.elementName));

        // The heading row is not a button: pressing it plays nothing.
        Do(() => popup.ambienceButtons[0].PressButton());
        Assert.Empty(FmodState.PlayingEvents());

        Do(() => popup.ambienceButtons[1].PressButton());
        Assert.Equal(new[] { false, true, false }, popup.ambienceButtons.Select(_b => _b.isSelected));
        // Only the visible parameters get rows, after a heading row.
        Assert.Equal(new[] { "Parameters", "Wind Strength", "Time of Day" }, popup.parameterButtons.Select(_p => _p.elementName));
        // The hidden parameter gets no row and is reset to its default under its FMOD name.
        Assert.Equal(0.2f, Playing("event:/AMB/Forest").parameters["storm"]);

        // Applying a row sends its default under the FMOD name: 0.3 to the event's wind_strength
        // and 12 to the global time_of_day.
        Do(() => popup.parameterButtons[1].OnApplyButtonPressed());
        Do(() => popup.parameterButtons[2].OnApplyButtonPressed());
        Assert.Equal(0.3f, Playing("event:/AMB/Forest").parameters["wind_strength"]);
        Assert.Equal(12f, FmodState.GlobalParameters()["time_of_day"]);
        Assert.DoesNotContain("Wind Strength", Playing("event:/AMB/Forest").parameters.Keys);

        // A global parameter changed meanwhile shows its current value; debug builds list hidden ones, locked.
        Do(() => scene.ambience.ChangeParameter("event:/AMB/Forest", "time_of_day", 18f, true));
        // From here on the popup is built as in a debug build.
        Debug.isDebugBuild = true;
        // Cave replaces Forest, and having no parameters it gets only the heading row.
        Do(() => popup.ambienceButtons[2].PressButton());
        Assert.Equal(new[] { "event:/AMB/Cave" }, FmodState.PlayingEvents().Select(_e => _e.path));
        Assert.Single(popup.parameterButtons);
        Do(() => popup.ambienceButtons[1].PressButton());
        // The global row shows 18, the value set while Cave was selected, not its default of 12.
        Assert.Equal(18f, popup.parameterButtons[2].currentValue);
        Assert.Equal("Storm [HIDDEN]", popup.parameterButtons[3].elementName);
        Assert.False(popup.parameterButtons[3].interactable);

        // Closing stops the ambience, and the popup is gone after a frame.
        Do(() => popup.OnCloseButtonPressed());
        EngineLoop.RunFrames(1);
        Assert.Empty(FmodState.PlayingEvents());
        Assert.Null(scene.interfaceFactory.GetComponentInChildren<AmbiencePreviewPopupVM>());
    }

    [Fact]
    public void SettingsMenuKeepsThePreferenceClearsTheCacheSignsOutAndQuits()
    {
        SettingsMenuVM menu = null;
        Do(() => menu = scene.interfaceFactory.CreateNewInterface(scene.Window<SettingsMenuVM>("SettingsMenu")).GetComponent<SettingsMenuVM>());
        // Setup(true) shows the sign-out button; a menu opened without it hides the button, as
        // checked at the end.
        Do(() => menu.Setup(true));
        Assert.True(menu.signOutButtonVisible);

        // Setting the flag writes 1 under DefaultStatePopupVM.PpDoNotShowPopup.
        Do(() => menu.doNotShowDefaultEncounterPopup = true);
        Assert.Equal(1, PlayerPrefs.GetInt(DefaultStatePopupVM.PpDoNotShowPopup, 0));
        Assert.True(menu.doNotShowDefaultEncounterPopup);

        // Renders are cleared though the Characters folder was never made.
        string renders = Path.Combine(Application.persistentDataPath, "ImageRenders");
        Directory.CreateDirectory(renders);
        File.WriteAllText(Path.Combine(renders, "siren.png"), "png");
        Do(() => menu.OnClearCacheButtonPressed());
        Assert.Empty(Directory.GetFiles(renders));
        Assert.Equal("Cache Cleared", scene.interfaceFactory.GetComponentInChildren<DialogueBoxVM>().headerText);

        // Quit only records the request here, so the test keeps running.
        Do(() => menu.OnQuitButtonPressed());
        Assert.True(Application.quitRequested);

        // Sign-out removes the remembered user id, unloads GMCreationKit, loads PCMenu and closes
        // the menu after a frame.
        PlayerPrefs.SetString("codeLoginRememberedUserId", "user-1");
        SceneManager.loadedScenes.Add("GMCreationKit");
        Do(() => menu.OnSignOutButtonPressed());
        EngineLoop.RunFrames(1);
        Assert.False(PlayerPrefs.HasKey("codeLoginRememberedUserId"));
        Assert.DoesNotContain("GMCreationKit", SceneManager.loadedScenes);
        Assert.Contains("PCMenu", SceneManager.loadedScenes);
        Assert.Null(scene.interfaceFactory.GetComponentInChildren<SettingsMenuVM>());

        // A menu opened without Setup(true) keeps the sign-out button hidden.
        Do(() => menu = scene.interfaceFactory.CreateNewInterface(scene.Window<SettingsMenuVM>("SettingsMenu")).GetComponent<SettingsMenuVM>());
        Assert.False(menu.signOutButtonVisible);
        Do(() => menu.OnCloseButtonPressed());
        EngineLoop.RunFrames(1);
        Assert.Null(scene.interfaceFactory.GetComponentInChildren<SettingsMenuVM>());
    }
}
