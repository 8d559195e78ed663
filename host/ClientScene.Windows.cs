using UnityEngine;
using UnityEngine.UI;
using Wellatec.Ardent.CK.IAP;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.UI;
using Wellatec.Core.UI.DragDrop.Example;
using Wellatec.Core.UI.Flyout;
using Wellatec.Core.UI.Tutorials;
using Wellatec.Core.UI.ViewModels;
using Wellatec.Core.Utils;

namespace Host
{
    public partial class ClientScene
    {
        public CreationKitUIHandler creationKitUI;
        public Tutorial tutorial;
        public TutorialManager maskTutorial;
        public FlyoutMenuParentVM flyoutExample;
        public ExampleDraggableListVM draggableListExample;
        public ExpandableMenuViewModel[] expandableMenus;
        public EmberEffectViewModel ember;
        public PanelOpener panelOpener;
        public SetContentSize iconGrid;
        public TextFitter textFitter;
        public TextGradient titleGradient;

        /// <summary>The creation kit's popups and UI framework pieces (creation kit).</summary>
        private void BuildWindows(Transform _root)
        {
            // This handler is apart from the menu's, though both objects share the name
            // "CreationKitUIHandler".
            creationKitUI = BuildCreationKitUI(_root);
            BuildExamples(_root);
        }

        /// <summary>A CreationKitUIHandler with its six popup schemes (the loading window has no download bar).</summary>
        public CreationKitUIHandler BuildCreationKitUI(Transform _parent)
        {
            // Each call adds a new handler object under the parent.
            CreationKitUIHandler handler = Child(_parent, "CreationKitUIHandler").AddComponent<CreationKitUIHandler>();
            Set(handler, "m_defaultStatePopupWindowScheme", Window<DefaultStatePopupVM>("DefaultStatePopup"));
            Set(handler, "m_storeWindowScheme", Window<StoreVM>("Store"));
            Set(handler, "m_settingsMenuWindowScheme", Window<SettingsMenuVM>("SettingsMenu"));
            WindowScheme loading = Window<LoadingVM>("Loading");
            Set(handler, "m_loadingWindowScheme", loading);
            Set(handler, "m_dialogueBoxWindowScheme", Window<DialogueBoxVM>("DialogueBox"));
            Set(handler, "m_devErrorPopupWindowScheme", Window<DevErrorPopupVM>("DevErrorPopup"));
            return handler;
        }

