using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evleren.Core;
using UnityEngine;
using UnityEngine.UI;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using Evleren.Ardent.Data;

public class CampaignManager : MonoBehaviour 
{
    public const int   saveVersionDate = 20190430;

	//Input fields that can be edited to change campaign information 
	public InputField editCampaignName;
	public InputField editCampaignDescription;
    
    //Menu panel references
	public GameObject campaignMenuSelect;
	public GameObject creationKitMain;
	public GameObject creationKitButton;
	public GameObject creationKitToggle;
	public GameObject editCampaignMenu;
    public GameObject mainParentMenu;

    //Prefab for the campaigns when they are being created in the campaign scroll window
    public GameObject campaignSelectPrefab;

    //Button that when clicked creates a new campaign
    [SerializeField]
    Button m_newCampaignButton;

    //Scroll rect for the campaign select menu
    public ScrollRect campaignScrollRect;

    //The campaign name to display in the menu
    [SerializeField]
    Text m_sidebarHeader;

    //The campaign name to display in the EncounterCreation Sidebar
    [SerializeField]
    Text m_currentCampaignNameText;

    //The button used to save a campaign in edit mode
    public Button saveCampaign;

    //The description of the campaign to display when someone is deciding which one to make active
    [SerializeField]
    Text m_selectedCampaignDescription;

    //The sprite for the selected encounter button
    [SerializeField]
    Sprite m_selectedCampaignSprite;

    //The sprite for the campaign button that is not selected
    [SerializeField]
    Sprite m_normalCampaignSprite;

    //The color for the normal encounter prefabs below the first selected one
    [SerializeField]
    Color m_normalColor;

    //A reference to the current selected button so it can change back to the default button when a new one is selected 
    Button m_currentSelectedButton;

	//The current campaign assigned to the menu, this is what variables will be checked for assigning to encounters etc
	CampaignClass m_currentCampaign;
	public CampaignClass currentCampaign 
	{
		get { return m_currentCampaign; }
		private set
		{
			m_currentCampaign = value;
            // Clearing the campaign with null empties both name labels, and the sidebar header
            // always mirrors the encounter sidebar text.
            m_currentCampaignNameText.text = value?.CampaignName ?? string.Empty;
            m_sidebarHeader.text = m_currentCampaignNameText.text;
        }
	}

	//This is a list of all of the currently planned campaigns
	[Tooltip("A list of all of the currently planned campaigns")]
	public List<CampaignClass> campaignList = new List<CampaignClass>();

	//A list containing a reference to all of the campaign scroll buttons created 
	List<Button> m_campaignScrollButtons = new List<Button>();

    public Material tempButtonMat;
    public GameObject uploadBlocker;

    //The dev tools object so I can switch it on and off
    public GameObject devScreenbutton;

    //The starting scale of the image target on the target model now that the creation kit has tweaked the scale to make the images fit
    Vector3 m_originalImageTargetPreviewScale;

    public bool isCampaignUploading { get; private set; }

    bool m_campaignUnsaved;
    public bool campaignUnsaved
    {
        get { return m_campaignUnsaved; }
        set
        {
            m_campaignUnsaved = value;
            // The save button is enabled exactly while there are unsaved changes.
            saveCampaign.interactable = value;
        }
    }

    CreationKitUIController m_creationKitController;

	void Start()
	{
        // The manager registers itself with the controller before any menu change or load uses it.
        CreationKitUIController.Instance.campaignManager = this;
        m_creationKitController = CreationKitUIController.Instance;

		//Change the menu at the start to display campaign menu
		m_creationKitController.ChangeMenu(campaignMenuSelect);

		//Assign the create new campaign button to create a new campaign and move to edit menu
		m_newCampaignButton.onClick.AddListener(() => InitializeNewCampaign());
        DatabaseLoadCampaigns(() => 
        {
            PopulateCampaignScrollList(campaignScrollRect);

            //Save off the initial target image scale for future testing.
            SaveInitialModelVariables();

            // The orientation is set only once the first campaign load has finished.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            devScreenbutton.SetActive(AppManager.Instance.isDev);
        });
    }

    public void CleanUp()
    {
        // CleanUp clears the current campaign first, which also blanks the name labels, then
        // resets sessions and encounters.
        currentCampaign = null;
        campaignList.Clear();
        m_creationKitController.sessionManager.CleanUp();
        m_creationKitController.encounterManager.CleanUp();
    }

