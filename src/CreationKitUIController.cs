using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Wellatec.Core.CameraControls;

/// <summary>
/// The creation kit's menu switcher: shows one menu panel at a time, and guards each move away from
/// an editor with the unsaved-changes screen. The campaign, session and encounter managers register
/// themselves here in their Start.
/// </summary>
public class CreationKitUIController : MonoBehaviour
{
    public static CreationKitUIController Instance;

    public CampaignManager campaignManager { get; set; }
    public SessionManager sessionManager { get; set; }
    public EncounterManager encounterManager { get; set; }

    [Header("Scene References")]
    public CameraOrbitController cameraOrbitController;
    public GameObject saveBlockerObject;
    public GameObject imageTargetPreview;
    [SerializeField] private UnsavedChangesScreen m_unsavedChangesScreen;

    /// <summary>
    /// The panels ChangeMenu switches between. The campaign select menu is not one of them: it is
    /// shown through ChangeMenu(GameObject) and hidden by the CampaignManager once a campaign opens.
    /// </summary>
    [Header("Menu Panels")]
    [SerializeField] private GameObject m_editCampaignMenu;
    [SerializeField] private GameObject m_sessionSelectMenu;
    [SerializeField] private GameObject m_manageEncountersMenu;
    [SerializeField] private GameObject m_editSessionMenu;
    [SerializeField] private GameObject m_availableCardsMenu;
    [SerializeField] private GameObject m_assignCardMenu;
    [SerializeField] private GameObject m_selectAssetBundleMenu;
    [SerializeField] private GameObject m_selectStageMenu;
    [SerializeField] private GameObject m_editEncounterMenu;

    private void Awake()
    {
        Instance = this;
    }

    #region Menus

    public void ChangeMenu(string _menuName)
    {
        GameObject menu = _menuName switch
        {
            "Edit Session" => m_editSessionMenu,
            "Available Cards" => m_availableCardsMenu,
            "Assign Card For Encounter" => m_assignCardMenu,
            "Select Asset Bundle" => m_selectAssetBundleMenu,
            "Select Stage For Encounter" => m_selectStageMenu,
            "Edit Encounter Details" => m_editEncounterMenu,
            _ => null
        };

        if (menu == null)
        {
            Debug.LogError($"CreationKitUIController: There is no menu panel named \"{_menuName}\".");
            return;
        }

        ChangeMenu(menu);
    }

    /// <summary>
    /// Shows _menu and hides every other menu panel.
    /// </summary>
    public void ChangeMenu(GameObject _menu)
    {
        GameObject[] panels =
        {
            m_editCampaignMenu, m_sessionSelectMenu, m_manageEncountersMenu, m_editSessionMenu, m_availableCardsMenu,
            m_assignCardMenu, m_selectAssetBundleMenu, m_selectStageMenu, m_editEncounterMenu
        };

        foreach (GameObject panel in panels)
        {
            if (panel != null && panel != _menu)
            {
                panel.SetActive(false);
            }
        }

        _menu.SetActive(true);
    }

    #endregion

    #region Unsaved Changes Guards

    /// <summary>
    /// Leaves the campaign: clears the editors and shows the reloaded campaign list.
    /// </summary>
    public void CheckBeforeCampaignSelect()
    {
        CheckBeforeLeaving(() =>
        {
            campaignManager.CleanUp();
            ChangeMenu(campaignManager.campaignMenuSelect);
            campaignManager.ReinitialiseCampaignList();
        });
    }

    public void CheckBeforeEditCampaign()
    {
        CheckBeforeLeaving(() =>
        {
            campaignManager.LoadCampaignToEdit();
            ChangeMenu(m_editCampaignMenu);
        });
    }

    /// <summary>
    /// Shows the campaign's session list with no session selected.
    /// </summary>
    public void CheckBeforeEditSession()
    {
        CheckBeforeLeaving(() =>
        {
            sessionManager.CleanUp();
            sessionManager.PopulateSessionScrollList();
            ChangeMenu(m_sessionSelectMenu);
        });
    }

    /// <summary>
    /// Adds a new session to the campaign, inserts its row and opens it in the session editor.
    /// </summary>
    public void CheckBeforeCreateSession()
    {
        CheckBeforeLeaving(() =>
        {
            sessionManager.AddNewSession();
            sessionManager.DatabaseSaveNewSession(sessionManager.currentSession);
            sessionManager.EditSelectedSession();
        });
    }

    /// <summary>
    /// Leaves the encounter editor for the campaign's reloaded encounter list.
    /// </summary>
    public void CheckBeforeManageEncounters()
    {
        CheckBeforeLeaving(() =>
        {
            encounterManager.CleanUp();
            ChangeMenu(m_manageEncountersMenu);
            _ = encounterManager.DatabaseLoadEncounters(() =>
            {
                _ = encounterManager.PopulateEncounterScrollList();
            });
        });
    }

    /// <summary>
    /// Runs _onContinue at once when nothing is unsaved. Otherwise it opens the unsaved-changes
    /// screen, which saves or discards the changes first and then runs it.
    /// </summary>
    private void CheckBeforeLeaving(Action _onContinue)
    {
        if (!HasUnsavedChanges())
        {
            _onContinue();
            return;
        }

        m_unsavedChangesScreen.GiveDiscardActions(new List<Action> { _onContinue });
        m_unsavedChangesScreen.gameObject.SetActive(true);
    }

    private bool HasUnsavedChanges()
    {
        return (campaignManager != null && campaignManager.campaignUnsaved)
            || (sessionManager != null && sessionManager.sessionUnsaved)
            || (encounterManager != null && encounterManager.encounterUnsaved);
    }

    #endregion

    #region Encounter Editor

    /// <summary>
    /// Selects the button of the state being edited, so it shows as the pressed one after the state
    /// list is rebuilt.
    /// </summary>
    public void SelectLastPressedStateButton(Button _button)
    {
        _button.Select();
    }

    /// <summary>
    /// Zooms the camera to fit the current stage model.
    /// </summary>
    public void CentreCameraOnObject()
    {
        if (encounterManager == null || encounterManager.stageInstance == null)
        {
            return;
        }

        StartCoroutine(cameraOrbitController.CameraZoomToFitGameObject(encounterManager.stageInstance));
    }

    #endregion
}
