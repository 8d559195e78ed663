/*
 * Drives the state editor of an opened encounter and checks how its tabs, states, variants and
 * interactables switch parts of the instantiated stage prefab on and off. It also checks how edits
 * reach the stateinencounter and interactableinstate tables once saved. Most tests start from
 * Open, which signs in, seeds encounter "e1" and opens it in the editor. They then press UI
 * elements and look up stage children by path. Later tests exercise the stage's animation-event
 * actions, the conversion of states and tags into database rows, and two components built directly
 * on new GameObjects.
 */
using System.Collections.Generic;
using System.Linq;
using Evleren.Ardent.Data;
using Evleren.Core;
using Evleren.Core.Postgres.Datatypes;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The state editor of an opened encounter and the stage prefab's runtime.</summary>
public class StageTests : EncounterTestBase
{
    public StageTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>
    /// The stage is read fresh on every access, because leaving the editor destroys the instance.
    /// </summary>
    private ViewStateSelector stage => manager.stageInstance.GetComponent<ViewStateSelector>();

    /// <summary>
    /// The path is relative to the stage root, such as "Props/Lantern".
    /// </summary>
    private GameObject Part(string _path) { return manager.stageInstance.transform.Find(_path).gameObject; }

    private static IEnumerable<ExtensionsToggle> Toggles(ScrollRect _list)
    {
        // Passing true includes inactive toggles. Keeping only direct children of the list content
        // leaves out toggles nested deeper in an entry.
        return _list.content.GetComponentsInChildren<ExtensionsToggle>(true).Where(_t => _t.transform.parent == _list.content);
    }

    /// <summary>
    /// Single fails the test if a label is missing or appears twice.
    /// </summary>
    private static ExtensionsToggle Toggle(ScrollRect _list, string _label) { return Toggles(_list).Single(_t => Label(_t) == _label); }

    private void Open()
    {
        SignIn();
        EncounterRow(Campaign, "e1", "Mill Raid");
        OpenEncounters();
        EditEncounter("Mill Raid");
    }

    [Fact]
    public void SwitchesTabsAndCreatesStates()
    {
        Open();
        // Approach: its state, and the variants the table lists that the stage has.
        Assert.Equal(new[] { "Arrival", "" }, Buttons(scene.stateList).Select(Label));
        Assert.Equal(new[] { "Road" }, Toggles(scene.variantList).Select(Label));
        Assert.True(Toggle(scene.variantList, "Road").isOn);
        Assert.True(Part("Approach/Road").activeSelf);
        Assert.False(Part("Approach/Bridge").activeSelf || Part("View/Yard").activeSelf);
        // The Approach tab shows the stage at scale 0.167, while View and Reveal use 0.3334.
        Assert.Equal(0.167f, manager.stageInstance.transform.localScale.x);
        Assert.Equal(Quaternion.Euler(0, 210, 0), manager.stageInstance.transform.localRotation);

        Press(manager.viewButton);
        Assert.Equal("Yard", manager.stateNameField.text);
        Assert.Equal(new[] { "Yard", "Loft" }, Toggles(scene.variantList).Select(Label));
        Assert.Equal(new[] { "Lantern", "NPC - Miller" }, Toggles(scene.interactableList).Select(Label));
        // Lantern starts on and the Miller starts off; the Glow part follows the Lantern.
        Assert.True(Toggle(scene.interactableList, "Lantern").isOn && !Toggle(scene.interactableList, "NPC - Miller").isOn);
        Assert.True(Part("View/Yard").activeSelf && Part("Props/Lantern").activeSelf && Part("Props/Glow").activeSelf);
        Assert.False(Part("Approach/Road").activeSelf || Part("Props/Miller").activeSelf);
        Assert.Equal(0.3334f, manager.stageInstance.transform.localScale.x);

        // Reveal has no state yet: nothing shows, the fields are off, a new state can be made.
        Act(() => manager.SetCurrentEditState(2));
        Assert.Equal("No State Selected", manager.stateNameField.text);
        Assert.False(manager.stateNameField.interactable);
        Assert.False(Part("View/Yard").activeSelf || Part("Props/Lantern").activeSelf);
        Press(Buttons(scene.stateList).Single());
        // The create button is pressed twice, so two new states are made.
        Press(Buttons(scene.stateList).Last());
        ChosenStageData[] reveal = manager.currentEncounter.revealData.ToArray();
        // The two new states get different ids.
        Assert.Equal(2, reveal.Select(_s => _s.stateID).Distinct().Count());
        // A new state takes the default name "Unnamed State", the tab's VisState, and the first
        // View variant in the form name[asset].
        Assert.All(reveal, _s => Assert.Equal(("Unnamed State", VisState.e_Reveal, "Yard[" + Asset + "]"), (_s.stateName, _s.myState, _s.variant)));
        Assert.True(Part("View/Yard").activeSelf);
        Assert.Equal(0.3334f, manager.stageInstance.transform.localScale.x);
        // Reveal rows are stored with avrr 2; the Resolve row in ConvertsStatesAndTagsForStorage
        // gets 3.
        RunUntil(() => Rows("select 1 from stateinencounter where encounter = 'e1' and avrr = 2").Count == 2);
        Assert.True(manager.stateNameField.interactable);
        NoExceptions();
    }