    public void ReinitialiseCampaignList()
    {
        //Load all existing campaigns from the database
        DatabaseLoadCampaigns(() =>
        {
            PopulateCampaignScrollList(campaignScrollRect);
        });
    }

    void SaveInitialModelVariables()
    {
        m_originalImageTargetPreviewScale = m_creationKitController.imageTargetPreview.transform.localScale;
    }

	//Delete the current campaign from the database and clear the edit fields
	public async void DeleteCampaign()
	{
        // The database delete is awaited before the campaign is removed from the local list.
        await DatabaseDeleteCampaign(currentCampaign);
		campaignList.Remove(currentCampaign);
		editCampaignName.SetValue(string.Empty);
		editCampaignDescription.SetValue(string.Empty);
		m_creationKitController.CheckBeforeCampaignSelect();
    }

	public void RefreshCurrentCampaing()
	{
		foreach (var campaign in campaignList)
		{
			// currentCampaign must not be null here. It is swapped for the list entry with the
			// same ID, so after a reload it points at the fresh object.
			if(campaign.CampaignID == currentCampaign.CampaignID)
			{
				currentCampaign = campaign;
				break;
			}
		}
	}

	//Create a blank campaign to be filled in and edited later
	public void InitializeNewCampaign()
	{
        campaignList.Add(new CampaignClass(string.Empty, string.Empty, AppManager.Instance.UnityVersion));
        // The ticks are set before the ID because the ID is built from them.
        campaignList[campaignList.Count - 1].timeCreated = DateTime.Now.Ticks;
        // The ID is the user id followed by the creation ticks, e.g. user "u7" with ticks
        // 637000000000000000 gives "u7637000000000000000". DatabaseLoadCampaigns finds a user's
        // campaigns by this prefix, so the ID must start with the user id.
        campaignList[campaignList.Count - 1].CampaignID = AppManager.Instance.currentUserId + campaignList[campaignList.Count - 1].timeCreated.ToString();
        currentCampaign = campaignList[campaignList.Count - 1];
        // The select menu is hidden before the edit fields are filled from the new, empty
        // campaign.
        campaignMenuSelect.SetActive(false);
		LoadCampaignToEdit();
        // The new row is posted with an empty name and description; these are filled in later
        // through EditCampaign.
        DatabaseSaveNewCampaign(currentCampaign);
		CreationKitUIController.Instance.CheckBeforeEditCampaign();
        m_creationKitController.sessionManager.PopulateSessionScrollList();
	}

    public async Task<bool> CopyEncounterIntoCampaign(CampaignClass _campaignToRecieveEncounter, Encounter _encounterToCopy)
    {
        var copyEncounterBody =
            "{\"userid\": \"" + AppManager.Instance.currentUserId + "\", " +
            "\"campaignid\": \"" + _campaignToRecieveEncounter.CampaignID + "\", " +
            "\"oldcampaignid\": \"" + _encounterToCopy.campaignID + "\", " +
            "\"oldencounterid\": \"" + _encounterToCopy.encounterID + "\"}";
        bool success = false;
        var url = PostgreSQLAccessor.Instance.GetBaseURI() + "rpc/copyencounterbetweencampaigns";
        await PostgreSQLAccessor.Instance.CallDatabaseFunction(url, copyEncounterBody, (string returnedValue) =>
        {
            // Any "false" anywhere in the reply counts as failure; every other reply, including an
            // empty one, counts as success.
            success = !returnedValue.Contains("false");
        });
        return success;
    }

	//Loads the current campaign's name and description into the edit input fields
	public void LoadCampaignToEdit()
	{
		editCampaignName.SetValue(currentCampaign.CampaignName);
		editCampaignDescription.SetValue(currentCampaign.CampaignDescription);
	}

	public Task EditCampaign()
	{
        // Clearing the flag also disables the save button until the next change.
        campaignUnsaved = false;
		currentCampaign.CampaignName = editCampaignName.text;
        currentCampaign.CampaignDescription = editCampaignDescription.text;
		return SaveCampaignData();
    }

