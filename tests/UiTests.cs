/*
 * Drives the creation kit's UI framework through the test host. Each test acts on view models
 * inside Do, then waits with RunUntil or by stepping EngineLoop frames, and checks the result.
 * Results are read from view-model properties, from how many windows of a name the interface
 * factory lists, from the shared engine log, and from the recorded analytics events. Most tests
 * first load the creation kit after the menu. Windows closed by a view model are checked one frame
 * later through Unity's null comparison for destroyed objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firebase.Analytics;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.UI;
using Wellatec.Core.UI.Flyout;
using Wellatec.Core.UI.Tutorials;
using Wellatec.Core.UI.ViewModels;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The UI framework's jobs in the creation kit scene: tutorials, dialogues, loading, popups, examples, layout helpers.</summary>
public class UiTests : ClientTest
{
    /// <summary>
    /// Adds nothing to the base's setup. Tests that need the creation kit call LoadCreationKit
    /// themselves, and the view-model test works on the scene as the base leaves it.
    /// </summary>
    public UiTests(BackendFixture _backend) : base(_backend) { }

    /// <summary>A page that tracks the device orientation (the base has no page of its own in the code).</summary>
    private class PageVM : RotationEnabledViewModel { }

    /// <summary>A view model nested in a dialogue box window.</summary>
    private class DialogueNoteVM : NestedViewModel<DialogueBoxVM>
    {
        /// <summary>
        /// Exposes the protected m_parentVM so the test can see which dialogue box the nested model
        /// resolved to; it stays null for a model outside any window.
        /// </summary>
        public DialogueBoxVM parent { get { return m_parentVM; } }
    }

    /// <summary>The creation kit scene, loaded after the menu as a creation-kit login does.</summary>
    private void LoadCreationKit()
    {
        // RunUntil steps frames until the menu controller exists; only then is the kit scene
        // loaded, inside Do.
        RunUntil(() => scene.menu != null);
        Do(() => scene.Load("GMCreationKit"));
    }

    private static int Open(string _window)
    {
        // The factory's list is one string joined with ", ". Splitting it and counting exact
        // matches gives the number of open windows of that name: "Store, DialogueBox, DialogueBox"
        // gives 2 for "DialogueBox", and a name that only starts another name is not counted.
        return InterfaceFactory.Instance.currentInterfaceNames.Split(", ").Count(_name => _name == _window);
    }

    private static bool Logged(string _text)
    {
        // The engine loop writes to this log, so it is locked while scanned. Matching is by
        // substring, so part of a message such as "could not be found" is enough.
        lock (EngineLoop.log) return EngineLoop.log.Any(_line => _line.message.Contains(_text));
    }

    private static int Analytics(string _event)
    {
        // Counts events by exact name. Tests compare against counts taken earlier, so events
        // logged before the test do not change the outcome.
        lock (FirebaseAnalytics.loggedEvents) return FirebaseAnalytics.loggedEvents.Count(_e => _e.name == _event);
    }

    private static void Press(GameObject _button)
    {
        // Sends a pointer click to the Button itself rather than invoking onClick, so Unity's own
        // click path runs, including its active and interactable checks.
        Do(() => _button.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current)));
    }

    private static TutorialStepViewModel FirstStep()
    {
        TutorialStepViewModel step = Object.FindObjectOfType<TutorialStepViewModel>();
        // The step window exists as soon as the tutorial begins, but its progress text is set only
        // after the first step's wait, so callers get a step that is already showing.
        RunUntil(() => step.progressText != null);
        return step;
    }

    [Fact]
    public void TutorialWalksItsStepsAndPlacesEachCutOut()
    {
        LoadCreationKit();
        Tutorial tutorial = scene.tutorial;
        Do(tutorial.BeginTutorial);
        TutorialStepViewModel step = Object.FindObjectOfType<TutorialStepViewModel>();
        // The cut-out and text box are children of the step window found by name, so the checks
        // below read the rects the tutorial moves.
        RectTransform cutout = (RectTransform)step.transform.Find("Cutout");
        RectTransform textBox = (RectTransform)step.transform.Find("TextBox");
        Image mask = cutout.GetComponent<Image>();
        Text text = textBox.GetComponentInChildren<Text>(true);
        // The first step waits a frame with all but the last child hidden; the screen is landscape.
        Assert.False(cutout.gameObject.activeSelf);
        Assert.True(step.transform.Find("Buttons").gameObject.activeSelf);
        // Exactly one landscape step window is open, matching the landscape screen.
        Assert.Equal(1, Open("TutorialStepLandscape"));
        RunUntil(() => step.progressText == "1/4");
        Assert.True(cutout.gameObject.activeSelf);
        Assert.Equal("Pick an interactable from the flyout menu.", step.tutorialMessage);
        Assert.False(step.showBackButton);
        // The first cut-out is 420 by 120, centred at the origin.
        Assert.Equal(new Vector2(420f, 120f), cutout.sizeDelta);
        Assert.Equal(new Vector2(0f, 0f), cutout.anchoredPosition);
        Assert.Equal(("RoundedSquareMask", Image.Type.Sliced), (mask.sprite.name, mask.type));
        Assert.Equal((new Vector2(0f, 210f), TextAnchor.LowerCenter), (textBox.anchoredPosition, text.alignment));

        // The second step awaits a trigger, so Forward moves to it and the back button appears.
        Do(step.OnPressForward);
        Assert.Equal(("2/4", true, true), (step.progressText, step.isAwaitingTrigger, step.showBackButton));
        Assert.Equal("Reorder the list to go on", step.triggerPromptMessage);
        Assert.Equal(("CircleMask", true), (mask.sprite.name, mask.preserveAspect));
        Assert.Equal((new Vector2(0f, 240f), TextAnchor.UpperCenter), (textBox.anchoredPosition, text.alignment));
        // Forward does not pass a step that awaits its trigger, nor does another trigger's name.
        Do(step.OnPressForward);
        Do(() => tutorial.SetTutorialStepCompletionByName("NoSuchTrigger", true));
        Assert.Equal("2/4", step.progressText);
        // An unknown trigger name is logged and otherwise ignored.
        Assert.True(Logged("NoSuchTrigger could not be found"));

        // The awaited trigger alone advances the step, with no Forward press.
        Do(() => tutorial.SetTutorialStepCompletionByName("ListReordered", true));
        Assert.Equal("3/4", step.progressText);
        // This step's mask is the target's own sprite, not one of the named masks used before.
        Assert.Same(tutorial.tutorialSteps[2].target.GetComponent<Image>().sprite, mask.sprite);
        Assert.Equal((new Vector2(-240f, 0f), TextAnchor.LowerLeft), (textBox.anchoredPosition, text.alignment));
        Do(step.OnPressBack);
        Assert.Equal("2/4", step.progressText);
        // Setting the trigger again on step 2 advances to 3/4 as before, and Forward then reaches
        // the last step.
        Do(() => tutorial.SetTutorialStepCompletionByName("ListReordered", true));
        Do(step.OnPressForward);
        // The last step shows its own text field in place of the text box.
        Assert.Equal("4/4", step.progressText);
        Assert.False(textBox.gameObject.activeSelf);
        Assert.True(step.transform.Find("TutorialNote(Clone)").gameObject.activeSelf);
    }

    [Fact]
    public void TutorialEndsOnceLogsItsAnalyticsAndStartsAgain()
    {
        LoadCreationKit();
        Tutorial tutorial = scene.tutorial;
        int begun = 0, ended = 0;
        // The begin and end events are private UnityEvent fields, so reflection reads them to
        // attach counting listeners.
        FieldInfo[] events = { typeof(Tutorial).GetField("m_onBeginTutorialEvent", BindingFlags.NonPublic | BindingFlags.Instance), typeof(Tutorial).GetField("m_onEndTutorialEvent", BindingFlags.NonPublic | BindingFlags.Instance) };
        ((UnityEvent)events[0].GetValue(tutorial)).AddListener(() => begun++);
        ((UnityEvent)events[1].GetValue(tutorial)).AddListener(() => ended++);
        // Baseline counts let the asserts check the increase rather than the totals.
        int starts = Analytics("ardent_beginTutorial"), completions = Analytics("ardent_completeTutorial");
        // A step whose target is hidden is left out of the run.
        Do(() => tutorial.tutorialSteps[2].target.gameObject.SetActive(false));
        Do(tutorial.BeginTutorial);
        TutorialStepViewModel step = FirstStep();
        // With one target hidden, only three steps remain, so the count reads 1/3.
        RunUntil(() => step.progressText == "1/3");
        Do(step.OnPressForward);
        // Forward moves to the trigger step (2/3); its trigger then moves to the last step.
        Do(() => tutorial.SetTutorialStepCompletionByName("ListReordered", true));
        Assert.Equal("3/3", step.progressText);
        Assert.True(tutorial.tutorialSteps[0].completed && tutorial.tutorialSteps[1].completed);
        // Forward on the last step ends the tutorial. One more frame lets its window close before
        // the counts and the open-window list are read.
        Do(step.OnPressForward);
        EngineLoop.Step();
        Assert.Equal((1, 1), (begun, ended));
        Assert.Equal((starts + 1, completions + 1), (Analytics("ardent_beginTutorial"), Analytics("ardent_completeTutorial")));
        Assert.Equal(0, Open("TutorialStepLandscape"));

        // Started again: flags reset, a new window; back on the first step ends it without a completion.
        Do(tutorial.BeginTutorial);
        step = FirstStep();
        RunUntil(() => step.progressText == "1/3");
        Assert.False(tutorial.tutorialSteps[0].completed);
        Do(step.OnPressBack);
        EngineLoop.Step();
        // The end event fires for both endings, so ended is 2, while only the first run logged a
        // completion.
        Assert.Equal((2, 2), (begun, ended));
        Assert.Equal((starts + 2, completions + 1), (Analytics("ardent_beginTutorial"), Analytics("ardent_completeTutorial")));
        Assert.Equal(0, Open("TutorialStepLandscape"));
    }

    [Fact]
    public void StepWindowsLockOrFollowTheirPageOrientation()
    {
        LoadCreationKit();
        Tutorial tutorial = scene.tutorial;
        // With no page to follow, the step window locks its orientation.
        Do(tutorial.BeginTutorial);
        TutorialStepViewModel step = FirstStep();
        // The page-less step window ignores this reading and stays portrait after two frames.
        Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
        EngineLoop.RunFrames(2);
        Assert.True(step.isPortraitOrientation);
        // Exit and one frame close this window before the second run opens a new one.
        Do(step.Exit);
        EngineLoop.Step();

        // A page that tracks the device drives the steps shown over it.
        PageVM page = null;
        List<string> changes = new List<string>();
        // The page is added to the tutorial's parent object. Its first update below reads the
        // LandscapeLeft setting left by the earlier step.
        Do(() => page = tutorial.transform.parent.gameObject.AddComponent<PageVM>());
        page.PropertyChanged += (_sender, _e) => changes.Add(_e.PropertyName);
        EngineLoop.Step();
        Assert.True(page.isLandscapeLeftOrientation);
        // The first update raises all three orientation properties, in this order.
        Assert.Equal(new[] { "isPortraitOrientation", "isLandscapeLeftOrientation", "isLandscapeRightOrientation" }, changes);
        // Writes the tutorial's private m_syncRotationVM field; the step window opened next
        // follows this page.
        ClientScene.Set(tutorial, "m_syncRotationVM", page);
        Do(tutorial.BeginTutorial);
        step = FirstStep();
        RunUntil(() => step.progressText == "1/4");
        Assert.True(step.isLandscapeLeftOrientation);
        // Turned with the window, the cut-out takes the target's height as its width.
        Assert.Equal(new Vector2(120f, 420f), ((RectTransform)step.transform.Find("Cutout")).sizeDelta);
        // Lying flat changes nothing; the other landscape follows.
        Input.deviceOrientation = DeviceOrientation.FaceUp;
        EngineLoop.Step();
        // FaceUp is not a landscape or portrait reading, so the step keeps LandscapeLeft.
        Assert.True(step.isLandscapeLeftOrientation);
        Input.deviceOrientation = DeviceOrientation.LandscapeRight;
        EngineLoop.Step();
        Assert.True(step.isLandscapeRightOrientation);
        // A locked page ignores the device; unlocked, an unknown reading counts as portrait.
        page.SetOrientationLock(true);
        Input.deviceOrientation = DeviceOrientation.Unknown;
        EngineLoop.Step();
        // While locked, the Unknown reading is ignored and the page keeps LandscapeRight.
        Assert.True(page.isLandscapeRightOrientation);
        page.SetOrientationLock(false);
        EngineLoop.Step();
        // After unlocking, the next frame reads Unknown as portrait, and the step follows the
        // page.
        Assert.True(page.isPortraitOrientation && step.isPortraitOrientation);
    }

    [Fact]
    public void MaskTutorialShowsEachHoleInTurn()
    {
        LoadCreationKit();
        TutorialManager tutorial = scene.maskTutorial;
        // Copies the starting order so the end check can compare the manager's list against it
        // after the run.
        GameObject[] holes = tutorial.maskHoles.ToArray();
        Press(tutorial.startButton);
        Assert.True(tutorial.tutorialHolder.activeSelf && tutorial.background.activeSelf);
        Press(holes[0]);
        // Pressing a hole hides it and shows the next one.
        Assert.Equal((false, true), (holes[0].activeSelf, holes[1].activeSelf));
        Press(holes[1]);
        Press(holes[2]);
        // After the last hole everything is hidden, the start button is back and the holes are in order again.
        Assert.Equal((false, false, true), (tutorial.tutorialHolder.activeSelf, tutorial.background.activeSelf, tutorial.startButton.activeSelf));
        Assert.Equal(holes, tutorial.maskHoles);
        Assert.Equal(new[] { true, false, false }, holes.Select(_hole => _hole.activeSelf));
        // A second run starts from the first hole and advances the same way.
        Press(tutorial.startButton);
        Press(holes[0]);
        Assert.True(holes[1].activeSelf);
    }

    [Fact]
    public void DialogueBoxesConfirmChooseOrReportErrors()
    {
        LoadCreationKit();
        int confirmed = 0, second = 0;
        DialogueBoxVM box = null;
        // With an action and a button text, the box uses that text and shows its back button.
        Do(() => (box = InterfaceFactory.Instance.CreateDialogueBox()).Setup("Delete campaign?", "This cannot be undone.", () => confirmed++, "Delete"));
        Assert.Equal(("Delete campaign?", "Delete", true, false), (box.headerText, box.confirmButtonText, box.backButtonVisible, box.isErrorPopup));
        Do(box.OnConfirmButtonPressed);
        EngineLoop.Step();
        // Confirm runs the action once. After one frame the box is destroyed, so Unity's null
        // comparison is true.
        Assert.Equal((1, true), (confirmed, box == null));

        // No action and an empty button text: "Okay" and no back button; closing runs nothing.
        Do(() => (box = CreationKitUIHandler.Instance.CreateDialogueBox()).Setup("Saved", "Your encounter was saved."));
        Assert.Equal(("Okay", false), (box.confirmButtonText, box.backButtonVisible));
        // Keeps the first box so its closing can be checked at the end, once the frame has passed.
        DialogueBoxVM closed = box;
        Do(box.OnCloseButtonPressed);
        // Two options: the second button runs only its own action; the back button shows as asked.
        Do(() => (box = CreationKitUIHandler.Instance.CreateDialogueBox()).SetupWithSecondOption("Unsaved changes", "Save first?", () => confirmed++, "Save", () => second++, "Discard", true, false));
        // The two flags make the second option negative and hide the back button.
        Assert.Equal((true, true, "Discard", "Save", false), (box.showSecondOption, box.secondOptionIsNegative, box.confirmSecondButtonText, box.confirmButtonText, box.backButtonVisible));
        Do(box.OnSecondButtonPressed);
        // The second button ran only its own action: confirmed stays 1.
        Assert.Equal((1, 1), (confirmed, second));
        Do(() => (box = InterfaceFactory.Instance.CreateDialogueBox()).SetupAsErrorPopup("Copy failed", "The encounter could not be copied."));
        Assert.Equal((true, "The encounter could not be copied.", false), (box.isErrorPopup, box.bodyText, box.showSecondOption));
        // Set up again with two options and then plainly: no error look, no second button and no earlier second action.
        Do(() => { box.SetupWithSecondOption("Unsaved changes", "Save first?", null, "", () => second++, "Discard"); box.Setup("Copy failed", "The encounter could not be copied."); });
        Assert.Equal((false, false), (box.isErrorPopup, box.showSecondOption));
        Do(box.OnSecondButtonPressed);
        // The Discard action from the earlier two-option setup no longer runs, so second stays 1.
        Assert.Equal(1, second);
        Do(box.OnConfirmButtonPressed);
        EngineLoop.Step();
        // Both the closed box and the confirmed box are gone after the same frame.
        Assert.True(closed == null && box == null);

        DevErrorPopupVM error = null;
        Do(() => (error = CreationKitUIHandler.Instance.CreateDevErrorPopup()).Setup("NullReferenceException in EncounterManager"));
        // The dev popup shows the given text and is the only window of its name.
        Assert.Equal(("NullReferenceException in EncounterManager", 1), (error.errorText, Open("DevErrorPopup")));
        Do(error.OnCloseButtonPressed);
        EngineLoop.Step();
        Assert.True(error == null);
    }

    [Fact]
    public void LoadingOverlayShowsItsTextAndClosesAfterItsDelay()
    {
        LoadCreationKit();
        // A developer's plain loading window runs no download bar.
        Do(() => scene.appManager.isDev = true);
        LoadingVM loading = null;
        Do(() => (loading = CreationKitUIHandler.Instance.CreateLoadingScreen()).Setup("Copying encounter...", true, false));
        // These arguments give a labelled window on an opaque background with no bar.
        Assert.Equal(("Copying encounter...", true, true, false), (loading.loadingText, loading.showLoadingText, loading.useOpaqueBackground, loading.showLoadingBar));
        Do(() => loading.UpdateText("Saving encounter..."));
        // Changing the text leaves the background as it was.
        Assert.Equal(("Saving encounter...", true), (loading.loadingText, loading.useOpaqueBackground));
        Do(() => loading.ChangeBackgroundOpacity(false));
        // Changing the opacity leaves the text as it was.
        Assert.Equal(("Saving encounter...", false), (loading.loadingText, loading.useOpaqueBackground));
        // Blank text hides the label.
        Do(() => loading.UpdateText("  "));
        Assert.False(loading.showLoadingText);
        float closedAt = Time.time;
        // A delayed close: the window is still there after three frames.
        Do(() => loading.CloseVM(true));
        EngineLoop.RunFrames(3);
        Assert.True(loading != null);
        RunUntil(() => loading == null);
        // The close happened at least 0.1 s after the call; the 1e-4 margin covers float rounding
        // in Time.time.
        Assert.True(Time.time - closedAt >= 0.1f - 1e-4f);
        // Nothing in the closing path threw an exception mentioning the loading bar.
        Assert.DoesNotContain(EngineLoop.log, _line => _line.type == LogType.Exception && _line.message.Contains(nameof(LoadingBarVM)));
    }

    [Fact]
    public void CreationKitPopupsOpenOnTheFrontLayerAndClose()
    {
        LoadCreationKit();
        CreationKitUIHandler handler = CreationKitUIHandler.Instance;
        // The handler's static instance is the one the scene built.
        Assert.Same(scene.creationKitUI, handler);
        DefaultStatePopupVM defaultState = null;
        Wellatec.Ardent.CK.IAP.StoreVM store = null;
        SettingsMenuVM settings = null;
        LoadingVM loading = null;
        DialogueBoxVM dialogue = null, another = null, inner = null;
        DevErrorPopupVM devError = null;
        Do(() =>
        {
            defaultState = handler.CreateDefaultStatePopup();
            store = handler.CreateStoreVM();
            settings = handler.CreateSettingsMenu();
            loading = handler.CreateLoadingScreen();
            dialogue = handler.CreateDialogueBox();
            devError = handler.CreateDevErrorPopup();
        });
        string[] names = { "DefaultStatePopup", "Store", "SettingsMenu", "Loading", "DialogueBox", "DevErrorPopup" };
        MonoBehaviourViewModel[] opened = { defaultState, store, settings, loading, dialogue, devError };
        Assert.All(names, _name => Assert.True(Open(_name) >= 1));
        // Each returned view model is the one registered on its own window's interface element.
        Assert.All(opened, _viewModel => Assert.Same(_viewModel, _viewModel.interfaceElement.monoBehaviourViewModel));
        // Each call opens its own window: a second dialogue box is another window.
        Do(() => another = handler.CreateDialogueBox());
        Assert.NotSame(dialogue, another);
        // The first box is still alive, and both boxes are listed.
        Assert.True(dialogue != null && Open("DialogueBox") >= 2);
        // A window opened inside another closes with it.
        Do(() => inner = handler.CreateDialogueBox(InterfaceLayer.e_front, settings.interfaceElement));
        // Passing the settings window's element as parent puts the new box under the settings
        // transform.
        Assert.Same(settings.transform, inner.transform.parent);
        Do(settings.OnCloseButtonPressed);
        EngineLoop.Step();
        // Closing the parent destroyed the nested box after one frame without any call on it.
        Assert.True(inner == null);
        Do(() =>
        {
            // Each window is closed by its own action; the default-state popup closes through its
            // create-new button.
            defaultState.OnCreateNewButtonPressed();
            store.OnCloseButtonPressed();
            loading.CloseVM();
            dialogue.OnCloseButtonPressed();
            another.OnConfirmButtonPressed();
            devError.OnCloseButtonPressed();
        });
        EngineLoop.Step();
        // Every window is destroyed after the single frame.
        Assert.All(opened, _viewModel => Assert.True(_viewModel == null));
        Assert.True(another == null);
    }

    [Fact]
    public void UIControllersKeepOneLiveInstance()
    {
        LoadCreationKit();
        // The newest creation-kit handler takes over.
        CreationKitUIHandler first = CreationKitUIHandler.Instance, second = null;
        Do(() => second = scene.BuildCreationKitUI(first.transform.parent));
        EngineLoop.Step();
        // The newest handler becomes the instance, and the first one is destroyed a frame later.
        Assert.Same(second, CreationKitUIHandler.Instance);
        Assert.True(first == null);
        // A second menu controller is the one removed; the scene's stays.
        Do(() => new GameObject("MenuUIController").AddComponent<MenuUIController>());
        EngineLoop.Step();
        Assert.True(scene.menu != null);
        // The scene's menu survives, and the static instance still points at it.
        Assert.Same(scene.menu, MenuUIController.Instance);
    }

    [Fact]
    public void EmberTurnsAndPulsesAndSectionsExpand()
    {
        LoadCreationKit();
        EmberEffectViewModel ember = scene.ember;
        List<float> alphas = new List<float>();
        ember.PropertyChanged += (_sender, _e) => { if (_e.PropertyName == "emberGlowColour") alphas.Add(ember.emberGlowColour.a); };
        float start = ember.emberRotation.z;
        EngineLoop.RunFrames(150);
        // The expectation counts each frame as 1/60 s, so 150 frames at 10 degrees a second lower
        // z by 25; it is compared to two decimals.
        Assert.Equal(start - 10f * 150f / 60f, ember.emberRotation.z, 2);
        // The inverse rotation is always the negated z.
        Assert.Equal(-ember.emberRotation.z, ember.inverseEmberRotation.z);
        // One pulse takes 2 s along the curve, between the opacities 0.2 and 0.8, in the GM colour.
        Assert.InRange(alphas.Min(), 0.2f, 0.21f);
        Assert.InRange(alphas.Max(), 0.79f, 0.8f);
        // The glow's colour channels stay fixed while only alpha pulses.
        Assert.Equal((1f, 0.4f, 0.1f), (ember.emberGlowColour.r, ember.emberGlowColour.g, ember.emberGlowColour.b));
        Do(() => ember.isGM = false);
        EngineLoop.Step();
        // Clearing isGM switches to the other colour on the next frame.
        Assert.Equal((0.2f, 0.5f, 1f), (ember.emberGlowColour.r, ember.emberGlowColour.g, ember.emberGlowColour.b));

        // Sections: the first starts open (header 80 + body 300), the second closed; the content fits them with spacing 10.
        ExpandableMenuViewModel[] sections = scene.expandableMenus;
        RectTransform content = (RectTransform)sections[0].transform.parent;
        Assert.Equal((true, false, 480f), (sections[0].isExpanded, sections[1].isExpanded, content.sizeDelta.y));
        Do(sections[1].OnPressHeader);
        // Opening the second section shows its body, sets its preferred height to 380 (80 + 300),
        // and grows the content by 300, from 480 to 780.
        Assert.Equal((true, 380f, 780f), (sections[1].transform.Find("Body").gameObject.activeSelf, sections[1].GetComponent<LayoutElement>().preferredHeight, content.sizeDelta.y));
        Do(sections[0].OnPressHeader);
        // Closing the first section hides its body and takes the 300 back off, returning the
        // content to 480.
        Assert.Equal((false, false, 480f), (sections[0].isExpanded, sections[0].transform.Find("Body").gameObject.activeSelf, content.sizeDelta.y));
    }

    [Fact]
    public void ReorderableListMovesTheDroppedRowAndItsData()
    {
        LoadCreationKit();
        var list = scene.draggableListExample;
        var rows = list.GetComponentsInChildren<Wellatec.Core.UI.DragDrop.Example.ExampleDraggableListElementVM>();
        Assert.Equal(new[] { "First Button", "Second Button", "Third Button", "Fourth Button", "Fifth Button" }, rows.Select(_row => _row.buttonText));
        RectTransform[] rects = rows.Select(_row => _row.GetComponent<RectTransform>()).ToArray();
        // The list's layout stacks the rows 100 apart.
        Do(() => { for (int i = 0; i < 5; i++) rects[i].anchoredPosition = new Vector2(0f, -100f * i); });
        // Each drag call moves the row by this delta, so two calls move it 180 down.
        PointerEventData drag = new PointerEventData(EventSystem.current) { pointerDrag = rows[0].gameObject, delta = new Vector2(0f, -90f) };
        Do(() =>
        {
            rows[0].OnPointerDown(drag);
            rows[0].OnBeginDrag(drag);
            rows[0].OnDrag(drag);
            rows[0].OnDrag(drag);
        });
        CanvasGroup group = rows[0].GetComponent<CanvasGroup>();
        // While dragging, the row is translucent, lets raycasts through to the rows beneath it,
        // and sorts above them.
        Assert.Equal((0.6f, false, 1), (group.alpha, group.blocksRaycasts, rows[0].GetComponent<Canvas>().sortingOrder));
        Assert.Equal(new Vector2(0f, -180f), rects[0].anchoredPosition);
        Do(() =>
        {
            rows[0].OnPointerUp(drag);
            // Dropping on the third row moves the first data item to index 2 and shifts the two it
            // passed up one place.
            rows[2].OnDrop(drag);
        });
        // Releasing restores full alpha, raycasts and the normal sorting order.
        Assert.Equal((1f, true, 0), (group.alpha, group.blocksRaycasts, rows[0].GetComponent<Canvas>().sortingOrder));
        Assert.Equal(new[] { "Second Button", "Third Button", "First Button", "Fourth Button", "Fifth Button" }, list.dataList.Select(_data => _data.name));
        // The dropped row glides into the third place and the two it passed move up one.
        float[] expected = { -200f, 0f, -100f, -300f, -400f };
        // The rows move over several frames, so the check waits until each is within 1 unit of its
        // slot.
        RunUntil(() => Enumerable.Range(0, 5).All(i => Math.Abs(rects[i].anchoredPosition.y - expected[i]) < 1f));
        // A drop from outside the list is turned away.
        drag.pointerDrag = scene.flyoutExample.gameObject;
        Do(() => rows[3].OnDrop(drag));
        Assert.True(Logged("do not belong to the same list"));
        // The refused drop leaves the data as it was.
        Assert.Equal("First Button", list.dataList[2].name);
        // A row that cannot be dragged stays where it is when pressed and let go.
        Do(() => { rows[4].isDraggable = false; rows[4].OnPointerDown(drag); rows[4].OnPointerUp(drag); });
        EngineLoop.RunFrames(30);
        // After thirty frames the non-draggable row is still in its fifth slot at -400.
        Assert.Equal(new Vector2(0f, -400f), rects[4].anchoredPosition);
    }

    [Fact]
    public void FlyoutMenuOpensColumnsAndAddsInteractables()
    {
        LoadCreationKit();
        FlyoutMenuParentVM flyout = scene.flyoutExample;
        // Looks options up by column index and name; First throws if the name is not in that
        // column.
        Func<int, string, FlyoutMenuOptionVM> option = (_column, _name) => flyout.flyoutMenus[_column].options.First(_o => _o.optionName == _name);
        Func<string[]> headers = () => flyout.flyoutMenus.Select(_menu => _menu.header).ToArray();
        Assert.Equal(new[] { "Interactables" }, headers());
        Assert.Equal(new[] { "Environment", "Misc.", "Traps", "NPCs" }, flyout.flyoutMenus[0].options.Select(_o => _o.optionName));
        Do(option(0, "Environment").OnButtonPressed);
        Do(option(1, "Trees").OnButtonPressed);
        Do(option(2, "Tree 1").OnButtonPressed);
        // Each press opens a new column headed by the pressed option's name; the column opened by
        // a leaf has an empty header.
        Assert.Equal(new[] { "Interactables", "Environment", "Trees", "" }, headers());
        Assert.True(option(0, "Environment").isSelected && option(2, "Tree 1").isSelected);
        // The leaf's column holds only the add button for it.
        Assert.Equal(new[] { "Add Tree 1" }, flyout.flyoutMenus[3].options.Select(_o => _o.optionName));
        // The end column's add button records the name and lists it above itself.
        Do(option(3, "Add Tree 1").OnButtonPressed);
        Assert.Equal(new[] { "Tree 1" }, flyout.exampleInteractableData);
        // The recorded name is listed before the add button, which stays last and keeps
        // isAddButton.
        Assert.Equal(new[] { ("Tree 1", false), ("Add Tree 1", true) }, flyout.flyoutMenus[3].options.Select(_o => (_o.optionName, _o.isAddButton)));
        Do(option(3, "Tree 1").OnButtonPressed);
        Assert.True(Logged("called with \"Tree 1\""));
        // Pressing the recorded entry logs its name and leaves it unselected.
        Assert.False(option(3, "Tree 1").isSelected);
        // Another option in an earlier column replaces the deeper columns and clears its neighbour.
        Do(option(1, "Rocks").OnButtonPressed);
        Assert.Equal(new[] { "Interactables", "Environment", "Trees" }, headers());
        Assert.Equal((false, true), (option(1, "Trees").isSelected, option(1, "Rocks").isSelected));
        // The option constructor rejects a null second argument.
        Assert.Throws<ArgumentNullException>(() => new FlyoutMenuOptionVM("Orphan", null));
    }

    [Fact]
    public void PanelOpenerTextFitterAndGradientFollowTheirInputs()
    {
        LoadCreationKit();
        Animator animator = scene.panelOpener.Panel.GetComponent<Animator>();
        Press(scene.panelOpener.gameObject);
        Assert.True(animator.GetBool("open"));
        Press(scene.panelOpener.gameObject);
        // The opener's button toggles the animator's open flag on each press.
        Assert.False(animator.GetBool("open"));
        Do(scene.panelOpener.OpenPanel);
        Do(scene.panelOpener.OpenPanel);
        // OpenPanel does not toggle: called twice, the panel stays open.
        Assert.True(animator.GetBool("open"));
        Do(scene.panelOpener.ClosePanel);
        Assert.False(animator.GetBool("open"));

        // The fitted rects take the text's height and keep their widths.
        Do(() => scene.textFitter.baseRect.sizeDelta = new Vector2(300f, 200f));
        EngineLoop.Step();
        // Each fitted rect keeps its own width and takes the base rect's height of 200.
        Assert.Equal(new[] { new Vector2(320f, 200f), new Vector2(340f, 200f) }, scene.textFitter.rectsToScaleHeight.Select(_rect => _rect.sizeDelta));

        // The gradient blends from the bottom colour over 90 pixels up to the top colour.
        VertexHelper mesh = new VertexHelper();
        // Vertex heights 0, 45 and 135: bottom, halfway up the 90-pixel span, and past its top.
        float[] heights = { 0f, 45f, 135f };
        mesh.AddUIVertexTriangleStream(heights.Select(_y => new UIVertex { position = new Vector3(0f, _y, 0f), color = new Color32(9, 9, 9, 255) }).ToList());
        Do(() => scene.titleGradient.ModifyMesh(mesh));
        List<UIVertex> stream = new List<UIVertex>();
        mesh.GetUIVertexStream(stream);
        // The input red of 9 is replaced. Halfway gives 255 × 0.5 = 127.5, stored as byte 127, and
        // the vertex past the span gets the full 255.
        Assert.Equal(new byte[] { 0, 127, 255 }, stream.Select(_vertex => _vertex.color.r));
        // A disabled gradient leaves the mesh as it is.
        Do(() => { scene.titleGradient.enabled = false; scene.titleGradient.ModifyMesh(mesh); });
        mesh.GetUIVertexStream(stream);
        // The disabled call leaves the colours from the enabled pass as they were.
        Assert.Equal(new byte[] { 0, 127, 255 }, stream.Select(_vertex => _vertex.color.r));
    }

    [Fact]
    public void ContentSizeFitsGridsAndRefreshesLayouts()
    {
        LoadCreationKit();
        RectTransform grid = (RectTransform)scene.iconGrid.transform;
        GridLayoutGroup layout = grid.GetComponent<GridLayoutGroup>();
        // Fitted on enable: five icons in two columns are three rows of 100 plus spacing 10.
        RunUntil(() => grid.sizeDelta.y == 330f);
        Do(() =>
        {
            layout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            layout.constraintCount = 4;
            // Four fixed rows, refitted only after a 0.5 s delay.
            scene.iconGrid.ResizeDelay(0.5f);
        });
        EngineLoop.RunFrames(10);
        // Ten frames come before the delay ends, so the old height remains.
        Assert.Equal(330f, grid.sizeDelta.y);
        // After the delay the grid refits to its four rows, 440.
        RunUntil(() => grid.sizeDelta.y == 440f);
        // An empty flexible grid is only its padding.
        RectTransform empty = null;
        Do(() =>
        {
            empty = (RectTransform)ClientScene.Child(grid.parent, "EmptyGrid", true).transform;
            empty.gameObject.AddComponent<GridLayoutGroup>().padding.top = 15;
            empty.gameObject.AddComponent<SetContentSize>().Resize();
        });
        // Width and height are both from padding only: 0 wide and 15 high.
        Assert.Equal(new Vector2(0f, 15f), empty.sizeDelta);

        // Layout elements are left out for the given milliseconds, then back in.
        LayoutElement[] sections = scene.expandableMenus.Select(_menu => _menu.GetComponent<LayoutElement>()).ToArray();
        Do(() => StaticUIUtilities.RefreshLayoutElements(sections, 50f));
        // All elements are left out of layout at once.
        Assert.All(sections, _element => Assert.True(_element.ignoreLayout));
        RunUntil(() => sections.All(_element => !_element.ignoreLayout), 3);
        Do(() => StaticUIUtilities.RefreshLayoutElements(new LayoutElement[0], 50f));
        // An empty array is logged, not refused with an exception.
        Assert.True(Logged("received an empty array"));
        // The content resizes next frame; a missing fitter is only reported.
        SetContentSize content = sections[0].transform.parent.GetComponent<SetContentSize>();
        Do(() =>
        {
            // Changing this height has no effect until the next-frame resize runs.
            sections[1].preferredHeight = 100f;
            StaticUIUtilities.ResizeContentNextFrame(content);
            StaticUIUtilities.ResizeContentNextFrame(null);
        });
        // The null fitter is only logged, and the valid resize still runs.
        Assert.True(Logged("Given SetContentSize component was null"));
        // The content reaches 500 a frame later, through the queued resize.
        RunUntil(() => ((RectTransform)content.transform).sizeDelta.y == 500f);
    }

    [Fact]
    public void ViewModelsFindTheirWindowAndParentAndNotifyChanges()
    {
        DialogueBoxVM box = null, devBox = null;
        List<string> changes = new List<string>();
        Do(() => box = InterfaceFactory.Instance.CreateDialogueBox());
        // The view model's interface element is the component on its own object.
        Assert.Same(box.GetComponent<InterfaceElement>(), box.interfaceElement);
        Assert.False(box.isDevBuild);
        box.PropertyChanged += (_sender, _e) => changes.Add(_e.PropertyName);
        Do(() => box.Setup("Header", "Body"));
        // Setup raises these three changes, in this order.
        Assert.Equal(new[] { "headerText", "bodyText", "backButtonVisible" }, changes);
        // Read at wake: a development build's windows know it.
        Debug.isDebugBuild = true;
        Do(() => devBox = InterfaceFactory.Instance.CreateDialogueBox());
        // The box created after the flag is set reports a development build; the earlier one does
        // not.
        Assert.True(devBox.isDevBuild);

        // A nested view model finds the window's view model; one outside any window reports it.
        DialogueNoteVM note = null, orphan = null;
        Do(() => note = ClientScene.Child(box.transform, "Note", true).AddComponent<DialogueNoteVM>());
        // The nested model resolves to the box's view model and shares its interface element.
        Assert.Equal((box, box.interfaceElement), (note.parent, note.interfaceElement));
        Do(() => orphan = new GameObject("Orphan").AddComponent<DialogueNoteVM>());
        Assert.Null(orphan.parent);
        // A nested model outside any window keeps a null parent and logs its name.
        Assert.True(Logged("The nested VM Orphan is not nested"));

        // Instanced list rows: a press selects the row and clears the one selected before.
        CopyEncounterPopupVM popup = null;
        // The popup is added to a bare object; the rows below need only it as their owner.
        Do(() => popup = new GameObject("CopyEncounterPopup").AddComponent<CopyEncounterPopupVM>());
        CampaignCopyButtonVM first = new CampaignCopyButtonVM(popup, "Campaign A", null);
        CampaignCopyButtonVM second = new CampaignCopyButtonVM(popup, "Campaign B", null);
        changes.Clear();
        first.PropertyChanged += (_sender, _e) => changes.Add(_e.PropertyName);
        Do(first.OnPressButton);
        Do(second.OnPressButton);
        Assert.Equal((false, true, "Campaign B"), (first.isSelected, second.isSelected, second.label));
        // The first row raised isSelected twice: once when pressed, and once when the second row's
        // press cleared it.
        Assert.Equal(new[] { "isSelected", "isSelected" }, changes);
    }
}