    [Fact]
    public void EditsAStatesNameTextAndRotation()
    {
        Open();
        Type(manager.stateNameField, "Arrival at dusk");
        // Renaming updates the state's list entry at once.
        Assert.Equal("Arrival at dusk", Label(Buttons(scene.stateList).First()));
        // The "\r\n" is stored as "\n", as the database check after saving shows.
        Do(() => manager.SetCurrentStageDataText("Dust\r\nand wind"));

        // Rotation is kept in 0..360; text that is no number gives 0.
        foreach ((string typed, float kept) in new[] { ("-30", 330f), ("725", 5f), ("360", 0f), ("abc", 0f), ("", 0f) })
        {
            Type(manager.stateRotationField, typed);
            Assert.Equal(kept, manager.GetCurrentStageDataRotation());
            Assert.Equal(kept.ToString(), manager.stateRotationField.text);
        }
        Type(manager.stateRotationField, "350");
        // A state rotation of 350 turns the stage to 530, which is 180 more than the typed value.
        Assert.Equal(Quaternion.Euler(0, 530, 0), manager.stageInstance.transform.localRotation);
        Press(manager.stateRotationButtons[1]);
        // The second button adds 15 and wraps: 350 + 15 = 365 becomes 5. The first button then
        // subtracts 15 to return to 350.
        Assert.Equal(5f, manager.GetCurrentStageDataRotation());
        Press(manager.stateRotationButtons[0]);
        Assert.Equal(350f, manager.GetCurrentStageDataRotation());

        Press(manager.saveEncounter);
        // 'e1s1' is the Arrival state, so this waits for the saved rotation.
        RunUntil(() => Rows("select 1 from stateinencounter where stateid = 'e1s1' and rotation = 350").Count == 1);
        Assert.Equal(new object[] { "Arrival at dusk", "Dust\nand wind" }, Rows("select statename, text from stateinencounter where stateid = 'e1s1'").Single());
        NoExceptions();
    }

