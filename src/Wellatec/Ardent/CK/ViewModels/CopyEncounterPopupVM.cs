/*
 * Runs the duplicate-encounter popup. Setup stores the encounter manager and the encounter and
 * sets the header, after which the window offers either a plain duplicate through the manager or a
 * copy into another campaign. The campaign list holds every campaign except the current one and
 * auto-selects the first entry, while the popup tracks the chosen campaign and button. The
 * cross-campaign copy shows a loading screen, awaits the campaign manager, reports success or
 * failure in a dialogue and then closes the window.
 */
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evleren.Ardent.Data;
using UnityEngine;
using UnityWeld;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
    [Binding]
    public class CopyEncounterPopupVM : MonoBehaviourViewModel
    {
        /// <summary>
        /// Resized after the list is rebuilt so its content area fits the new buttons.
        /// </summary>
        [SerializeField]
        private SetContentSize m_campaignScrollRect = null;
        private EncounterManager m_encounterManager = null;
        private Encounter m_encounterToCopy = null;
        private CampaignCopyButtonVM m_currentSelectedButton = null;
        /// <summary>
        /// Backing field of m_campaignToReceiveEncounter. Every access below goes through the
        /// property, which keeps isCampaignSelected in step.
        /// </summary>
        private CampaignClass m_chachedCampaign = null;
        private CampaignClass m_campaignToReceiveEncounter
        {
            get
            {
                // A read also sets isCampaignSelected and raises its change event, so even the
                // null check before copying refreshes the binding.
                isCampaignSelected = m_chachedCampaign != null;
                return m_chachedCampaign; 
            }
            set
            {
                isCampaignSelected = value != null;
                m_chachedCampaign = value;
            }
        }

        private string m_copyEncounterHeader = null;
        [Binding]
        public string copyEncounterHeader
        {
            get { return m_copyEncounterHeader; }
            set
            {
                m_copyEncounterHeader = value;
                OnPropertyChanged(nameof(copyEncounterHeader));
            }
        }

        private ObservableList<CampaignCopyButtonVM> m_availableCampaignsButtons = new ObservableList<CampaignCopyButtonVM>();
        [Binding]
        public ObservableList<CampaignCopyButtonVM> availableCampaignsButtons
        {
            get { return m_availableCampaignsButtons; }
            set
            {
                m_availableCampaignsButtons = value;
                OnPropertyChanged(nameof(availableCampaignsButtons));
            }
        }

        private bool m_showCampaignList = false;
        [Binding]
        public bool showCampaignList
        {
            get { return m_showCampaignList; }
            set
            {
                m_showCampaignList = value;
                OnPropertyChanged(nameof(showCampaignList));
            }
        }

        private bool m_isCampaignSelected = false;
        [Binding]
        public bool isCampaignSelected
        {
            get { return m_isCampaignSelected; }
            set
            {
                m_isCampaignSelected = value;
                OnPropertyChanged(nameof(isCampaignSelected));
            }
        }

        public void Setup(EncounterManager _encounterManager, Encounter _currentSelectedEncounter)
        {
            m_encounterManager = _encounterManager;
            m_encounterToCopy = _currentSelectedEncounter;
            // Reads the encounter's name immediately, so a null encounter throws here.
            copyEncounterHeader = "Duplicate " + _currentSelectedEncounter.name + "?";
        }

        [Binding]
        public void CloseWindow()
        {
            interfaceElement.CloseWindow();
        }

        [Binding]
        public async Task DuplicateEncounter()
        {
            isLoading = true;
            // Copies through the encounter manager's hovered encounter; m_encounterToCopy is used
            // only by the cross-campaign copy. The window closes once the await completes.
            await m_encounterManager.CopyEncounterHovered();
            isLoading = false;
            interfaceElement.CloseWindow();
        }

        [Binding]
        public void OpenCampaignSelectWindow()
        {
            showCampaignList = true;
            PopulateCampaignList();
        }

        [Binding]
        public void CloseCampaignSelectWindow()
        {
            showCampaignList = false;
        }

        private void PopulateCampaignList()
        {
            // Cleared because the list is rebuilt each time the selector opens.
            availableCampaignsButtons.Clear();

            // A copy of the manager's list, so removing the current campaign leaves the manager's
            // own list unchanged and the current campaign is never offered.
            List<CampaignClass> campaigns = new List<CampaignClass>(CreationKitUIController.Instance.campaignManager.campaignList);
            campaigns.Remove(CreationKitUIController.Instance.campaignManager.currentCampaign);

            foreach (var campaign in campaigns)
            {
                CampaignCopyButtonVM button = new CampaignCopyButtonVM(this, campaign.CampaignName, campaign);
                availableCampaignsButtons.Add(button);
            }

            // Pressing the first button means a non-empty list always opens with a campaign
            // chosen. An empty list leaves any earlier choice in place.
            if (availableCampaignsButtons.Count > 0)
                availableCampaignsButtons[0].OnPressButton();

            m_campaignScrollRect.ResizeNextFrame();
        }

        public void SetCurrentSelectedCampaign(CampaignClass _selectedCampaign, CampaignCopyButtonVM _currentSelectedButton)
        {
            // Set through the property, which also updates isCampaignSelected.
            m_campaignToReceiveEncounter = _selectedCampaign;

            // Removes the highlight from the prior button; the new button has already set its own
            // isSelected.
            if (m_currentSelectedButton != null)
                m_currentSelectedButton.isSelected = false;

            m_currentSelectedButton = _currentSelectedButton;
        }

        [Binding]
        public async Task DuplicateEncounterIntoNewCampaign()
        {
            // Nothing happens until a campaign is chosen.
            if (m_campaignToReceiveEncounter == null)
                return;

            LoadingVM loading = CreationKitUIHandler.Instance.CreateLoadingScreen();
            loading.Setup("Duplicating...", true, false);

            isLoading = true;
            bool result = await CreationKitUIController.Instance.campaignManager.CopyEncounterIntoCampaign(m_campaignToReceiveEncounter, m_encounterToCopy);
            isLoading = false;
            loading.CloseVM();

            // A failed copy still closes the window after the error dialogue, so retrying means
            // reopening the popup.
            if (!result)
            {
                InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup("Copy Failed", "Ardent Roleplay could not copy the encounter into the specified campaign.");
                interfaceElement.CloseWindow(); 
                return;
            }

            InterfaceFactory.Instance.CreateDialogueBox().Setup("Copy Success", "Encounter successfully copied into campaign '" + m_campaignToReceiveEncounter.CampaignName + "'");
            interfaceElement.CloseWindow();
        }
    }
}
