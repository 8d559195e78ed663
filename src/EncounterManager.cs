/*
 * Runs the creation-kit editor for a campaign's encounters, from listing and choosing them through
 * editing their states and saving them. A user lists the current campaign's encounters, then
 * either opens one or builds a new one by picking a product pack (filtered by genre) and an asset
 * from it. The asset's prefab is downloaded and instantiated under encounterHolder, and its
 * allowed variants and interactables are loaded from the database. The user then edits states for
 * the Approach, View, Reveal and Resolve phases: a variant, a set of interactables, text and a
 * rotation. Shared fields such as currentEncounter, m_currentEditedState, m_currentStateType and
 * m_currentSelectedVisState carry the selection between the populate methods, which must run in a
 * set order. Changes are written back through PostgreSQLAccessor REST calls, and encounterUnsaved
 * drives whether the save button can be pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;
using Newtonsoft.Json;
using BugsnagUnity;
using Evleren.Ardent.Data;
using Evleren.Core.Postgres;
using System.Threading.Tasks;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Ardent.CK.Accessors;
using Wellatec.Ardent.Networking;
using Wellatec.Ardent.Utils;
using Evleren.Core.Utils;
using Wellatec.Core.UI;
using Wellatec.Core.Utils;
using Wellatec.Core.UserData;
using Wellatec.Core.UI.ViewModels;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Evleren.Core;
using Evleren.Core.Postgres.Datatypes;

/// <summary>
/// Registers itself on CreationKitUIController in Start and reads the current campaign and session
/// through that controller, so that controller must exist before any list or save method runs.
/// </summary>
public class EncounterManager : MonoBehaviour
{
    #region VARIABLES

    #region PUBLIC
    [Header("Stage Transform Input Fields")]
    public InputField manageStageTransformName;
    /// <summary>
    /// Set when InstantiatePrefabFromAssetBundle builds the asset's prefab, and destroyed by
    /// CleanUp, by a fresh pack list and by the next instantiation, so at most one stage model is
    /// shown at a time.
    /// </summary>
    public GameObject stageInstance { get; private set; } //The Current Gameobject of the current Role. 

    [Header("State Input Fields")]
    public InputField stateNameField;
    public TMP_InputField stateInfoField;
    public TMP_InputField gmNotesField;
    public InputField stateRotationField;
    /// <summary>
    /// Turned on and off together with the state name, info and rotation fields by
    /// SetButtonsActive, so they can only be used while a state is loaded for editing.
    /// </summary>
    public Button[] stateRotationButtons;

    [Header("Encounter Buttons")]
    public Button saveEncounter;
    public Button approachButton;
    public Button viewButton;
    public Button manageEncounterButton;
    /// <summary>
    /// Filled with a summary when an encounter button in the saved list is clicked, and cleared
    /// after an encounter is removed.
    /// </summary>
    public TMP_InputField encounterDetails;

    [Header("Scene Scroll Rects")]
    [SerializeField] private ScrollRect m_assetScrollRect;
    [SerializeField] private ScrollRect m_prefabScrollRect;
    [SerializeField] private ScrollRect m_viewableStageScrollRect;
    [SerializeField] private ScrollRect m_interactableScrollRect;
    [SerializeField] private ScrollRect m_viewableStateContents;
    [SerializeField] private ScrollRect m_encounterDisplayScroll;

    /// <summary>
    /// The prefab loaded from the asset bundle that stageInstance is cloned from; it is reset to
    /// null before each load, so a failed load leaves it null.
    /// </summary>
    private GameObject m_stagePrefabToLoad; //The Current Gameobject that will be associated with the current Role. (For displaying the asset model in the VuMark.)

    [Header("Encounter Holder")]
    public Transform encounterHolder;

    [Header("Button Prefabs")]
    public GameObject viewStateButton;
    public GameObject encounterHeader;
    public GameObject encounterButtonPrefab;
    public GameObject setinteractableTogglePrefab;
    [SerializeField] private Dropdown m_genreDropdown;
    [SerializeField] private GameObject m_createNewStateButton;
    [SerializeField] private GameObject m_encounterScrollViewButton;
    [SerializeField] private GameObject m_packPrefabButton;
    [SerializeField] private GameObject m_prefabHeader;
    [SerializeField] private GameObject m_sessionEncounterButton;

    [Header("Encounter Action Buttons")]
    [SerializeField] private Button m_deleteEncounterButton;
    [SerializeField] private Button m_copyEncounterButton;
    [SerializeField] private Button m_editEncounterButton;


    [Header("Menu GameObjects")]
    public GameObject editEncounterMenu;
    public GameObject selectPrefabMenu;
    public GameObject selectAssetMenu;
    public GameObject savedEncountersMenu;

    [SerializeField] private Button m_returnButton;

    //The boolean that tracks whether or not there are unsaved changes to the encounter data.
    public bool encounterUnsaved
    {
        get => m_encounterUnsaved;
        set
        {
            m_encounterUnsaved = value;
            // The save button mirrors the flag, so every write through this property turns saving
            // on or off; writing m_encounterUnsaved directly would leave the button out of step.
            saveEncounter.interactable = value;
        }
    }

    //The Current Session's Current Encounter/Stage
    public Encounter currentEncounter { get; private set; }

    #endregion

    #region PRIVATE

    private bool m_encounterUnsaved;
    private int m_selectedAssetIndex;
    /// <summary>
    /// The state whose fields are being edited. Null means no state is selected, and most edit
    /// methods return early in that case.
    /// </summary>
    private ChosenStageData m_currentEditedState;
    /// <summary>
    /// The asset's allowed approach and view variants plus its interactables, built by
    /// DatabaseLoadSetsAndInteractables for the prefab that was last instantiated.
    /// </summary>
    private ReturnableViewStates m_tempStageGameObjects;
    /// <summary>
    /// The variant picked in the viewable options list; its viewableInteractables indexes decide
    /// which interactable toggles appear.
    /// </summary>
    private StateType m_currentStateType;
    /// <summary>
    /// The phase being edited (Approach, View, Reveal or Resolve), set by SetCurrentEditState. It
    /// picks which state list of currentEncounter the populate and create methods use.
    /// </summary>
    private VisState m_currentSelectedVisState;

    //Window Schemes
    [SerializeField] private WindowScheme m_copyStatePopupWindowScheme;
    [SerializeField] private WindowScheme m_copyEncounterWindowScheme;
    [SerializeField] private WindowScheme m_ambiencePreviewWindowScheme;

    /// <summary>
    /// The encounter last clicked in the saved list, and the target of copy, delete and edit from
    /// that list.
    /// </summary>
    private Encounter m_hoveredEncounter;
    private Encounter m_encounterToImplement;
    /// <summary>
    /// The ViewStateSelector on stageInstance, which turns variants, interactables and rotation on
    /// the model on and off.
    /// </summary>
    private ViewStateSelector m_viewSelect;
    private CreationKitUIController m_creationKitController;
    private Button m_currentlySelectedEncounterButton;
    /// <summary>
    /// Shared by PopulateEncounterScrollList and PopulateSessionEncounterList, so building either
    /// list destroys the buttons of the other.
    /// </summary>
    private List<Button> m_stageTransformScrollButtons = new List<Button>();
    private List<GameObject> m_assetScrollButtons = new List<GameObject>();
    private List<GameObject> m_prefabScrollButtons = new List<GameObject>();
    private List<Button> m_savedStageButtons = new List<Button>();
    private List<ExtensionsToggle> m_interactablesButtons = new List<ExtensionsToggle>();
    private List<ExtensionsToggle> m_viewStateButtons = new List<ExtensionsToggle>();
    private List<string> m_assetList = new List<string>();
    /// <summary>
    /// Holds the products that encounters can be built from.
    /// </summary>
    private List<DBProduct> m_productList = new List<DBProduct>();

    /// <summary>
    /// After PopulateGivenStateContents runs, this refers to one of currentEncounter's state lists,
    /// not to a copy, so sorting it reorders the encounter's data.
    /// </summary>
    private List<ChosenStageData> selectedStageData = new List<ChosenStageData>();

    /// <summary>
    /// Ambiences from the loaded prefab's scriptable; an empty or null list hides the ambience
    /// preview button.
    /// </summary>
    private List<Ambience> m_encounterAmbiences;

    [SerializeField] private GameObject m_ambiencePreviewButton;
    [SerializeField] private GameObject m_saveDefaultStateButton;

    #endregion

    [Header("Temp Sprite Switching")]
    [SerializeField] private Sprite m_interactableSelectedSprite;
    [SerializeField] private Sprite m_interactableUnselectedSprite;
    [SerializeField] private Sprite m_encounterSelectedSprite;
    [SerializeField] private Sprite m_encounterUnselectedSprite;
    [SerializeField] private Sprite m_packPrefabSelectedSprite;
    [SerializeField] private Sprite m_packPrefabUnselectedSprite;

    #endregion

    private void Start()
    {
        // Registers this manager with the controller first, so the controller can reach it even
        // when the inspector check below returns early.
        CreationKitUIController.Instance.encounterManager = this;
        m_creationKitController = CreationKitUIController.Instance;

        if (m_saveDefaultStateButton == null)
        {
            Debug.LogError("EncounterManager: m_saveDefaultStateButton has not been assigned in the inspector.");
            return;
        }

        // The default-state button is shown only to accounts of type ContentUploader;
        // SaveNewDefaultEncounterState checks the account type again before posting.
        m_saveDefaultStateButton.SetActive(AppManager.Instance.currentUser.accounttype == "ContentUploader");
    }

    #region ORIGINAL CODE (Creation Kit)
    public void CleanUp()
    {
        // Hides the GM notes panel and drops the loaded stage and current encounter, so no later
        // edit can write into a closed encounter.
        gmNotesField.transform.parent.gameObject.SetActive(false);

        m_tempStageGameObjects = null;
        m_stagePrefabToLoad = null;

        currentEncounter = null;

        if (stageInstance != null) 
        {
            Destroy(stageInstance);
        }
    }

    private void SetButtonsActive(bool _val)
    {
        // Applies the same interactable value to every state edit control; it is called with false
        // when no state is selected.
        stateInfoField.interactable = _val;
        stateNameField.interactable = _val;
        stateRotationField.interactable = _val;
        foreach (Button item in stateRotationButtons)
        {
            item.interactable = _val;
        }
    }

    //The property that returns the list of the saved stage transform scroll buttons.
    public List<Button> stageTransformScrollList => m_stageTransformScrollButtons;

    //The property that returns the saved encounters from the current campaign.
    public List<Encounter> encounters => m_creationKitController.campaignManager.currentCampaign.encounters;

    //Initializes a new encounter.
    public void InitilizeNewEncounter()
    {
        //Creates a new encounter that can be filled in.
        currentEncounter = new Encounter
        {
            campaignID = m_creationKitController.campaignManager.currentCampaign.CampaignID,
            encounterID = AppManager.Instance.GenerateUniqueIDUsingUserID(),
            name = "NEW STAGE"
        };

        // The new encounter gets a generated ID and the current campaign's ID, but it is only
        // written to the database once an asset is chosen in PopulatePrefabScrollList.
        manageStageTransformName.SetValue(currentEncounter.name);
    }

    //Copies the Encounter and adds it to the selected Campaign.
    public async void CopyEncounter()
    {
        // The save blocker stays up across both awaits and is hidden only after the server-side
        // copy call returns.
        m_creationKitController.saveBlockerObject.SetActive(true);

        //First we need to save the existing encounter. This will prevent data from being lost during the copy process.
        await DatabaseSaveExistingEncounter(currentEncounter);

        DBCopyEncounter copyEncounter = new()
        {
            oldcampaignid = currentEncounter.campaignID,
            oldencounterid = currentEncounter.encounterID,
            userid = AppManager.Instance.currentUserId
        };

        // The copy runs on the server through the copyencounter rpc, with the old campaign and
        // encounter IDs and the current user's ID.
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI(null)}rpc/copyencounter";

        // The returned value is ignored, and this method does not reload the encounter list;
        // CopyEncounterHovered does that reload.
        await PostgreSQLAccessor.Instance.CallDatabaseFunction(url, JsonUtility.ToJson(copyEncounter), (returnedValue) =>
        {
        });

        m_creationKitController.saveBlockerObject.SetActive(false);
    }

    public async Task CopyEncounterHovered()
    {
        // Does nothing until an encounter has been clicked in the saved list.
        if (m_hoveredEncounter == null)
        {
            return;
        }

        LoadingVM loadingScreen = CreationKitUIHandler.Instance.CreateLoadingScreen(InterfaceLayer.e_front);
        loadingScreen.Setup("Copying encounter...", true, false);

        // Action buttons are turned off here; clicking an encounter button turns them on again.
        m_deleteEncounterButton.interactable = false;
        m_copyEncounterButton.interactable = false;
        m_editEncounterButton.interactable = false;

        DBCopyEncounter copyEncounter = new()
        {
            oldcampaignid = m_hoveredEncounter.campaignID,
            oldencounterid = m_hoveredEncounter.encounterID,
            userid = AppManager.Instance.currentUserId
        };

        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI(null)}rpc/copyencounter";

        await PostgreSQLAccessor.Instance.CallDatabaseFunction(url, JsonUtility.ToJson(copyEncounter), (returnedValue) =>
        {
        });

        loadingScreen.CloseVM(false);

        // The list is reloaded from the database so that the new copy, made on the server, gets a
        // button.
        await DatabaseLoadEncounters(() =>
        {
            PopulateEncounterScrollList();
            manageEncounterButton.interactable = true;
        });
    }

    public void OpenCopyEncounterWindow()
    {
        if (m_hoveredEncounter == null)
        {
            return;
        }

        // The popup is given this manager and the clicked encounter, and it carries out the copy
        // itself.
        InterfaceFactory.Instance.CreateNewInterface(m_copyEncounterWindowScheme, InterfaceLayer.e_front, null).gameObject.GetComponentInChildren<CopyEncounterPopupVM>().Setup(this, m_hoveredEncounter);
    }

    //Allows the Selected Stage to be edited.
    public void LoadEncounterToEdit(Encounter _stageTransform)
    {
        // Keeps the same object that is in the campaign's list, so edits made afterwards change
        // that list entry.
        currentEncounter = _stageTransform;
        manageStageTransformName.SetValue(_stageTransform.name);
    }

    //Method that allows the editing of an existing stage
    public async void EditEncounter()
    {
        // A new encounter is added to the campaign list here the first time it is saved; an
        // existing one is not added twice.
        if (!encounters.Contains(currentEncounter))
        {
            encounters.Add(currentEncounter);
        }

        // The name is taken from the input field only at save time, so typing alone does not
        // rename the encounter.
        currentEncounter.name = manageStageTransformName.text;

        await DatabaseSaveExistingEncounter(currentEncounter);
    }

    //Allows a Stage to be removed from the current list of stored Encounters.
    public void RemoveEncounter()
    {
        // DatabaseDeleteEncounter is async void, so the local list and the menus below update
        // right away while the delete requests carry on.
        DatabaseDeleteEncounter(currentEncounter);

        // Removes by reference, so only this exact object is removed, even if another entry holds
        // equal data.
        encounters.RemoveAll(_encounter => ReferenceEquals(_encounter, currentEncounter));

        currentEncounter = null;

        editEncounterMenu.SetActive(false);
        savedEncountersMenu.SetActive(true);

        PopulateEncounterScrollList();
        encounterDetails.text = string.Empty;
    }

    public async void RemoveEncounterHovered()
    {
        if (m_hoveredEncounter == null)
        {
            return;
        }

        // Looks up whether this encounter's asset has a default encounter state before deleting.
        DBDefaultState defaultState = await DefaultStateAccessor.GetDefaultState(m_hoveredEncounter.prefabUsed);

        // A warning is shown only when both the encounter ID and the campaign match the default
        // state.
        if (defaultState != null && m_hoveredEncounter.encounterID == defaultState.defaultencounter && m_hoveredEncounter.campaignID == defaultState.campaign)
        {
            // DeleteEncounter runs only if the dialogue is confirmed; otherwise the encounter
            // stays.
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Delete Default Encounter State?", $"This encounter is being used as the default encounter state for the {m_hoveredEncounter.prefabUsed} asset. Are you sure you want to delete it? It has not been deleted yet.", DeleteEncounter);
        }
        else
        {
            DeleteEncounter();
        }
    }

    /// <summary>
    /// Deletes the clicked encounter in the database and then updates the local list and menus; the
    /// buttons stay off until another encounter is clicked.
    /// </summary>
    private void DeleteEncounter()
    {
        DatabaseDeleteEncounter(m_hoveredEncounter);

        m_deleteEncounterButton.interactable = false;
        m_copyEncounterButton.interactable = false;
        m_editEncounterButton.interactable = false;

        // Clearing m_hoveredEncounter after the removal means later copy or delete calls return
        // early until something new is clicked.
        encounters.RemoveAll(_encounter => ReferenceEquals(_encounter, m_hoveredEncounter));
        m_hoveredEncounter = null;

        editEncounterMenu.SetActive(false);
        savedEncountersMenu.SetActive(true);

        PopulateEncounterScrollList();
        encounterDetails.text = string.Empty;
    }

    //Allows the Tags associated with a Stage to be added.
    public void AddStageTransformTag(GameObject _editGrouping)
    {
        // Stays null if no child InputField is named AddTagInputField, and the tag is then added
        // with null data.
        string inputData = null;
        foreach (InputField item in _editGrouping.GetComponentsInChildren<InputField>())
        {
            if (item.name == "AddTagInputField")
            {
                inputData = item.text;
                break;
            }
            Debug.LogError($"No InputField found in children");
        }

        // TrimEnd removes any trailing characters from the set E, d, i, t; for example
        // "LocationEdit" becomes "Location".
        string tagType = _editGrouping.name.TrimEnd("Edit".ToCharArray());

        // Tags go onto currentEncounter in memory only; they are not saved here.
        currentEncounter.tags.Add(new Tag(tagType, inputData));
    }

    //Pulls the list of AssetBundles from the Database.
    private async void PullPacksAndDisplay()
    {
        // Loads every product the user can see, filters them into m_productList and then builds
        // the genre dropdown.
        List<DBProduct> products = new();

        m_productList.Clear();

        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI(null)}rpc/return_products";

        // The user ID is placed into a hand-built JSON body, and the callback replaces the local
        // products list with the rows returned.
        await PostgreSQLAccessor.Instance.CallDatabaseFunction<DBProduct>(url, $"{{ \"userid\" : \"{AppManager.Instance.currentUserId}\"}}", (returnedValue) => { products = returnedValue; }, false);

        PackOwnershipHandler packOwnership = new PackOwnershipHandler();

        // Ownership must be loaded before the loop, because exclusive products are kept only if
        // they appear in ownedPacks.
        await packOwnership.FindOwnedPacks();

        foreach (DBProduct product in products.ToList())
        {
            // Pack, Addon and Bundle products are always listed.
            if (product.productcategory == "Pack" || product.productcategory == "Addon" || product.productcategory == "Bundle")
            {
                //Add normal packs.
                m_productList.Add(product);
            }

            // A category containing "-exclusive" is listed only when its product code is among the
            // user's owned packs.
            if (product.productcategory.Contains("-exclusive"))
            {
                //Add an exclusive prefab pack if the repective user owns it.
                if (packOwnership.ownedPacks.Find(ownedPack => ownedPack == product.product) != null)
                {
                    m_productList.Add(product);
                }
            }

            // AssetTest products are added only in a debug build and only for dev or tester users.
            if (Debug.isDebugBuild)
            {
                //If we have access to AssetTest.
                if (AppManager.Instance.isDev || AppManager.Instance.isTester)
                {
                    //if it's the Asset test, add it to the list.
                    if (product.productcategory == "AssetTest")
                    {
                        m_productList.Add(product);
                    }
                }
            }
        }

        // With no products, the dropdown and the pack list are left as they were.
        if (m_productList.Count > 0)
        {
            PopulateGenreFilterDropdown();
        }
    }

    private void PopulateGenreFilterDropdown()
    {
        // Collects each genre once, comparing without case, so "Fantasy" and "fantasy" make one
        // option, spelled like the first product that used it.
        List<string> genreNamesProcessed = new();

        foreach (DBProduct product in m_productList)
        {
            if (!genreNamesProcessed.Any(genreName => genreName.Equals(product.genre, StringComparison.OrdinalIgnoreCase)))
            {
                //Add this product to the list of processed genre names.
                genreNamesProcessed.Add(product.genre);
            }
        }

        //Sort the list alphabetically
        genreNamesProcessed.Sort();

        //Now that we have the list ordered by genre name, we can add all the options to the dropdown.
        m_genreDropdown.ClearOptions();
        // Old listeners are removed before the options change, so each refresh leaves exactly one
        // handler on the dropdown.
        m_genreDropdown.onValueChanged.RemoveAllListeners();
        m_genreDropdown.AddOptions(genreNamesProcessed);

        m_genreDropdown.onValueChanged.AddListener(delegate (int value)
        {
            PopulateAssetBundleScrollList(value);
        });

        // Setting the value to 0 fires the listener only when the value changes, so the direct
        // call below makes sure the list is built even when it was already 0.
        m_genreDropdown.value = 0;

        PopulateAssetBundleScrollList(m_genreDropdown.value);
    }

    //Populates the list of content packs for the selected genre.
    public void PopulateAssetBundleScrollList(int _filterDropdownValue)
    {
        // Rebuilding the pack list also destroys any stage model and clears the prefab to load, so
        // no model from an earlier pack stays on screen.
        m_assetScrollRect.ScrollToTop();

        m_assetList.Clear();

        m_stagePrefabToLoad = null;

        if (stageInstance != null)
        {
            Destroy(stageInstance);
        }

        foreach (GameObject item in m_assetScrollButtons)
        {
            Destroy(item);
        }

        m_assetScrollButtons.Clear();

        // Orders by setting and then product code, before the Core products are moved to the
        // front. For example, settings Core, Arctic and Desert end up as Core first, then Arctic,
        // then Desert.
        m_productList = m_productList
                        .OrderBy(product => product.setting)
                        .ThenBy(product => product.product).ToList();

        //Load core content
        List<DBProduct> isCore = new List<DBProduct>();
        m_productList.ForEach((item) =>
        {
            //Add a prefab for core by itself.
            if (item.setting == "Core")
            {
                isCore.Add(item);
            }
        });

        // Core products are removed and put back at index 0 in their sorted order, so they always
        // head the list.
        m_productList.RemoveAll((toDelete) => toDelete.setting == "Core");
        m_productList.InsertRange(0, isCore);

        List<string> encounterSettingHeadings = new List<string>();

        // Only products whose genre equals the text of the chosen dropdown option get a button;
        // every other product is skipped.
        foreach (DBProduct product in m_productList)
        {
            //Check if we have only products of a certain genre for our content upload.
            if (product.genre != m_genreDropdown.options[_filterDropdownValue].text)
            {
                //Skip any product that isn't the one we're filtering for right now. 
                continue;
            }

            //Populate the product headings.
            if (!encounterSettingHeadings.Any((prefabSetting) => prefabSetting.Equals(product.setting, StringComparison.OrdinalIgnoreCase)))
            {
                // A header is made the first time each setting appears, comparing without case; it
                // works because products of one setting are next to each other after the sort.
                GameObject assetHeader = Instantiate(encounterHeader, m_assetScrollRect.content);
                assetHeader.name = product.setting;
                assetHeader.GetComponentInChildren<Text>().text = product.setting;
                encounterSettingHeadings.Add(product.setting);
                m_assetScrollButtons.Add(assetHeader);
            }

            // The code is the product plus a two-digit version, e.g. product "crypt" at version 3
            // gives "crypt_03"; the database methods split it back at the last underscore.
            string fullProductCode = $"{product.product}_{product.productversion:D2}";

            if (encounterButtonPrefab == null)
            {
                throw new Exception($"EncounterManager: Encounter Button Prefab has not been assigned!");
            }

            if (m_assetScrollRect == null)
            {
                throw new Exception($"EncounterManager: Asset Scroll Rect has not been assigned!");
            }

            Button assetButton = Instantiate(m_packPrefabButton, m_assetScrollRect.content).GetComponent<Button>();

            string assetButtonText = product.name;

            // Free products are marked in the label and tinted yellow.
            if (product.isfree)
            {
                assetButtonText += " - [FREE]";
                assetButton.image.color = Color.yellow;
            }

            if (Debug.isDebugBuild)
            {
                // Debug builds also show the product code under the name.
                assetButtonText += $"\n {product.product}_{product.productversion:D2}";
            }

            assetButton.GetComponentInChildren<Text>().text = assetButtonText;

            assetButton.onClick.AddListener(() =>
            {
                // Debug builds, devs and testers go straight on; other users without a GM
                // subscription first get a premium notice for paid packs, whose confirm button
                // continues.
                if (Debug.isDebugBuild || AppManager.Instance.isDev || AppManager.Instance.isTester)
                {
                    NextStage();
                }
                else
                {
                    if (!product.isfree && !AppManager.Instance.hasGmSub)
                    {
                        InterfaceFactory.Instance.CreateDialogueBox().Setup("Subscriber Content Only", $"This asset is a premium asset. You're welcome to browse and create an Encounter, however you won't be able to Host a session using this asset without purchasing the content pack using Sparks (through the mobile app), or purchasing a GM subscription.", NextStage);
                    }
                    else
                    {
                        NextStage();
                    }
                }

                // Switches to the stage menu, records the chosen pack on the current encounter and
                // lists that pack's assets.
                void NextStage()
                {
                    m_creationKitController.ChangeMenu("Select Stage For Encounter");
                    currentEncounter.assetBundleUsed = fullProductCode;
                    PopulatePrefabScrollList(product.product, fullProductCode);
                }

                // The clicked button gets the selected sprite and every other pack button the
                // unselected one; headers have no Button and are skipped by the null check.
                assetButton.image.sprite = m_packPrefabSelectedSprite;

                foreach (GameObject item in m_assetScrollButtons)
                {
                    Button currentItemButton = item.GetComponent<Button>();
                    if (currentItemButton != null && currentItemButton != assetButton)
                    {
                        currentItemButton.image.sprite = m_packPrefabUnselectedSprite;
                    }
                }
            });

            m_assetScrollButtons.Add(assetButton.gameObject);
        }

        m_assetScrollRect.ScrollToTop();

        m_assetScrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
    }

    //Loads the Selected AssetBundle and displays the prefab names into a ScrollView.
    public async void PopulatePrefabScrollList(string _productName, string _fullProductCode)
    {
        // Destroys the previous asset's buttons and headers before the lists are fetched again.
        foreach (GameObject item in m_prefabScrollButtons)
        {
            Destroy(item);
        }

        m_prefabScrollButtons.Clear();

        List<DBDefaultState> premadeEncounters = new();

        // Debug builds fetch every default state so that assets with a premade encounter can be
        // marked.
        if (Debug.isDebugBuild)
        {
            {
                var url = PostgreSQLAccessor.Instance.GetBaseURI<DBDefaultState>();

                List<DBDefaultState> result = await PostgreSQLAccessor.Instance.GetRequestData<List<DBDefaultState>>(url);

                premadeEncounters.AddRange(result);
            }
        }

        // Asks only for this product's assets.
        string queryURL = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBProductAsset>()}?product=eq.{_productName}";

        List<DBProductAsset> assetsData = await PostgreSQLAccessor.Instance.GetRequestData<List<DBProductAsset>>(queryURL);

        // Sorting by model type keeps each type together, so each heading below is made once and
        // is followed by its assets.
        assetsData.Sort((asset1, asset2) => { return asset1.modeltype.CompareTo(asset2.modeltype); });

        List<string> prefabTypeHeadings = new List<string>();

        foreach (DBProductAsset productAsset in assetsData)
        {
            // Assets whose name contains "amb_master" get no button.
            if (productAsset.asset.Contains("amb_master"))
            {
                continue;
            }

            //If we don't have this type as a heading yet, add one.
            if (!prefabTypeHeadings.Any((prefabType) => prefabType.Equals(productAsset.modeltype, StringComparison.OrdinalIgnoreCase)))
            {
                GameObject prefabHeader = Instantiate(m_prefabHeader, m_prefabScrollRect.content);
                prefabHeader.name = productAsset.modeltype;
                prefabHeader.GetComponentInChildren<Text>().text = productAsset.modeltype;

                prefabTypeHeadings.Add(productAsset.modeltype);
                m_prefabScrollButtons.Add(prefabHeader);
            }

            // Each asset button uses the pack button prefab, added after its heading.
            Button prefabButton = Instantiate(m_packPrefabButton, m_prefabScrollRect.content).GetComponent<Button>();

            // Use a regular expression to extract the product text
            string productText = Regex.Match(productAsset.asset, @"(?<=\d_\w+_)[\w-]*(?=_\d+)").Value;

            // Add a space to fix cases where we're using 'of the' in the stage name.
            productText = Regex.Replace(productText, @"\s*OfThe([A-Z])", " of the $1"); // Add space and lowercase for "Of The"
            // Runs after the "OfThe" rule, so "OfThe" becomes " of the " and is not split into
            // "Of" plus "The".
            productText = Regex.Replace(productText, @"\s*Of([A-Z])", " of $1"); // Add space and lowercase for "Of"

            // Add a space to fix cases where we're using 'the' in the stage name.
            productText = Regex.Replace(productText, @"\s*The([A-Z])", " the $1"); // Add space and lowercase for "The"

            // Add a space to fix cases where there are capitial letters.
            productText = Regex.Replace(productText, @"([a-z])([A-Z])", "$1 $2"); // Add space between lowercase and uppercase

            //Fix the start of the displayed text.
            productText = Regex.Replace(productText, "!NPC!", "NPC - ");
            // Markers at the start of a name become readable prefixes, e.g. "!NPC!Guard" shows as
            // "NPC - Guard".
            productText = Regex.Replace(productText, "!Creature!", "Creature - ");

            // For an asset like "12_Dungeon_CryptOfTheKing_03", the match takes the text between
            // the second underscore and the trailing "_03", giving "CryptOfTheKing", and the
            // replacements above turn it into "Crypt of the King".
            string prefabButtonText = productText;
            if (Debug.isDebugBuild)
            {
                prefabButtonText += $"\n {productAsset.asset}";

                // Debug builds mark assets that have a default state with HAS PREMADE.
                if (premadeEncounters.Find(encounter => encounter.asset == productAsset.asset) != null)
                {
                    prefabButtonText += " HAS PREMADE";
                }
            }

            prefabButton.GetComponentInChildren<Text>().text = prefabButtonText;

            // Runs before the async listener below, so the menu changes at once while the download
            // is still going.
            prefabButton.onClick.AddListener(() =>
            {
                m_creationKitController.ChangeMenu("Edit Encounter Details");
            });

            // Passed to DatabaseLoadStates so that the view is chosen again after default states
            // are imported.
            Action callback = SelectInitialStateType;
            // Per-iteration copies for the async listener, so each button keeps its own bundle and
            // asset.
            string assetBundle = _fullProductCode;
            string asset = productAsset.asset;

            prefabButton.onClick.AddListener(async () =>
            {
                DBDefaultState defaultState;

                // The bundle must be downloaded before the prefab can be loaded from it; on
                // failure the user is sent back to the campaign menu.
                bool downloadSuccessful = await AssetBundleHandler.Instance.DownloadAssetBundleFromFirebase(assetBundle);

                // The default-state lookup is skipped when PP_DoNotShowDefaultStatePopup is set to
                // anything other than 0.
                if (PlayerPrefs.GetInt("PP_DoNotShowDefaultStatePopup", 0) == 0)
                {
                    defaultState = await DefaultStateAccessor.GetDefaultState(productAsset.asset);
                }
                else
                {
                    defaultState = null;
                }

                if (!downloadSuccessful)
                {
                    m_creationKitController.ChangeMenu(m_creationKitController.campaignManager.campaignMenuSelect);
                }
                else
                {
                    InstantiatePrefabFromAssetBundle(asset, assetBundle, () =>
                    {
                        // The encounter takes the asset and its cleaned display name only after
                        // the prefab has loaded and its variants are known.
                        currentEncounter.prefabUsed = productAsset.asset;
                        currentEncounter.name = productText;
                        manageStageTransformName.SetValue(productText);
                        // The state list is built for the phase already selected, now that
                        // m_tempStageGameObjects holds this asset's variants.
                        PopulateGivenStateContents(m_viewableStateContents);

                        if (defaultState != null)
                        {
                            // The popup's confirm action replaces this encounter's states with
                            // those of the default encounter and campaign.
                            CreationKitUIHandler.Instance.CreateDefaultStatePopup(InterfaceLayer.e_front).Setup(() =>
                            {
                                // The imported states are not saved under this encounter yet.
                                encounterUnsaved = true;
                                DatabaseLoadStates(defaultState.defaultencounter, defaultState.campaign, callback);
                            });
                        }

                        // Chooses Approach when the encounter already has approach states and View
                        // otherwise; for a new encounter that means View.
                        SelectInitialStateType();

                        // The new encounter row is posted once it has a product, version and
                        // asset.
                        DatabaseSaveNewEncounter(currentEncounter);
                    });
                }
            });

            m_prefabScrollButtons.Add(prefabButton.gameObject);
        }

        m_prefabScrollRect.ScrollToTop();
        m_prefabScrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
    }

    private void SelectInitialStateType()
    {
        // Invoking the phase button's onClick runs the same code as a user click, which sets the
        // edit phase and rebuilds the lists.
        if (currentEncounter.approachData.Count > 0)
        {
            approachButton.onClick.Invoke();
        }
        else
        {
            viewButton.onClick.Invoke();
        }
    }

    //Method that allows the selected stage to be edited.
    public async void EditSelectedEncounter()
    {
        // Editing needs an encounter clicked in the saved list.
        if (m_hoveredEncounter == null)
        {
            throw new Exception($"EncounterManager: The property m_hoveredStageTransform has not been assigned!");
        }

        LoadEncounterToEdit(m_hoveredEncounter);

        m_creationKitController.ChangeMenu("Edit Encounter Details");

        // The bundle must be present before its prefab is instantiated; if the download fails, the
        // editor goes back to the campaign menu.
        if (!await AssetBundleHandler.Instance.DownloadAssetBundleFromFirebase(m_hoveredEncounter.assetBundleUsed))
        {
            m_creationKitController.ChangeMenu(m_creationKitController.campaignManager.campaignMenuSelect);
            return;
        }

        // Order matters: the prefab and its variants load first, then the saved states, and only
        // then can a phase be chosen and the lists built.
        InstantiatePrefabFromAssetBundle(m_hoveredEncounter.prefabUsed, m_hoveredEncounter.assetBundleUsed, () =>
        {
            //Get the saved states for the encounter.
            DatabaseLoadStates(currentEncounter.encounterID, currentEncounter.campaignID, () =>
            {
                SelectInitialStateType();

                // A missing note becomes empty text, and the extra line breaks are removed.
                if (currentEncounter.gmNote == null)
                {
                    // A null note is turned into empty text so Replace below cannot throw.
                    currentEncounter.gmNote = string.Empty;
                }

                // Carriage returns are removed so the text field shows single line breaks.
                currentEncounter.gmNote = currentEncounter.gmNote.Replace("\r", "");

                gmNotesField.text = currentEncounter.gmNote;
            });
        });
    }

    //Populates a list of the saved Encounters so that they can be selected.
    public async Task PopulateEncounterScrollList()
    {
        // Destroys every button in the shared list, including any made by
        // PopulateSessionEncounterList.
        foreach (Button item in m_stageTransformScrollButtons)
        {
            Destroy(item.gameObject);
        }

        m_stageTransformScrollButtons.Clear();

        // Every encounter starts mapped to null, so a missing product shows the fallback message
        // rather than failing on lookup.
        Dictionary<Encounter, DBProduct> encounterProductDictionary = new();

        foreach (Encounter encounter in encounters)
        {
            encounterProductDictionary[encounter] = null;
        }

        List<DBDefaultState> premadeEncounters = new();

        // Debug builds fetch default states to mark encounters whose asset has one.
        if (Debug.isDebugBuild)
        {
            var url = PostgreSQLAccessor.Instance.GetBaseURI<DBDefaultState>();

            List<DBDefaultState> result = await PostgreSQLAccessor.Instance.GetRequestData<List<DBDefaultState>>(url);

            premadeEncounters.AddRange(result);
        }

        // One query fetches the products for all encounters at once.
        List<DBProduct> products = await DatabaseGetProductsFromEncounters(encounters);

        foreach (Encounter encounter in encounters)
        {
            foreach (DBProduct product in products)
            {
                // Strips the trailing version, e.g. "crypt_03" becomes "crypt"; if several
                // products match, the last one in the list is kept.
                if (Regex.Split(encounter.assetBundleUsed, @"_(?=\d+$)")[0] == product.product)
                {
                    encounterProductDictionary[encounter] = product;
                }
            }

            // Encounters with no product found are logged, and their summary shows an error line.
            if (encounterProductDictionary.ContainsKey(encounter) && encounterProductDictionary[encounter] == null)
            {
                Debug.LogWarning($"Couldn't find product data to associate with encounter: {encounter.name}");
            }
        }

        //If we're not displaying the encounters in the session editor.
        if (m_encounterDisplayScroll != m_creationKitController.sessionManager.editSessionScrollRect)
        {
            //Adds the option to Create a New Encounter.
            Button createNewEncounterButton = Instantiate(m_creationKitController.sessionManager.createSessionButtonPrefab, m_encounterDisplayScroll.content).GetComponent<Button>();
            // The Create New Encounter button is added only when the list is not shown in the
            // session editor.
            createNewEncounterButton.GetComponentInChildren<Text>(true).text = "Create New Encounter";
            createNewEncounterButton.onClick.AddListener(() =>
            {
                // Starts a fresh encounter, rebuilds this list, loads the packs and opens the pack
                // menu.
                InitilizeNewEncounter();
                PopulateEncounterScrollList();
                PullPacksAndDisplay();
                m_creationKitController.ChangeMenu("Select Asset Bundle");
            });
            m_stageTransformScrollButtons.Add(createNewEncounterButton);
        }

        foreach (Encounter encounter in encounters)
        {
            // Each encounter gets a button whose handler captures that encounter and its product
            // entry.
            Button stageTransformButton = Instantiate(encounterButtonPrefab, m_encounterDisplayScroll.content).GetComponent<Button>();
            stageTransformButton.GetComponentInChildren<Text>(true).text = encounter.name;
            stageTransformButton.onClick.AddListener(() =>
            {
                // Selecting an encounter turns on the delete, copy and edit buttons that act on
                // it.
                m_hoveredEncounter = encounter;
                m_deleteEncounterButton.interactable = true;
                m_copyEncounterButton.interactable = true;
                m_editEncounterButton.interactable = true;

                // The previous selection gets its normal sprite and dimmed text back.
                if (m_currentlySelectedEncounterButton != null)
                {
                    m_currentlySelectedEncounterButton.interactable = true;
                    m_currentlySelectedEncounterButton.image.sprite = m_encounterUnselectedSprite;
                    m_currentlySelectedEncounterButton.gameObject.GetComponentInChildren<Text>().color = ColourUtils.ConvertHexToColorObject("#eaeaea", 0.65f);
                }

                m_currentlySelectedEncounterButton = stageTransformButton;
                // The selected button is made non-interactable, so clicking it again does nothing
                // until another is chosen.
                m_currentlySelectedEncounterButton.interactable = false;
                m_currentlySelectedEncounterButton.image.sprite = m_encounterSelectedSprite;
                m_currentlySelectedEncounterButton.gameObject.GetComponentInChildren<Text>().color = ColourUtils.ConvertHexToColorObject("#eaeaea", 1);


                // The summary is built from the name, an optional GM note and the product's name
                // and category.
                StringBuilder stringBuilder = new();

                //We're inside of a debug build.
                if (Debug.isDebugBuild)
                {
                    if (premadeEncounters.Find(premade => premade.asset == encounter.prefabUsed) != null)
                    {
                        stringBuilder.AppendLine($"<b><i>HAS PREMADE</i></b>\n");
                    }
                }

                stringBuilder.Append($"<b>Encounter Name:</b> {encounter.name}\n\n");

                if (!string.IsNullOrWhiteSpace(encounter.gmNote))
                {
                    stringBuilder.Append($"<b>Notes:</b> {encounter.gmNote}\n\n");
                }

                if (encounterProductDictionary[encounter] != null)
                {
                    stringBuilder.Append($"From the {encounterProductDictionary[encounter].name} {encounterProductDictionary[encounter].productcategory}\n");
                    encounterDetails.text = stringBuilder.ToString();
                }
                else
                {
                    encounterDetails.text = stringBuilder.ToString() + "\nUnable to display encounter information!";
                }

                // Scrolls the details back to the top for each new selection.
                encounterDetails.verticalScrollbar.value = 0;
            });

            m_stageTransformScrollButtons.Add(stageTransformButton);
        }

        m_encounterDisplayScroll.ScrollToTop();
        m_encounterDisplayScroll.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
    }

    //Populates the list of encounters that can be added to the current Session.
    public void PopulateSessionEncounterList(ScrollRect _scrollRect)
    {
        // Shares the button list with PopulateEncounterScrollList, so any buttons it made are
        // destroyed here too.
        foreach (Button item in m_stageTransformScrollButtons)
        {
            Destroy(item.gameObject);
        }

        m_stageTransformScrollButtons.Clear();

        //Populate With All Encounters in Campaign that Aren't in Currently Selected Session.
        foreach (Encounter stageTransform in encounters)
        {
            // Only encounters not already in the current session get a button; the check compares
            // against the session's encounter values.
            if (!this.m_creationKitController.sessionManager.currentSession.GetEncounters().ContainsValue(stageTransform))
            {
                Button sessionStage = Instantiate(m_sessionEncounterButton, _scrollRect.content).GetComponent<Button>();
                sessionStage.GetComponentInChildren<Text>(true).text = stageTransform.name;
                sessionStage.onClick.AddListener(() =>
                {
                    // Clicking starts a drag that places the encounter on a marker.
                    EncounterDragDrop.Instance.AssignMarkerStart(stageTransform);
                });
                m_stageTransformScrollButtons.Add(sessionStage);
            }
        }

        _scrollRect.ScrollToTop();
        _scrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
    }

    //Populates the Interactables in the Selected Stage when editing viewable states.
    public void PopulateInteractableList(ScrollRect _scrollRect)
    {
        // Old toggles are destroyed first, so the list is empty whenever no state or variant is
        // selected.
        foreach (ExtensionsToggle item in m_interactablesButtons)
        {
            Destroy(item.gameObject);
        }

        m_interactablesButtons.Clear();

        // With no state being edited there is nothing to toggle, but the content still gets its
        // resize call.
        if (m_currentEditedState == null)
        {
            _scrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
            return;
        }


        if (m_currentStateType == null)
        {
            _scrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
            return;
        }

        // Only interactables whose index is listed in the selected variant's viewableInteractables
        // get a toggle.
        foreach (Interactable interactable in m_tempStageGameObjects.viewableInteractables)
        {
            if (m_currentStateType.viewableInteractables.Contains(m_tempStageGameObjects.viewableInteractables.IndexOf(interactable)))
            {
                GameObject interactableToggleObject = Instantiate(setinteractableTogglePrefab, _scrollRect.content);

                ExtensionsToggle interactableToggle = interactableToggleObject.GetComponent<ExtensionsToggle>();

                string filteredName = interactable.interactableName;

                #region Text Filtering

                // Keeps the text after "{Default}", e.g. "{Default}Door" gives "Door".
                if (Regex.IsMatch(filteredName, @"{Default}"))
                {
                    filteredName = Regex.Split(filteredName, @"{Default}")[1];
                }

                // Keeps the text after a bracketed tag, e.g. "[Left]Lever" gives "Lever".
                if (Regex.IsMatch(filteredName, @"\[.*\]"))
                {
                    filteredName = Regex.Split(filteredName, @"\[.*\]")[1];
                }

                // Keeps the text after a //...// block.
                if (Regex.IsMatch(filteredName, @"//.*//"))
                {
                    filteredName = Regex.Split(filteredName, @"//.*//")[1];
                }

                // Fixes the Replacement text.
                filteredName = Regex.Replace(filteredName, "!NPC!", "NPC - ");
                filteredName = Regex.Replace(filteredName, "!Creature!", "Creature - ");
                // Markers are turned into readable prefixes, e.g. "~Platform~Bridge" shows as
                // "Platform - Bridge".
                filteredName = Regex.Replace(filteredName, "~Platform~", "Platform - ");

                #endregion

                interactableToggle.GetComponentInChildren<Text>().text = filteredName;

                // Starts off; the listener is not attached yet, so this changes no data.
                interactableToggle.Set(false);

                var toggleText = interactableToggle.GetComponentInChildren<Text>();

                string interactableIndexValue = string.Empty;

                // States store the interactable's ID, or its name when the ID is empty, so saved
                // selections match on that key.
                if (!string.IsNullOrEmpty(interactable.interactableID))
                {
                    interactableIndexValue = interactable.interactableID;
                }
                else
                {
                    interactableIndexValue = interactable.interactableName;
                }

                interactableToggle.onValueChanged.AddListener((isOn) =>
                {
                    if (isOn)
                    {
                        // Turning a toggle on adds its key to the state; turning it off removes
                        // the key only if it is present.
                        m_currentEditedState.interactableIndexes.Add(interactableIndexValue);
                        interactableToggle.image.sprite = m_interactableSelectedSprite;
                        toggleText.color = ColourUtils.ConvertHexToColorObject("#e2cea7", 0.75f);
                    }
                    else
                    {
                        if (m_currentEditedState.interactableIndexes.Contains(interactableIndexValue))
                        {
                            m_currentEditedState.interactableIndexes.Remove(interactableIndexValue);
                            interactableToggle.image.sprite = m_interactableUnselectedSprite;
                            toggleText.color = ColourUtils.ConvertHexToColorObject("#eaeaea", 0.75f);
                        }
                    }

                    // After a change, the state is marked unsaved and the model is redrawn with
                    // the new set of interactables.
                    ToggleSelectedViewableState(true);
                    encounterUnsaved = true;
                    UpdateModelViewState();
                });

                if (m_currentEditedState.interactableIndexes.Contains(interactableIndexValue))
                {
                    Debug.Log($"Found the Interactable {interactableIndexValue}");
                    // Restores a saved selection with the second argument false, so the listener
                    // does not run, and adds no duplicate key and no unsaved flag.
                    interactableToggle.Set(true, false);
                    interactableToggle.image.sprite = m_interactableSelectedSprite;
                    toggleText.color = ColourUtils.ConvertHexToColorObject("#e2cea7", 0.75f);
                }

                m_interactablesButtons.Add(interactableToggle);
            }
        }

        _scrollRect.ScrollToTop();

        _scrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
    }

    //Poplates the Current List of Viewable States in the Selected Stage.
    public void PopulateViewableOptions(ScrollRect _scrollRect)
    {
        // Reveal and Resolve use the same view variants as View; only Approach has its own list.
        List<StateType> viewableStages = new List<StateType>();

        switch (m_currentSelectedVisState)
        {
            case VisState.e_Approach:
                viewableStages = m_tempStageGameObjects.viewableApproach;
                break;
            case VisState.e_View: case VisState.e_Reveal: case VisState.e_Resolve:
                viewableStages = m_tempStageGameObjects.viewableView;
                break;
            default:
            case VisState.e_NONE:
                break;
        }

        // Every option is put in the content's toggle group, so choosing one turns off the others.
        ExtensionsToggleGroup group = _scrollRect.content.GetComponent<ExtensionsToggleGroup>();

        foreach (ExtensionsToggle item in m_viewStateButtons)
        {
            Destroy(item.gameObject);
        }

        m_viewStateButtons.Clear();

        // The old options are removed even when no state is edited, leaving the list empty.
        if (m_currentEditedState == null)
        {
            return;
        }

        foreach (var data in viewableStages)
        {
            //Remove any missing objects from the state before displaying it.
            for (int i = data.selectedObjects.Count - 1; i >= 0; i--)
            {
                if (data.selectedObjects[i] == null)
                {
                    data.selectedObjects.RemoveAt(i);
                }
            }

            // A variant with no objects left gets no option.
            if (data.selectedObjects.Count == 0)
            {
                continue;
            }

            ExtensionsToggle viewStateButton = Instantiate(setinteractableTogglePrefab, _scrollRect.content).GetComponent<ExtensionsToggle>();

            viewStateButton.Group = group;

            // Starts off with callbacks suppressed, so building the list marks nothing as changed.
            viewStateButton.Set(false, false);

            string buttonText = string.Empty;

            // A variant without a name is labelled with its first object's name.
            if (string.IsNullOrEmpty(data.stateName))
            {
                buttonText = data.selectedObjects[0].name;
            }
            else
            {
                buttonText = data.stateName;
            }

            var viewStateButtonText = viewStateButton.GetComponentInChildren<Text>();
            viewStateButtonText.text = buttonText;


            viewStateButton.image.sprite = m_interactableUnselectedSprite;
            viewStateButtonText.color = ColourUtils.ConvertHexToColorObject("#eaeaea", 0.75f);


            // Runs for both on and off; only turning on restyles the group, but the state fields
            // are set either way.
            viewStateButton.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    viewStateButton.image.sprite = m_interactableSelectedSprite;
                    viewStateButtonText.color = ColourUtils.ConvertHexToColorObject("#e2cea7", 0.75f);

                    // The toggles that are now off in the group get the unselected sprite and
                    // dimmed text.
                    foreach (var inactiveToggle in group.InactiveToggles())
                    {
                        inactiveToggle.image.sprite = m_interactableUnselectedSprite;
                        inactiveToggle.GetComponentInChildren<Text>().color = ColourUtils.ConvertHexToColorObject("#eaeaea", 0.75f);
                    }
                }

                m_currentStateType = data;
                List<StateType> stateList = m_currentSelectedVisState == VisState.e_Approach ? m_viewSelect.Approach : m_viewSelect.View;
                // The chosen index is the variant's position in the selector's full Approach or
                // View list, matched by name, not its position in this filtered list.
                int index = stateList.IndexOf(stateList.Find(foundStateType => foundStateType.stateName == data.stateName));
                PopulateInteractableList(m_interactableScrollRect);
                // The variant is stored as "variantName[assetName]", e.g. "Ruined[crypt_gate]".
                m_currentEditedState.variant = m_currentStateType.stateName + "[" + currentEncounter.prefabUsed + "]";
                ToggleSelectedViewableState(index, isOn);
            });

            // A second listener marks the encounter unsaved and redraws the model after the first
            // one has updated the state.
            viewStateButton.onValueChanged.AddListener((isOn) =>
            {
                encounterUnsaved = true;
                UpdateModelViewState();
            });

            m_viewStateButtons.Add(viewStateButton);


            var directLists = m_currentSelectedVisState == VisState.e_Approach ? m_viewSelect.Approach : m_viewSelect.View;

            // Turns on the option whose name equals the variant at the state's saved chosenIndex,
            // firing both listeners so m_currentStateType and the interactables are set up.
            if (directLists[m_currentEditedState.chosenIndex].stateName == data.stateName)
            {
                // Reapplying the saved variant is no edit, so the unsaved flag stays as it was.
                bool wasUnsaved = encounterUnsaved;
                // The listeners set the flag to true, so its earlier value is put back straight
                // after.
                viewStateButton.Set(true, true);
                encounterUnsaved = wasUnsaved;
            }
        }

        _scrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);

        // Zooms the camera to fit the stage model after the options are rebuilt.
        StartCoroutine(m_creationKitController.cameraOrbitController.CameraZoomToFitGameObject(stageInstance));
    }

    //Populates the List of all Given Stages in the Selected Viewable State.
    public void PopulateGivenStateContents(ScrollRect _scrollRect)
    {
        foreach (Button item in m_savedStageButtons)
        {
            Destroy(item.gameObject);
        }

        m_savedStageButtons.Clear();

        List<StateType> returnedStateList = new List<StateType>();

        // Also points selectedStageData at the encounter's own list for this phase; with e_NONE it
        // keeps the previous list.
        switch (m_currentSelectedVisState)
        {
            case VisState.e_Approach:
                selectedStageData = currentEncounter.approachData;
                returnedStateList = m_tempStageGameObjects.viewableApproach;
                break;
            case VisState.e_View:
                selectedStageData = currentEncounter.viewData;
                returnedStateList = m_tempStageGameObjects.viewableView;
                break;
            case VisState.e_Reveal:
                selectedStageData = currentEncounter.revealData;
                returnedStateList = m_tempStageGameObjects.viewableView;
                break;
            case VisState.e_Resolve:
                selectedStageData = currentEncounter.resolveData;
                returnedStateList = m_tempStageGameObjects.viewableView;
                break;
            case VisState.e_NONE:
                break;
            default:
                break;
        }

        //Sort the list by their unique ID.
        selectedStageData.Sort((item1, item2) =>
        {
            // Sorts the encounter's list in place by stateID, so button order matches the data
            // order used for reselection below.
            return item1.stateID.CompareTo(item2.stateID);
        });

        foreach (var stageData in selectedStageData)
        {
            Button stateButton = Instantiate(viewStateButton, _scrollRect.content).GetComponent<Button>();

            stateButton.GetComponentInChildren<Text>().text = stageData.stateName;

            // GetComponentsInChildren includes the root button at index 0, so indexes 1 and 2 are
            // the delete and copy child buttons.
            Button[] buttons = stateButton.GetComponentsInChildren<Button>();

            //Delete button
            buttons[1].onClick.AddListener(() =>
            {
                RemoveViewableState(stageData);
            });

            //Copy button
            buttons[2].onClick.AddListener(() =>
            {
                CopyViewableState(stageData);
            });

            //Load the state to edit.
            stateButton.onClick.AddListener(() =>
            {
                // Loads the clicked state and then rebuilds the option, interactable and state
                // lists around it.
                LoadViewableStateToEdit(stageData);
                Debug.Log($"EncounterManager: Interactable indexes - {stageData.interactableIndexes.Count}");

                PopulateViewableOptions(m_viewableStageScrollRect);
                PopulateInteractableList(m_interactableScrollRect);
                PopulateGivenStateContents(_scrollRect);
                UpdateModelViewState();
            });

            m_savedStageButtons.Add(stateButton);
        }

        // A new state can be made only when the asset has variants for this phase.
        if (returnedStateList.Count > 0)
        {
            Button btnSelect = Instantiate(m_createNewStateButton, _scrollRect.content).GetComponent<Button>();
            btnSelect.onClick.AddListener(() =>
            {
                // New states take the first available variant.
                m_currentStateType = returnedStateList[0];
                ChosenStageData newState = CreateNewViewableState();
                // Returns early when no state was made.
                if (newState == null)
                {
                    return;
                }
                PopulateViewableOptions(m_viewableStageScrollRect);
                PopulateInteractableList(m_interactableScrollRect);
                PopulateGivenStateContents(_scrollRect);
                LoadViewableStateToEdit(newState);
                encounterUnsaved = true;
            });
            m_savedStageButtons.Add(btnSelect);
        }
        else
        {
            // With no variants for this phase, a disabled button explains why.
            Button btnSelect = Instantiate(m_createNewStateButton, _scrollRect.content).GetComponent<Button>();
            btnSelect.GetComponentInChildren<Text>().text = "No Available Stages for this State";
            btnSelect.interactable = false;
            m_savedStageButtons.Add(btnSelect);
        }

        _scrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);

        // State buttons were added first in data order, so a state's index in selectedStageData is
        // also its button's index.
        int stateDataIndex = selectedStageData.IndexOf(m_currentEditedState);
        int stageDataCount = selectedStageData.Count;

        //If we're editing an existing viewable state.
        if (stageDataCount > 0 && stateDataIndex != -1)
        {
            //Select the current edited state
            m_creationKitController.SelectLastPressedStateButton(m_savedStageButtons[stateDataIndex]);
        }
    }

    //Loads the Selected Viewable State for Editing.
    public void LoadViewableStateToEdit(List<ChosenStageData> _state)
    {
        // Loads the first state of the given phase list, or clears the fields when the list is
        // empty.
        m_currentEditedState = null;

        if (_state.Count > 0)
        {
            m_currentEditedState = _state[0];
            ChosenStageData thisState = _state[0];

            if (thisState.stateInfo == null)
            {
                thisState.stateInfo = string.Empty;
            }

            thisState.stateInfo = thisState.stateInfo.Replace("\r", "");

            stateInfoField.text = thisState.stateInfo;

            stateNameField.SetValue(m_currentEditedState.stateName);
            stateRotationField.SetValue(thisState.stateRotation.ToString());

            SetButtonsActive(true);
        }
        else
        {
            // With an empty list, placeholder text is shown, the model's states are turned off and
            // the edit fields are disabled.
            stateInfoField.text = "No State Selected";

            stateNameField.SetValue("No State Selected");
            stateRotationField.SetValue("0");

            ToggleCurrentObjectOff();

            SetButtonsActive(false);
        }
    }

    public void LoadViewableStateToEdit(ChosenStageData _state)
    {
        // Shows the given state in the edit fields and updates the model to match it.
        if (_state == null)
        {
            Debug.LogError("Supplied ChosenStageData is null. Cannot load viewable state.");
            return;
        }

        m_currentEditedState = _state;

        if (_state.stateInfo == null)
        {
            _state.stateInfo = string.Empty;
        }

        //Removes the extra line break
        _state.stateInfo = _state.stateInfo.Replace("\r", "");

        stateInfoField.text = _state.stateInfo;

        stateNameField.SetValue(m_currentEditedState.stateName);
        stateRotationField.SetValue(_state.stateRotation.ToString());

        SetButtonsActive(true);
        // Redraws the model for the state just loaded.
        UpdateModelViewState();
    }

    //Saves the Selected Viewable State.
    public void SaveViewableState()
    {
        // Does nothing when no state is selected.
        if (m_currentEditedState == null)
        {
            return;
        }
        // Takes the name from the field and rebuilds the list so the button label updates.
        m_currentEditedState.stateName = stateNameField.text;
        PopulateGivenStateContents(m_viewableStateContents);
    }

    //Removes the Selected Viewable State. If no viewable states remain for that state (Approach, View, Report , Resolve) then the current editing state is cleared.
    public void RemoveViewableState()
    {
        // Removes whichever state is being edited.
        RemoveViewableState(m_currentEditedState);
    }

    public void RemoveViewableState(ChosenStageData _dataToRemove)
    {
        if (_dataToRemove == null)
        {
            return;
        }

        // The database delete is started before the local list changes.
        DatabaseDeleteState(_dataToRemove);

        // The state is removed from the list for its own phase, and the first state left in that
        // list is selected.
        switch (_dataToRemove.myState)
        {
            case VisState.e_Approach:
                currentEncounter.approachData.Remove(_dataToRemove);
                m_currentEditedState = (currentEncounter.approachData.Count > 0) ? (currentEncounter.approachData[0]) : (null);
                break;
            case VisState.e_View:
                currentEncounter.viewData.Remove(_dataToRemove);
                m_currentEditedState = (currentEncounter.viewData.Count > 0) ? (currentEncounter.viewData[0]) : (null);
                break;
            case VisState.e_Reveal:
                currentEncounter.revealData.Remove(_dataToRemove);
                m_currentEditedState = (currentEncounter.revealData.Count > 0) ? (currentEncounter.revealData[0]) : (null);
                break;
            case VisState.e_Resolve:
                currentEncounter.resolveData.Remove(_dataToRemove);
                m_currentEditedState = (currentEncounter.resolveData.Count > 0) ? (currentEncounter.resolveData[0]) : (null);
                break;
        }

        // If none are left, the fields go back to placeholders and the model's states are turned
        // off.
        if (m_currentEditedState == null)
        {
            stateInfoField.text = "No State Selected";
            stateNameField.SetValue("No State Selected");
            stateRotationField.SetValue("0");

            ToggleCurrentObjectOff();
            SetButtonsActive(false);
        }

        RefreshStateList();

        // Marked unsaved even though the database delete has already been sent.
        encounterUnsaved = true;
    }

    public void CopyViewableState(ChosenStageData _stateToCopy)
    {
        // Approach states are copied at once; the other phases use the copy-state popup.
        if (_stateToCopy.myState == VisState.e_Approach)
        {
            DuplicateApproachState(_stateToCopy);
            return;
        }

        // Instantiate the copy state popup.
        if (m_copyStatePopupWindowScheme == null)
        {
            Debug.LogError("EncounterManager: m_copyStatePopupWindowScheme has not been assigned in the inspector.");
            return;
        }

        // Set up the popup with the state to copy.
        InterfaceFactory.Instance.CreateNewInterface(m_copyStatePopupWindowScheme, InterfaceLayer.e_front, null).gameObject.GetComponentInChildren<CopyStatePopupVM>().Setup(this, _stateToCopy, currentEncounter, m_currentStateType.stateName);
    }

    private void DuplicateApproachState(ChosenStageData _stateToCopy)
    {
        // The copy gets a new ID and a new interactable list, so editing it leaves the source
        // unchanged.
        ChosenStageData newStateToCopy = new()
        {
            stateName = _stateToCopy.stateName.IncrementGivenString(),
            stateInfo = _stateToCopy.stateInfo,
            myState = VisState.e_Approach,
            interactableIndexes = new(_stateToCopy.interactableIndexes),
            chosenIndex = _stateToCopy.chosenIndex,
            stageTransformName = _stateToCopy.stageTransformName,
            variant = $"{m_currentStateType.stateName}[{currentEncounter.prefabUsed}]",
            stateID = AppManager.Instance.GenerateUniqueIDUsingUserID()
        };

        // The copy is added to the local list only; it is saved with the rest when the encounter
        // is saved.
        currentEncounter.approachData.Add(newStateToCopy);
        RefreshStateList();

        encounterUnsaved = true;
    }

    //Refreshes the lists associated with respective States.
    public void RefreshStateList()
    {
        // Order matters: the options pass may set m_currentStateType, which the interactable list
        // then reads.
        PopulateViewableOptions(m_viewableStageScrollRect);
        PopulateInteractableList(m_interactableScrollRect);
        PopulateGivenStateContents(m_viewableStateContents);
    }

    //Sets the State for Either Approach, View, Reveal or Resolve.
    public void SetCurrentEditState(int _givenState)
    {
        // The int from the UI is cast directly to the VisState enum.
        VisState givenState = (VisState)_givenState;
        m_currentSelectedVisState = givenState;

        switch (givenState)
        {
            case VisState.e_Approach:
                LoadViewableStateToEdit(currentEncounter.approachData);
                break;
            case VisState.e_View:
                LoadViewableStateToEdit(currentEncounter.viewData);
                break;
            case VisState.e_Reveal:
                LoadViewableStateToEdit(currentEncounter.revealData);
                break;
            case VisState.e_Resolve:
                LoadViewableStateToEdit(currentEncounter.resolveData);
                break;
            default:
            case VisState.e_NONE:
                break;
        }

        // Rebuilds the three lists for the newly chosen phase.
        RefreshStateList();
    }

    //Creates a new Viewable State and adds it to the given state.
    private ChosenStageData CreateNewViewableState()
    {
        // The new state that is added to the current visibility state.
        ChosenStageData newState = new()
        {
            stateName = "Unnamed State",
            stateInfo = string.Empty,
            myState = m_currentSelectedVisState,
            interactableIndexes = new(),
            chosenIndex = 0,
            stageTransformName = currentEncounter.name,
            variant = $"{m_currentStateType.stateName}[{currentEncounter.prefabUsed}]",
            stateID = AppManager.Instance.GenerateUniqueIDUsingUserID()
        };

        // The new state goes into the current phase's list; with e_NONE it is added to no list.
        switch (m_currentSelectedVisState)
        {
            case VisState.e_Approach:
                currentEncounter.approachData.Add(newState);
                break;
            case VisState.e_View:
                currentEncounter.viewData.Add(newState);
                break;
            case VisState.e_Reveal:
                currentEncounter.revealData.Add(newState);
                break;
            case VisState.e_Resolve:
                currentEncounter.resolveData.Add(newState);
                break;
            default:
            case VisState.e_NONE:
                break;
        }

        // Loading the new state makes it m_currentEditedState, which is what the save call below
        // posts.
        LoadViewableStateToEdit(newState);

        // Posted to the database right away.
        DatabaseSaveNewState(m_currentEditedState);

        return (newState);
    }

    //Checks the Name Field of the Current Viewable State for Validity and Refreshes the stored Viewable States.
    public void CheckNameFieldIsValid(string _value)
    {
        // Checks nothing; it saves the name and rebuilds the list.
        SaveViewableState();
    }

    //Sets the Current Selection of variants for the Current State.
    private void ToggleSelectedViewableState(int _childIndex, bool _isOn)
    {
        // Turning an option off leaves the chosen index as it was.
        if (_isOn)
        {
            m_currentEditedState.chosenIndex = _childIndex;
        }
    }

    private void ToggleSelectedViewableState(bool _isOn)
    {
        // Sets the chosen index to its own current value, so the selection stays as it is.
        ToggleSelectedViewableState(m_currentEditedState.chosenIndex, _isOn);
    }

    //Sets the Text for Both the Input Field and the VuMark Text.
    public void SetCurrentStageDataText(string _stateText)
    {
        if (m_currentEditedState == null)
        {
            return;
        }

        // Removes the line split.
        _stateText = _stateText.Replace("\r", "");

        // Stores the text with carriage returns removed.
        m_currentEditedState.stateInfo = _stateText;

        encounterUnsaved = true;
    }

    public void SetCurrentStageDataText(InputField _stageDescription)
    {
        if (m_currentEditedState == null)
        {
            return;
        }

        // The field is also cleaned so it shows the same text that is stored.
        _stageDescription.text = _stageDescription.text.Replace("\r", "");

        m_currentEditedState.stateInfo = _stageDescription.text;
        
        encounterUnsaved = true;
    }

    //Sets the GM Note for the current state.
    public void SetCurrentStageGMNote(string _val)
    {
        // A GM note needs a loaded encounter.
        if (currentEncounter == null)
        {
            return;
        }

        _val = _val.Replace("\r", "");

        currentEncounter.gmNote = _val;
        encounterUnsaved = true;
    }

    //Sets the Rotation of the current Model in the VuMark.
    public void SetCurrentStageDataRotationFromInputField()
    {
        if (m_currentEditedState == null)
        {
            return;
        }

        // An empty field is treated as 0.
        if (string.IsNullOrEmpty(stateRotationField.text))
        {
            stateRotationField.SetValue("0");
        }

        float targetRotation = 0f;

        try
        {
            targetRotation = float.Parse(stateRotationField.text);
        }
        catch
        {
            // Text that does not parse counts as 0.
            targetRotation = 0f;
        }

        if (targetRotation < 0)
        {
            // Negatives wrap into range, e.g. -90 gives 360 - 90 = 270, and -450 gives 360 - 90 =
            // 270.
            targetRotation = 360 - (targetRotation * -1) % 360;
        }

        if (targetRotation > 360)
        {
            // Values above 360 are brought down by 360 steps, e.g. 725 becomes 5.
            while (targetRotation > 360)
            {
                targetRotation -= 360;
            }
        }

        // 360 is stored as 0, so the range is 0 up to but not including 360.
        if (targetRotation == 360)
        {
            targetRotation = 0;
        }

        // The field is rewritten with the cleaned value.
        stateRotationField.SetValue(targetRotation.ToString());

        m_currentEditedState.stateRotation = targetRotation;

        encounterUnsaved = true;

        UpdateModelViewState();
    }

    public void SetCurrentStageDataRotation(float _value)
    {
        if (m_currentEditedState == null)
        {
            return;
        }

        if (_value < 0)
        {
            // Adds 360 to a negative value, e.g. -30 gives 330.
            _value = 360 - (_value * -1);
        }

        // Values above 360 are brought down by 360 steps, e.g. 370 becomes 10.
        if (_value > 360)
        {
            while (_value > 360)
            {
                _value -= 360;
            }
        }

        // 360 is turned into 0, as in the input-field version.
        if (_value == 360)
        {
            _value = 0;
        }

        stateRotationField.SetValue(_value.ToString());

        m_currentEditedState.stateRotation = _value;

        encounterUnsaved = true;

        UpdateModelViewState();
    }

    //Increments or decrements the current Viewbale State rotation by the Given Ammount.
    public void IncrementCurrentStageDataRotation(int _value)
    {
        if (m_currentEditedState == null)
        {
            return;
        }

        // Adds the step to the stored rotation and passes it through the same wrapping, e.g. 350
        // plus 20 gives 370, stored as 10.
        SetCurrentStageDataRotation(m_currentEditedState.stateRotation + _value);
    }

    //Gets the current Rotation of the Object in the VuMark.
    public float GetCurrentStageDataRotation()
    {
        // Returns 0 when no state is selected.
        return (m_currentEditedState != null) ? (m_currentEditedState.stateRotation) : (0f);
    }
    #endregion

    #region Asset Bundle Data Loading

    //Loads the GameObject from the Asset Bundle. 
    private async Task InstantiatePrefabFromAssetBundle(string _prefabName, string _assetBundle, Action _callback)
    {
        //Destroy our object if it exists.
        if (stageInstance != null)
        {
            // The old model is destroyed before the new one is loaded.
            Destroy(stageInstance);
        }

        m_stagePrefabToLoad = null;

        Debug.LogFormat("Current Gameobject Attempting to load: {0}.", _prefabName);

        // The prefab is looked up by its lower-cased name in the given bundle.
        m_stagePrefabToLoad = AssetBundleHandler.Instance.LoadObjectFromBundle(_prefabName.ToLower(), _assetBundle) as GameObject;

        // On failure the method returns without running the callback.
        if (m_stagePrefabToLoad == null)
        {
            Debug.LogErrorFormat("Unable to get prefab for gameobject: {0}", _prefabName);
            return;
        }

        //Creates the current instance using the appropriate prefab.
        stageInstance = Instantiate(
            m_stagePrefabToLoad,
            encounterHolder);

        // The model is placed at the holder's origin with no rotation.
        stageInstance.transform.localPosition = Vector3.zero;
        stageInstance.transform.localRotation = Quaternion.identity;

        // The "(Clone)" suffix is removed so the instance carries the prefab's name.
        stageInstance.name = stageInstance.name.Replace("(Clone)", string.Empty);

        //Gets the ViewableStateSelector from the Current Instance
        if (!stageInstance.TryGetComponent<ViewStateSelector>(out m_viewSelect))
        {
            // A prefab without a ViewStateSelector stops here, and the callback does not run.
            Debug.LogError($"Could not get View State Component from instantiated stage. Stage Name: {_prefabName}");
            return;
        }

        // The selector's variant data must be set up before the database variants are matched to
        // it.
        m_viewSelect.InitViewStateData();

        //Gets the available states from the lists
        await DatabaseLoadSetsAndInteractables(_prefabName, _callback);

        if (m_tempStageGameObjects == null)
        {
            Debug.LogErrorFormat("Unable to get Viewable States Component on gameobject: {0}.", _prefabName);
        }

        // The ambience list is read from the selector's scriptable and is null when there is no
        // scriptable.
        m_encounterAmbiences = m_viewSelect.viewstateScriptable?.Ambiences;

        if (m_ambiencePreviewButton != null)
        {
            // The ambience button is shown only when there is at least one ambience.
            m_ambiencePreviewButton.SetActive(m_encounterAmbiences != null && m_encounterAmbiences.Count > 0);
        }

        //Position camera towards the new prefab.
        m_creationKitController.CentreCameraOnObject();
    }

    //Creates the Encounter as a new entry in the Database.
    public async void DatabaseSaveNewEncounter(Encounter _encounterToSave)
    {
        LoadingVM loadingScreen = CreationKitUIHandler.Instance.CreateLoadingScreen(InterfaceLayer.e_front);
        loadingScreen.Setup($"Saving encounter...", true, false);

        // Splits the bundle code at the last underscore before the trailing digits, e.g.
        // "crypt_03" into "crypt" and "03", which int.Parse turns into version 3.
        string[] splitAssetbundleUsed = Regex.Split(_encounterToSave.assetBundleUsed, @"_(?=\d+$)");

        DBCampaignEncounters encounter = new()
        {
            encounter = _encounterToSave.encounterID,
            encountername = _encounterToSave.name,
            campaign = m_creationKitController.campaignManager.currentCampaign.CampaignID,
            product = splitAssetbundleUsed[0],
            usedproductversion = int.Parse(splitAssetbundleUsed[1]),
            asset = _encounterToSave.prefabUsed,
            gmnote = _encounterToSave.gmNote
        };

        string url = PostgreSQLAccessor.Instance.GetBaseURI(encounter);

        await PostgreSQLAccessor.Instance.PostRequestData
            (url, () =>
            {
                // The loading screen closes in the request callback.
                loadingScreen.CloseVM(false);
            }, encounter);
    }

    //Saves the Encounter To the Database
    public async Task DatabaseSaveExistingEncounter(Encounter _encounterToSave)
    {
        LoadingVM loadingScreen = CreationKitUIHandler.Instance.CreateLoadingScreen(InterfaceLayer.e_front);
        loadingScreen.Setup($"Saving encounter...", true, false);

        // The flag is cleared before the requests are sent.
        encounterUnsaved = false;

        string[] splitAssetbundleUsed = Regex.Split(_encounterToSave.assetBundleUsed, @"_(?=\d+$)");

        DBCampaignEncounters encounter = new()
        {
            encounter = _encounterToSave.encounterID,
            encountername = _encounterToSave.name,
            campaign = m_creationKitController.campaignManager.currentCampaign.CampaignID,
            product = splitAssetbundleUsed[0],
            usedproductversion = int.Parse(splitAssetbundleUsed[1]),
            asset = _encounterToSave.prefabUsed,
            gmnote = _encounterToSave.gmNote
        };

        // Patches only the row whose encounter and campaign both match.
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBCampaignEncounters>()}?and=(encounter.eq.{encounter.encounter}, campaign.eq.{encounter.campaign})";

        // The encounter row is patched first, then every state is saved.
        await PostgreSQLAccessor.Instance.PatchRequestData
            (url, () =>
                {
                    loadingScreen.CloseVM(false);
                }, encounter);

        //On Database Save, also Save All States
        await DatabaseSaveAllExistingStates(_encounterToSave);
    }

    //Deletes the Encounter From the Database.
    public async void DatabaseDeleteEncounter(Encounter _encounterToDelete)
    {
        LoadingVM loadingScreen = CreationKitUIHandler.Instance.CreateLoadingScreen(InterfaceLayer.e_front);
        loadingScreen.Setup($"Deleting encounter...", true, false);

        // The unsaved flag is cleared because the encounter is being deleted.
        encounterUnsaved = false;

        string[] splitAssetbundleUsed = Regex.Split(_encounterToDelete.assetBundleUsed, @"_(?=\d+$)");

        DBCampaignEncounters deleteEncounter = new()
        {
            encounter = _encounterToDelete.encounterID,
            encountername = _encounterToDelete.name,
            campaign = m_creationKitController.campaignManager.currentCampaign.CampaignID,
            product = splitAssetbundleUsed[0],
            usedproductversion = int.Parse(splitAssetbundleUsed[1]),
            asset = _encounterToDelete.prefabUsed,
            gmnote = _encounterToDelete.gmNote
        };

        //Delete all states for Encounter too
        await DatabaseDeleteAllStates(_encounterToDelete);

        //Remove Encounter From Any Associated Sessions (As Encounter has been deleted).
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterInSession>()}?and=(encounter.eq.{_encounterToDelete.encounterID}, campaign1.eq.{_encounterToDelete.campaignID})";

        await PostgreSQLAccessor.Instance.DeleteRequestData<DBEncounterInSession>
            (url, () =>
                {
                    print("Encounter Deleted From Session On Database");
                }, new DBEncounterInSession());

        //Delete Encounter in Database.
        url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBCampaignEncounters>()}?and=(encounter.eq.{deleteEncounter.encounter}, campaign.eq.{deleteEncounter.campaign})";

        // The encounter row is deleted last, and the loading screen closes in its callback.
        await PostgreSQLAccessor.Instance.DeleteRequestData
            (url, () =>
                {
                    loadingScreen.CloseVM(false);
                }, deleteEncounter);
    }

    //Loads the Encounters a campaign From the Database.
    public async Task DatabaseLoadEncounters(Action _callback)
    {
        LoadingVM loadingScreen = CreationKitUIHandler.Instance.CreateLoadingScreen(InterfaceLayer.e_front);
        loadingScreen.Setup($"Working...", true, false);

        // Empties the campaign's encounter list before the fetch, so the list is empty until the
        // rows arrive.
        encounters.Clear();

        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBCampaignEncounters>()}?campaign=eq.{m_creationKitController.campaignManager.currentCampaign.CampaignID}";

        List<DBCampaignEncounters> encounterData = await PostgreSQLAccessor.Instance.GetRequestData<List<DBCampaignEncounters>>(url);
        // Each returned row is turned into an Encounter and added to the campaign's list.
        encounterData.ForEach(encounter =>
        {
            encounters.Add(encounter.ToEncounter());
        });

        loadingScreen.CloseVM(false);

        // The callback is handed to the main thread because it touches UI objects.
        Dispatcher.RunOnMainThread(_callback);
    }

    //Saves a New Viewable State to the Database
    public async void DatabaseSaveNewState(ChosenStageData _stateToSave)
    {
        // The save blocker stays up until the post's callback hides it.
        m_creationKitController.saveBlockerObject.SetActive(true);

        // The state row is built from the current encounter and the given state.
        DBEncounterState saveState = new(currentEncounter, _stateToSave);

        string url = PostgreSQLAccessor.Instance.GetBaseURI(saveState);
        await PostgreSQLAccessor.Instance.PostRequestData<DBEncounterState>
            (url, () =>
                {
                    m_creationKitController.saveBlockerObject.SetActive(false);
                }, saveState);
    }

    //Updates the Viewable State in the Database With Edits
    public async void DatabaseSaveExistingState(ChosenStageData _stateToSave)
    {
        // Patches the state row and then posts one row per selected interactable.
        m_creationKitController.saveBlockerObject.SetActive(true);

        DBEncounterState saveState = new(currentEncounter, _stateToSave);

        string url = PostgreSQLAccessor.Instance.GetBaseURI(saveState);
        await PostgreSQLAccessor.Instance.PatchRequestData
            (url, () =>
                {
                    print("State Saved On Database");
                }, saveState);


        List<DBEncounterStateActiveInteractable> activeStateInteractables = new();

        //Get all the currently selected interactables for the given state.
        for (int i = 0; i < _stateToSave.interactableIndexes.Count; i++)
        {
            DBEncounterStateActiveInteractable activeInteractable = new()
            {
                encounter = currentEncounter.encounterID,
                stateid = _stateToSave.stateID,
                interactable = _stateToSave.interactableIndexes[i],
                campaign = saveState.campaign
            };

            activeStateInteractables.Add(activeInteractable);
        }


        // With no interactables selected, only the blocker is hidden.
        if (activeStateInteractables.Count > 0)
        {
            url = PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateActiveInteractable>();
            await PostgreSQLAccessor.Instance.PostRequestData<DBEncounterStateActiveInteractable>
            (url, () =>
                    {
                        m_creationKitController.saveBlockerObject.SetActive(false);
                    }, activeStateInteractables);
        }
        else
        {
            m_creationKitController.saveBlockerObject.SetActive(false);
        }
    }

    //Saves All States of The Current Selected Encounter
    public async Task DatabaseSaveAllExistingStates(Encounter _encounterToSave)
    {
        m_creationKitController.saveBlockerObject.SetActive(true);

        // Builds the state rows and the interactable rows before any request is sent.
        List<DBEncounterState> statesToSave = _encounterToSave.ConvertStatesToDBStates();

        List<DBEncounterStateActiveInteractable> activeStateInteractables = new();

        foreach (ChosenStageData state in _encounterToSave.GetAllStates())
        {
            for (int i = 0; i < state.interactableIndexes.Count; i++)
            {
                DBEncounterStateActiveInteractable activeInteractable = new()
                {
                    encounter = _encounterToSave.encounterID,
                    stateid = state.stateID,
                    interactable = state.interactableIndexes[i],
                    campaign = _encounterToSave.campaignID
                };

                activeStateInteractables.Add(activeInteractable);
            }
        }

        //Delete Active Interactables For Encounter
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateActiveInteractable>()}?and=(encounter.eq.{_encounterToSave.encounterID}, campaign.eq.{_encounterToSave.campaignID})";

        await PostgreSQLAccessor.Instance.DeleteRequestData<DBEncounterStateActiveInteractable>
            (url, () =>
                {
                    print("Encounter States Interactables Deleted From Database");
                }, activeStateInteractables);

        //Repost updated states
        url = PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateView>();
        // States are posted only when there is at least one.
        if (statesToSave.Count > 0)
        {
            await PostgreSQLAccessor.Instance.PostRequestData<DBEncounterState>
                (url, () =>
                    {
                        print("State Saved On Database");
                    }, statesToSave);
        }


        //Repost all active interactables for the given states.
        if (activeStateInteractables.Count > 0)
        {
            url = PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateActiveInteractable>();
            await PostgreSQLAccessor.Instance.PostRequestData<DBEncounterStateActiveInteractable>
                (url, () =>
                    {
                        m_creationKitController.saveBlockerObject.SetActive(false);
                    }, activeStateInteractables);
        }
        else
        {
            // With no interactables, the blocker is hidden here; otherwise it is hidden in the
            // post callback.
            m_creationKitController.saveBlockerObject.SetActive(false);
        }
    }

    //Loads the Sets (Approach, View, Reveal, Resolve) and Interactables For a Given Asset.
    public async Task DatabaseLoadSetsAndInteractables(string _asset, Action _callback)
    {
        // Starts with empty variant lists and the selector's interactables; only variants found in
        // the database are added.
        m_tempStageGameObjects = new ReturnableViewStates()
        {
            stageName = _asset,
            viewableApproach = new List<StateType>(),
            viewableView = new List<StateType>(),
            viewableInteractables = m_viewSelect.interactables
        };

        // Fetches this asset's variants and then its variant-interactable rows.
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBVariant>()}?asset=eq.{_asset}";
        List<DBVariant> returnedVariants = await PostgreSQLAccessor.Instance.GetRequestData<List<DBVariant>>(url);

        List<DBVariantInteractable> returnedInteractables;

        url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBVariantInteractable>()}?asset=eq.{_asset}";
        returnedInteractables = await PostgreSQLAccessor.Instance.GetRequestData<List<DBVariantInteractable>>(url);

        foreach (DBVariant variant in returnedVariants)
        {
            StateType foundVariant;

            // Each approach or view variant from the database is matched by name to the selector's
            // own list; names with no match are skipped.
            if (variant.isapproach)
            {
                foundVariant = m_viewSelect.Approach.Find(approachVariant => approachVariant.stateName == variant.variant);

                if (foundVariant != null)
                {
                    m_tempStageGameObjects.viewableApproach.Add(foundVariant);
                }
            }
            else
            {
                foundVariant = m_viewSelect.View.Find(viewVariant => viewVariant.stateName == variant.variant);

                if (foundVariant != null)
                {
                    m_tempStageGameObjects.viewableView.Add(foundVariant);
                }
            }

            if (foundVariant != null)
            {
                //Add the state specific interactables to the appropriate state.
                foreach (DBVariantInteractable interactable in returnedInteractables)
                {
                    // Only interactable rows for this variant are used.
                    if (interactable.variant != variant.variant)
                    {
                        continue;
                    }

                    // Interactables are matched by name with whitespace trimmed on both sides.
                    Interactable foundInteractable = m_viewSelect.interactables.Find(foundInteractable => foundInteractable.interactableName.Trim() == interactable.interactable.Trim());

                    if (foundInteractable != null)
                    {
                        // The variant stores the interactable's index in the selector's list,
                        // which PopulateInteractableList later checks.
                        foundVariant.viewableInteractables.Add(m_viewSelect.interactables.IndexOf(foundInteractable));
                    }
                }
            }
        }

        m_creationKitController.saveBlockerObject.SetActive(false);

        // Runs the caller's next step on the main thread once the variants are in place.
        Dispatcher.RunOnMainThread(_callback);
    }

    //Loads the Saved states for the current Encounter
    public async void DatabaseLoadStates(string _encounter, string _campaign, Action _callback)
    {
        m_creationKitController.saveBlockerObject.SetActive(true);

        //Clear all saved states for the current encounter.
        currentEncounter.approachData.Clear();
        // All four phase lists are cleared before loading, so the states are replaced, not merged.
        currentEncounter.viewData.Clear();
        currentEncounter.revealData.Clear();
        currentEncounter.resolveData.Clear();

        List<DBEncounterStateActiveInteractable> returnedInteractables = new();

        //Get the Interactables
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateActiveInteractable>()}?and=(encounter.eq.{_encounter}, campaign.eq.{_campaign})";
        // Fetches every selected-interactable row for the encounter and campaign.
        returnedInteractables = await PostgreSQLAccessor.Instance.GetRequestData<List<DBEncounterStateActiveInteractable>>(url);

        //Get the States
        url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterState>()}?and=(encounter.eq.{_encounter}, campaign.eq.{_campaign})";
        List<DBEncounterState> encounterDataReturned = await PostgreSQLAccessor.Instance.GetRequestData<List<DBEncounterState>>(url);
        encounterDataReturned.ForEach((state) =>
        {
            ChosenStageData convertedState = state.ToChosenStageData();

            // The ID is copied from the row so the interactable rows can be matched to it.
            convertedState.stateID = state.stateid;

            // Each interactable row with this state's ID is added to the state.
            returnedInteractables.FindAll(interactable => interactable.stateid == convertedState.stateID).ForEach(interactable =>
            {
                convertedState.interactableIndexes.Add(interactable.interactable);

            });

            Debug.Log($"Converted States interactable count = {convertedState.interactableIndexes.Count}");

            // Each state goes into the list for its phase; other values are dropped.
            switch (convertedState.myState)
            {
                case VisState.e_Approach:
                    currentEncounter.approachData.Add(convertedState);
                    break;
                case VisState.e_View:
                    currentEncounter.viewData.Add(convertedState);
                    break;
                case VisState.e_Reveal:
                    currentEncounter.revealData.Add(convertedState);
                    break;
                case VisState.e_Resolve:
                    currentEncounter.resolveData.Add(convertedState);
                    break;
                default:
                    break;
            }
        });

        // The blocker is hidden before the callback is sent to the main thread.
        m_creationKitController.saveBlockerObject.SetActive(false);

        Dispatcher.RunOnMainThread(_callback);
    }

    //Deletes a Viewable State from the Given Stage.
    public async void DatabaseDeleteState(ChosenStageData _encounterStateToDelete)
    {
        m_creationKitController.saveBlockerObject.SetActive(true);

        // The filters use the encounter, state ID and campaign from this row.
        DBEncounterState stateToDelete = new(currentEncounter, _encounterStateToDelete);

        //Delete Active Interactables For Encounter State
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateActiveInteractable>()}?and=(encounter.eq.{stateToDelete.encounter}, stateid.eq.{stateToDelete.stateid}, campaign.eq.{stateToDelete.campaign})";

        // The state's interactable rows are deleted before the state row itself.
        await PostgreSQLAccessor.Instance.DeleteRequestData<DBEncounterStateActiveInteractable>
            (url, () =>
                {
                    print("Encounter Deleted From Database");
                });

        //Delete State in Database.
        url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterState>()}?and=(encounter.eq.{stateToDelete.encounter}, stateid.eq.{stateToDelete.stateid}, campaign.eq.{stateToDelete.campaign})";

        // The blocker is hidden in the state delete's callback.
        await PostgreSQLAccessor.Instance.DeleteRequestData
            (url, () =>
                {
                    m_creationKitController.saveBlockerObject.SetActive(false);
                }, stateToDelete);
    }

    //Deletes All Viewable States From the Database For a Selected Encounter.
    public async Task DatabaseDeleteAllStates(Encounter _encounterToDeleteAllStatesFor)
    {
        // Deletes every interactable row and then every state row for the encounter and campaign.
        m_creationKitController.saveBlockerObject.SetActive(true);

        //Delete Active Interactables For Encounter State
        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterStateActiveInteractable>()}?and=(encounter.eq.{_encounterToDeleteAllStatesFor.encounterID}, campaign.eq.{_encounterToDeleteAllStatesFor.campaignID})";

        await PostgreSQLAccessor.Instance.DeleteRequestData<DBEncounterStateActiveInteractable>
            (url, () =>
                {
                    print("Encounter States Interactables Deleted From Database");
                });

        //Delete States in Database.
        url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterState>()}?and=(encounter.eq.{_encounterToDeleteAllStatesFor.encounterID}, campaign.eq.{_encounterToDeleteAllStatesFor.campaignID})";
        await PostgreSQLAccessor.Instance.DeleteRequestData<DBEncounterState>
            (url, () =>
                {
                    m_creationKitController.saveBlockerObject.SetActive(false);
                });
    }

    //Queries the product for all the used assets.
    public async Task<List<DBProduct>> DatabaseGetProductsFromEncounters(List<Encounter> _encounters)
    {
        // Returns an empty list when there are no encounters, without a request.
        List<DBProduct> returnVal = new();

        //Return an empty list if we don't have any encounters.
        if (_encounters.Count <= 0)
        {
            return returnVal;
        }

        string encounterOrCommand = string.Empty;
        _encounters.ForEach((encounter) =>
        {
            // Builds one product filter per encounter, e.g. "crypt_03" and "forest_01" give
            // "product.eq.crypt,product.eq.forest"; repeated products are listed again.
            encounterOrCommand += $"product.eq.{Regex.Split(encounter.assetBundleUsed, @"_(?=\d+$)")[0]},";
        });
        // The trailing comma is removed before the filter goes into the "or" query.
        encounterOrCommand = encounterOrCommand.TrimEnd(',');

        string url = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBProduct>()}?or=({encounterOrCommand})";

        returnVal = await PostgreSQLAccessor.Instance.GetRequestData<List<DBProduct>>(url);

        return returnVal;
    }

    //Exits the Editing of an Encounter
    public void GoBackToEncounters()
    {
        // Leaving is handled by the controller's check.
        m_creationKitController.CheckBeforeManageEncounters();
    }

    #endregion

    #region Encounter Parsing

    //Updates the interactables, rotation and selected actions for the Objecgt.
    public void UpdateModelViewState()
    {
        // Gets the selector from the stage model when it is not set yet.
        if (m_viewSelect == null)
        {
            m_viewSelect = stageInstance.GetComponent<ViewStateSelector>();
        }

        if (m_viewSelect != null)
        {
            // Shows the edited state's phase, variant index, interactables and rotation on the
            // model.
            m_viewSelect.ToggleVisData(m_currentEditedState.myState, m_currentEditedState.chosenIndex, m_currentEditedState.interactableIndexes, m_currentEditedState.stateRotation);
        }

        // Make sure that the position of the preview is always centered on the product.
        AssetVisualisationTools.PositionCardPreviewBelowModel(stageInstance.transform, m_creationKitController.imageTargetPreview.transform);
    }

    //Disables the Current Model.
    public void ToggleCurrentObjectOff()
    {
        // Turns every variant off on the model, e.g. when no state is selected.
        if (m_viewSelect == null)
        {
            m_viewSelect = stageInstance.GetComponent<ViewStateSelector>();
        }

        m_viewSelect.DisableAllGameObjectStates();

        // Make sure that the position of the preview is always centered on the product.
        AssetVisualisationTools.PositionCardPreviewBelowModel(stageInstance.transform, m_creationKitController.imageTargetPreview.transform);
    }