    [Fact]
    public void PicksTheVariantAndItsInteractables()
    {
        Open();
        Press(manager.viewButton);
        Renderer lantern = Part("Props/Lantern").GetComponent<Renderer>();
        // While the lantern is on it carries a "Highlight" material, and one FMOD event plays with
        // a Wind parameter of 0.5.
        Assert.Equal(new[] { "Brass", "Highlight" }, lantern.materials.Select(_m => _m.name));
        Assert.Equal("event:/Mill/Creak", FmodState.PlayingEvents().Single().path);
        Assert.Equal(0.5f, FmodState.PlayingEvents().Single().parameters["Wind"]);

        // Loft offers only the lantern (its table name is matched trimmed).
        Press(Toggle(scene.variantList, "Loft"));
        ChosenStageData state = manager.currentEncounter.viewData.Single();
        // Loft is variant index 1.
        Assert.Equal((1, "Loft[" + Asset + "]"), (state.chosenIndex, state.variant));
        Assert.Equal(new[] { "Lantern" }, Toggles(scene.interactableList).Select(Label));
        Assert.True(Part("View/Loft").activeSelf);
        Assert.False(Part("View/Yard").activeSelf);

        // Off: the lantern's disable actions run and its material goes; on again: back.
        Press(Toggle(scene.interactableList, "Lantern"));
        // Switching the lantern off empties the state's interactable list, drops the Highlight
        // material and stops the sound.
        Assert.Empty(state.interactableIndexes);
        Assert.False(Part("Props/Lantern").activeSelf || Part("Props/Glow").activeSelf);
        Assert.Equal(new[] { "Brass" }, lantern.materials.Select(_m => _m.name));
        Assert.Empty(FmodState.PlayingEvents());
        Press(Toggle(scene.interactableList, "Lantern"));
        Assert.True(Part("Props/Lantern").activeSelf && Part("Props/Glow").activeSelf);

        Press(Toggle(scene.variantList, "Yard"));
        Press(Toggle(scene.interactableList, "NPC - Miller"));
        // The lantern stays selected across the variant switches, so adding the Miller gives two
        // ids.
        Assert.Equal(new[] { "int-lantern", "int-miller" }, state.interactableIndexes);
        Assert.True(Part("Props/Miller").activeSelf);
        Press(manager.saveEncounter);
        RunUntil(() => Rows("select 1 from interactableinstate where stateid = 'e1s2'").Count == 2);
        // Yard is saved with variant index 0.
        Assert.Equal(new object[] { "Yard[" + Asset + "]", 0 }, Rows("select variant, variantindex from stateinencounter where stateid = 'e1s2'").Single());
        NoExceptions();
    }

    [Fact]
    public void CopiesAndDeletesStates()
    {
        SignIn();
        // The extra row gives the Road variant the Miller interactable, which is toggled on the
        // duplicated Approach state below.
        Rows("insert into assethasvarianthasinteractable values ('Road', $1, '!NPC!Miller')", Asset);
        EncounterRow(Campaign, "e1", "Mill Raid");
        OpenEncounters();
        EditEncounter("Mill Raid");

        // An Approach state is duplicated at once, with a list of interactables of its own.
        Press(Buttons(scene.stateList).First().GetComponentsInChildren<Button>()[2]);
        Assert.Equal(new[] { "Arrival", "Arrival 1", "" }, Buttons(scene.stateList).Select(Label));
        Press(Button(scene.stateList, "Arrival 1"));
        Press(Toggle(scene.interactableList, "NPC - Miller"));
        // The original keeps 0 interactables while the copy has 1, so the copy's list is separate.
        Assert.Equal(new[] { 0, 1 }, manager.currentEncounter.approachData.Select(_s => _s.interactableIndexes.Count));

        // Other states go through the copy popup: to Reveal, or duplicated in place.
        Press(manager.viewButton);
        Press(Button(scene.stateList, "Yard").GetComponentsInChildren<Button>()[2]);
        Wellatec.Ardent.CK.ViewModels.CopyStatePopupVM popup = Window<Wellatec.Ardent.CK.ViewModels.CopyStatePopupVM>();
        Assert.Equal(("Copy to Reveal", "Copy to Resolve"), (popup.firstCopyButtonText, popup.secondCopyButtonText));
        // The first copy button sends the View state to the Reveal tab.
        Act(popup.OnFirstCopyButtonPressed);
        Press(Button(scene.stateList, "Yard").GetComponentsInChildren<Button>()[2]);
        Act(Window<Wellatec.Ardent.CK.ViewModels.CopyStatePopupVM>().OnDuplicateButtonPressed);
        Assert.Equal(new[] { "Yard", "Yard 1" }, manager.currentEncounter.viewData.Select(_s => _s.stateName));
        // The Reveal copy keeps the lantern selection of the Yard state.
        Assert.Equal(new[] { "int-lantern" }, manager.currentEncounter.revealData.Single().interactableIndexes);

        // Deleting the stored Yard state removes its rows at once.
        Press(Button(scene.stateList, "Yard").GetComponentsInChildren<Button>()[1]);
        // The union counts rows in both tables; reaching 0 shows the delete is written without
        // pressing save.
        RunUntil(() => Rows("select 1 from stateinencounter where stateid = 'e1s2' union all select 1 from interactableinstate where stateid = 'e1s2'").Count == 0);
        Press(manager.saveEncounter);
        // The four rows are Arrival, its copy, "Yard 1" and the Reveal copy named "Yard". They are
        // sorted by avrr and then by name.
        RunUntil(() => Rows("select 1 from stateinencounter where encounter = 'e1'").Count == 4);
        Assert.Equal(new object[] { "Arrival", "Arrival 1", "Yard 1", "Yard" }, Rows("select statename from stateinencounter where encounter = 'e1' order by avrr, statename").Select(_r => _r[0]));
        NoExceptions();
    }

