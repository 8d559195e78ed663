/*
 * Builds the creation kit's encounter editor in code around one EncounterManager. It creates four
 * menu panels, which are also registered with creationKit, plus the encounter list with its
 * details box and action buttons. It also builds the pack and stage pickers, the encounter and
 * state editing fields, the list-entry prefabs and the copy and ambience popups. Text fields
 * report finished edits to manager methods, and buttons call manager methods through runtime
 * listeners. creationKit must exist before this runs, and Fill(manager) comes last, after every
 * explicit assignment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.UI;

namespace Host
{
    public partial class ClientScene
    {
        public EncounterManager encounterManager;
        /// <summary>The encounter editor's lists: encounters, packs, a pack's stages, a tab's states, variants, interactables.</summary>
        public ScrollRect encounterList, packList, stageList, stateList, variantList, interactableList;
        /// <summary>The tag group of the encounter editor (AddStageTransformTag reads its "AddTagInputField").</summary>
        public GameObject encounterTagGroup;

        /// <summary>The creation kit's encounter editor: its menus, lists, fields, list-entry prefabs and copy popups.</summary>
        private void BuildEncounters(Transform _root)
        {
            // The manager is kept both in the public field and in a short local used through the
            // rest of the method.
            EncounterManager manager = encounterManager = Child(_root, "EncounterManager").AddComponent<EncounterManager>();
            Transform own = manager.transform;
            // The holder is a sibling under _root, not a child of the manager object.
            manager.encounterHolder = Child(_root, "EncounterHolder").transform;

            // The menus are the creation kit controller's panels.
            GameObject saved = manager.savedEncountersMenu = Child(own, "ManageEncountersMenu", true);
            // Like the line above, each chained assignment stores the panel in the manager and in
            // a local. The local is reused for the panel's children and for the creationKit
            // registration below.
            GameObject assets = manager.selectAssetMenu = Child(own, "SelectAssetBundleMenu", true);
            GameObject prefabsMenu = manager.selectPrefabMenu = Child(own, "SelectStageMenu", true);
            GameObject edit = manager.editEncounterMenu = Child(own, "EditEncounterMenu", true);
            Set(creationKit, "m_manageEncountersMenu", saved);
            Set(creationKit, "m_selectAssetBundleMenu", assets);
            Set(creationKit, "m_selectStageMenu", prefabsMenu);
            Set(creationKit, "m_editEncounterMenu", edit);

            // Encounter list with its details and actions.
            Set(manager, "m_encounterDisplayScroll", encounterList = ListScroll(saved.transform, "EncounterScroll"));
            // This is a TMP_InputField with its own Scrollbar child as its vertical scrollbar, so
            // long details can be scrolled.
            manager.encounterDetails = Child(saved.transform, "EncounterDetails", true).AddComponent<TMP_InputField>();
            manager.encounterDetails.verticalScrollbar = Child(manager.encounterDetails.transform, "Scrollbar", true).AddComponent<Scrollbar>();
            // Delete, copy and edit act on the selected encounter, so they start off.
            Button delete = MenuButton(saved.transform, "DeleteEncounter", manager.RemoveEncounterHovered);
            Button copy = MenuButton(saved.transform, "CopyEncounter", manager.OpenCopyEncounterWindow);
            Button open = MenuButton(saved.transform, "EditEncounter", manager.EditSelectedEncounter);
            delete.interactable = copy.interactable = open.interactable = false;
            Set(manager, "m_deleteEncounterButton", delete);
            Set(manager, "m_copyEncounterButton", copy);
            Set(manager, "m_editEncounterButton", open);
            // This button is a child of _root, outside the four panels.
            manager.manageEncounterButton = MenuButton(_root, "ManageEncounters", creationKit.CheckBeforeManageEncounters);

            // Pack and stage choice.
            Set(manager, "m_genreDropdown", Child(assets.transform, "GenreDropdown", true).AddComponent<Dropdown>());
            Set(manager, "m_assetScrollRect", packList = ListScroll(assets.transform, "PackScroll"));
            Set(manager, "m_prefabScrollRect", stageList = ListScroll(prefabsMenu.transform, "StageScroll"));

            // Editing an encounter and its states.
            Transform editing = edit.transform;
            manager.manageStageTransformName = Child(editing, "EncounterName", true).AddComponent<InputField>();
            manager.saveEncounter = MenuButton(editing, "SaveEncounter", manager.EditEncounter);
            Set(manager, "m_returnButton", MenuButton(editing, "Return", manager.GoBackToEncounters));
            MenuButton(editing, "DeleteThisEncounter", manager.RemoveEncounter);
            // The tabs pick edit state 0 for Approach and 1 for View through SetCurrentEditState.
            manager.approachButton = MenuButton(editing, "ApproachTab", () => manager.SetCurrentEditState(0));
            manager.viewButton = MenuButton(editing, "ViewTab", () => manager.SetCurrentEditState(1));
            Set(manager, "m_viewableStateContents", stateList = ListScroll(editing, "StateScroll"));
            Set(manager, "m_viewableStageScrollRect", variantList = ListScroll(editing, "VariantScroll"));
            // Only the variant list's content carries an ExtensionsToggleGroup.
            variantList.content.gameObject.AddComponent<ExtensionsToggleGroup>();
            Set(manager, "m_interactableScrollRect", interactableList = ListScroll(editing, "InteractableScroll"));
            manager.stateNameField = Child(editing, "StateName", true).AddComponent<InputField>();
            // The name and info fields hand the finished text straight to manager methods, unlike
            // the rotation field below.
            manager.stateNameField.onEndEdit.AddListener(manager.CheckNameFieldIsValid);
            manager.stateInfoField = Child(editing, "StateInfo", true).AddComponent<TMP_InputField>();
            manager.stateInfoField.onEndEdit.AddListener(manager.SetCurrentStageDataText);
            manager.gmNotesField = Child(Child(editing, "GMNotesPanel", true).transform, "GMNotes", true).AddComponent<TMP_InputField>();
            manager.gmNotesField.onEndEdit.AddListener(manager.SetCurrentStageGMNote);
            manager.stateRotationField = Child(editing, "StateRotation", true).AddComponent<InputField>();
            // The text is discarded here, and SetCurrentStageDataRotationFromInputField is called
            // with no argument.
            manager.stateRotationField.onEndEdit.AddListener(_text => manager.SetCurrentStageDataRotationFromInputField());
            // Each press steps the rotation by 15 in its direction; two RotateLeft presses pass
            // -15 twice, -30 in all.
            manager.stateRotationButtons = new[]
            {
                MenuButton(editing, "RotateLeft", () => manager.IncrementCurrentStageDataRotation(-15)),
                MenuButton(editing, "RotateRight", () => manager.IncrementCurrentStageDataRotation(15))
            };
            // Only the button's GameObject is stored in these two fields, not the Button itself.
            Set(manager, "m_ambiencePreviewButton", MenuButton(editing, "AmbiencePreview", manager.OpenAmbiencePreviewPopup).gameObject);
            Set(manager, "m_saveDefaultStateButton", MenuButton(editing, "SaveDefaultState", manager.OnSaveNewDefaultStatePressed).gameObject);
            encounterTagGroup = Child(editing, "LocationEdit", true);
            Child(encounterTagGroup.transform, "AddTagInputField", true).AddComponent<InputField>();
            // The lambda reads the encounterTagGroup field when the button is pressed, so it
            // passes whatever object the field holds at that moment.
            MenuButton(encounterTagGroup.transform, "AddTag", () => manager.AddStageTransformTag(encounterTagGroup));

            // Prefabs of the list entries; a state's entry holds its delete [1] and copy [2] buttons.
            manager.encounterHeader = Labelled(Prefab("EncounterHeader"));
            // Labelled returns the prefab it was given, so each call builds and labels a prefab in
            // one expression.
            Set(manager, "m_prefabHeader", Labelled(Prefab("PrefabHeader")));
            manager.encounterButtonPrefab = ButtonPrefab("EncounterButton");
            Set(manager, "m_packPrefabButton", ButtonPrefab("PackPrefabButton"));
            Set(manager, "m_createNewStateButton", ButtonPrefab("CreateNewStateButton"));
            Set(manager, "m_encounterScrollViewButton", ButtonPrefab("EncounterScrollViewButton"));
            Set(manager, "m_sessionEncounterButton", ButtonPrefab("SessionEncounterButton"));
            manager.setinteractableTogglePrefab = Labelled(Prefab("InteractableToggle", typeof(ExtensionsToggle), typeof(Image)));
            manager.viewStateButton = ButtonPrefab("ViewStateButton");
            Child(manager.viewStateButton.transform, "Delete", true).AddComponent<Button>();
            Child(manager.viewStateButton.transform, "Copy", true).AddComponent<Button>();

            Set(manager, "m_copyStatePopupWindowScheme", Window<CopyStatePopupVM>("CopyStatePopup"));
            // The copy-encounter scheme is kept in a local because its window prefab gets an extra
            // child before the scheme is stored.
            WindowScheme copyEncounter = Window<CopyEncounterPopupVM>("CopyEncounterPopup");
            Set(copyEncounter.windowPrefab.GetComponent<CopyEncounterPopupVM>(), "m_campaignScrollRect", Child(copyEncounter.windowPrefab.transform, "CampaignList", true).AddComponent<SetContentSize>());
            Set(manager, "m_copyEncounterWindowScheme", copyEncounter);
            // This runs before Fill, like the other explicit assignments to the manager.
            BuildAmbiencePreview(manager);
            Fill(manager);
        }

        /// <summary>A prefab with a text label child (a list heading, a toggle).</summary>
        private static GameObject Labelled(GameObject _prefab)
        {
            // Adds the Text child and returns the same prefab for chaining.
            Child(_prefab.transform, "Text", true).AddComponent<Text>();
            return _prefab;
        }
    }
}
