/*
 * Lets a user attach a card (an image target from a downloaded dataset bundle) to an encounter and
 * shows the cards already assigned in the current session. AssignMarkerStart stores the encounter
 * and fills the dataset list. A dataset button downloads its bundle and fills the card list, and
 * picking a card calls AssignMarkerFinish. That method stores the encounter in the session under
 * the card's name, saves it and redraws through PopulateMarkerList. Each of the three button lists
 * holds instantiated UI, so every repopulation destroys the old buttons first. AssignMarkerStart
 * must run before AssignMarkerFinish, because the encounter being changed is held between the two
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Wellatec.Ardent.Networking;
using Wellatec.Core;
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;
using BugsnagUnity;
using Evleren.Core;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class EncounterDragDrop : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to reach Start. Any later instance destroys itself, so this keeps
    /// pointing at the first one.
    /// </summary>
    [HideInInspector] public static EncounterDragDrop Instance;

    [SerializeField] public ScrollRect gridList;
    [SerializeField] public GameObject markerScanner;
    [SerializeField] public GameObject buttonPrefab;
    [SerializeField] public GameObject imageTargetPrefab;
    [SerializeField] public GameObject imageTargetDisplay;

    public ScrollRect dataSetList;
    public ScrollRect imageTargetList;

    /// <summary>
    /// The lists own the buttons they hold, and each is destroyed and cleared before its list is
    /// rebuilt, so buttons never pile up across redraws.
    /// </summary>
    private List<GameObject> m_assignedMarkerButtons = new List<GameObject>();
    private List<Button> m_dataSetButtons = new List<Button>();
    private List<GameObject> m_imageTargetButtons = new List<GameObject>();

    // Data
    private string m_selectedDataSetName;
    /// <summary>
    /// Encounter waiting for a card. AssignMarkerStart sets it, and a successful AssignMarkerFinish
    /// clears it to null.
    /// </summary>
    private Encounter m_stageTransToChange;

    /// <summary>
    /// Swapped onto dataset buttons so that the clicked one looks selected and the others look
    /// unselected.
    /// </summary>
    [Header("Temp Sprite Switching")]  [SerializeField] private Sprite m_cardButtonSelectedSprite;
    [SerializeField] private Sprite m_cardButtonUnselectedSprite;

    private void Start ()
    {
        // This check runs in Start, so Instance stays null until this object's first frame.
        if(Instance != null)
        {
            DestroyImmediate(gameObject);

            return;
        }

        Instance = this;
    }

    public void AssignMarkerStart(Encounter _stageTransform)
    {
        m_stageTransToChange = _stageTransform;

        // The menu switch comes before the list is filled. PopulateDataSetList is async void, so
        // it runs on after this method has returned.
        CreationKitUIController.Instance.ChangeMenu("Available Cards");

        PopulateDataSetList(dataSetList);
    }

    public void AssignMarkerFinish(string _imageTarget)
    {
        // A null or empty card name is ignored and nothing changes.
        if (string.IsNullOrEmpty(_imageTarget))
            return;

        Debug.LogFormat("Attempting to Add image target: {0}", _imageTarget);

        // Session encounters are keyed by image target name, so a card can back at most one
        // encounter in a session.
        if(!CreationKitUIController.Instance.sessionManager.currentSession.GetEncounters().ContainsKey(_imageTarget))
        {
            m_stageTransToChange.imageTargetName = _imageTarget;
            m_stageTransToChange.datasetName = m_selectedDataSetName;

            Debug.Log(m_stageTransToChange.imageTargetName);


            // Path.GetFileNameWithoutExtension strips any folder and the last extension, e.g.
            // "bundles/HF_Core_03.ext" becomes "HF_Core_03".
            var prefabWithoutProduct = Path.GetFileNameWithoutExtension(m_stageTransToChange.prefabUsed);
            var datasetWithoutProduct = Path.GetFileNameWithoutExtension(m_stageTransToChange.datasetName);

            m_stageTransToChange.prefabUsed = prefabWithoutProduct;
            m_stageTransToChange.datasetName = datasetWithoutProduct;
            // The names are set before the entry is created, so the stored encounter already
            // carries its card and dataset.
            CreationKitUIController.Instance.sessionManager.currentSession.CreateEncounter(_imageTarget, m_stageTransToChange);

            CreationKitUIController.Instance.ChangeMenu("Edit Session");
            PopulateMarkerList();

            CreationKitUIController.Instance.sessionManager.sessionUnsaved = true;

            // The encounter is saved to the database after the in-memory entry exists. Clearing
            // the field afterwards means the next assignment needs a new AssignMarkerStart.
            CreationKitUIController.Instance.sessionManager.DatabaseSaveEncounterToSession(m_stageTransToChange);
            m_stageTransToChange = null;
        }
        else
        {
            // On a duplicate card the encounter is left unchanged. The user sees a dialog and an
            // exception is reported without being thrown.
            InterfaceFactory.Instance.CreateDialogueBox().Setup("Card Already Used", "This card has already been used in this session.");

            Bugsnag.Notify(new Exception("Session Card Double Up. Image Target: " + _imageTarget));
        }
    }

    public void CancelMarkerAssign()
    {
        // Only redraws the list. The pending encounter field is left as it is.
        PopulateMarkerList();
    }

    public async Task PopulateMarkerList()
    {
        m_assignedMarkerButtons.ForEach(button => Destroy(button.gameObject));
        m_assignedMarkerButtons.Clear();

        // The old buttons are already gone when this returns, so a missing grid leaves nothing on
        // screen.
        if (gridList == null)
            return;

        Dictionary<string, Encounter> stageTransforms = CreationKitUIController.Instance.sessionManager.currentSession.GetEncounters();

        List<string> toRemove = new List<string>();

        // Collects distinct dataset names so each bundle is requested once. If the download
        // reports failure, the method returns with the grid empty.
        List<string> datasetNames = new List<string>();
        foreach (Encounter stageTrans in stageTransforms.Values)
        {
            if (!datasetNames.Contains(stageTrans.datasetName))
                datasetNames.Add(stageTrans.datasetName);
        }

        if (!await AssetBundleHandler.Instance.DownloadMultipleAssetBundlesFromFirebase(datasetNames))
            return;

        foreach (Encounter stageTrans in stageTransforms.Values)
        {
            Debug.LogFormat("Image target name is: {0}", stageTrans.imageTargetName);

            // Looks up the card by its image target name, with an empty second argument.
            GameObject imageTarget = AssetBundleHandler.Instance.LoadObjectFromBundle(stageTrans.imageTargetName, "") as GameObject;

            if (imageTarget == null)
            {
                Debug.LogWarning($"Could not load card from asset bundle: {stageTrans.imageTargetName}");
                InterfaceFactory.Instance
                    .CreateDialogueBox()
                    .Setup("Encounter",
                        $"An encounter in your session had invalid card information, and has to be re-assigned. You can re-add the encounter in your session."
                        + $"\nAffected Encounter: {stageTrans.name}");

                // The key is only collected here. Removing it from the dictionary while its Values
                // are being enumerated would throw InvalidOperationException.
                toRemove.Add(stageTrans.imageTargetName);
                continue;
            }

            Sprite imageTargetSprite = imageTarget.GetComponent<SpriteRenderer>().sprite;

            GameObject button = Instantiate(imageTargetPrefab, gridList.content);
            // The sprite goes on the first Image found among the children, inactive ones included.
            button.GetComponentsInChildren<Image>(true)[0].sprite = imageTargetSprite;
            button.name = imageTargetSprite.name;
            button.GetComponentInChildren<Text>().text = stageTrans.name;
            // Deleting an assignment removes the encounter from the database and from the session
            // dictionary. It then blanks the card and dataset names on the object and redraws the
            // list.
            button.GetComponentInChildren<Button>(true).onClick.AddListener(() =>
            {
                CreationKitUIController.Instance.sessionManager.DatabaseDeleteEncounterFromSession(stageTrans);

                CreationKitUIController.Instance.sessionManager.currentSession.GetEncounters().Remove(stageTrans.imageTargetName);

                stageTrans.imageTargetName = string.Empty;
                stageTrans.datasetName = string.Empty;

                PopulateMarkerList();

                CreationKitUIController.Instance.sessionManager.sessionUnsaved = true;

            });
            m_assignedMarkerButtons.Add(button);
        }

        // Invalid encounters are dropped only from the in-memory session, before the encounter
        // list is redrawn. No database delete is made for them here.
        toRemove.ForEach(image =>
        {
            stageTransforms.Remove(image);
        });

        // After the grid is rebuilt, the session's encounter list is also refreshed, so it drops
        // any entries removed above.
        CreationKitUIController.Instance.encounterManager.PopulateSessionEncounterList(CreationKitUIController.Instance.sessionManager.editSessionScrollRect);
        gridList.ScrollToTop();
        gridList.content.GetComponent<SetContentSize>().ResizeDelay(0.2f);
    }

    /// <summary>
    /// async void, so callers cannot await it. Buttons are wired inside, and work after the first
    /// await continues on later frames.
    /// </summary>
    public async void PopulateDataSetList(ScrollRect _list)
    {
        if (_list == null)
            throw new ArgumentNullException(nameof(_list));

        m_dataSetButtons.ForEach(button => Destroy(button.gameObject));
        m_dataSetButtons.Clear();

        // A loading screen covers the product fetch and closes once all buttons are built.
        LoadingVM loadingScreen =
            CreationKitUIHandler.Instance.CreateLoadingScreen();
        loadingScreen.Setup("Working...");

        List<DBProduct> dbImageTargets = new List<DBProduct>();
        // The request body is a JSON object carrying the current user id. The callback replaces
        // the list, so if no data comes back the list stays empty and only the Print and Play
        // button appears.
        await PostgreSQLAccessor.Instance.CallDatabaseFunction<DBProduct>(PostgreSQLAccessor.Instance.GetBaseURI() + "rpc/return_products", $"{{ \"userid\" : \"{AppManager.Instance.currentUserId}\"}}", returnedValue => dbImageTargets = returnedValue);

        // Loops over a copy so items can be removed from the original. Only products in the
        // "Cards" category remain.
        foreach (var imageTarget in dbImageTargets.ToList())
        {
            if (imageTarget.productcategory != "Cards")
            {
                dbImageTargets.Remove(imageTarget);
            }
        }

        foreach (var imageTarget in dbImageTargets)
        {
            // D2 pads the version to two digits, e.g. product "HF_Core" with version 3 gives
            // "HF_Core_03".
            string bundleName = $"{imageTarget.product}_{imageTarget.productversion:D2}";
        
            var dataSetButton = Instantiate(buttonPrefab, _list.content).GetComponent<Button>();
            dataSetButton.GetComponentInChildren<Text>().text = imageTarget.name;
            m_dataSetButtons.Add(dataSetButton);
            // Each click highlights this button and locks every dataset button while its download
            // runs, which blocks overlapping downloads. It also clears the current card list.
            dataSetButton.onClick.AddListener(async () =>
            {
                dataSetButton.image.sprite = m_cardButtonSelectedSprite;
                m_dataSetButtons.ForEach(button =>
                {
                    button.interactable = false;

                    if (button != dataSetButton)
                    {
                        button.image.sprite = m_cardButtonUnselectedSprite;
                    }

                });

                m_imageTargetButtons.ForEach(button => Destroy(button.gameObject));
                m_imageTargetButtons.Clear();
            
                if (await AssetBundleHandler.Instance.DownloadAssetBundleFromFirebase(bundleName, false, false) == false)
                {
                    // A failed download removes this button for good, both from the list and from
                    // the scene.
                    m_dataSetButtons.Remove(dataSetButton);
                    Destroy(dataSetButton.gameObject);
                    InterfaceFactory.Instance
                        .CreateDialogueBox()
                        .SetupAsErrorPopup("Failed", $"Could not download dataset: {imageTarget.name}");
                }
                else
                {
                    // The loaded bundle is found under the name plus the platform suffix. The
                    // dataset name stored below has no suffix.
                    PopulateImageTargetList(bundleName + AppManager.PlatformSwitch());
                    CreationKitUIController.Instance.ChangeMenu("Assign Card For Encounter");

                    m_selectedDataSetName = bundleName;
                }

                // All dataset buttons are unlocked on both paths.
                m_dataSetButtons.ForEach(button =>
                {
                    button.interactable = true;
                });

            });
        }

        // An extra button goes after the product buttons. It is tracked in the same list, so it is
        // locked during downloads and destroyed on the next repopulation.
        Button printAndPlayButton = (Instantiate(buttonPrefab, _list.content)).GetComponent<Button>();
        printAndPlayButton.GetComponentInChildren<Text>().text = "Print and Play | High Fantasy";
        m_dataSetButtons.Add(printAndPlayButton);

        List<string> allAssets = new List<string>();
        // Uses the same bundle naming as the product buttons, one entry per card product.
        dbImageTargets.ForEach(data => allAssets.Add(data.product + "_" + data.productversion.ToString("D2")));
        printAndPlayButton.onClick.AddListener(async () =>
        {
            m_dataSetButtons.ForEach(button =>
            {
                button.interactable = false;
            });

            m_imageTargetButtons.ForEach(button => Destroy(button.gameObject));
            m_imageTargetButtons.Clear();

            // Every card bundle is downloaded, because the fixed card list can draw from any of
            // them. On failure the buttons are unlocked and nothing else changes.
            if (await AssetBundleHandler.Instance.DownloadMultipleAssetBundlesFromFirebase(allAssets) == false)
            {
                Debug.LogError("Could not download Print and Play datasets");

                m_dataSetButtons.ForEach(button =>
                {
                    button.interactable = true;
                });

                return;
            }

            PopulatePrintAndPlayImageTargets();
            CreationKitUIController.Instance.ChangeMenu("Assign Card For Encounter");

            m_dataSetButtons.ForEach(button =>
            {
                button.interactable = true;
            });

        });

        loadingScreen.CloseVM();

        _list.ScrollToTop();
        _list.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
    }

    /// <summary>
    /// Builds one card button per asset in an already loaded bundle. It returns early with the old
    /// buttons removed if the bundle cannot be found.
    /// </summary>
    public void PopulateImageTargetList(string _bundleName)
    {
        if (imageTargetList == null)
            return;

        m_imageTargetButtons.ForEach(button => Destroy(button.gameObject));
        m_imageTargetButtons.Clear();

        AssetBundle loadedBundle = AssetBundleHandler.Instance.FindLoadedBundle(_bundleName);

        if (loadedBundle == null)
        {
            Debug.LogWarning("Couldn't find given bundle: " + _bundleName);
            return;
        }

        string[] allAssets = loadedBundle.GetAllAssetNames();

        foreach (string assetName in allAssets)
        {
            GameObject imageTarget = AssetBundleHandler.Instance.LoadObjectFromBundle(loadedBundle, assetName) as GameObject;
            Sprite imageTargetSprite = imageTarget.GetComponent<SpriteRenderer>().sprite;

            // Assets whose names contain Party, Pack or Loot, in any letter case, get no button.
            if (assetName.Contains("Party", StringComparison.OrdinalIgnoreCase) 
                || assetName.Contains("Pack", StringComparison.OrdinalIgnoreCase)
                || assetName.Contains("Loot", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            GameObject button = Instantiate(imageTargetDisplay, imageTargetList.content);
            button.GetComponent<Image>().sprite = imageTargetSprite;
            button.name = imageTargetSprite.name;

            m_imageTargetButtons.Add(button);

            Button btn = button.GetComponent<Button>();

            // The sprite name, not the asset path, is the key checked here and later passed to
            // AssignMarkerFinish. Cards already used show as disabled and get no listener.
            if (CreationKitUIController.Instance.sessionManager.currentSession.GetEncounters().ContainsKey(imageTargetSprite.name))
                btn.interactable = false;
            else
                btn.onClick.AddListener(() => AssignMarkerFinish(imageTargetSprite.name));
        }

        imageTargetList.ScrollToTop();
        imageTargetList.content.GetComponent<SetContentSize>().ResizeDelay();
    }

    /// <summary>
    /// Shows a fixed set of cards, each searched for by name across the loaded bundles.
    /// </summary>
    private void PopulatePrintAndPlayImageTargets()
    {
        string[] papCards =
        {
            "HF_Anchors_Creature_Kraken",
            "HF_Anchors_Treasure_SunkenTreasure",
            "HF_Anchors_Object_Cargo",
            "HF_Forest_Disaster_Wildfire",
            "HF_Forest_Path_Archway",
            "HF_Forest_Room_Hideout",
            "HF_Dungeon_Combat_Exposed",
            "HF_Dungeon_Hero_Rogue",
            "HF_Dungeon_House_Dungeon",
            "HF_City_Scene_MarketSquare",
            "HF_City_Trouble_Murder",
            "HF_Mountain_Monument_Guardians",
            "HF_Mountain_Guide_Tracker",
            "HF_Mountain_Weapon_Hammer"
        };

        if (imageTargetList == null)
            return;

        m_imageTargetButtons.ForEach(button => Destroy(button.gameObject));
        m_imageTargetButtons.Clear();



        foreach (string cardName in papCards)
        {
            // Returns the loaded object together with the bundle it came from. The bundle's name
            // later gives the dataset name.
            var foundCardAndBundle = AssetBundleHandler.Instance.LoadObjectFromBundleAndReturnBundle(cardName, "");

            // A card missing from every loaded bundle is logged and skipped, so the list can hold
            // fewer than the fourteen names.
            if (foundCardAndBundle.Item1 == null || foundCardAndBundle.Item2 == null)
            {
                Debug.LogError("Could not find card in loaded bundle. " + foundCardAndBundle.Item1?.ToString());
                continue;
            }

            GameObject imageTarget = foundCardAndBundle.Item1 as GameObject;
            Sprite imageTargetSprite = imageTarget.GetComponent<SpriteRenderer>().sprite;

            GameObject button = Instantiate(imageTargetDisplay, imageTargetList.content);
            button.GetComponent<Image>().sprite = imageTargetSprite;
            button.name = imageTargetSprite.name;

            Button btn = button.GetComponent<Button>();
            // Removes platform text from the bundle name to get the dataset name, e.g.
            // "hf_core_03standalonewindows" becomes "hf_core_03". It then clears the list and
            // assigns the card.
            btn.onClick.AddListener(() =>
            {
                m_imageTargetButtons.ForEach(imageTargetButton => Destroy(imageTargetButton.gameObject));
                m_imageTargetButtons.Clear();

                m_selectedDataSetName = foundCardAndBundle.Item2.name;
                m_selectedDataSetName = m_selectedDataSetName.Replace("standalonewindows", string.Empty);
                m_selectedDataSetName = m_selectedDataSetName.Replace("standaloneosx", string.Empty);
                m_selectedDataSetName = m_selectedDataSetName.Replace("standalonelinux64", string.Empty);
                AssignMarkerFinish(imageTargetSprite.name);
            });

            m_imageTargetButtons.Add(button);

            // Here the listener is added to every card, but cards already used are still shown
            // disabled.
            if (CreationKitUIController.Instance.sessionManager.currentSession.GetEncounters().ContainsKey(imageTargetSprite.name))
                btn.interactable = false;
        }

        imageTargetList.ScrollToTop();
        imageTargetList.content.GetComponent<SetContentSize>().ResizeDelay();
    }
}