#endregion

    public void OpenAmbiencePreviewPopup()
    {
        // Does nothing but log when no popup scheme is assigned.
        if (m_ambiencePreviewWindowScheme == null)
        {
            Debug.LogError("EncounterManager: m_ambiencePreviewWindowScheme has not been assigned in the inspector.");
            return;
        }

        // Opens the ambience preview with the loaded selector's ambiences.
        InterfaceFactory.Instance.CreateNewInterface(m_ambiencePreviewWindowScheme, InterfaceLayer.e_front, null).gameObject.GetComponentInChildren<AmbiencePreviewPopupVM>().Setup(m_viewSelect.viewstateScriptable.Ambiences);
    }

    #region Creating Default States

    /// <summary>
    /// Asks for confirmation first; the dialogue's Save Default State action runs
    /// SaveNewDefaultEncounterState.
    /// </summary>
    public void OnSaveNewDefaultStatePressed()
    {
        //Open the are you sure popup.
        InterfaceFactory.Instance.CreateDialogueBox()
            .Setup("Create New Default State?",
                "Please confirm whether you want to submit the current encounter as the default state for the Asset used. If another default state exists, this will override that. Also be aware that any saved changes to this encounter will update the default state.",
                SaveNewDefaultEncounterState,
                "Save Default State");
    }

    private async void SaveNewDefaultEncounterState()
    {
        // Reverify the current user is a content uploader before uploading.
        DBUser user = await UserDataAccessor.PullUserData(AppManager.Instance.currentUserId);

        if (user.accounttype == "ContentUploader")
        {
            // Points the asset's default state at this encounter and campaign.
            DefaultStateAccessor.PostDefaultState(new DBDefaultState { asset = currentEncounter.prefabUsed, defaultencounter = currentEncounter.encounterID, campaign = currentEncounter.campaignID });
            return;
        }

        // Any other account type is reported to Bugsnag and the button is hidden.
        Bugsnag.Notify(new Exception($"EncounterManager: SaveNewDefaultEncounterState was somehow called by {user.user} but they have the {user.accounttype} account type."));
        m_saveDefaultStateButton.SetActive(false);
    }

    #endregion
}