        /// <summary>
        /// A panel of the UI framework's pieces: the flyout and reorderable-list samples, expandable sections, an
        /// ember, a side panel with its opener, a grid fitted to its cells, a gradient title, a text fitter, the
        /// guided tutorial over them and the older mask-hole tutorial.
        /// </summary>
        private void BuildExamples(Transform _root)
        {
            // The panel is 1920 by 1080, so positions below fall within about ±960 by ±540.
            RectTransform panel = UIRect(_root, "UIExamples", new Vector2(0f, 0f), new Vector2(1920f, 1080f));

            flyoutExample = UIRect(panel, "FlyoutMenu", new Vector2(0f, 0f), new Vector2(400f, 100f)).gameObject.AddComponent<FlyoutMenuParentVM>();
            RectTransform list = UIRect(panel, "DraggableList", new Vector2(0f, 450f), new Vector2(400f, 100f));
            draggableListExample = list.gameObject.AddComponent<ExampleDraggableListVM>();
            Set(draggableListExample, "m_listElementPrefab", Prefab("DraggableListElement", typeof(ExampleDraggableListElementVM)));

            // The side panel sits at x -700, on the left, and its opener at x -900.
            RectTransform side = UIRect(panel, "SidePanel", new Vector2(-700f, 0f), new Vector2(200f, 900f));
            side.gameObject.AddComponent<Animator>();
            side.gameObject.AddComponent<Image>().sprite = NamedSprite("SidePanel");
            GameObject sideButton = UIRect(panel, "SidePanelButton", new Vector2(-900f, 500f), new Vector2(80f, 80f)).gameObject;
            panelOpener = sideButton.AddComponent<PanelOpener>();
            // The opener toggles the side panel object.
            panelOpener.Panel = side.gameObject;
            sideButton.AddComponent<Button>().onClick.AddListener(panelOpener.TogglePanel);

            // Height starts at 0; SetContentSize sizes the column to its sections, laid out with
            // 10 between them.
            RectTransform sections = UIRect(panel, "Sections", new Vector2(700f, 200f), new Vector2(400f, 0f));
            sections.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10f;
            sections.gameObject.AddComponent<SetContentSize>();
            // The first section starts expanded and the second collapsed.
            expandableMenus = new[] { Section(sections, "Section1", true), Section(sections, "Section2", false) };

            ember = UIRect(panel, "Ember", new Vector2(700f, -400f), new Vector2(200f, 200f)).gameObject.AddComponent<EmberEffectViewModel>();
            Set(ember, "m_gmColour", new Color(1f, 0.4f, 0.1f, 1f));
            Set(ember, "m_playerColour", new Color(0.2f, 0.5f, 1f, 1f));
            // Light rises from 0 to 1 at the midpoint and falls back to 0 at the end.
            Set(ember, "m_emberLightCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));

            // Width 210 fits two columns with a 10 gap at the grid's default 100-wide cells and
            // 2-column count (2 × 100 + 10). The 5 icons make 3 rows.
            RectTransform grid = UIRect(panel, "IconGrid", new Vector2(-300f, -300f), new Vector2(210f, 0f));
            GridLayoutGroup gridLayout = grid.gameObject.AddComponent<GridLayoutGroup>();
            gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            gridLayout.spacing = new Vector2(10f, 10f);
            iconGrid = grid.gameObject.AddComponent<SetContentSize>();
            // The grid resizes to its icons whenever it is enabled.
            iconGrid.resizeOnEnable = true;
            for (int i = 0; i < 5; i++) Child(grid, "Icon" + i, true).AddComponent<Image>();

            RectTransform title = UIRect(panel, "Title", new Vector2(0f, 520f), new Vector2(600f, 90f));
            title.gameObject.AddComponent<Text>().text = "UI examples";
            titleGradient = title.gameObject.AddComponent<TextGradient>();

            textFitter = Child(panel, "Description", true).AddComponent<TextFitter>();
            textFitter.baseRect = UIRect(textFitter.transform, "Text", new Vector2(0f, 0f), new Vector2(300f, 120f));
            textFitter.textToDisplay = textFitter.baseRect.gameObject.AddComponent<Text>();
            // Background and frame take their height from the text. Widths 320 and 340 leave 10
            // and 20 on each side of the 300-wide text.
            textFitter.rectsToScaleHeight = new[] { UIRect(textFitter.transform, "Background", new Vector2(0f, 0f), new Vector2(320f, 40f)), UIRect(textFitter.transform, "Frame", new Vector2(0f, 0f), new Vector2(340f, 40f)) };

            // The tutorial's targets are the pieces built above, so this comes last.
            BuildTutorials(panel, flyoutExample.transform, list, side, ember.transform);
        }

        /// <summary>
        /// The guided tutorial's configuration and four steps, and the mask-hole tutorial with
        /// three holes.
        /// </summary>
        private void BuildTutorials(RectTransform _panel, Transform _flyout, RectTransform _list, RectTransform _side, Transform _ember)
        {
            // The configuration is made in memory with CreateInstance, not loaded as an asset.
            TutorialConfiguration configuration = ScriptableObject.CreateInstance<TutorialConfiguration>();
            configuration.tutorialStepWindowSchemePortrait = TutorialStepWindow("TutorialStepPortrait");
            configuration.tutorialStepWindowSchemeLandscape = TutorialStepWindow("TutorialStepLandscape");
            tutorial = Child(_panel, "Tutorial").AddComponent<Tutorial>();
            Set(tutorial, "m_tutorialConfiguration", configuration);
            Set(tutorial, "m_tutorialName", "UIExamples");
            GameObject note = Child(_panel, "TutorialNote", true);
            note.AddComponent<Text>().text = "The ember shows whose turn it is.";
            // The note starts hidden and serves as the last step's manual text field.
            note.SetActive(false);
            tutorial.tutorialSteps.AddRange(new[]
            {
                new TutorialStep { target = (RectTransform)_flyout, maskType = TutorialStepMaskType.e_rounded_square, tutorialStepText = "Pick an interactable from the flyout menu." },
                new TutorialStep { target = _list, maskType = TutorialStepMaskType.e_circle, tutorialStepText = "Drag a button onto another to reorder the list.",
                    stepIterationType = TutorialStepIterationType.e_awaitTrigger, tutorialStepTriggerName = "ListReordered", tutorialStepTriggerPrompt = "Reorder the list to go on" },
                new TutorialStep { target = _side, maskType = TutorialStepMaskType.e_copy, tutorialStepText = "The side panel holds the tools." },
                new TutorialStep { target = (RectTransform)_ember, textFormattingType = TutorialStepTextFormattingType.e_manual, manualTextFieldReference = note },
            });

            // The older tutorial: a start button, a background, and mask holes shown one at a time; each hole's button goes on.
            maskTutorial = Child(_panel, "MaskTutorial", true).AddComponent<TutorialManager>();
            maskTutorial.tutorialHolder = Child(maskTutorial.transform, "Holder", true);
            maskTutorial.background = Child(maskTutorial.transform, "Background", true);
            maskTutorial.startButton = Child(maskTutorial.transform, "StartButton", true);
            maskTutorial.startButton.AddComponent<Button>().onClick.AddListener(maskTutorial.StartTutorial);
            // Three holes, with only the first active at the start.
            for (int i = 0; i < 3; i++)
            {
                GameObject hole = Child(maskTutorial.tutorialHolder.transform, "MaskHole" + i, true);
                hole.AddComponent<Button>().onClick.AddListener(maskTutorial.NextMask);
                hole.SetActive(i == 0);
                maskTutorial.maskHoles.Add(hole);
            }
            // Holder and background stay hidden until StartTutorial.
            maskTutorial.tutorialHolder.SetActive(false);
            maskTutorial.background.SetActive(false);
        }

        /// <summary>A tutorial step window: the cut-out with its mask image, the text box, and the buttons (last, shown during the first step's wait).</summary>
        private WindowScheme TutorialStepWindow(string _name)
        {
            WindowScheme scheme = Window<TutorialStepViewModel>(_name);
            // The window prefab carries the step view model that the fields below are set on.
            TutorialStepViewModel viewModel = scheme.windowPrefab.GetComponent<TutorialStepViewModel>();
            RectTransform cutout = UIRect(scheme.windowPrefab.transform, "Cutout", new Vector2(0f, 0f), new Vector2(100f, 100f));
            Set(viewModel, "m_cutoutRectTransform", cutout);
            Set(viewModel, "m_cutoutImageComponent", cutout.gameObject.AddComponent<Image>());
            Set(viewModel, "m_circleCutoutImageMask", NamedSprite("CircleMask"));
            Set(viewModel, "m_roundedSquareCutoutImageMask", NamedSprite("RoundedSquareMask"));
            RectTransform text = UIRect(scheme.windowPrefab.transform, "TextBox", new Vector2(0f, 0f), new Vector2(600f, 200f));
            Child(text, "Text", true).AddComponent<Text>();
            Set(viewModel, "m_textRectTransform", text);
            // The Buttons child goes last.
            Child(scheme.windowPrefab.transform, "Buttons", true);
            return scheme;
        }

        /// <summary>An expandable section: a LayoutElement, a header and a body.</summary>
        private ExpandableMenuViewModel Section(Transform _parent, string _name, bool _startExpanded)
        {
            RectTransform section = UIRect(_parent, _name, new Vector2(0f, 0f), new Vector2(400f, 80f));
            section.gameObject.AddComponent<LayoutElement>();
            ExpandableMenuViewModel viewModel = section.gameObject.AddComponent<ExpandableMenuViewModel>();
            // The start state is set before the header and body rects.
            Set(viewModel, "m_startExpanded", _startExpanded);
            Set(viewModel, "m_headerRect", UIRect(section, "Header", new Vector2(0f, 0f), new Vector2(400f, 80f)));
            Set(viewModel, "m_bodyRect", UIRect(section, "Body", new Vector2(0f, 0f), new Vector2(400f, 300f)));
            return viewModel;
        }

        /// <summary>A UI child at an anchored position with a size.</summary>
        private static RectTransform UIRect(Transform _parent, string _name, Vector2 _position, Vector2 _size)
        {
            // Child with true gives a RectTransform, so this GetComponent finds one.
            RectTransform rect = Child(_parent, _name, true).GetComponent<RectTransform>();
            rect.sizeDelta = _size;
            rect.anchoredPosition = _position;
            return rect;
        }

        private static Sprite NamedSprite(string _name)
        {
            // Each call makes a new 4 by 4 texture with the sprite pivot at the bottom left; the
            // name tells the sprites apart.
            Sprite sprite = Sprite.Create(new Texture2D(4, 4, TextureFormat.ARGB32, false), new Rect(0, 0, 4, 4), new Vector2(0f, 0f));
            sprite.name = _name;
            return sprite;
        }
    }
}