    //Lists the loaded campaigns in the campaign select menu 
    //so the user can choose a campaign to edit or add encounters to
    public void PopulateCampaignScrollList(ScrollRect _scrollRect)
    {     
        //Destroy the buttons created last load
        foreach (var existingButton in m_campaignScrollButtons)
        {
            // The old buttons are destroyed before the list is cleared, otherwise a reload would
            // stack duplicate entries in the scroll view.
            Destroy(existingButton.gameObject);
        }
        m_campaignScrollButtons.Clear();

        //When the menu loads up, load the first campaign in the desccription window
        //So it always what the user is expecting when dealing with campaigns.
        if (campaignList.Count > 0)
        {
            // Loading the first campaign here sets currentCampaign before the buttons are built,
            // so the loop below marks the first button as selected.
            LoadCampaignIntoSummary(campaignList[0]);
        }

        //For all of the campaigns in the local array instantiate a scroll window prefab that has the name of the campaign
        foreach (CampaignClass campaign in campaignList)
        {
            //Create a prefab instance for the new campaign and assign it to the campaign button
            Button campaignButton = Instantiate(campaignSelectPrefab, _scrollRect.content).GetComponent<Button>();
            campaignButton.GetComponentInChildren<Text>().text = campaign.CampaignName;

            // Only the button for the current campaign gets the selected sprite and becomes the
            // tracked button that a later click switches back to normal.
            if (currentCampaign == campaign)
            {
                campaignButton.image.sprite = m_selectedCampaignSprite;
                m_currentSelectedButton = campaignButton;
            }
           
            // Each listener captures its own button and campaign, so a click selects that entry
            // only.
            campaignButton.onClick.AddListener(() =>
            {
                m_currentSelectedButton.image.sprite = m_normalCampaignSprite;
                m_currentSelectedButton = campaignButton;
                m_currentSelectedButton.image.sprite = m_selectedCampaignSprite;
                LoadCampaignIntoSummary(campaign);
            });
            m_campaignScrollButtons.Add(campaignButton);
        }

        //Resize the buttons so they all propagate into the scroll area
        _scrollRect.content.GetComponent<SetContentSize>().ResizeDelay(.1f);
    }

    void LoadCampaignIntoSummary(CampaignClass _campaign)
    {
        currentCampaign = _campaign;
        m_selectedCampaignDescription.text = currentCampaign.CampaignDescription;
    }

    //When the user wants to edit a selected campaign, switch to edit menu with the name and desc preloaded
    public async void OpenCampaignToEdit()
    {
        //Load the selected campaign's data into the edit menu and switch over
        LoadCampaignToEdit();
        m_creationKitController.CheckBeforeEditCampaign();
        // Sessions are loaded and listed before encounters, and the select menu is hidden only
        // after both loads are done.
        await m_creationKitController.sessionManager.DatabaseLoadSessions(() =>
        {
            m_creationKitController.sessionManager.PopulateSessionScrollList();
        });
        await m_creationKitController.encounterManager.DatabaseLoadEncounters(() =>
        {
            m_creationKitController.encounterManager.PopulateEncounterScrollList();
        });

        campaignMenuSelect.SetActive(false);
    }

    public async void DeleteCampaignFromMenu()
    {
        // The blocker covers the screen while the delete runs and until the list reload has been
        // started.
        m_creationKitController.saveBlockerObject.SetActive(true);
        await DatabaseDeleteCampaign(currentCampaign);
        campaignList.Remove(currentCampaign);
        ReinitialiseCampaignList();
        m_creationKitController.saveBlockerObject.SetActive(false);
    }

    public async void DuplicateCampaign()
    {
        // The copy is done on the database side, and the list is reloaded afterwards so the
        // duplicate shows up.
        m_creationKitController.saveBlockerObject.SetActive(true);
        var copy = new DBCopyCampaign
        {
            oldcampaignid = currentCampaign.CampaignID,
            userid = AppManager.Instance.currentUserId
        };
        var url = PostgreSQLAccessor.Instance.GetBaseURI() + "rpc/copycampaign";
        await PostgreSQLAccessor.Instance.CallDatabaseFunction(url, JsonUtility.ToJson(copy));
        ReinitialiseCampaignList();
        m_creationKitController.saveBlockerObject.SetActive(false);
    }

