/*
 * Backs one row of the ambience parameter list: either a text-only header or a slider row built
 * from a parameter's range, display name and default value. A slider row starts at the
 * controller's current global value when the parameter is global and a value is stored, and
 * otherwise at the parameter's default. Apply sends the row's current value to the controller for
 * the ambience it was built from.
 */
using Wellatec.Core.Audio;
using Evleren.Ardent.Data;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
    [Binding]
    public class AmbiencePreviewParameterVM : InstancedViewModel
    {
        /// <summary>
        /// Starts true, and only hidden parameters turn it off.
        /// </summary>
        private bool m_interactable = true;
        [Binding]
        public bool interactable
        {
            get { return m_interactable; }
            set
            {
                m_interactable = value;
                OnPropertyChanged(nameof(interactable));
            }
        }

        private float m_minValue;
        [Binding]
        public float minValue
        {
            get { return m_minValue; }
            set
            {
                m_minValue = value;
                OnPropertyChanged(nameof(minValue));
            }
        }

        private float m_maxValue;
        [Binding]
        public float maxValue
        {
            get { return m_maxValue; }
            set
            {
                m_maxValue = value;
                OnPropertyChanged(nameof(maxValue));
            }
        }

        private string m_elementName;
        [Binding]
        public string elementName
        {
            get { return m_elementName; }
            private set
            {
                m_elementName = value;
                OnPropertyChanged(nameof(elementName));
            }
        }

        private bool m_isParameter;
        [Binding]
        public bool isParameter
        {
            get { return m_isParameter; }
            private set
            {
                m_isParameter = value;
                OnPropertyChanged(nameof(isParameter));
            }
        }

        private float m_currentValue;
        [Binding]
        public float currentValue
        {
            get { return m_currentValue; }
            private set
            {
                m_currentValue = value;
                OnPropertyChanged(nameof(currentValue));
            }
        }

        private bool m_isGlobal;
        [Binding]
        public bool isGlobal
        {
            get { return m_isGlobal; }
            private set
            {
                m_isGlobal = value;
                OnPropertyChanged(nameof(isGlobal));
            }
        }

        [Binding]
        public string maximumLabel
        {
            // Formatted with the current culture's default float format, so 0.5 may show as "0,5"
            // under some cultures.
            get { return m_maxValue.ToString(); }
        }

        [Binding]
        public string minimumLabel
        {
            get { return m_minValue.ToString(); }
        }

        private string m_ambiencePath;
        private string m_eventParameter;

        /// <summary>
        /// Header constructor. With isParameter false the row is label-only, with no ambience or
        /// parameter attached.
        /// </summary>
        public AmbiencePreviewParameterVM(string _itemName)
        {
            elementName = _itemName;
            isParameter = false;
        }

        public AmbiencePreviewParameterVM(ArdentAmbienceParameter _eventParam, Ambience _ambience)
        {
            isParameter = true;
            m_ambiencePath = _ambience.ambiencePath;
            m_eventParameter = _eventParam.eventParameter;
            minValue = _eventParam.paramMin;
            maxValue = _eventParam.paramMax;
            elementName = _eventParam.paramDisplayName;

            // Hidden parameters become read-only, and in debug builds their name gets a "
            // [HIDDEN]" tag. The popup builds no row for them in non-debug builds.
            if (_eventParam.paramHidden)
            {
                interactable = false;

                if (Debug.isDebugBuild)
                    elementName += " [HIDDEN]";
            }

            isGlobal = _eventParam.isGlobal;
            // Looked up by the FMOD parameter name, the name ChangeParameter keys it by.
            float result = AmbienceController.Instance.GetCurrentValueOfGlobalParameter(m_eventParameter);

            // A result of -1 counts as no stored value. Such a global parameter then starts at its
            // default, just like every non-global one.
            if (isGlobal && result != -1)
                currentValue = result;
            else
                currentValue = _eventParam.paramDefaultValue;
        }

        [Binding]
        public void OnApplyButtonPressed()
        {
            // Sends the FMOD parameter name; the display name is only shown.
            AmbienceController.Instance.ChangeParameter(m_ambiencePath, m_eventParameter, currentValue, isGlobal);
        }
    }
}