    [Fact]
    public void RunsTheStagesAnimationEventsAndCancelsThemOnLeaving()
    {
        Open();
        GameObject lantern = Part("Props/Lantern");
        AnimationEvent swing = lantern.GetComponent<Animator>().runtimeAnimatorController.animationClips.Single().events.Single();
        // The clip's single event fires at 0.5 s with a key made of the asset, the object path,
        // the clip and the event name.
        Assert.Equal(("AnimationEventTriggered", 0.5f, Asset + "|Props|Lantern|Swing|swing"), (swing.functionName, swing.time, swing.stringParameter));

        // The engine calls the event on the animated object: sparks at once, the swing 0.3 s later.
        Do(() => lantern.GetComponent<LocalAnimEventReciever>().AnimationEventTriggered(swing.stringParameter));
        Assert.True(Part("Props/Sparks").GetComponent<ParticleSystem>().isPlaying);
        // The sparks start at once, but the swing animation has not started yet.
        Assert.Null(lantern.GetComponent<Animator>().playingState);
        RunUntil(() => lantern.GetComponent<Animator>().playingState == "swing");
        // A stop action halts the lantern's animation.
        TriggerableActions stop = new TriggerableActions { actionType = TriggerableActions.ActionTypes.StopAnimation, animatorGameObjectGUID = Asset + "|Props|Lantern" };
        // FillActionsData is called on the stage before Execute. Stopping sets the animator speed
        // to 0.
        Do(() => { stop.FillActionsData(stage.gameObject); stop.Execute(); });
        Assert.Equal(0f, lantern.GetComponent<Animator>().speed);

        // An event of another object, or a key nobody registered, runs nothing.
        Do(() => Part("Props/Sparks").GetComponent<ParticleSystem>().Stop());
        Do(() => lantern.GetComponent<LocalAnimEventReciever>().AnimationEventTriggered("Barn|Swing|swing"));
        Do(() => stage.GetComponent<EventsTriggerController>().AnimationEventTriggered("Barn|Swing|swing"));
        Assert.False(Part("Props/Sparks").GetComponent<ParticleSystem>().isPlaying);

        // Leaving the editor destroys the stage; its pending actions are cancelled.
        Press(manager.saveEncounter);
        RunUntil(() => !manager.encounterUnsaved && !CreationKitUIController.Instance.saveBlockerObject.activeSelf);
        // The event is fired again to leave a delayed action pending when the editor is left; the
        // log message shows that it was cancelled.
        Do(() => lantern.GetComponent<LocalAnimEventReciever>().AnimationEventTriggered(swing.stringParameter));
        Press(Get<Button>(manager, "m_returnButton"));
        RunUntil(() => EngineLoop.log.Any(_l => _l.message.StartsWith("Object was cleaned up while trying to execute action")));
        // The comparison with null uses the engine's test for a destroyed object.
        Assert.True(lantern == null);
        NoExceptions();
    }

