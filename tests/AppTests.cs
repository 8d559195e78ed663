using System;
using System.IO;
using System.Linq;
using Evleren.Ardent.Data;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using Firebase.Auth;
using FMODUnity;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Ardent.Networking;
using Wellatec.Core.Audio;
using Wellatec.Core.UI.ViewModels;
using Xunit;

/// <summary>Starting the client: the boot, AppManager's rules, loading the session to play, the menu.</summary>
public class AppTests : ClientTest
{
    public AppTests(BackendFixture _backend) : base(_backend) { }

    public override void Dispose()
    {
        // Application.platform and internetReachability are static, so a test that changes them
        // would carry the change into later tests without this reset to the Linux player on a
        // local network.
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        base.Dispose();
    }

    /// <summary>
    /// The temporary asset bundle folder under the persistent data path. The boot test plants a
    /// file here and then checks that the whole folder is gone.
    /// </summary>
    private string TempBundles { get { return Path.Combine(Application.persistentDataPath, AssetBundleHandler.TempAssetBundleFolderName); } }

    /// <summary>
    /// Scans under a lock on EngineLoop.log so the list is not read while another thread adds to
    /// it. A line matches when its message contains the text, so a fragment is enough.
    /// </summary>
    private static bool Logged(string _text) { lock (EngineLoop.log) return EngineLoop.log.Any(_line => _line.message.Contains(_text)); }

    /// <summary>
    /// Components of type T anywhere under the scene's interface factory, which is where this file
    /// looks for dialogues and menus. An empty array means none is shown.
    /// </summary>
    private T[] Windows<T>() where T : Component { return scene.interfaceFactory.GetComponentsInChildren<T>(); }

    /// <summary>Posts a row through the client's own write path.</summary>
    private static void Post<T>(T _row) where T : IDBDataType
    {
        // The endpoint comes from the row's type through GetBaseURI<T>. Asserting on the result
        // makes a failed insert stop the test here, not at a later lookup that finds nothing.
        Assert.True(Run(() => PostgreSQLAccessor.Instance.PostRequestData(PostgreSQLAccessor.Instance.GetBaseURI<T>(), null, _row)));
    }

    /// <summary>
    /// Boots from nothing, then adds a second AppManager to check that only the first one survives.
    /// </summary>
    [Fact]
    public void BootUpdatesAssetsCleansUpAndLoadsTheMenu()
    {
        // A previous run left a temporary bundle; the backend lists a required asset this build has no applier for.
        Directory.CreateDirectory(TempBundles);
        // A leftover file makes the folder non-empty, so its absence afterwards shows that the
        // boot removes the folder together with its contents.
        File.WriteAllText(Path.Combine(TempBundles, "left.bundle"), "x");
        // This bank path has no applier, so the boot has to log it and still reach the menu, which
        // the wait below checks.
        Rows("insert into requiredasset values ($1, $2, $3)", "Other/Unknown.bank", 1, "");
        // Clearing auth first lets the later Assert.Same show that the boot itself set
        // FirebaseFriends.auth to the default FirebaseAuth instance.
        FirebaseFriends.auth = null;
        Do(() => scene = ClientScene.Boot(new HostSettings { dataFolder = dataFolder }));

        Assert.Same(scene.appManager, AppManager.Instance);
        Assert.False(Directory.Exists(TempBundles));
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

        // Waits for both the menu and the log line, because the required-asset check may finish
        // after the menu appears.
        RunUntil(() => scene.menu != null && Logged("No applier for required asset Other/Unknown.bank"));
        Assert.Equal(30, Application.targetFrameRate);
        // Exactly these two scenes, in this order: the boot scene first, then the PC menu.
        Assert.Equal(new[] { "Boot", "PCMenu" }, SceneManager.loadedScenes);
        Assert.Same(scene.menu, MenuUIController.Instance);
        Assert.Same(FirebaseAuth.DefaultInstance, FirebaseFriends.auth);

        // A second AppManager (its scene loaded again, in a frame) leaves the first in place and removes only its own
        // component; it leaves the temporary bundles that the first may be using.
        Directory.CreateDirectory(TempBundles);
        AppManager second = null;
        // Posted to the engine loop so the component is added inside a frame, as a reloaded scene
        // would add it, and not in the middle of the test's own call.
        EngineLoop.Post(() => second = ClientScene.Child(scene.appManager.transform.parent, "AppManager2").AddComponent<AppManager>());
        EngineLoop.RunFrames(3);
        Assert.True(Directory.Exists(TempBundles));
        Assert.Same(scene.appManager, AppManager.Instance);
        // Checked with == rather than Assert.Null, because a destroyed engine object only compares
        // equal to null through the engine's operator.
        Assert.True(second == null);
        // The child GameObject is still there, so only the AppManager component was removed, not
        // its object.
        Assert.NotNull(scene.appManager.transform.parent.Find("AppManager2"));
        // The duplicate did not load the menu scene a second time.
        Assert.Equal(1, SceneManager.loadedScenes.Count(_s => _s == "PCMenu"));
        Assert.Empty(Windows<DialogueBoxVM>());
    }

