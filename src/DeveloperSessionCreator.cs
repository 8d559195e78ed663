/*
 * Lets a developer tag the campaign that is open in the creation kit with a publishing category
 * and save it, once a check on each enable confirms the current user may use this panel. Start
 * caches the app's Unity version and binds six buttons to fixed category strings. Each click
 * writes its string and the cached version onto the current campaign and saves it through the
 * campaign manager. OnEnable validates the user first, and a failed check hides the panel and
 * shows a denial dialog.
 */
using System;
using Wellatec.Core.Utils;
using Evleren.Core;
using UnityEngine;
using UnityEngine.UI;

public class DeveloperSessionCreator : MonoBehaviour
{
    public Button betaButton;
    public Button samplesButton;
    public Button demoButton;
    public Button testButton;
    public Button userButton;
    public Button miniaturesButton;
    public Color normalButtonColor;
    public Color selectedButtonColor;
    private Button m_currentSelectedButton;
    private string m_UnityVersion;

    // Start is called before the first frame update
    private void Start()
    {
        m_UnityVersion = AppManager.Instance.UnityVersion;
        
        betaButton.onClick.AddListener(() => SetCampaignToPublicType("beta"));
        samplesButton.onClick.AddListener(() => SetCampaignToPublicType("samplers"));
        demoButton.onClick.AddListener(() => SetCampaignToPublicType("adventures"));
        testButton.onClick.AddListener(() => SetCampaignToPublicType("developer"));
        userButton.onClick.AddListener(() => SetCampaignToPublicType("User"));
        miniaturesButton.onClick.AddListener(() => SetCampaignToPublicType("Miniatures"));
    }

    async void OnEnable()
    {
        if (!await UserDataAccessor.PullAndValidateUserData(AppManager.Instance.currentUserId))
        {
            // Hides the parent rather than this object, so the whole panel holding these buttons
            // disappears.
            this.gameObject.transform.parent.gameObject.SetActive(false);
            InterfaceFactory.Instance.CreateDialogueBox().Setup("DENIED", "You don't have access here, and you know it");
        }
    }

    #region Local Call
    public void ToggleButtonsVisible()
    {
        // Turning the object back on runs OnEnable again, so the access check repeats each time
        // the buttons are shown.
        this.gameObject.SetActive(!this.gameObject.activeSelf);
    }

    public void SetCampaignToPublicType(string _campaignType)
    {
        CreationKitUIController.Instance.campaignManager.currentCampaign.CampaignType = _campaignType;
        CreationKitUIController.Instance.campaignManager.currentCampaign.unityVersion = m_UnityVersion;
        CreationKitUIController.Instance.campaignManager.SaveCampaignData();

    }
    #endregion
}
