using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;

namespace Host
{
    public partial class ClientScene
    {
        public EncounterManager encounterManager;
        /// <summary>The encounter editor's lists: encounters, packs, a pack's stages, a tab's states, variants, interactables.</summary>
        public ScrollRect encounterList, packList, stageList, stateList, variantList, interactableList;
        /// <summary>The tag group of the encounter editor (AddStageTransformTag reads its "AddTagInputField").</summary>
        public GameObject encounterTagGroup;

        /// <summary>The creation kit's encounter editor: its menus, lists, fields, button prefabs and popups.</summary>
        private void BuildEncounters(Transform _root)
        {
            EncounterManager manager = encounterManager = Child(_root, "EncounterManager").AddComponent<EncounterManager>();
            Transform own = manager.transform;
            manager.encounterHolder = Child(_root, "EncounterHolder").transform;

            // The menus are the creation kit controller's panels.
            GameObject saved = manager.savedEncountersMenu = Child(own, "ManageEncountersMenu", true);
            GameObject assets = manager.selectAssetMenu = Child(own, "SelectAssetBundleMenu", true);
            GameObject prefabsMenu = manager.selectPrefabMenu = Child(own, "SelectStageMenu", true);
            GameObject edit = manager.editEncounterMenu = Child(own, "EditEncounterMenu", true);
            Set(creationKit, "m_manageEncountersMenu", saved);
            Set(creationKit, "m_selectAssetBundleMenu", assets);
            Set(creationKit, "m_selectStageMenu", prefabsMenu);
            Set(creationKit, "m_editEncounterMenu", edit);

            // Encounter list with its details and actions.
            Set(manager, "m_encounterDisplayScroll", encounterList = List(saved.transform, "EncounterScroll"));
            manager.encounterDetails = Child(saved.transform, "EncounterDetails", true).AddComponent<TMP_InputField>();
            manager.encounterDetails.verticalScrollbar = Child(manager.encounterDetails.transform, "Scrollbar", true).AddComponent<Scrollbar>();
            // Delete, copy and edit act on the selected encounter, so they start off.
            Button delete = SceneButton(saved.transform, "DeleteEncounter", manager.RemoveEncounterHovered);
            Button copy = SceneButton(saved.transform, "CopyEncounter", manager.OpenCopyEncounterWindow);
            Button open = SceneButton(saved.transform, "EditEncounter", manager.EditSelectedEncounter);
            delete.interactable = copy.interactable = open.interactable = false;
            Set(manager, "m_deleteEncounterButton", delete);
            Set(manager, "m_copyEncounterButton", copy);
            Set(manager, "m_editEncounterButton", open);
            manager.manageEncounterButton = SceneButton(_root, "ManageEncounters", creationKit.CheckBeforeManageEncounters);

            // Pack and stage choice.
            Set(manager, "m_genreDropdown", Child(assets.transform, "GenreDropdown", true).AddComponent<Dropdown>());
            Set(manager, "m_assetScrollRect", packList = List(assets.transform, "PackScroll"));
            Set(manager, "m_prefabScrollRect", stageList = List(prefabsMenu.transform, "StageScroll"));

            // Editing an encounter and its states.
            Transform editing = edit.transform;
            manager.manageStageTransformName = Child(editing, "EncounterName", true).AddComponent<InputField>();
            manager.saveEncounter = SceneButton(editing, "SaveEncounter", manager.EditEncounter);
            Set(manager, "m_returnButton", SceneButton(editing, "Return", manager.GoBackToEncounters));
            SceneButton(editing, "DeleteThisEncounter", manager.RemoveEncounter);
            manager.approachButton = SceneButton(editing, "ApproachTab", () => manager.SetCurrentEditState(0));
            manager.viewButton = SceneButton(editing, "ViewTab", () => manager.SetCurrentEditState(1));
            Set(manager, "m_viewableStateContents", stateList = List(editing, "StateScroll"));
            Set(manager, "m_viewableStageScrollRect", variantList = List(editing, "VariantScroll"));
            variantList.content.gameObject.AddComponent<ExtensionsToggleGroup>();
            Set(manager, "m_interactableScrollRect", interactableList = List(editing, "InteractableScroll"));
            manager.stateNameField = Child(editing, "StateName", true).AddComponent<InputField>();
            manager.stateNameField.onEndEdit.AddListener(manager.CheckNameFieldIsValid);
            manager.stateInfoField = Child(editing, "StateInfo", true).AddComponent<TMP_InputField>();
            manager.gmNotesField = Child(Child(editing, "GMNotesPanel", true).transform, "GMNotes", true).AddComponent<TMP_InputField>();
            manager.stateRotationField = Child(editing, "StateRotation", true).AddComponent<InputField>();
            manager.stateRotationField.onEndEdit.AddListener(_text => manager.SetCurrentStageDataRotationFromInputField());
            manager.stateRotationButtons = new[]
            {
                SceneButton(editing, "RotateLeft", () => manager.IncrementCurrentStageDataRotation(-15)),
                SceneButton(editing, "RotateRight", () => manager.IncrementCurrentStageDataRotation(15))
            };
            Set(manager, "m_ambiencePreviewButton", SceneButton(editing, "AmbiencePreview", manager.OpenAmbiencePreviewPopup).gameObject);
            Set(manager, "m_saveDefaultStateButton", SceneButton(editing, "SaveDefaultState", manager.OnSaveNewDefaultStatePressed).gameObject);
            encounterTagGroup = Child(editing, "LocationEdit", true);
            Child(encounterTagGroup.transform, "AddTagInputField", true).AddComponent<InputField>();
            SceneButton(encounterTagGroup.transform, "AddTag", () => manager.AddStageTransformTag(encounterTagGroup));

            // Prefabs of the list entries; a state's entry holds its delete [1] and copy [2] buttons.
            manager.encounterHeader = Labelled(Prefab("EncounterHeader"));
            Set(manager, "m_prefabHeader", Labelled(Prefab("PrefabHeader")));
            manager.encounterButtonPrefab = Labelled(Prefab("EncounterButton", typeof(Button), typeof(Image)));
            Set(manager, "m_packPrefabButton", Labelled(Prefab("PackPrefabButton", typeof(Button), typeof(Image))));
            Set(manager, "m_createNewStateButton", Labelled(Prefab("CreateNewStateButton", typeof(Button), typeof(Image))));
            Set(manager, "m_encounterScrollViewButton", Labelled(Prefab("EncounterScrollViewButton", typeof(Button), typeof(Image))));
            Set(manager, "m_sessionEncounterButton", Labelled(Prefab("SessionEncounterButton", typeof(Button), typeof(Image))));
            manager.setinteractableTogglePrefab = Labelled(Prefab("InteractableToggle", typeof(ExtensionsToggle), typeof(Image)));
            manager.viewStateButton = Labelled(Prefab("ViewStateButton", typeof(Button), typeof(Image)));
            Child(manager.viewStateButton.transform, "Delete", true).AddComponent<Button>();
            Child(manager.viewStateButton.transform, "Copy", true).AddComponent<Button>();

            Set(manager, "m_copyStatePopupWindowScheme", Window<CopyStatePopupVM>("CopyStatePopup"));
            WindowScheme copyEncounter = Window<CopyEncounterPopupVM>("CopyEncounterPopup");
            Set(copyEncounter.windowPrefab.GetComponent<CopyEncounterPopupVM>(), "m_campaignScrollRect", Child(copyEncounter.windowPrefab.transform, "CampaignList", true).AddComponent<SetContentSize>());
            Set(manager, "m_copyEncounterWindowScheme", copyEncounter);
            Set(manager, "m_ambiencePreviewWindowScheme", Window<AmbiencePreviewPopupVM>("AmbiencePreviewPopup"));
            Fill(manager);

            // The creation kit's popups (loading screen, default-state question).
            CreationKitUIHandler popups = Child(_root, "CreationKitUIHandler").AddComponent<CreationKitUIHandler>();
            Set(popups, "m_loadingWindowScheme", Window<LoadingVM>("LoadingWindow"));
            Set(popups, "m_defaultStatePopupWindowScheme", Window<DefaultStatePopupVM>("DefaultStatePopup"));
            // The campaign list (its entries labelled, its content sized) and the "Create New Encounter" entry.
            Labelled(campaignManager.campaignSelectPrefab);
            campaignManager.campaignScrollRect.content.gameObject.AddComponent<VerticalLayoutGroup>();
            campaignManager.campaignScrollRect.content.gameObject.AddComponent<SetContentSize>();
            Labelled(sessionManager.createSessionButtonPrefab);
        }

        /// <summary>A scroll list whose content sizes itself.</summary>
        private static ScrollRect List(Transform _parent, string _name)
        {
            ScrollRect scroll = Child(_parent, _name, true).AddComponent<ScrollRect>();
            scroll.content = Child(scroll.transform, "Content", true).GetComponent<RectTransform>();
            scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
            scroll.content.gameObject.AddComponent<SetContentSize>();
            return scroll;
        }

        /// <summary>A button in the scene wired to the handler its press reaches.</summary>
        private static Button SceneButton(Transform _parent, string _name, UnityEngine.Events.UnityAction _handler)
        {
            Button button = Labelled(Child(_parent, _name, true)).AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
            button.onClick.AddListener(_handler);
            return button;
        }

        /// <summary>Gives the object a text label child, unless it has one.</summary>
        private static GameObject Labelled(GameObject _object)
        {
            if (_object.GetComponentInChildren<Text>(true) == null) Child(_object.transform, "Text", true).AddComponent<Text>();
            return _object;
        }
    }
}
