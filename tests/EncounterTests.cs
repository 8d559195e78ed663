/*
 * Drives the creation kit's encounter screens end to end against a real database and a stepped
 * engine loop, then checks both the UI and the rows written. EncounterTestBase seeds the tables
 * (user, two campaigns, a pack, its stage variants and interactables). It also builds the stage
 * prefab that the pack's bundle returns, and supplies helpers that press controls, wait on
 * conditions and read private fields by reflection. Each test calls SignIn first, may add
 * encounter rows, then calls OpenEncounters, because list buttons exist only once the kit is
 * loaded and the "Mill" campaign is chosen. Press and Act step a frame after every action so
 * replaced list entries are destroyed before the next lookup, and most tests end with
 * NoExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evleren.Ardent.Data;
using Evleren.Core;
using Evleren.Core.Postgres.Datatypes;
using Firebase.Storage;
using Npgsql;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A signed-in user ("User" row and SetCurrentUser) with a campaign open in the creation kit, the packs of the
/// tables and a stage asset in a bundle on the storage stand-in.
/// </summary>
public abstract class EncounterTestBase : ClientTest
{
    /// <summary>
    /// Campaign (named "Mill") is the one OpenEncounters opens; Other (named "Coast") only receives
    /// copies and holds rows that must not appear in Campaign's list.
    /// </summary>
    protected const string User = "u1", Campaign = "u1c1", Other = "u1c2";
    /// <summary>
    /// One name serves as the prefab root's name, the productasset and variant key, and the prefix
    /// of every GUID built in StagePrefab; the stage list shows it as "Mill of the River".
    /// </summary>
    protected const string Asset = "hf1_stage_MillOfTheRiver_01";
    protected EncounterManager manager => scene.encounterManager;

    /// <summary>
    /// The fixture is handed on unchanged to ClientTest.
    /// </summary>
    protected EncounterTestBase(BackendFixture _backend) : base(_backend) { }

    /// <summary>The user, two campaigns and the pack "hf1" (version 3) with the stage asset and its variants.</summary>
    protected void SignIn(string _accountType = "User")
    {
        // "User" is quoted because user is a reserved word in PostgreSQL; the account type
        // parameter lets the publishing test sign in as "ContentUploader".
        Rows("insert into \"User\" (\"user\", accounttype) values ($1, $2)", User, _accountType);
        // Two campaigns are inserted, which is why OpenEncounters waits for exactly two campaign
        // buttons.
        Rows("insert into campaign (campaign, campaignname, date) values ($1, 'Mill', '2024-01-02 10:00:00'), ($2, 'Coast', '2024-01-01 10:00:00')", Campaign, Other);
        Product("hf1", "Fantasy", "Core", "Pack", true, "High Fantasy");
        // The ambience master is also stored with type 'Stage', so
        // CreatesAnEncounterFromAPacksStage shows that the kit still leaves it out of the stage
        // list.
        Rows("insert into productasset values ('hf1', $1, 'Stage'), ('hf1', 'hf1_amb_master_01', 'Stage')", Asset);
        // The prefab also defines a Bridge variant, which gets no row here.
        Rows("insert into assethasvariant values ('Road', $1, true), ('Yard', $1, false), ('Loft', $1, false)", Asset);
        Rows("insert into assethasvarianthasinteractable values ('Yard', $1, '{Default}Lantern'), ('Yard', $1, '!NPC!Miller'), ('Loft', $1, ' {Default}Lantern ')", Asset);
        // Runs through Do with the same user and account type as the row above; the publishing
        // test later changes only the row, so the table and this in-memory user can disagree.
        Do(() => AppManager.Instance.SetCurrentUser(new DBUser { user = User, accounttype = _accountType }));
        // "hf1_03" pairs product hf1 with its version 3 as two digits;
        // CreatesAnEncounterFromAPacksStage uses "forest_03" for the same version.
        Bundle("hf1_03");
    }

    /// <summary>The pack's bundle on the storage stand-in, holding the stage asset.</summary>
    protected static void Bundle(string _code)
    {
        // Builds a lowercased path under the storage root: assets folder, engine version without
        // dots, platform folder, then code plus platform. For example, "hf1_03" ends in
        // ".../standalonelinux64/hf1_03standalonelinux64".
        string path = Path.Combine(FirebaseStorage.root, ("_assets/" + Application.unityVersion.Replace(".", "") + "/standalonelinux64/" + _code + "standalonelinux64").ToLower());
        // The file lists the prefab path that the kit asks the bundle for.
        AssetBundle.WriteFile(path, "assets/stages/" + Asset + ".prefab");
        // Registers a freshly built prefab under the bundle's name, so each Bundle call gets its
        // own prefab object.
        AssetBundle.RegisterAsset(_code + "standalonelinux64", Asset, StagePrefab());
    }

    /// <summary>
    /// Parameters are bound out of declaration order ($3 is the name, $4 the category); the default
    /// version 3 matches the "_03" suffix the bundles use.
    /// </summary>
    protected static void Product(string _product, string _genre, string _setting, string _category, bool _free, string _name, int _version = 3)
    {
        Rows("insert into product (product, genre, name, productcategory, productversion, setting, isfree) values ($1, $2, $3, $4, $5, $6, $7)", _product, _genre, _name, _category, _version, _setting, _free);
    }

    /// <summary>An encounter row of the stage with an Approach and a View state (the View state with the lantern on).</summary>
    protected static void EncounterRow(string _campaign, string _encounter, string _name)
    {
        // Values in order are campaign, encounter id, name, product 'hf1', the stage asset,
        // version 3 and the GM note "Bring rope" that the editor tests read back.
        Rows("insert into campaignincludesencounter values ($1, $2, $3, 'hf1', $4, 3, 'Bring rope')", _campaign, _encounter, _name, Asset);
        // Two states with ids built from the encounter id (e.g. "e1s1", "e1s2"), bound to the Road
        // and Yard variants as "Variant[asset]". "Dusty road" is the first state's text and 30 is
        // Arrival's rotation, both checked later.
        Rows("insert into stateinencounter values ('Dusty road', $1 || 's1', 'Road[" + Asset + "]', $2, $1, 'Arrival', 0, 30, 0), ('A busy yard', $1 || 's2', 'Yard[" + Asset + "]', $2, $1, 'Yard', 1, 0, 0)", _encounter, _campaign);
        // Marks the lantern active in the second (Yard) state only, so every encounter seeded here
        // has exactly one interactableinstate row.
        Rows("insert into interactableinstate values ($1, 'int-lantern', $1 || 's2', $2)", _encounter, _campaign);
    }

    /// <summary>Opens the creation kit (after the menu, as the app does) and its manage-encounters menu on "Mill".</summary>
    protected void OpenEncounters()
    {
        // The menu scene must exist before the kit is loaded, matching the order the app uses.
        RunUntil(() => scene.menu != null);
        Do(() => scene.Load("GMCreationKit"));
        // Both campaign buttons and the kit's encounter manager must exist before anything is
        // pressed.
        RunUntil(() => Buttons(scene.campaignManager.campaignScrollRect).Count() == 2 && CreationKitUIController.Instance.encounterManager != null);
        Press(Button(scene.campaignManager.campaignScrollRect, "Mill"));
        Press(manager.manageEncounterButton);
        // The list is filled asynchronously; its first entry marks that the fill has happened.
        RunUntil(() => Buttons(scene.encounterList).Any(_b => Label(_b) == "Create New Encounter"));
    }

    /// <summary>Selects the listed encounter and opens it in the editor with its stage and the states loaded now (the
    /// listed encounter may still hold those of an earlier edit).</summary>
    protected void EditEncounter(string _name)
    {
        Press(Button(scene.encounterList, _name));
        // Keeps the state objects the hovered encounter holds before editing, read from a private
        // field, so the wait below can tell fresh states from these.
        ChosenStageData[] earlier = Get<Encounter>(manager, "m_hoveredEncounter").GetAllStates().ToArray();
        Press(Get<Button>(manager, "m_editEncounterButton"));
        // ReferenceEqualityComparer compares object identity, so states reloaded with the same
        // content still count as new. Without this check, the wait could pass on the states from
        // an earlier edit.
        RunUntil(() => manager.stageInstance != null && manager.currentEncounter.GetAllStates().Count > 0 && !manager.currentEncounter.GetAllStates().Intersect(earlier, ReferenceEqualityComparer.Instance).Any());
        RunFrames(2);
    }

    /// <summary>Presses the control and waits for the list to be built anew.</summary>
    protected static void PressAndReload(Selectable _control, ScrollRect _list)
    {
        // Keeps the current entries so the wait can tell when every one has been destroyed.
        Button[] old = Buttons(_list).ToArray();
        Press(_control);
        // A destroyed Unity object compares equal to null through its overloaded ==, so this needs
        // all old entries gone and at least one new entry; a list rebuilt empty never meets it.
        RunUntil(() => Buttons(_list).Any() && old.All(_b => _b == null));
    }

    /// <summary>"Create New Encounter", the free pack, the mill stage.</summary>
    protected void NewEncounter()
    {
        // Each press rebuilds the next list, so each waits for that list before the next label is
        // looked up.
        PressAndReload(Button(scene.encounterList, "Create New Encounter"), scene.packList);
        PressAndReload(Button(scene.packList, "High Fantasy - [FREE]"), scene.stageList);
        Press(Button(scene.stageList, "Mill of the River"));
    }

    /// <summary>A click on the control, then a frame (the engine destroys replaced list entries at its end).</summary>
    protected static void Press(Selectable _control)
    {
        // Calls the click handler directly with null event data; a Selectable that does not
        // implement IPointerClickHandler makes the cast throw.
        Do(() => ((UnityEngine.EventSystems.IPointerClickHandler)_control).OnPointerClick(null));
        // One engine step lets end-of-frame destruction remove replaced entries before any lookup.
        EngineLoop.Step();
    }

    /// <summary>Text typed into the field and the edit ended.</summary>
    protected static void Type(InputField _field, string _text)
    {
        // Setting text does not raise onEndEdit, so both steps are needed for the kit to see the
        // edit.
        Act(() => { _field.text = _text; _field.onEndEdit.Invoke(_text); });
    }

    /// <summary>A call as a control's handler would make it, then a frame.</summary>
    protected static void Act(Action _action)
    {
        Do(_action);
        EngineLoop.Step();
    }

    protected static void RunFrames(int _frames) { EngineLoop.RunFrames(_frames); }

    /// <summary>
    /// Includes inactive entries but only direct children of the content, so buttons nested inside
    /// an entry are not counted.
    /// </summary>
    protected static IEnumerable<Button> Buttons(ScrollRect _list) { return _list.content.GetComponentsInChildren<Button>(true).Where(_b => _b.transform.parent == _list.content); }

    /// <summary>
    /// Single throws when none or several entries carry the label, so encounters sharing a name
    /// must be picked by position.
    /// </summary>
    protected static Button Button(ScrollRect _list, string _label) { return Buttons(_list).Single(_b => Label(_b) == _label); }

    /// <summary>
    /// Reads the first Text found on the control or its children.
    /// </summary>
    protected static string Label(Component _control) { return _control.GetComponentInChildren<Text>().text; }

    /// <summary>The labels of a list's entries, headings included.</summary>
    protected static IEnumerable<string> Labels(ScrollRect _list) { return _list.content.Cast<Transform>().Select(Label); }

    protected static T Get<T>(object _target, string _field)
    {
        // Looks up the field by name on the runtime type, public or not; a private field declared
        // in a base class is not found, and the call then throws, as does a cast to the wrong
        // type.
        return (T)_target.GetType().GetField(_field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(_target);
    }

    /// <summary>
    /// Returns null when no such window is active, which the tests use to assert a popup is absent.
    /// </summary>
    protected static T Window<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }

    /// <summary>
    /// Checks every entry logged so far, so an exception from any earlier step fails the test.
    /// </summary>
    protected static void NoExceptions() { Assert.DoesNotContain(EngineLoop.log, _l => _l.type == LogType.Exception); }

    /// <summary>
    /// The stage prefab: Approach variants Road and Bridge, View variants Yard and Loft, and the interactables Lantern
    /// (enabled: Glow on and its creak sounding, disabled: both off; adds a material; its "swing" clip event plays
    /// Sparks and, 0.3 s later, the swing) and the NPC Miller.
    /// </summary>
    protected static GameObject StagePrefab()
    {
        GameObject holder = new GameObject("StagePrefabs");
        // With the holder inactive, the root and everything under it stay inactive in the
        // hierarchy, so their components do not start while the prefab is being built.
        holder.SetActive(false);
        GameObject root = new GameObject(Asset);
        root.transform.SetParent(holder.transform, false);
        // A null parent attaches to the root; otherwise the parent is found by name under the
        // root, so a group must be created before its parts.
        GameObject Part(string _parent, string _name)
        {
            GameObject part = new GameObject(_name);
            // Passing false keeps each part's local position as created instead of keeping its
            // world position.
            part.transform.SetParent(_parent == null ? root.transform : root.transform.Find(_parent), false);
            return part;
        }
        root.AddComponent<Collider>().localBounds = new Bounds(Vector3.zero, Vector3.one);
        // The group names become the first segment of every GUID path below.
        foreach (string group in new[] { "Approach", "View", "Props" }) Part(null, group);
        foreach (string part in new[] { "Road", "Bridge" }) Part("Approach", part);
        foreach (string part in new[] { "Yard", "Loft" }) Part("View", part);
        GameObject lantern = Part("Props", "Lantern");
        // The lantern starts with one material; materialsToAdd below names a second one for the
        // same renderer.
        lantern.AddComponent<Renderer>().materials = new[] { new Material(Shader.Find("Standard")) { name = "Brass" } };
        AnimationClip swing = new AnimationClip { name = "swing" };
        // The controller holds the clip whose name is the key of the animation event below.
        lantern.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { swing } };
        GameObject glow = Part("Props", "Glow");
        glow.AddComponent<FMODUnity.StudioEventEmitter>();
        // Glow starts inactive; the lantern's enable actions switch it on and its disable actions
        // switch it off.
        glow.SetActive(false);
        Part("Props", "Miller");
        // Sparks carries the particle system that the swing event plays.
        Part("Props", "Sparks").AddComponent<ParticleSystem>();

        // A GUID is the asset name, then the path under the root, joined by "|", for example
        // "hf1_stage_MillOfTheRiver_01|Props|Glow".
        string Guid(string _path) { return Asset + "|" + _path; }
        ViewStateScriptable data = ScriptableObject.CreateInstance<ViewStateScriptable>();
        // The transform name is "Mill", while the editor field checked later reads "Mill of the
        // River".
        data.stageTransformName = "Mill";
        // Each variant state selects its own child of its group by GUID, so Road and Bridge do not
        // share an object.
        foreach (string variant in new[] { "Road", "Bridge" }) data.Approach.Add(new StateType { stateName = variant, selectedObjectsGUID = { Guid("Approach|" + variant) } });
        foreach (string variant in new[] { "Yard", "Loft" }) data.View.Add(new StateType { stateName = variant, selectedObjectsGUID = { Guid("View|" + variant) } });
        // Sets the Glow object active or inactive.
        TriggerableActions Glow(bool _on) { return new TriggerableActions { actionType = TriggerableActions.ActionTypes.GameObjectSetActive, setActiveValue = _on, gameObjectsToSetActiveGUID = { Guid("Props|Glow") } }; }
        TriggerableActions Creak(TriggerableActions.ActionTypes _type)
        {
            // The same creak event is started or stopped on Glow's emitter and carries one
            // parameter, Wind, set to 0.5.
            return new TriggerableActions { actionType = _type, audioEventPath = "event:/Mill/Creak", emitterGameObjectGUIDs = { Guid("Props|Glow") }, interactableParams = { new ArdentInteractableAudioParameter { eventParameter = "Wind", paramValue = 0.5f } } };
        }
        // "int-lantern" is the id the seeded interactableinstate rows and the editor's
        // interactableIndexes refer to; its name matches the variant rows in SignIn.
        data.Interactables.Add(new Interactable
        {
            interactableID = "int-lantern", interactableName = "{Default}Lantern", selectedInteractableGUID = Guid("Props|Lantern"), selectedAnimGUID = Guid("Props|Lantern"),
            actionsOnEnabledChange =
            {
                new EnabledActions { enableChangeState = EnabledActions.EnabledChanged.OnEnable, actionsOnChange = { Glow(true), Creak(TriggerableActions.ActionTypes.StartSound) } },
                new EnabledActions { enableChangeState = EnabledActions.EnabledChanged.OnDisable, actionsOnChange = { Glow(false), Creak(TriggerableActions.ActionTypes.StopSound) } }
            },
            materialsToAdd = { new MaterialsAdded { materialToAdd = new Material(Shader.Find("Glow")) { name = "Highlight" }, selectedRenderersGUID = { Guid("Props|Lantern") } } },
            animEvents = { new EventAnimData { clipNameKey = "swing", displayName = "Swing", triggerTime = 0.5f, actionsOnEvent =
                {
                    new TriggerableActions { actionType = TriggerableActions.ActionTypes.PlayParticleEffect, particleGameObjectGUID = Guid("Props|Sparks") },
                    new TriggerableActions { actionType = TriggerableActions.ActionTypes.PlayAnimation, animatorGameObjectGUID = Guid("Props|Lantern"), animClipToPlay = "swing", actionTriggerOffset = 0.3f }
                } } }
        });
        // The miller carries no actions, and no seeded state marks it active.
        data.Interactables.Add(new Interactable { interactableID = "int-miller", interactableName = "!NPC!Miller", selectedInteractableGUID = Guid("Props|Miller") });
        // The data goes on the root, where the kit reads the variants and interactables from the
        // loaded prefab.
        root.AddComponent<ViewStateSelector>().viewstateScriptable = data;
        return root;
    }
}

public class EncounterTests : EncounterTestBase
{
    public EncounterTests(BackendFixture _backend) : base(_backend) { }

    [Fact]
    public void ListsTheCampaignsEncountersWithTheirDetails()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        EncounterRow(Other, "e9", "Elsewhere");
        // This encounter names product 'gone1', which has no product row.
        Rows("insert into campaignincludesencounter values ($1, 'e2', 'Lost Pack', 'gone1', $2, 1, null)", Campaign, Asset);
        OpenEncounters();

        // Only Campaign's encounters are listed after the create entry, so "Elsewhere" from Other
        // is absent.
        Assert.Equal(new[] { "Create New Encounter", "Mill Raid", "Lost Pack" }, Buttons(scene.encounterList).Select(Label));
        // Edit stays disabled until an encounter is selected.
        Assert.False(Get<Button>(manager, "m_editEncounterButton").interactable);
        Press(Button(scene.encounterList, "Mill Raid"));
        Assert.Contains("<b>Encounter Name:</b> Mill Raid", manager.encounterDetails.text);
        Assert.Contains("<b>Notes:</b> Bring rope", manager.encounterDetails.text);
        Assert.Contains("From the High Fantasy Pack", manager.encounterDetails.text);
        Assert.True(Get<Button>(manager, "m_editEncounterButton").interactable && Get<Button>(manager, "m_deleteEncounterButton").interactable);
        // An encounter whose product is gone still lists, without its pack.
        Press(Button(scene.encounterList, "Lost Pack"));
        Assert.EndsWith("Unable to display encounter information!", manager.encounterDetails.text);
        // A second encounter of the same name and stage equals the first: both list, and a hash set keeps one.
        EncounterRow(Campaign, "e3", "Mill Raid");
        // The row was added after the list was built, so the list must be rebuilt before it can
        // show the second encounter.
        PressAndReload(manager.manageEncounterButton, scene.encounterList);
        Assert.Equal(2, Buttons(scene.encounterList).Count(_b => Label(_b) == "Mill Raid"));
        Assert.Single(new HashSet<Encounter>(manager.encounters.Where(_e => _e.name == "Mill Raid")));
        NoExceptions();
    }

    [Fact]
    public void ListsRebuiltUnderTheHiddenPanelStayWhole()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        OpenEncounters();
        string[] listed = { "Create New Encounter", "Mill Raid" };

        // Campaign → Edit, five times: each rebuilds the encounter list while Manage Encounters is hidden.
        Button edit = scene.campaignManager.campaignMenuSelect.transform.Find("EditCampaignButton").GetComponent<Button>();
        // Each round waits for every old entry to be destroyed and exactly two new ones to exist,
        // so a rebuild that duplicated or dropped entries fails the wait.
        for (int i = 0; i < 5; i++)
        {
            Button[] old = Buttons(scene.encounterList).ToArray();
            Do(() => edit.onClick.Invoke());
            RunUntil(() => old.All(_b => _b == null) && Buttons(scene.encounterList).Count() == 2);
        }
        // The Manage Encounters menu stayed hidden through all five rebuilds.
        Assert.False(manager.savedEncountersMenu.activeSelf);
        PressAndReload(manager.manageEncounterButton, scene.encounterList);
        Assert.Equal(listed, Buttons(scene.encounterList).Select(Label));

        // Create New Encounter rebuilds the list and hides it for the pack choice; back, it is the same.
        Button[] shown = Buttons(scene.encounterList).ToArray();
        PressAndReload(Button(scene.encounterList, "Create New Encounter"), scene.packList);
        // Besides filling the pack list, the press also rebuilds the hidden encounter list, so
        // this waits for that second rebuild.
        RunUntil(() => shown.All(_b => _b == null) && Buttons(scene.encounterList).Count() == 2);
        PressAndReload(manager.manageEncounterButton, scene.encounterList);
        Assert.Equal(listed, Buttons(scene.encounterList).Select(Label));
        NoExceptions();
    }

    [Fact]
    public void CreatesAnEncounterFromAPacksStage()
    {
        SignIn();
        OpenEncounters();
        PressAndReload(Button(scene.encounterList, "Create New Encounter"), scene.packList);
        Assert.True(manager.selectAssetMenu.activeSelf);
        PressAndReload(Button(scene.packList, "High Fantasy - [FREE]"), scene.stageList);
        // The asset name is shown prettified; the ambience master is no stage.
        Assert.Equal(new[] { "Stage", "Mill of the River" }, Labels(scene.stageList));

        Press(Button(scene.stageList, "Mill of the River"));
        // The table starts empty in this test, so one row means the new encounter has been stored.
        RunUntil(() => Rows("select 1 from campaignincludesencounter").Count == 1);
        object[] row = Rows("select encounter, encountername, product, usedproductversion, asset from campaignincludesencounter where campaign = $1", Campaign).Single();
        // Only the prefix of the generated id is checked: it begins with the user id.
        Assert.StartsWith(User, (string)row[0]);
        // The name comes from the prettified asset name, and product and version come from the
        // chosen pack.
        Assert.Equal(new object[] { "Mill of the River", "hf1", 3, Asset }, row.Skip(1));
        Assert.Equal(Asset, manager.stageInstance.name);
        Assert.Same(manager.encounterHolder, manager.stageInstance.transform.parent);
        Assert.True(manager.editEncounterMenu.activeSelf);
        Assert.Equal("Mill of the River", manager.manageStageTransformName.text);
        // With no Approach state yet the View tab opens, offering a new state.
        RunUntil(() => Buttons(scene.stateList).Any());
        // A fresh encounter has no states, so the only entry is the create-state button.
        Assert.Equal("CreateNewStateButton(Clone)", Buttons(scene.stateList).Single().name);

        // A product code with no digit before its version.
        Product("forest", "Fantasy", "Core", "Pack", true, "Forest");
        Rows("insert into productasset values ('forest', $1, 'Stage')", Asset);
        // The same stage asset, found through a second pack's bundle.
        Bundle("forest_03");
        PressAndReload(manager.manageEncounterButton, scene.encounterList);
        PressAndReload(Button(scene.encounterList, "Create New Encounter"), scene.packList);
        PressAndReload(Button(scene.packList, "Forest - [FREE]"), scene.stageList);
        Press(Button(scene.stageList, "Mill of the River"));
        // The row must carry product 'forest' with version 3 read from its code.
        RunUntil(() => Rows("select 1 from campaignincludesencounter where product = 'forest' and usedproductversion = 3").Count == 1);
        NoExceptions();
    }

    [Fact]
    public void ListsThePacksTheUserMayBuildFrom()
    {
        SignIn();
        // A paid add-on in a second setting, used for the subscription warning below.
        Product("hf2", "Fantasy", "Northern", "Addon", false, "Frost Hills");
        // Two exclusive packs; only ex2 is owned, through the transaction inserted below.
        Product("ex1", "Fantasy", "Northern", "Pack-exclusive", false, "Kickstarter Hoard");
        Product("ex2", "Fantasy", "Northern", "Pack-exclusive", false, "Backer Vault");
        Product("at1", "Fantasy", "Core", "AssetTest", false, "Test Rig");
        // Given a date in the far future, so it is left out of the list.
        Product("sf1", "SciFi", "Core", "Pack", false, "Star Port");
        Rows("update product set date = '2999-01-01 00:00:00' where product = 'sf1'");
        // A lowercase genre, which the dropdown shows as its own option.
        Product("sf2", "scifi", "Core", "Pack", false, "Moon Base");
        Rows("insert into transaction (transaction, \"user\") values ('t1', $1)", User);
        Rows("insert into productinstancetransaction values ('pi1', 'ex2', 't1')");
        OpenEncounters();
        PressAndReload(Button(scene.encounterList, "Create New Encounter"), scene.packList);

        // Core first, then by setting and product; an exclusive pack only when owned; no AssetTest, no unreleased pack.
        Assert.Equal(new[] { "Core", "High Fantasy - [FREE]", "Northern", "Backer Vault", "Frost Hills" }, Labels(scene.packList));
        Dropdown genres = Get<Dropdown>(manager, "m_genreDropdown");
        // "SciFi" is missing because its only product is the unreleased one.
        Assert.Equal(new[] { "Fantasy", "scifi" }, genres.options.Select(_o => _o.text));
        Do(() => genres.value = 1);
        // One frame lets the pack list rebuild for the new genre.
        RunFrames(1);
        Assert.Equal(new[] { "Core", "Moon Base" }, Labels(scene.packList));

        // A paid pack without a GM subscription warns, and going on still lists its stages.
        Do(() => genres.value = 0);
        RunFrames(1);
        Press(Button(scene.packList, "Frost Hills"));
        Wellatec.Core.UI.ViewModels.DialogueBoxVM warning = Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>();
        Assert.Equal("Subscriber Content Only", warning.headerText);
        // The stage menu stays closed until the warning is confirmed.
        Assert.False(manager.selectPrefabMenu.activeSelf);
        Do(warning.OnConfirmButtonPressed);
        Assert.True(manager.selectPrefabMenu.activeSelf);
        // The paid pack's bundle code is recorded on the encounter being built.
        Assert.Equal("hf2_03", manager.currentEncounter.assetBundleUsed);

        // A debug build lists nothing more for a plain user, but names the codes and skips the warning.
        Debug.isDebugBuild = true;
        PressAndReload(manager.manageEncounterButton, scene.encounterList);
        PressAndReload(Button(scene.encounterList, "Create New Encounter"), scene.packList);
        // In a debug build the label gains a newline, a space and the bundle code.
        Assert.Equal("Frost Hills\n hf2_03", Label(Buttons(scene.packList).Last()));
        Press(Buttons(scene.packList).Last());
        Assert.Null(Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>());
        Assert.True(manager.selectPrefabMenu.activeSelf);
        NoExceptions();
    }
    [Fact]
    public void OffersTheAssetsDefaultStateForANewEncounter()
    {
        SignIn();
        // The template encounter lives in the other campaign and is registered below as the
        // asset's default.
        EncounterRow(Other, "d1", "Template");
        Rows("insert into defaultencounterstate values ($1, 'd1', $2)", Asset, Other);
        OpenEncounters();
        NewEncounter();
        // The popup appears once the stage has been chosen.
        RunUntil(() => Window<Wellatec.Ardent.CK.ViewModels.DefaultStatePopupVM>() != null);

        // Using the default imports its states; saving stores them under the new encounter.
        Do(Window<Wellatec.Ardent.CK.ViewModels.DefaultStatePopupVM>().OnUseDefaultButtonPressed);
        RunUntil(() => manager.stateNameField.text == "Arrival");
        Assert.Equal(2, manager.currentEncounter.GetAllStates().Count);
        // The default's active interactables come along with its states.
        Assert.Equal(new[] { "int-lantern" }, manager.currentEncounter.viewData.Single().interactableIndexes);
        Press(manager.saveEncounter);
        string encounter = manager.currentEncounter.encounterID;
        // The interactable row is waited on because it shows the imported states were saved with
        // their contents.
        RunUntil(() => Rows("select 1 from interactableinstate where encounter = $1", encounter).Count == 1);
        // Ordering by avrr gives the approach state before the view state.
        Assert.Equal(new object[] { "Arrival", "Yard" }, Rows("select statename from stateinencounter where encounter = $1 and campaign = $2 order by avrr", encounter, Campaign).Select(_r => _r[0]));

        // Told not to show it again, the next new encounter starts empty.
        Do(() => Window<Wellatec.Ardent.CK.ViewModels.DefaultStatePopupVM>()?.OnCreateNewButtonPressed());
        PlayerPrefs.SetInt("PP_DoNotShowDefaultStatePopup", 1);
        PressAndReload(manager.manageEncounterButton, scene.encounterList);
        NewEncounter();
        // Two rows for Campaign means the second new encounter has been stored.
        RunUntil(() => Rows("select 1 from campaignincludesencounter where campaign = $1", Campaign).Count == 2);
        RunFrames(3);
        Assert.Null(Window<Wellatec.Ardent.CK.ViewModels.DefaultStatePopupVM>());
        Assert.Empty(manager.currentEncounter.GetAllStates());
        NoExceptions();
    }

    [Fact]
    public void OpensRenamesAndSavesAnEncounterWithItsStates()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        OpenEncounters();
        EditEncounter("Mill Raid");

        // The approach state and its rotation come from the seeded row.
        Assert.Equal("Arrival", manager.currentEncounter.approachData.Single().stateName);
        Assert.Equal(30f, manager.currentEncounter.approachData.Single().stateRotation);
        Assert.Equal(new[] { "int-lantern" }, manager.currentEncounter.viewData.Single().interactableIndexes);
        Assert.Equal("Bring rope", manager.gmNotesField.text);
        // The Approach tab opens on its first state.
        Assert.Equal("Arrival", manager.stateNameField.text);

        // Setting the name field needs no end-edit event to be saved.
        Do(() => manager.manageStageTransformName.text = "Mill Siege");
        Type(manager.stateNameField, "Arrival at dusk");
        // The note is typed with CRLF; the stored note is checked below with LF only.
        Act(() => { manager.gmNotesField.text = "Bring rope\r\nand lamps"; manager.gmNotesField.onEndEdit.Invoke(manager.gmNotesField.text); });
        // Edits enable save, and a finished save disables it again.
        Assert.True(manager.saveEncounter.interactable);
        Press(manager.saveEncounter);
        // The save blocker hides only after the save completes, so both conditions are awaited.
        RunUntil(() => Rows("select 1 from stateinencounter where statename = 'Arrival at dusk'").Count == 1 && !CreationKitUIController.Instance.saveBlockerObject.activeSelf);
        Assert.False(manager.saveEncounter.interactable);
        // Saving again leaves one row per state and per active interactable.
        Act(() => { manager.stateInfoField.text = "Dust"; manager.stateInfoField.onEndEdit.Invoke("Dust"); });
        Press(manager.saveEncounter);
        RunUntil(() => Rows("select 1 from stateinencounter where text = 'Dust'").Count == 1 && !CreationKitUIController.Instance.saveBlockerObject.activeSelf);
        Assert.Equal(new object[] { "Mill Siege", "Bring rope\nand lamps" }, Rows("select encountername, gmnote from campaignincludesencounter where encounter = 'e1'").Single());
        // A second save does not duplicate rows: still two states and one active interactable.
        Assert.Equal(2, Rows("select 1 from stateinencounter where encounter = 'e1'").Count);
        Assert.Single(Rows("select 1 from interactableinstate where encounter = 'e1'"));
        NoExceptions();
    }

    [Fact]
    public void TagsTheEncounter()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        OpenEncounters();
        EditEncounter("Mill Raid");
        Do(() => scene.encounterTagGroup.GetComponentInChildren<InputField>().text = "Forest");
        // The button next to the field adds the typed text as a tag.
        Press(scene.encounterTagGroup.GetComponentInChildren<Button>());

        Tag tag = manager.currentEncounter.tags.Single();
        // A typed tag is stored as a Location tag.
        Assert.Equal(("Location", "Forest"), (tag.TagType, tag.TagValue));
        Assert.Equal("Forest", tag.GetName());
    }

    [Fact]
    public void CopiesAnEncounterHereAndIntoAnotherCampaign()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        OpenEncounters();
        Press(Button(scene.encounterList, "Mill Raid"));
        Press(Get<Button>(manager, "m_copyEncounterButton"));
        Wellatec.Ardent.CK.ViewModels.CopyEncounterPopupVM popup = Window<Wellatec.Ardent.CK.ViewModels.CopyEncounterPopupVM>();
        Assert.Equal("Duplicate Mill Raid?", popup.copyEncounterHeader);

        Run(popup.DuplicateEncounter);
        // Three entries: the create entry, the original and the copy.
        RunUntil(() => Buttons(scene.encounterList).Count() == 3);
        Assert.Contains("Mill Raid (Copy)", Buttons(scene.encounterList).Select(Label));
        string copy = (string)Rows("select encounter from campaignincludesencounter where encountername = 'Mill Raid (Copy)' and campaign = $1", Campaign).Single()[0];
        // The copy takes both states and the active interactable with it.
        Assert.Equal(2, Rows("select 1 from stateinencounter where encounter = $1", copy).Count);
        Assert.Single(Rows("select 1 from interactableinstate where encounter = $1", copy));

        // Into the user's other campaign.
        Press(Button(scene.encounterList, "Mill Raid"));
        Press(Get<Button>(manager, "m_copyEncounterButton"));
        popup = Window<Wellatec.Ardent.CK.ViewModels.CopyEncounterPopupVM>();
        Do(popup.OpenCampaignSelectWindow);
        // Only the user's other campaign is offered as a target.
        Assert.Equal(new[] { "Coast" }, popup.availableCampaignsButtons.Select(_b => _b.label));
        Run(popup.DuplicateEncounterIntoNewCampaign);
        Assert.Single(Rows("select 1 from campaignincludesencounter where campaign = $1 and encountername = 'Mill Raid'", Other));
        // A dialog confirms the cross-campaign copy.
        Assert.Equal("Copy Success", Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>().headerText);
        NoExceptions();
    }

    [Fact]
    public void DeletesAnEncounterWithItsRowsAndWarnsForADefaultState()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        EncounterRow(Campaign, "e3", "Mill Raid");
        EncounterRow(Campaign, "e2", "Ford");
        Rows("insert into sessionisincampaign (session, campaign, sessionname) values ('s1', $1, 'One')", Campaign);
        // Puts e1 into a session, so deleting e1 must also remove this link.
        Rows("insert into encounterinsession values ($1, $1, 'e1', 's1', 'cards', 'card1', true, 0)", Campaign);
        // Makes e2 the asset's default state, which triggers the confirmation later.
        Rows("insert into defaultencounterstate values ($1, 'e2', $2)", Asset, Campaign);
        OpenEncounters();

        // Of two encounters with one name, the one chosen goes, with its states and interactables.
        Press(Buttons(scene.encounterList).ElementAt(2));
        Press(Get<Button>(manager, "m_deleteEncounterButton"));
        RunUntil(() => Rows("select 1 from campaignincludesencounter where encounter = 'e3'").Count == 0);
        RunFrames(5);
        Assert.Empty(Rows("select 1 from stateinencounter where encounter = 'e3' union all select 1 from interactableinstate where encounter = 'e3'"));
        // Delete is disabled again once nothing is selected.
        Assert.False(Get<Button>(manager, "m_deleteEncounterButton").interactable);
        Assert.Equal(new[] { "Create New Encounter", "Mill Raid", "Ford" }, Buttons(scene.encounterList).Select(Label));
        // The one left is the other encounter; deleted from its editor, it leaves its session too.
        EditEncounter("Mill Raid");
        Assert.Equal("e1", manager.currentEncounter.encounterID);
        // The editor has its own delete control, separate from the list's.
        Press(manager.editEncounterMenu.transform.Find("DeleteThisEncounter").GetComponent<Button>());
        RunUntil(() => Rows("select 1 from campaignincludesencounter where encounter = 'e1'").Count == 0);
        RunFrames(5);
        Assert.Empty(Rows("select 1 from encounterinsession union all select 1 from stateinencounter where encounter = 'e1'"));
        // Deleting from the editor returns to the saved encounters list.
        Assert.True(manager.savedEncountersMenu.activeSelf);
        Assert.Equal(new[] { "Create New Encounter", "Ford" }, Buttons(scene.encounterList).Select(Label));

        // The asset's default state asks first.
        Press(Button(scene.encounterList, "Ford"));
        Press(Get<Button>(manager, "m_deleteEncounterButton"));
        RunUntil(() => Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>() != null);
        // The row is still present until the dialog is confirmed.
        Assert.Equal("Delete Default Encounter State?", Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>().headerText);
        Assert.Single(Rows("select 1 from campaignincludesencounter where encounter = 'e2'"));
        Do(Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>().OnConfirmButtonPressed);
        RunUntil(() => Rows("select 1 from campaignincludesencounter where encounter = 'e2'").Count == 0);
        NoExceptions();
    }

    [Fact]
    public void PublishesTheDefaultStateOnlyForAContentUploader()
    {
        SignIn("ContentUploader");
        EncounterRow(Campaign, "e1", "Mill Raid");
        EncounterRow(Campaign, "e2", "Mill Watch");
        OpenEncounters();
        EditEncounter("Mill Raid");
        // The field holds a GameObject, so the button is taken from it.
        Button publish = Get<GameObject>(manager, "m_saveDefaultStateButton").GetComponent<Button>();
        Press(publish);
        // Publishing asks for confirmation first.
        Do(Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>().OnConfirmButtonPressed);
        RunUntil(() => Rows("select defaultencounter, campaign from defaultencounterstate where asset = $1", Asset).Count == 1);

        // Another encounter of the same asset published becomes its default, in place of the first.
        Press(manager.manageEncounterButton);
        // Leaving the editor brings up the unsaved-changes screen, and its changes are discarded
        // here.
        Press(Get<UnsavedChangesScreen>(CreationKitUIController.Instance, "m_unsavedChangesScreen").discardChanges);
        RunUntil(() => manager.savedEncountersMenu.activeSelf && Buttons(scene.encounterList).Count() == 3);
        EditEncounter("Mill Watch");
        Press(publish);
        Do(Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>().OnConfirmButtonPressed);
        // The single row now points to e2, so only one default exists per asset.
        RunUntil(() => "e2".Equals(Rows("select defaultencounter from defaultencounterstate where asset = $1", Asset).Single()[0]));
        RunFrames(5);
        // No dialog is left open after the second publish.
        Assert.Null(Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>());

        // The account type is checked again in the table before publishing.
        Rows("delete from defaultencounterstate");
        // Only the table is downgraded; the signed-in user in memory still says ContentUploader.
        Rows("update \"User\" set accounttype = 'User'");
        Press(publish);
        Do(Window<Wellatec.Core.UI.ViewModels.DialogueBoxVM>().OnConfirmButtonPressed);
        // After the refused publish the button is hidden, one error report is sent, and no row is
        // written.
        RunUntil(() => !publish.gameObject.activeSelf);
        Assert.Single(BugsnagUnity.Bugsnag.notified);
        Assert.Empty(Rows("select 1 from defaultencounterstate"));
    }

    [Fact]
    public void LeavingWithUnsavedChangesDiscardsOrSavesThem()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        OpenEncounters();
        EditEncounter("Mill Raid");
        // The unsaved-changes screen is a private field on the kit's UI controller.
        UnsavedChangesScreen unsaved = Get<UnsavedChangesScreen>(CreationKitUIController.Instance, "m_unsavedChangesScreen");
        Assert.False(unsaved.gameObject.activeSelf);

        // Changes the current state's text through the manager, which marks the encounter unsaved.
        Do(() => manager.SetCurrentStageDataText("Fog on the road"));
        Press(Get<Button>(manager, "m_returnButton"));
        Assert.True(unsaved.gameObject.activeSelf);
        // Returning with changes shows the screen and keeps the editor open.
        Assert.True(manager.editEncounterMenu.activeSelf);
        Press(unsaved.discardChanges);
        RunUntil(() => manager.savedEncountersMenu.activeSelf && Buttons(scene.encounterList).Count() == 2);
        Assert.False(manager.encounterUnsaved);
        Assert.Null(manager.currentEncounter);
        // The notes panel is hidden once no encounter is open.
        Assert.False(manager.gmNotesField.transform.parent.gameObject.activeSelf);
        // Discarding leaves the stored text as seeded.
        Assert.Equal("Dusty road", Rows("select text from stateinencounter where stateid = 'e1s1'").Single()[0]);

        // Saving stores the states and the encounter's note.
        EditEncounter("Mill Raid");
        Do(() => manager.SetCurrentStageDataText("Fog on the road"));
        // The note set this way is saved on the encounter row, not on a state.
        Do(() => manager.SetCurrentStageGMNote("Bring lamps"));
        Press(Get<Button>(manager, "m_returnButton"));
        Press(unsaved.saveAndContinue);
        RunUntil(() => manager.savedEncountersMenu.activeSelf && !unsaved.gameObject.activeSelf);
        RunUntil(() => (string)Rows("select text from stateinencounter where stateid = 'e1s1'").Single()[0] == "Fog on the road" && !CreationKitUIController.Instance.saveBlockerObject.activeSelf);
        Assert.Equal("Bring lamps", Rows("select gmnote from campaignincludesencounter where encounter = 'e1'").Single()[0]);

        // With the encounter's row held, the list waits for the save: reopened, the encounter shows what was typed
        // before leaving, and a later save keeps it.
        EditEncounter("Mill Raid");
        Act(() => { manager.stateInfoField.text = "Mist at noon"; manager.stateInfoField.onEndEdit.Invoke("Mist at noon"); });
        Act(() => { manager.gmNotesField.text = "Bring rope"; manager.gmNotesField.onEndEdit.Invoke("Bring rope"); });
        Press(Get<Button>(manager, "m_returnButton"));
        Button[] listed = Buttons(scene.encounterList).ToArray();
        // A separate connection locks e1's row with select for update in an open transaction, so
        // the save's write to that row must wait.
        using (NpgsqlConnection hold = new NpgsqlConnection(BackendFixture.ConnectionString))
        {
            hold.Open();
            NpgsqlTransaction transaction = hold.BeginTransaction();
            new NpgsqlCommand("select 1 from campaignincludesencounter where encounter = 'e1' for update", hold, transaction).ExecuteNonQuery();
            Press(unsaved.saveAndContinue);
            // An ungranted entry in pg_locks shows the save is blocked on the held row.
            RunUntil(() => Rows("select 1 from pg_locks where not granted").Count > 0);
            RunFrames(30);
            // For thirty frames the list neither reopens nor rebuilds, since every earlier entry
            // still exists.
            Assert.False(manager.savedEncountersMenu.activeSelf);
            Assert.All(listed, _button => Assert.True(_button != null));
            // Committing releases the lock and lets the save finish.
            transaction.Commit();
        }
        RunUntil(() => manager.savedEncountersMenu.activeSelf && listed.All(_b => _b == null) && Buttons(scene.encounterList).Count() == 2 && !CreationKitUIController.Instance.saveBlockerObject.activeSelf);
        EditEncounter("Mill Raid");
        // The reopened editor shows what was typed before leaving, not older values.
        Assert.Equal(("Bring rope", "Mist at noon"), (manager.gmNotesField.text, manager.stateInfoField.text));
        Type(manager.stateRotationField, "45");
        Press(manager.saveEncounter);
        RunUntil(() => Rows("select 1 from stateinencounter where rotation = 45").Count == 1 && !CreationKitUIController.Instance.saveBlockerObject.activeSelf);
        // The join reads the note and the state's text from one row.
        Assert.Equal(new object[] { "Bring rope", "Mist at noon" }, Rows("select gmnote, text from campaignincludesencounter join stateinencounter using (campaign, encounter) where stateid = 'e1s1'").Single());

        // With no encounter open (a campaign edit), saving goes on without blocking the kit.
        Do(() => scene.campaignManager.campaignUnsaved = true);
        Press(manager.manageEncounterButton);
        Press(unsaved.saveAndContinue);
        RunUntil(() => !unsaved.gameObject.activeSelf && !CreationKitUIController.Instance.saveBlockerObject.activeSelf);
        NoExceptions();
    }
}