    public Task SaveCampaignData()
    {
        Task save = DatabaseSaveCampaignData();
        m_creationKitController.encounterManager.encounterUnsaved = false;
        // All three unsaved flags are cleared together, so every save button is disabled after a
        // campaign save.
        campaignUnsaved = false;
        m_creationKitController.sessionManager.sessionUnsaved = false;
        return save;
    }

    public async Task DatabaseSaveCampaignData()
    {
        m_creationKitController.saveBlockerObject.SetActive(true);
        // A campaign without an ID gets one built with the same user-id-plus-ticks rule as a new
        // campaign, so it still matches the load filter.
        if (string.IsNullOrEmpty(currentCampaign.CampaignID))
        {
            currentCampaign.CampaignID = AppManager.Instance.currentUserId + currentCampaign.timeCreated.ToString();
        }
        // The creation ticks are written as "yyyy-MM-dd HH:mm:ss" text.
        var saveCampaign = new DBCampaign()
        {
            campaign = currentCampaign.CampaignID,
            campaignname = currentCampaign.CampaignName,
            description = currentCampaign.CampaignDescription,
            date = new DateTime(currentCampaign.timeCreated).ToString("yyyy'-'MM'-'dd HH':'mm':'ss"),
            party = string.Empty,
            campaigntype = currentCampaign.CampaignType
        };
        // The PATCH is filtered by "campaign=eq.<id>", so only the row with exactly this ID is
        // updated.
        var url = PostgreSQLAccessor.Instance.GetBaseURI(saveCampaign) + "?campaign=eq." + saveCampaign.campaign;
        await PostgreSQLAccessor.Instance.PatchRequestData<DBCampaign>(url, () =>
        {
            // The blocker is hidden only from the completion callback, once the request has
            // finished.
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, saveCampaign);
    }

    public async Task DatabaseSaveNewCampaign(CampaignClass _campaignToSave)
    {
        m_creationKitController.saveBlockerObject.SetActive(true);
        var saveCampaign = new DBCampaign()
        {
            campaign = _campaignToSave.CampaignID,
            campaignname = _campaignToSave.CampaignName,
            description = _campaignToSave.CampaignDescription,
            date = new DateTime(_campaignToSave.timeCreated).ToString("yyyy'-'MM'-'dd HH':'mm':'ss"),
            party = string.Empty,
            campaigntype = _campaignToSave.CampaignType
        };
        var url = PostgreSQLAccessor.Instance.GetBaseURI(saveCampaign);
        await PostgreSQLAccessor.Instance.PostRequestData<DBCampaign>(url, () =>
        {
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, saveCampaign);
    }

    public async Task DatabaseDeleteCampaign(CampaignClass _campaignToDelete)
    {
        m_creationKitController.saveBlockerObject.SetActive(true);
        // The DELETE uses the same exact-ID filter and removes only this campaign's row.
        var url = PostgreSQLAccessor.Instance.GetBaseURI<DBCampaign>() + "?campaign=eq." + _campaignToDelete.CampaignID;
        await PostgreSQLAccessor.Instance.DeleteRequestData<DBCampaign>(url, () =>
        {
            m_creationKitController.saveBlockerObject.SetActive(false);
        });
    }

    public async void DatabaseLoadCampaigns(Action _callback)
    {
        // The list is emptied first so a reload replaces the campaigns rather than adding to them.
        campaignList.Clear();
        m_creationKitController.saveBlockerObject.SetActive(true);
        // The "like.<userid>*" filter selects rows whose campaign ID starts with the current user
        // id, which is how IDs are built in InitializeNewCampaign and DatabaseSaveCampaignData.
        var url = PostgreSQLAccessor.Instance.GetBaseURI(new DBCampaign())  + "?campaign=like." + AppManager.Instance.currentUserId + "*";

        foreach (DBCampaign campaign in await PostgreSQLAccessor.Instance.GetRequestData<List<DBCampaign>>(url))
        {
            campaignList.Add(new CampaignClass(campaign.campaignname, campaign.description, AppManager.Instance.UnityVersion, campaign.campaign, campaign.date, campaign.campaigntype));
        }

        m_creationKitController.saveBlockerObject.SetActive(false);
        // The callback builds UI, so it is sent to the main thread.
        Dispatcher.RunOnMainThread(_callback);

        campaignList.Reverse();
    }
}