    /// <summary>
    /// With no network reachability, the boot is expected to reach the menu without starting
    /// Firebase and without showing an error.
    /// </summary>
    [Fact]
    public void OfflineBootSkipsFirebaseWithoutADialogue()
    {
        FirebaseFriends.auth = null;
        Application.internetReachability = NetworkReachability.NotReachable;
        RunUntil(() => scene.menu != null);
        // The extra frames after the menu appears give any late sign-in attempt or dialogue a
        // chance to show up before the checks.
        EngineLoop.RunFrames(3);
        Assert.Null(FirebaseFriends.auth);
        Assert.Empty(Windows<DialogueBoxVM>());
    }

    /// <summary>
    /// Platform names, version and date formatting, unique ids and the default quality level.
    /// </summary>
    [Fact]
    public void AppManagerRules()
    {
        AppManager app = scene.appManager;
        Assert.Equal("standalonelinux64", AppManager.PlatformSwitch());
        Application.platform = RuntimePlatform.Android;
        Assert.Equal("android", AppManager.PlatformSwitch());
        Application.platform = RuntimePlatform.IPhonePlayer;
        Assert.Equal("ios", AppManager.PlatformSwitch());
        // 99 is not a defined RuntimePlatform value. The name falls back to the number as text,
        // and a warning is logged.
        Application.platform = (RuntimePlatform)99;
        Assert.Equal("99", AppManager.PlatformSwitch());
        Assert.True(Logged("No valid platform given. Using default value of: 99"));

        Assert.Equal("202135f1", app.UnityVersion);
        // N/A is what the short form gives when no renewal date has been set.
        Assert.Equal("N/A", app.SubscriptionRenewDateTimeShortHand);
        app.SubscriptionRenewDateTime = "2025-03-05T10:30:00";
        // A date-time string of this form is shortened to a two-digit day, a short month name and
        // a four-digit year.
        Assert.Equal("05 Mar 2025", app.SubscriptionRenewDateTimeShortHand);
        // Setting the short form writes through to the full value unchanged, so both properties
        // read one stored string.
        app.SubscriptionRenewDateTimeShortHand = "soon";
        Assert.Equal("soon", app.SubscriptionRenewDateTime);

        // No one signed in: the id is the ticks alone; then the cached user's id comes first.
        Assert.Equal("637000000000000000", app.GenerateUniqueIDUsingUserID(637000000000000000));
        Do(() => app.SetCurrentUser(new DBUser { user = "u1", email = "u1@example.org", visibleaccountname = "Una" }));
        // The id is the cached user id followed by the ticks: "u1" plus 637000000000000000 gives
        // u1637000000000000000.
        Assert.Equal("u1637000000000000000", app.GenerateUniqueIDUsingUserID(637000000000000000));
        long before = DateTime.Now.Ticks;
        // Without an argument the current DateTime.Now ticks are used. Substring(2) drops the two
        // characters of "u1", and the range is bounded by readings taken before and after the
        // call.
        long ticks = long.Parse(app.GenerateUniqueIDUsingUserID().Substring(2));
        Assert.InRange(ticks, before, DateTime.Now.Ticks);

        // With no stored quality index, the default level 2 is applied.
        Do(app.SetDefaultSettings);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        // A stored m_qualityIndex takes precedence over the default, so level 4 is applied next.
        PlayerPrefs.SetInt("m_qualityIndex", 4);
        Do(app.SetDefaultSettings);
        Assert.Equal(4, QualitySettings.GetQualityLevel());
    }

