/*
 * Lists, edits, duplicates and deletes the sessions of the creation kit's current campaign, and
 * keeps the campaign's in-memory session list in step with the database rows. Start must run
 * before the other methods, since nearly all of them reach the campaign and encounter managers
 * through the cached CreationKitUIController. The scroll list is rebuilt from a fresh database
 * load each time. Clicking a session button sets currentSession, whose setter updates the
 * description text and the session action buttons. Most database commands raise the controller's
 * save blocker before their request and lower it when the request finishes or, for loads, after
 * the results are merged.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Wellatec.Ardent.Utils;
using Wellatec.Core.Utils;
using Wellatec.Core.UserData;
using Evleren.Core;
using Evleren.Core.Postgres;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Evleren.Core.Postgres.Datatypes;
using Evleren.Ardent.Data;

/// <summary>
/// Manages the editing of sessions and current data about a user's session creations
/// </summary>
public class SessionManager : MonoBehaviour
{
    /// <summary>
    /// Count of products found for a session's encounters at or above which a save shows the memory
    /// warning: 5 products warn, 4 do not.
    /// </summary>
    private const int PacksBeforeMemoryWarning = 5;
    public InputField editSessionName;
    public InputField editSessionDescription;
    public GameObject editSessionMenu;
    public GameObject playerSessionButtonPrefab;
    public GameObject createSessionButtonPrefab;
    [SerializeField] 
    private Text m_sessionDescriptionText;
    /// <summary>
    /// Session action buttons, enabled only while a session is selected; see SetSessionButtonState.
    /// </summary>
    [SerializeField] 
    private Button[] m_sessionButtons;
    /// <summary>
    /// Buttons now in the scroll list; after PopulateSessionScrollList, index 0 is the Create New
    /// Session button, and the selection styling skips it.
    /// </summary>
    private List<Button> m_sessionScrollButtons = new List<Button>();
    public ScrollRect sessionScrollRect;
    public ScrollRect editSessionScrollRect;
    private bool m_sessionUnsaved;
    public bool isSessionUploading { get; private set; }

    /// <summary>
    /// Setting this also enables or disables the save button, so saveSession must be assigned
    /// before the first assignment.
    /// </summary>
    public bool sessionUnsaved
    {
        get { return m_sessionUnsaved; }
        set { m_sessionUnsaved = value;
            saveSession.interactable = value;
        }
    }

    public Button saveSession;
    private Session m_currentSession;

    /// <summary>
    /// Assigning null shows the selection prompt and disables the session buttons; assigning a
    /// session shows its name in bold above its description and enables them.
    /// </summary>
    public Session currentSession
    {
        get { return m_currentSession; }
        private set
        {
            m_currentSession = value;
            if (value != null)
            {
                m_sessionDescriptionText.text = "<b> " + value.sessionName + " </b> \n \n " + value.sessionDescription;
                SetSessionButtonState(true);
            }
            else
            {
                m_sessionDescriptionText.text = "Select a Session \n to view more about it";
                SetSessionButtonState(false);
            }
        }
    }

    public EncountersInSessions encountersInSessionsHandler;
    private CreationKitUIController m_creationKitController;
    private List<string> m_nonSubscriptionAssetBundles;

    [Header("Temp Sprite Switching")] 
    [SerializeField]
    private Sprite m_sessionButtonSelectedSprite;
    [SerializeField] 
    private Sprite m_sessionButtonUnselectedSprite;

    /// <summary>
    /// Registers this instance on the controller singleton and caches the controller; most methods
    /// dereference m_creationKitController, so they throw if called before Start.
    /// </summary>
    private void Start()
    {
        CreationKitUIController.Instance.sessionManager = this;
        m_creationKitController = CreationKitUIController.Instance;
    }

    /// <summary>
    /// Clears the selection and both edit fields; through the currentSession setter this also
    /// resets the description text and disables the session buttons.
    /// </summary>
    public void CleanUp()
    {
        currentSession = null;
        editSessionName.text = string.Empty;
        editSessionDescription.text = string.Empty;
    }

    #region Local Data Based Methods

    /// <summary>
    /// The new session carries the running Unity version and is only added to the in-memory
    /// campaign; no database row is written here.
    /// </summary>
    public void AddNewSession()
    {
        Session newSession = new Session("New Session", string.Empty, Application.unityVersion);
        currentSession = newSession;
        m_creationKitController.campaignManager.currentCampaign.AddNewSession(newSession);
    }

    /// <summary>
    /// Deletion happens only if the user confirms in the dialog. OnDelete removes the session
    /// locally, deletes it in the database, rebuilds the list and asks the controller to re-check
    /// the edit state.
    /// </summary>
    public void RemoveSession()
    {
        // Run dialog box here to confirm removal
        async void OnDelete()
        {
            m_creationKitController.campaignManager.currentCampaign.RemoveSession(currentSession);
            await DatabaseDeleteSession(currentSession);
            sessionUnsaved = false;
            // Refresh scroll rect
            this.PopulateSessionScrollList();
            CreationKitUIController.Instance.sessionManager.sessionUnsaved = false;
            CreationKitUIController.Instance.CheckBeforeEditSession();
        }
        
        InterfaceFactory.Instance
            .CreateDialogueBox()
            .Setup("Delete Session?", "Are you sure you would like to delete this session?", OnDelete, "Delete");
    }

    public void LoadSessionToEdit(Session _session)
    {
        editSessionName.SetValue(_session.sessionName);
        editSessionDescription.SetValue(_session.sessionDescription);
        currentSession = _session;
    }

    /// <summary>
    /// EditSession is started without being awaited, so this handler returns before the database
    /// save completes.
    /// </summary>
    public void SaveSessionButtonBehaviour()
    {
        EditSession();
    }

    /// <summary>
    /// Rejects a name already used by a different session of the campaign. It compares sessionID,
    /// so a session may keep its own name. On success it updates the in-memory session, saves it to
    /// the database and clears both unsaved flags.
    /// </summary>
    public async Task EditSession()
    {
        if (currentSession == null)
        {
            return;
        }

        foreach (var _pair in m_creationKitController.campaignManager.currentCampaign.GetSessionList())
        {
            if (_pair.Value.sessionName == editSessionName.text)
            {
                if (_pair.Value.sessionID != currentSession.sessionID)
                {
                    InterfaceFactory.Instance
                        .CreateDialogueBox()
                        .Setup("Session Name", "There is already a session in this campaign with that name. Please name it something else");
                    return;
                }
            }
        }

        // The session is removed while it still has its old name, then added back after the edit
        // fields are copied in.
        m_creationKitController.campaignManager.currentCampaign.RemoveSession(currentSession);
        currentSession.sessionName = editSessionName.text;
        currentSession.sessionDescription = editSessionDescription.text;
        m_creationKitController.campaignManager.currentCampaign.AddNewSession(currentSession);
        await DatabaseSaveExistingSession(currentSession);
        m_creationKitController.encounterManager.encounterUnsaved = false;
        sessionUnsaved = false;
    }

    public void CheckSessionNameForIllegalChars()
    {
        string value = editSessionName.text;
        // Inside the character class every listed symbol is literal, so any of @ , % # $ : . * ?
        // is removed, e.g. "Keep: 1.0?" becomes "Keep 10".
        value = Regex.Replace(value, @"[@,%#$:.*?]", string.Empty);
        editSessionName.SetValue(value);
    }

    #endregion

    #region Scroll Population Methods

    /// <summary>
    /// Awaits a reload of the campaign's sessions from the database before building buttons, so the
    /// list shows what that load returned.
    /// </summary>
    public async void PopulateSessionScrollList()
    {
        await DatabaseLoadSessions(() => { });

        foreach (var button in m_sessionScrollButtons)
        {
            // Destroy removes the old button objects at the end of the frame; the tracking list is
            // cleared so the rebuilt list starts empty.
            Destroy(button.gameObject);
        }

        m_sessionScrollButtons.Clear();

        var createSessionButton = Instantiate(createSessionButtonPrefab, sessionScrollRect.content).GetComponent<Button>();
        createSessionButton.GetComponentInChildren<Text>().text = "Create New Session";
        createSessionButton.onClick.AddListener(() => { m_creationKitController.CheckBeforeCreateSession(); });
        m_sessionScrollButtons.Add(createSessionButton);
        
        var sessions = m_creationKitController.campaignManager.currentCampaign.GetSessionList();
        // Each iteration captures its own sessionData key, so every button's click handler looks
        // up its own session.
        foreach (var sessionData in sessions.Keys)
        {
            var sessionButton = Instantiate(playerSessionButtonPrefab, sessionScrollRect.content).GetComponent<Button>();
            sessionButton.GetComponentInChildren<Text>().text = sessions[sessionData].sessionName;
            sessionButton.onClick.AddListener(() =>
            {
                currentSession = sessions[sessionData];
                sessionButton.image.sprite = m_sessionButtonSelectedSprite;
                sessionButton.GetComponentInChildren<Text>().color = ColourUtils.ConvertHexToColorObject("#eaeaea", 1.0f);

                // The clicked button gets the selected sprite and fully opaque text. Every other
                // session button reverts to the unselected sprite and 65% opaque text, and index
                // 0, the create button, is left as it is.
                foreach (var _button in m_sessionScrollButtons)
                {
                    if (_button != sessionButton && _button != m_sessionScrollButtons[0])
                    {
                        _button.image.sprite = m_sessionButtonUnselectedSprite;
                        _button.GetComponentInChildren<Text>().color = ColourUtils.ConvertHexToColorObject("#eaeaea", 0.65f);
                    }
                }
            });
            m_sessionScrollButtons.Add(sessionButton);
        }

        sessionScrollRect.ScrollToTop();
        sessionScrollRect.content.GetComponent<SetContentSize>().ResizeDelay(0.1f);
    }

    #endregion
    
    #region Database Commands

    /// <summary>
    /// Finds out whether the session's encounters use products the user lacks, then patches the one
    /// row matching both session and campaign id. After the request it may show a subscription
    /// notice and a pack-count warning.
    /// </summary>
    public async Task DatabaseSaveExistingSession(Session _sessionToSave)
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);
        var encountersInSession = _sessionToSave.GetEncountersAsList();
        var productList = await m_creationKitController.encounterManager.DatabaseGetProductsFromEncounters(encountersInSession);
        
        bool containsSubscriptionAssets = await GetSubscriptionRestriction(
            productList, _sessionToSave);
        // The stored date is the creation ticks formatted as yyyy-MM-dd HH:mm:ss, which
        // DatabaseLoadSessions parses back to ticks, so sub-second parts of the ticks are dropped.
        var session = new DBSession
        {
            campaign = m_creationKitController.campaignManager.currentCampaign.CampaignID,
            session = _sessionToSave.sessionID,
            sessionname = _sessionToSave.sessionName,
            sessiondescription = _sessionToSave.sessionDescription,
            date = new System.DateTime(_sessionToSave.timeCreated).ToString("yyyy'-'MM'-'dd HH':'mm':'ss"),
            containssubscriptionassets = containsSubscriptionAssets
        };
        
        
        string queryString =
            $"{PostgreSQLAccessor.Instance.GetBaseURI(session)}?and=(session.eq.{session.session}, campaign.eq.{session.campaign})";
        await PostgreSQLAccessor.Instance.PatchRequestData(queryString, () =>
        {
            // Turn output interaction back on once finished
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, session);

        // The notice appears only when some product is neither free nor owned and the user has no
        // GM subscription.
        if (containsSubscriptionAssets && !AppManager.Instance.hasGmSub)
        {
            InterfaceFactory.Instance
                .CreateDialogueBox()
                .Setup("Subscription Required", "Your session has been saved. However, this session contains assets that you do not own.\n\n You can purchase a GM subscription by clicking the Store button, or by purchasing the content pack in the mobile app using Sparks.");
        }

        if (productList.Count >= PacksBeforeMemoryWarning)
        {
            InterfaceFactory.Instance
                .CreateDialogueBox()
                .Setup("Warning", $"We have detected that you are using {PacksBeforeMemoryWarning} or more packs in this session. \n\nUsing multiple packs in one session can lead to large memory usage, causing problems for lower-end mobile devices. \n\nIf you experience any issues, we suggest you separate encounters out into different sessions."); 
        }
    }

    /// <summary>
    /// Inserts a row for a session, with containssubscriptionassets set to false because no
    /// encounter products are checked here.
    /// </summary>
    public async void DatabaseSaveNewSession(Session _sessionToSave)
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);
        var session = new DBSession
        {
            campaign = m_creationKitController.campaignManager.currentCampaign.CampaignID,
            session = _sessionToSave.sessionID,
            sessionname = _sessionToSave.sessionName,
            sessiondescription = _sessionToSave.sessionDescription,
            date = new System.DateTime(_sessionToSave.timeCreated).ToString("yyyy'-'MM'-'dd HH':'mm':'ss"),
            containssubscriptionassets = false
        };
    
        string queryString = PostgreSQLAccessor.Instance.GetBaseURI(session);
        await PostgreSQLAccessor.Instance.PostRequestData(queryString, () =>
        {
            // Turn output interaction back on once finished
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, session);
    }
    
    /// <summary>
    /// Targets only the session row whose session and campaign ids both match; the DBSession object
    /// is passed along with the request.
    /// </summary>
    public async Task DatabaseDeleteSession(Session _sessionToDelete)
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);
        var session = new DBSession
        {
            campaign = m_creationKitController.campaignManager.currentCampaign.CampaignID,
            session = _sessionToDelete.sessionID,
            sessionname = _sessionToDelete.sessionName,
            sessiondescription = _sessionToDelete.sessionDescription,
            date = new System.DateTime(_sessionToDelete.timeCreated).ToString("yyyy'-'MM'-'dd HH':'mm':'ss")
        };
        
        string queryString = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBSession>()}?and=(session.eq.{session.session}, " +
                             $"campaign.eq.{session.campaign})";
        await PostgreSQLAccessor.Instance.DeleteRequestData(queryString, () =>
        {
            // Turn output interaction back on once finished
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, session);
    }

    /// <summary>
    /// Empties the campaign's session list before the request, then adds one Session for each
    /// returned row, turning the stored date text back into ticks. _callback runs through
    /// Dispatcher.RunOnMainThread after the blocker is lowered.
    /// </summary>
    public async Task DatabaseLoadSessions(System.Action _callback)
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);

        m_creationKitController.campaignManager.currentCampaign.GetSessionList().Clear();

        string queryString = $"{PostgreSQLAccessor.Instance.GetBaseURI(new DBSession())}?campaign=eq.{m_creationKitController.campaignManager.currentCampaign.CampaignID}";
        var sessionList = await PostgreSQLAccessor.Instance.GetRequestData<List<DBSession>>(queryString);
        
        foreach (var dbSessionData in sessionList)
        {
            var session = new Session(dbSessionData.sessionname, dbSessionData.sessiondescription,
                "ADD UNITY VERSIONS", dbSessionData.session, System.DateTime.Parse(dbSessionData.date).Ticks);
            
            m_creationKitController.campaignManager.currentCampaign.AddNewSession(session);
        }
        
        // Turn output interaction back on once finished
        m_creationKitController.saveBlockerObject.SetActive(false);
        Dispatcher.RunOnMainThread(_callback);
    }

    /// <summary>
    /// Returns true as soon as one non-free product is not among the user's owned packs. Free
    /// products never set it, and an empty product list returns false.
    /// </summary>
    private async Task<bool> GetSubscriptionRestriction(List<DBProduct> _productList, Session _session)
    {
        var usingSubscriptionAssets = false;
        
        var packOwnership = new PackOwnershipHandler();
        await packOwnership.FindOwnedPacks();
        
        foreach (var _product in _productList)
        {
            if (usingSubscriptionAssets)
            {
                break;
            }
            
            if(!_product.isfree)
            {
                // If it's not free we need to compare it to list of owned packs
                if (packOwnership.ownedPacks.Count > 0)
                {
                    // For owned packs [A, B], product B matches at i = 1 and breaks with the flag
                    // unset. Product C matches nothing, and the last-index check at i = 1 sets the
                    // flag.
                    for (int i = 0; i <= packOwnership.ownedPacks.Count - 1; i++)
                    {
                        if (_product.product == packOwnership.ownedPacks[i])
                        {
                            Debug.Log($"SessionManager: Subscription pack {_product.product} is owned by user.");
                            break;
                        }

                        if (i == packOwnership.ownedPacks.Count - 1)
                        {
                            Debug.Log($"SessionManager: Pack {_product.product} is not free and not owned.");
                            usingSubscriptionAssets = true;
                        }
                    }
                }
                else
                {
                    // With no owned packs, any non-free product sets the flag.
                    usingSubscriptionAssets = true;
                }
            }
            else
            {
                Debug.Log($"SessionManager: Pack {_product.product} is free.");
            }
        }
        
        packOwnership.Dispose();
        
        Debug.Log($"SessionManager: Session requires subscription restriction - {usingSubscriptionAssets}");
        return usingSubscriptionAssets;
    }

    /// <summary>
    /// Links an encounter to the current session with order 0 and both campaign columns set to the
    /// encounter's campaign; currentSession must be set. When the insert finishes, the session's
    /// encounter list is redrawn before the blocker is lowered.
    /// </summary>
    public async void DatabaseSaveEncounterToSession(Encounter _encounter)
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);
        var encounter = new DBEncounterInSession
        {
            encounter = _encounter.encounterID,
            campaign1 = _encounter.campaignID,
            campaign2 = _encounter.campaignID,
            session = currentSession.sessionID,
            dataset = _encounter.datasetName,
            imagetarget = _encounter.imageTargetName,
            isvisible = _encounter.isVisible,
            order = 0
        };
        
        string queryString = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterInSession>()}?" +
                             $"and=(campaign1.eq.{_encounter.campaignID}, session.eq.{currentSession.sessionID})";
        await PostgreSQLAccessor.Instance.PostRequestData(queryString, () =>
        {
            // Turn output interaction back on once finished
            m_creationKitController.encounterManager.PopulateSessionEncounterList(editSessionScrollRect);
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, encounter);
    }
    
    /// <summary>
    /// Targets the link row that matches the current session, the encounter id and its campaign;
    /// only the session-link table's URI is used.
    /// </summary>
    public async void DatabaseDeleteEncounterFromSession(Encounter _encounter)
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);
        var encounter = new DBEncounterInSession
        {
            encounter = _encounter.encounterID,
            campaign1 = _encounter.campaignID,
            campaign2 = _encounter.campaignID,
            session = currentSession.sessionID,
            dataset = _encounter.datasetName,
            imagetarget = _encounter.imageTargetName,
            isvisible = _encounter.isVisible,
            order = 0
        };
        
        string queryString = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterInSession>()}?" + 
            $"and=(session.eq.{currentSession.sessionID}, encounter.eq.{_encounter.encounterID}, campaign1.eq.{_encounter.campaignID})";
        await PostgreSQLAccessor.Instance.DeleteRequestData(queryString, () =>
        {
            // Turn output interaction back on once finished
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, encounter);
    }
    
    /// <summary>
    /// Targets every encounter link of the current session in the current campaign; the empty
    /// DBEncounterInSession is passed as the request's object.
    /// </summary>
    private async Task DatabaseDeleteAllEncountersInSession()
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);
        
        string queryString = $"{PostgreSQLAccessor.Instance.GetBaseURI<DBEncounterInSession>()}?and=" +
                             $"(campaign1.eq.{m_creationKitController.campaignManager.currentCampaign.CampaignID}, session.eq.{currentSession.sessionID})";
        await PostgreSQLAccessor.Instance.DeleteRequestData(queryString, () =>
        {
            m_creationKitController.saveBlockerObject.SetActive(false);
        }, new DBEncounterInSession());
    }

    /// <summary>
    /// Loads all encounters through the encounter manager first, because link rows hold only
    /// encounter ids and are resolved against that loaded list. Each match takes the link's
    /// campaign, image target, dataset and visibility, and is added to currentSession with its
    /// image target name.
    /// </summary>
    public async Task DatabaseLoadEncountersInSession()
    {
        // Turn output interaction off
        m_creationKitController.saveBlockerObject.SetActive(true);
        
        await m_creationKitController.encounterManager.DatabaseLoadEncounters(() =>
        {
            Debug.Log("Loaded Encounters");
        });
        
        string queryString = $"{PostgreSQLAccessor.Instance.GetBaseURI(new DBEncounterInSession())}?and=(campaign1.eq.{m_creationKitController.campaignManager.currentCampaign.CampaignID}, session.eq.{currentSession.sessionID})";
        var sessionEncounters = await PostgreSQLAccessor.Instance.GetRequestData<List<DBEncounterInSession>>(queryString);
        
        foreach (var dBSessionEncounter in sessionEncounters)
        {
            // Find returns null when no loaded encounter matches the link's ID; that link is skipped.
            var encounter =
                m_creationKitController.encounterManager.encounters.Find((encounter) => dBSessionEncounter.encounter == encounter.encounterID);
            if (encounter == null)
            {
                continue;
            }
            encounter.campaignID = dBSessionEncounter.campaign1;
            encounter.imageTargetName = dBSessionEncounter.imagetarget;
            encounter.datasetName = dBSessionEncounter.dataset;
            encounter.isVisible = dBSessionEncounter.isvisible;
            
            currentSession.CreateEncounter(dBSessionEncounter.imagetarget, encounter);
        }

        // Turn output interaction back on once finished
        m_creationKitController.saveBlockerObject.SetActive(false);
    }

    
    #endregion
    
    #region Button Calls

    /// <summary>
    /// Calls the copysession database function to copy the selected session for the current user.
    /// When it returns, the selection is cleared and the list is rebuilt, which reloads sessions
    /// from the database. No save blocker is raised here.
    /// </summary>
    public async void DuplicateSelectedSession()
    {
        var copySession = new DBCopySession
        {
            oldcampaignid = CreationKitUIController.Instance.campaignManager.currentCampaign.CampaignID,
            oldsessionid = currentSession.sessionID,
            userid = AppManager.Instance.currentUserId
        };
        string queryString = PostgreSQLAccessor.Instance.GetBaseURI(null) + "rpc/copysession";
        
        await PostgreSQLAccessor.Instance.CallDatabaseFunction(queryString, JsonUtility.ToJson(copySession),
            (returnedValue) =>
            {
                currentSession = null;
                PopulateSessionScrollList();
            });
    }
    
    /// <summary>
    /// Encounter links must finish loading before the marker and encounter lists are built; those
    /// builds are queued for the main thread, and then the menu switches to the edit view.
    /// </summary>
    public async void EditSelectedSession()
    {
        LoadSessionToEdit(currentSession);
        await DatabaseLoadEncountersInSession();
        Dispatcher.RunOnMainThread(() =>
        {
            EncounterDragDrop.Instance.PopulateMarkerList();
            CreationKitUIController.Instance.encounterManager.PopulateSessionEncounterList(editSessionScrollRect);
        });
        m_creationKitController.ChangeMenu("Edit Session");
    }

    /// <summary>
    /// Unlike RemoveSession, this deletes without a confirmation dialog and does not remove the
    /// session from the in-memory campaign itself; the list rebuild that follows reloads sessions
    /// from the database.
    /// </summary>
    public async void DeleteSelectedSession()
    {
        await DatabaseDeleteSession(currentSession);
        currentSession = null;
        PopulateSessionScrollList();
    }

    /// <summary>
    /// Applies the same interactable state to every button in m_sessionButtons.
    /// </summary>
    private void SetSessionButtonState(bool isInteractable)
    {
        foreach (var _button in m_sessionButtons)
        {
            _button.interactable = isInteractable;
        }
    }

    #endregion
}
