/*
 * Backs one campaign entry in the encounter-copy popup's list, holding its campaign and reporting
 * itself to the popup when pressed.
 */
using Wellatec.Core.UI.ViewModels;
using Evleren.Ardent.Data;
using UnityEngine;
using UnityWeld;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
    [Binding]
    public class CampaignCopyButtonVM : ListElementViewModel
    {
        private CampaignClass m_campaign;
        private CopyEncounterPopupVM m_encounterCopyVM;

        public CampaignCopyButtonVM(CopyEncounterPopupVM _encounterCopyVM, string _name, CampaignClass _myCampaign)
        {
            m_encounterCopyVM = _encounterCopyVM;
            m_campaign = _myCampaign;
            label = _name;
        }

        [Binding]
        public override void OnPressButton()
        {
            // Highlights itself first; the popup then removes the highlight from the previously
            // selected button.
            isSelected = true;
            m_encounterCopyVM.SetCurrentSelectedCampaign(m_campaign, this);
        }
    }
}