    /// <summary>
    /// Which identity AppManager reports: a cached user, then a Firebase user that overrides it,
    /// then a clear-down after sign-out.
    /// </summary>
    [Fact]
    public void IdentityPrefersTheFirebaseUserAndClearsWithTheSubscriptions()
    {
        // The login screen signs out a leftover Firebase user when it starts.
        RunUntil(() => FirebaseFriends.auth != null && scene.login != null);
        // The frames let the login screen's sign-out of any leftover user finish, so nobody is
        // signed in when the first checks run.
        EngineLoop.RunFrames(2);
        AppManager app = scene.appManager;
        Do(app.InitBugsnag);
        // With no user at all, the error reporter gets "Not Logged In" in all three fields.
        Assert.Equal(("Not Logged In", "Not Logged In", "Not Logged In"), BugsnagUnity.Bugsnag.user);

        Do(() => app.SetCurrentUser(new DBUser { user = "cached", email = "cached@example.org", visibleaccountname = "Cached" }));
        Assert.Equal(("cached", "cached@example.org", "Cached"), (app.currentUserId, app.currentUserEmail, app.currentUserDisplayName));

        // A signed-in Firebase user wins; its blank display name falls back to the cached one until it has a name.
        FirebaseUser user = Run(async () => (await FirebaseFriends.CreateUserWithEmailAndPassword("ann@example.org", "secret1", false)).user);
        Assert.Equal((user.UserId, "ann@example.org", "Cached"), (app.currentUserId, app.currentUserEmail, app.currentUserDisplayName));
        Run(() => FirebaseFriends.UpdateUserProfileUsername("Ann", null));
        Assert.Equal("Ann", app.currentUserDisplayName);
        // InitBugsnag is called again because it takes the identity as it stands at the moment of
        // the call.
        Do(app.InitBugsnag);
        Assert.Equal((user.UserId, "ann@example.org", "Ann"), BugsnagUnity.Bugsnag.user);

        Run(FirebaseFriends.SignOut);
        // After sign-out, the identity falls back to the cached user.
        Assert.Equal("cached", app.currentUserId);
        // Setting all three flags first makes their reset by ClearUserDetails visible.
        app.hasGmSub = app.hasPlayerSub = app.hasGmPartySub = true;
        Do(app.ClearUserDetails);
        Assert.Null(app.currentUser);
        Assert.Equal((string.Empty, string.Empty, string.Empty), (app.currentUserId, app.currentUserEmail, app.currentUserDisplayName));
        Assert.False(app.hasGmSub || app.hasPlayerSub || app.hasGmPartySub);
    }

