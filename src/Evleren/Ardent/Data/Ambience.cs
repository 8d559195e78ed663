/*
 * Serializable data holders for audio. An ambience pairs a display name with an FMOD event path
 * and a list of parameter settings. Two parameter types describe an FMOD parameter with a minimum
 * and maximum: the ambience one carries a default value plus display name and hidden flag, and the
 * interactable one carries a set value. Each parameter type has a copy constructor that copies its
 * fields one by one.
 */
using System.Collections.Generic;
using UnityEngine;
using BugsnagUnity;
using System;

namespace Evleren.Ardent.Data
{
    [System.Serializable]
    public class Ambience
    {
        public string ambienceName = string.Empty;
        [FMODUnity.EventRef]
        public string ambiencePath = string.Empty;

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to it or iterate it without
        /// a null check.
        /// </summary>
        public List<ArdentAmbienceParameter> parameterList = new List<ArdentAmbienceParameter>();
    }

    [System.Serializable]
    public class ArdentAmbienceParameter
    {
        [FMODUnity.ParamRef]
        public string eventParameter;
        public string paramDisplayName;
        public bool isGlobal;
        public bool paramHidden;
        public float paramDefaultValue;
        public float paramMin;
        public float paramMax;

        public ArdentAmbienceParameter()
        {

        }

        /// <summary>
        /// All fields are strings or value types, so this field-by-field copy leaves nothing that
        /// can be changed in the source through the copy.
        /// </summary>
        public ArdentAmbienceParameter(ArdentAmbienceParameter _toCopy)
        {
            this.eventParameter = _toCopy.eventParameter;
            this.paramDisplayName = _toCopy.paramDisplayName;
            this.isGlobal = _toCopy.isGlobal;
            this.paramHidden = _toCopy.paramHidden;
            this.paramDefaultValue = _toCopy.paramDefaultValue;
            this.paramMin = _toCopy.paramMin;
            this.paramMax = _toCopy.paramMax;
        }
    }

    [System.Serializable]
    public class ArdentInteractableAudioParameter
    {
        [FMODUnity.ParamRef]
        public string eventParameter;
        public bool isGlobal;
        public float paramValue;
        public float paramMin;
        public float paramMax;

        public ArdentInteractableAudioParameter()
        {

        }

        /// <summary>
        /// Same field-by-field copy as the ambience parameter, without the display name and hidden
        /// flag, and with the set value in place of a default.
        /// </summary>
        public ArdentInteractableAudioParameter(ArdentInteractableAudioParameter _toCopy)
        {
            this.eventParameter = _toCopy.eventParameter;
            this.isGlobal = _toCopy.isGlobal;
            this.paramValue = _toCopy.paramValue;
            this.paramMin = _toCopy.paramMin;
            this.paramMax = _toCopy.paramMax;
        }
    }
}
