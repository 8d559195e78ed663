/*
 * Lists ambiences as buttons below a header row. Pressing one highlights it across the list,
 * starts it through the AmbienceController and rebuilds the parameter rows for that ambience.
 * Setup must supply the ambience list before any buttons exist, and closing the window stops
 * playback first.
 */
using Wellatec.Core.Audio;
using Evleren.Ardent.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
    /// <summary>Handles the view model for a popup that let's a GM scroll through the ambience list and preview them, including any parameters.
    /// <br />This cannot be bound through UnityWeld and must be bound using the "new window" syntax with InterfaceElement's Setup() method.
    /// </summary>
    [Binding]
    public class AmbiencePreviewPopupVM : MonoBehaviourViewModel
    {
        private ObservableList<AmbiencePreviewButtonVM> m_ambienceButtons = new ObservableList<AmbiencePreviewButtonVM>();
        [Binding]
        public ObservableList<AmbiencePreviewButtonVM> ambienceButtons
        {
            get { return m_ambienceButtons; }
            set
            {
                m_ambienceButtons = value;
                OnPropertyChanged(nameof(ambienceButtons));
            }
        }

        private ObservableList<AmbiencePreviewParameterVM> m_parameterButtons = new ObservableList<AmbiencePreviewParameterVM>();
        [Binding]
        public ObservableList<AmbiencePreviewParameterVM> parameterButtons
        {
            get { return m_parameterButtons; }
            set
            {
                m_parameterButtons = value;
                OnPropertyChanged(nameof(parameterButtons));
            }
        }

        private List<Ambience> m_ambiences;

        public void Setup(List<Ambience> _ambiences)
        {
            // A null list throws here rather than failing later during button creation.
            m_ambiences = _ambiences ?? throw new ArgumentNullException(nameof(_ambiences));

            CreateAmbienceButtons();
        }

        private void CreateAmbienceButtons()
        {
            // The first entry is a label row; with no ambience attached, its PressButton and
            // selection update return at once.
            var ambienceText = new AmbiencePreviewButtonVM("Ambience");
            ambienceButtons.Add(ambienceText);

            foreach (var ambience in m_ambiences)
            {
                var element = new AmbiencePreviewButtonVM(this, ambience);
                ambienceButtons.Add(element);
            }
        }

        public void OnAmbienceButtonPressed(Ambience _ambience)
        {
            foreach (var button in ambienceButtons)
            {
                // Each button compares its own ambience path with this one, so only the matching
                // button stays selected.
                button.SetAmbienceSelectionStatus(_ambience.ambiencePath);
            }

            AmbienceController.Instance.PlayAmbience(_ambience.ambiencePath);

            CreateParameterButtons(_ambience);
        }

        private void CreateParameterButtons(Ambience _ambience)
        {
            // Cleared first so that rows from the previously chosen ambience do not remain.
            parameterButtons.Clear();
            parameterButtons.Add(new AmbiencePreviewParameterVM("Parameters"));

            foreach (var param in _ambience.parameterList)
            {
                // In non-debug builds a hidden parameter gets no row, but its default value is
                // still sent to the controller.
                if (!Debug.isDebugBuild && param.paramHidden)
                {
                    AmbienceController.Instance.ChangeParameter(_ambience.ambiencePath, param.eventParameter, param.paramDefaultValue, param.isGlobal);
                    continue;
                }

                var element = new AmbiencePreviewParameterVM(param, _ambience);
                parameterButtons.Add(element);
            }
        }

        [Binding]
        /// <summary>Stops the previewed ambience when the player closes the window.</summary>
        public void OnCloseButtonPressed()
        {
            // The null-conditional call lets the window close even when no controller instance
            // exists.
            AmbienceController.Instance?.StopAmbience();

            interfaceElement.CloseWindow();
        }

    }
}