    /// <summary>
    /// The GM flow loads only the encounters, states and interactables that belong to the chosen
    /// session.
    /// </summary>
    [Fact]
    public void GMLoadsTheActiveSessionFromTheBackend()
    {
        RunUntil(() => scene.menu != null);
        Post(new DBCampaign { campaign = "c1", campaignname = "Keep" });
        Post(new DBSession { campaign = "c1", session = "s1", sessionname = "One" });
        Post(new DBSession { campaign = "c1", session = "s2", sessionname = "Two" });
        // usedproductversion 3 with product keep is expected to become the bundle name keep_03,
        // with the version padded to two digits.
        Post(new DBCampaignEncounters { campaign = "c1", encounter = "e2", encountername = "Gate", product = "keep", asset = "gate", usedproductversion = 3, gmnote = "Guards sleep" });
        Post(new DBCampaignEncounters { campaign = "c1", encounter = "e1", encountername = "Hall", product = "keep", asset = "hall", usedproductversion = 3, gmnote = "" });
        // e3 belongs only to session s2, so loading s1 must leave it out.
        Post(new DBCampaignEncounters { campaign = "c1", encounter = "e3", encountername = "Crypt", product = "keep", asset = "crypt", usedproductversion = 1 });
        Post(new DBEncounterInSession { campaign1 = "c1", campaign2 = "c1", encounter = "e2", session = "s1", dataset = "cards", imagetarget = "card2", isvisible = true });
        Post(new DBEncounterInSession { campaign1 = "c1", campaign2 = "c1", encounter = "e1", session = "s1", dataset = "cards", imagetarget = "card1", isvisible = false });
        Post(new DBEncounterInSession { campaign1 = "c1", campaign2 = "c1", encounter = "e3", session = "s2", dataset = "cards", imagetarget = "card3" });
        // States are posted out of id order, and each is sorted into a stage list by its avrr
        // value: e_Approach, e_View or e_Resolve.
        Post(new DBEncounterState { campaign = "c1", encounter = "e1", stateid = "st2", statename = "Look", avrr = (int)VisState.e_View, text = "Dust" });
        Post(new DBEncounterState { campaign = "c1", encounter = "e1", stateid = "st1", statename = "Enter", avrr = (int)VisState.e_Approach, rotation = 90, variantindex = 2 });
        Post(new DBEncounterState { campaign = "c1", encounter = "e2", stateid = "st1", statename = "Open", avrr = (int)VisState.e_Resolve });
        // An Interacted state is expected in none of the lists checked below. Gate's approach,
        // view and reveal lists stay empty, and its resolve list holds only st1.
        Post(new DBEncounterState { campaign = "c1", encounter = "e2", stateid = "st9", statename = "Touched", avrr = (int)VisState.Interacted });
        Post(new DBEncounterState { campaign = "c1", encounter = "e3", stateid = "st1", statename = "Other session", avrr = (int)VisState.e_Reveal });
        Post(new DBEncounterStateActiveInteractable { campaign = "c1", encounter = "e1", stateid = "st1", interactable = "lever" });
        Post(new DBEncounterStateActiveInteractable { campaign = "c1", encounter = "e2", stateid = "st1", interactable = "door" });

        // The GM picks a role for campaign c1's session s1 from the character selection panel.
        AppManager app = scene.appManager;
        // The session carries only its id. The load fills this same object in place instead of
        // replacing it, which Assert.Same checks below.
        Session session = new Session { sessionID = "s1" };
        Do(() => { app.currentCampaignID = "c1"; app.activeSession = session; app.currentUserDisplayName = "Gina"; });
        Do(scene.gmButton.onClick.Invoke);
        // The player name is taken from the display name when the GM button is pressed.
        Assert.Equal("Gina", app.playerName);
        // Encounters are looked up by image target, so card2 appearing means Gate has loaded.
        RunUntil(() => session.GetEncounter("card2") != null);

        Assert.Same(session, app.activeSession);
        Encounter hall = session.GetEncounter("card1"), gate = session.GetEncounter("card2");
        Assert.Null(session.GetEncounterFromEncounterID("e3"));
        // A null gmNote and an empty one are both accepted, so the note is compared with ?? "".
        Assert.Equal(("Hall", "keep_03", "hall", "cards", false, ""), (hall.name, hall.assetBundleUsed, hall.prefabUsed, hall.datasetName, hall.isVisible, hall.gmNote ?? ""));
        Assert.Equal(("Gate", true, "Guards sleep"), (gate.name, gate.isVisible, gate.gmNote));
        ChosenStageData enter = Assert.Single(hall.approachData);
        // The rotation, the chosen index (from variantindex) and the stage transform name (the
        // encounter's name) all come from Hall's approach state st1.
        Assert.Equal(("st1", "Enter", 90f, 2, "Hall"), (enter.stateID, enter.stateName, enter.stateRotation, enter.chosenIndex, enter.stageTransformName));
        // The same state id under another encounter does not lend its interactables.
        Assert.Equal(new[] { "lever" }, enter.interactableIndexes);
        // A state's text is placed in stateInfo.
        Assert.Equal(("st2", "Dust"), (Assert.Single(hall.viewData).stateID, hall.viewData[0].stateInfo));
        Assert.Equal(new[] { "door" }, Assert.Single(gate.resolveData).interactableIndexes);
        Assert.Empty(gate.approachData.Concat(gate.viewData).Concat(gate.revealData));

        // The GM data object is the child of AppManager whose name starts with GMData.
        GameObject gmData = scene.appManager.transform.Cast<Transform>().Single(_t => _t.name.StartsWith("GMData")).gameObject;
        GameObject pool = ClientScene.Child(app.objectPooler.transform, "CardPool");
        // A pooled card makes the pool non-empty before the reset.
        ClientScene.Child(pool.transform, "Card");
        Do(app.ResetData);
        // Destruction takes effect after a frame. After it, the engine's == null holds for both
        // the GM data object and the pool, while the pooler itself remains.
        EngineLoop.RunFrames(1);
        Assert.True(gmData == null && pool == null);
        Assert.NotNull(app.objectPooler);
    }

