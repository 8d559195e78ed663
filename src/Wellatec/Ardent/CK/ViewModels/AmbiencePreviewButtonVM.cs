using Evleren.Ardent.Data;
using System;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
    /// <summary>Handles button elements for the ambience preview popup that are used to start the preview of specified ambience.
    /// <br />This cannot be bound through UnityWeld and must be bound using the MonobehaviourViewModelProvider's AddChildViewModel() method. 
    /// </summary>
    [Binding]
    public class AmbiencePreviewButtonVM : InstancedViewModel
    {
        private string m_elementName;
        [Binding]
        /// <summary>Returns the set elementName as a string, representing the name of the ambience.</summary>
        public string elementName
        {
            get { return m_elementName; }
            private set
            {
                m_elementName = value;
                OnPropertyChanged(nameof(elementName));
            }
        }

        private bool m_isButton;
        [Binding]
        public bool isButton
        {
            get { return m_isButton; }
            private set
            {
                m_isButton = value;
                OnPropertyChanged(nameof(isButton));
            }
        }

        private bool m_isSelected;
        [Binding]
        public bool isSelected
        {
            get { return m_isSelected; }
            private set
            {
                m_isSelected = value;
                OnPropertyChanged(nameof(isSelected));
            }
        }

        private AmbiencePreviewPopupVM m_parentPopupVM;
        private Ambience m_ambience;

        /// <summary>
        /// Label-only row, used as the list heading; with no ambience attached, pressing or
        /// selecting does nothing.
        /// </summary>
        public AmbiencePreviewButtonVM(string _itemName)
        {
            isButton = false;
            elementName = _itemName;
        }

        /// <summary>A constructor that sets up the base ID constructor as well as takes a reference to the parent popup ViewModel and Ambience data.</summary>
        /// <param name="_popupVM">Reference to the parent popup that holds this ViewModel.</param>
        /// <param name="_ambience">Data that holds ambience name, ambience parameter, chart name, etc.</param>
        /// <exception cref="ArgumentNullException">Thrown if _popupVM is null.</exception>
        public AmbiencePreviewButtonVM(AmbiencePreviewPopupVM _popupVM, Ambience _ambience)
        {
            isButton = true;
            elementName = _ambience.ambienceName;
            m_parentPopupVM = _popupVM ?? throw new ArgumentNullException(nameof(_popupVM));
            m_ambience = _ambience;
        }

        /// <summary>Passes the attached Ambience data to the popup ViewModel to play the attached ambience.</summary>
        [Binding]
        public void PressButton()
        {
            if (m_ambience == null)
                return;

            m_parentPopupVM.OnAmbienceButtonPressed(m_ambience);
        }

        /// <summary>
        /// Selection is matched by ambience path, not by name.
        /// </summary>
        public void SetAmbienceSelectionStatus(string _ambience)
        {
            if (m_ambience == null)
                return;

            // Every row reevaluates, so only the row whose path matches stays highlighted.
            isSelected = _ambience == m_ambience.ambiencePath;
        }
    }
}