    [Fact]
    public void ConvertsStatesAndTagsForStorage()
    {
        Encounter encounter = new Encounter { encounterID = "e1", campaignID = "c1" };
        encounter.resolveData.Add(new ChosenStageData { stateID = "s4", myState = VisState.e_Resolve, stateRotation = 12.7f, chosenIndex = 1, variant = "Loft[a]" });
        encounter.approachData.Add(new ChosenStageData { stateID = "s1", myState = VisState.e_Approach, stateName = "Road", stateInfo = "Dust" });
        List<DBEncounterState> rows = encounter.ConvertStatesToDBStates();
        // The rows come out as s1 then s4, although the Resolve state was added first.
        Assert.Equal(new[] { "s1", "s4" }, rows.Select(_r => _r.stateid));
        // The Resolve state gets avrr 3, and the rotation 12.7 is stored as 12, so the fraction is
        // cut off rather than rounded.
        Assert.Equal(("e1", "c1", 3, 12, 1), (rows[1].encounter, rows[1].campaign, rows[1].avrr, rows[1].rotation, rows[1].variantindex));
        ChosenStageData back = rows[1].ToChosenStageData();
        Assert.Equal((VisState.e_Resolve, 12f, "Loft[a]", "s4"), (back.myState, back.stateRotation, back.variant, back.stateID));
        Assert.Equal(new[] { "s1", "s4" }, encounter.GetAllStates().Select(_s => _s.stateID));

        Encounter listed = new DBCampaignEncounters { encounter = "e1", product = "hf1", usedproductversion = 3, asset = "a", gmnote = "n" }.ToEncounter();
        Encounter placed = new DBSessionEncounter { encounter = "e1", product = "hf1", usedproductversion = 3, asset = "a", dataset = "cards", imagetarget = "card1", isvisible = true }.ToEncounter();
        // The bundle name is the product plus the version in two digits: "hf1" and 3 give
        // "hf1_03".
        Assert.Equal(("hf1_03", "n"), (listed.assetBundleUsed, listed.gmNote));
        Assert.Equal(("hf1_03", "cards", "card1", true), (placed.assetBundleUsed, placed.datasetName, placed.imageTargetName, placed.isVisible));

        // Equal variant rows hash alike, so a hash set keeps one of each.
        Assert.Single(new HashSet<DBVariant> { new DBVariant { asset = "a", variant = "Yard" }, new DBVariant { asset = "a", variant = "Yard" } });
        Assert.Single(new HashSet<DBVariantInteractable> { new DBVariantInteractable { asset = "a", variant = "Yard", interactable = "Lantern" }, new DBVariantInteractable { asset = "a", variant = "Yard", interactable = "Lantern" } });

        Tag tag = new Tag();
        // The tag is rebuilt from another tag's bytes and compares equal to it.
        tag.InitilizeFromByteArray(new Tag("Location", "Forest").ToByteArray());
        Assert.True(tag.Equals(new Tag("Location", "Forest")));
    }

    [Fact]
    public void MarksInteractablesAndBetaControls()
    {
        // A stage without a scriptable lists its marked children (after the editor syncs them).
        ViewStateSelector selector = null;
        GameObject door = null;
        Do(() =>
        {
            selector = new GameObject("Shed").AddComponent<ViewStateSelector>();
            door = new GameObject("Door");
            door.transform.SetParent(selector.transform, false);
            // FillInformation and RefreshInteractables are called as the editor would call them,
            // so that the child is listed.
            door.AddComponent<InteractableComponent>().FillInformation();
            selector.RefreshInteractables();
        });
        Assert.Equal(("Door", door), (selector.interactables.Single().interactableName, selector.interactables.Single().selectedInteractable));

        foreach (bool beta in new[] { true, false })
        {
            InteractableInBeta gate = null;
            Do(() =>
            {
                AppManager.Instance.isBeta = beta;
                GameObject panel = new GameObject("Panel");
                // The panel is inactive while the components are added and configured, and is
                // activated only afterwards.
                panel.SetActive(false);
                gate = panel.AddComponent<InteractableInBeta>();
                gate.enabledInBeta = false;
                gate.button = panel.AddComponent<Button>();
                panel.SetActive(true);
            });
            // A frame is run before the check. With enabledInBeta false, the button is
            // interactable only when the app is not in beta.
            RunFrames(1);
            Assert.Equal(!beta, gate.button.interactable);
        }
    }
}