    /// <summary>
    /// A player whose session has no encounters ends up with no active session and no error
    /// dialogue.
    /// </summary>
    [Fact]
    public void PlayerOfASessionWithoutEncountersGetsNoSession()
    {
        RunUntil(() => scene.menu != null);
        AppManager app = scene.appManager;
        // Without a chosen session the handler refuses before any request.
        Assert.Throws<ArgumentNullException>(() => Run(app.CreateGM));

        Post(new DBCampaign { campaign = "c1", campaignname = "Empty" });
        Post(new DBSession { campaign = "c1", session = "s1", sessionname = "One" });
        // The campaign and session exist, but no encounter is attached to s1.
        Do(() => { app.currentCampaignID = "c1"; app.activeSession = new Session { sessionID = "s1" }; });
        Do(scene.playerButton.onClick.Invoke);
        // Waiting for activeSession to become null avoids depending on a fixed number of frames.
        RunUntil(() => app.activeSession == null);
        // Exactly one PlayerData child is made even though the session is then dropped.
        Assert.Single(app.transform.Cast<Transform>(), _t => _t.name.StartsWith("PlayerData"));
        Assert.Empty(Windows<DialogueBoxVM>());
    }

    /// <summary>
    /// Panel switching, e-mail carry-over, the range check on panel indexes and the deferred login
    /// blocker.
    /// </summary>
    [Fact]
    public void MenuSwitchesPanelsAndShowsTheLoginBlocker()
    {
        RunUntil(() => scene.menu != null && scene.login != null);
        MenuUIController menu = scene.menu;
        // The indexes of the active menu elements. Each check expects exactly one panel to be
        // shown.
        Func<int[]> active = () => Enumerable.Range(0, menu.menuElements.Count).Where(_i => menu.menuElements[_i].activeSelf).ToArray();
        Assert.Equal(new[] { ClientScene.LoginPanel }, active());

        // The typed login e-mail goes to the reset and sign-up forms without firing their edit events.
        int edits = 0;
        // This counts edit events on the reset form. It must still be 0 after the e-mail is copied
        // across.
        scene.login.resetEmailInput.onValueChanged.AddListener(_v => edits++);
        scene.login.loginEmailInput.text = "ann@example.org";
        Do(scene.forgotPasswordButton.onClick.Invoke);
        Assert.Equal(new[] { ClientScene.PasswordResetPanel }, active());
        Assert.Equal(("ann@example.org", 0), (scene.login.resetEmailInput.text, edits));
        Do(menu.OpenSignUp);
        Assert.Equal(new[] { ClientScene.SignUpPanel }, active());
        Assert.Equal("ann@example.org", scene.login.createEmailInput.text);
        Do(menu.OpenMainMenu);
        // The main menu is the element at HideAllWindowsUIIndex, shown alone.
        Assert.Equal(new[] { MenuUIController.HideAllWindowsUIIndex }, active());
        // An index equal to Count is one past the end. It is logged, and the shown panel stays the
        // same.
        Do(() => menu.EnableMenuElement(menu.menuElements.Count));
        Assert.True(Logged("Index out of array range"));
        Assert.Equal(new[] { MenuUIController.HideAllWindowsUIIndex }, active());
        // This overload takes the GameObject itself instead of its index.
        Do(() => menu.EnableMenuElement(menu.menuElements[MenuUIController.CharacterSelectionUIIndex]));
        Assert.Equal(new[] { MenuUIController.CharacterSelectionUIIndex }, active());

        // The blocker changes on the main thread's next frame; an empty text keeps the message shown.
        GameObject blocker = menu.transform.Find("LoginBlocker").gameObject;
        Do(() => menu.SetLoginBlockerActive(true, "Signing in"));
        // Still hidden right after the call, since the change is applied on a later frame.
        Assert.False(blocker.activeSelf);
        RunUntil(() => blocker.activeSelf);
        Assert.Equal("Signing in", blocker.GetComponentInChildren<Text>().text);
        Do(() => menu.SetLoginBlockerActive(false));
        RunUntil(() => !blocker.activeSelf);
        // Called with no text, so the message from the earlier call is expected to remain.
        Do(() => menu.SetLoginBlockerActive(true));
        RunUntil(() => blocker.activeSelf);
        Assert.Equal("Signing in", blocker.GetComponentInChildren<Text>().text);
    }

