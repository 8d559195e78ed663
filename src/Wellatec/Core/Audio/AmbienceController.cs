/*
 * Plays one ambience event at a time through the StudioEventEmitter on the same object and lets
 * callers change its parameters. The first instance to run Awake becomes the shared Instance, and
 * later ones remove this component. PlayAmbience switches the emitter's event and starts it, while
 * StopAmbience stops it and clears the event path. ChangeParameter acts only while the named event
 * is the one playing. Global parameter changes go through StudioGlobalParameterTrigger components
 * added to this object on demand, one per parameter name, and GetCurrentValueOfGlobalParameter
 * reads their values back.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using FMODUnity;

namespace Wellatec.Core.Audio
{
    /// <summary>
    /// This component utilizes the FMOD AudioSystem and Unity components to play an ambience sound path
    /// </summary>
    [RequireComponent(typeof(StudioEventEmitter))]
    [RequireComponent(typeof(StudioParameterTrigger))]
    public class AmbienceController : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// Set by the first AmbienceController to run Awake, and other scripts reach the controller
        /// through it.
        /// </summary>
        public static AmbienceController Instance { get; private set; }
        #endregion

        #region Private Objects
        private StudioEventEmitter m_ambienceEmitter;
        private StudioParameterTrigger m_parameterTrigger;

        // This list keeps track of the globalparamtriggers created by ChangeParameter
        private List<StudioGlobalParameterTrigger> m_globalParamTriggers = new List<StudioGlobalParameterTrigger>();
        #endregion

        #region Unity Callbacks
        private void Awake()
        {

            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
            }

            m_ambienceEmitter = GetComponent<StudioEventEmitter>();
            m_parameterTrigger = GetComponent<StudioParameterTrigger>();
        }
        #endregion

        public void PlayAmbience(string _ambience)
        {
            // A path without 'AMB' only logs a warning and is still played if it is non-empty. A
            // null path warns here and is then skipped by the next check.
            if (_ambience == null || !_ambience.Contains("AMB"))
            {
                Debug.LogWarning("AmbienceController: PlayAmbience was called with an event path that does not contain 'AMB' - " + _ambience);
            }

            // Requesting the event already on the emitter does nothing, so a repeated call does
            // not restart the ambience.
            if (!string.IsNullOrEmpty(_ambience) && _ambience != m_ambienceEmitter.Event)
            {
                Debug.Log("AmbienceController: Now playing " + _ambience + ".");

                m_ambienceEmitter.ChangeEvent(_ambience);
                m_ambienceEmitter.Play();
            }
        }

        public void StopAmbience()
        {
            if (m_ambienceEmitter.IsPlaying())
            {
                Debug.Log("AmbienceController: Stopping.");

                m_ambienceEmitter.Stop();
                // Clearing the path lets a later PlayAmbience with the same event pass the
                // equality check and start again.
                m_ambienceEmitter.Event = "";
            }
        }

        public void ChangeParameter(string _ambience, string _parameterName, float _value, bool _global)
        {
            // Calls are dropped silently unless the emitter is playing and _ambience names its
            // current event.
            if (m_ambienceEmitter.IsPlaying())
            {
                if (_ambience == m_ambienceEmitter.Event)
                {
                    if (_global)
                    {
                        // There is one trigger per parameter name. An existing trigger is reused;
                        // otherwise a new component is added to this GameObject and kept in the
                        // list.
                        StudioGlobalParameterTrigger globalParamTrigger = m_globalParamTriggers.Find((StudioGlobalParameterTrigger trigger) => trigger.parameter == _parameterName);
                        if (globalParamTrigger == null)
                        {
                            m_globalParamTriggers.Add(gameObject.AddComponent<StudioGlobalParameterTrigger>());
                            SetGlobalParameterTrigger(m_globalParamTriggers[m_globalParamTriggers.Count - 1], _parameterName, _value);
                        }
                        else
                        {
                            SetGlobalParameterTrigger(globalParamTrigger, _parameterName, _value);
                        }
                    }
                    else
                    {
                        m_ambienceEmitter.SetParameter(_parameterName, _value);
                        m_parameterTrigger.TriggerParameters();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value last sent through ChangeParameter for a global parameter, read from
        /// the trigger's own field, or -1 when no trigger was ever created for that name.
        /// </summary>
        public float GetCurrentValueOfGlobalParameter(string _parameterName)
        {
            StudioGlobalParameterTrigger globalParamTrigger = m_globalParamTriggers.Find((StudioGlobalParameterTrigger trigger) => trigger.parameter == _parameterName);

            // Global parameter triggers weren't created. Let's just return -1.
            if (globalParamTrigger == null)
            {
                return -1.0f;
            }
            else
            {
                return globalParamTrigger.value;
            }

        }

        #region Private Functions
        private void SetGlobalParameterTrigger(StudioGlobalParameterTrigger _globalParamTrigger, string _parameterName, float _value)
        {
            _globalParamTrigger.parameter = _parameterName;
            _globalParamTrigger.value = _value;
            _globalParamTrigger.Lookup();
            _globalParamTrigger.TriggerParameters();
        }
        #endregion

        private void OnDestroy()
        {
            StopAmbience();
        }
    }
}