    /// <summary>
    /// The menu buttons for the EULA, settings, database target, UI sounds, reshowing the menu and
    /// quitting.
    /// </summary>
    [Fact]
    public void MenuButtonsOpenTheEulaAndSettingsQuitAndTargetDevelopment()
    {
        RunUntil(() => scene.menu != null);
        Do(scene.eulaButton.onClick.Invoke);
        DialogueBoxVM eula = Assert.Single(Windows<DialogueBoxVM>());
        Assert.Equal(("End User Licence Agreement", false), (eula.headerText, eula.showSecondOption));
        Assert.Contains("terms of use", eula.bodyText);
        // Opening the EULA does not count as accepting it.
        Assert.Equal(0, PlayerPrefs.GetInt("EULAAccepted", 0));

        Do(scene.settingsButton.onClick.Invoke);
        // Nobody signs in during this test, so the settings menu hides its sign-out button.
        Assert.False(Assert.Single(Windows<SettingsMenuVM>()).signOutButtonVisible);

        PostgreSQLAccessor database = scene.database;
        Do(() => database.SetDatabaseTarget(PostgreSQLAccessor.TargetDatabase.e_staging));
        // The staging and development targets point at different ports of the local test backend,
        // 3001 and 3000.
        Assert.Equal("http://127.0.0.1:3001/", database.GetBaseURI());
        Do(scene.devButton.onClick.Invoke);
        // The development button switches the target, and the base URI changes with it.
        Assert.Equal(PostgreSQLAccessor.TargetDatabase.e_development, database.databaseTarget);
        Assert.Equal("http://127.0.0.1:3000/", database.GetBaseURI());

        // The UI sound buttons reach the UI audio controller, which plays nothing in this build.
        Do(scene.menu.PlayConfirmUISound);
        Do(scene.menu.PlayDenyUISound);
        // None of the UI audio controller's emitters is playing after either sound call.
        Assert.DoesNotContain(UIAudioController.Instance.GetComponents<StudioEventEmitter>(), _e => _e.IsPlaying());

        // Showing the menu again frees memory.
        int collections = GC.CollectionCount(GC.MaxGeneration);
        Do(() => { scene.menu.gameObject.SetActive(false); scene.menu.gameObject.SetActive(true); });
        // A rise in the count of full collections shows that reactivating the menu ran one.
        Assert.True(GC.CollectionCount(GC.MaxGeneration) > collections);

        Do(scene.quitButton.onClick.Invoke);
        Assert.True(Application.quitRequested);
    }
}
