// Stand-in for the FMOD for Unity components and attributes (namespace FMODUnity): the event emitter, the local and
// global parameter triggers, and the EventRef/ParamRef field attributes. Playing events are kept in StandIn.FmodState;
// nothing is heard.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>Marks a string field that holds an event path (event:/...).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute
    {
    }

    /// <summary>Marks a string field that holds a parameter name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ParamRefAttribute : Attribute
    {
    }

    /// <summary>Plays one event: an instance exists (IsPlaying) between Play and Stop.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event = string.Empty;

        [NonSerialized] private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();
        [NonSerialized] private FmodEvent m_instance;

        /// <summary>Stops what plays and sets the event the next Play starts.</summary>
        public void ChangeEvent(string _path)
        {
            Stop();
            Event = _path;
        }

        /// <summary>Starts the event (one already playing goes on); does nothing without an event.</summary>
        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            lock (FmodState.sync)
            {
                if (m_instance != null && m_instance.path == Event) return;
                FmodState.events.Remove(m_instance);
                m_instance = new FmodEvent { path = Event, parameters = new Dictionary<string, float>(m_parameters) };
                FmodState.events.Add(m_instance);
            }
        }

        public void Stop()
        {
            lock (FmodState.sync)
            {
                FmodState.events.Remove(m_instance);
                m_instance = null;
            }
        }

        public bool IsPlaying()
        {
            return m_instance != null;
        }

        /// <summary>Sets a parameter of this emitter's event, now and for later plays.</summary>
        public void SetParameter(string _name, float _value)
        {
            lock (FmodState.sync)
            {
                m_parameters[_name] = _value;
                if (m_instance != null) m_instance.parameters[_name] = _value;
            }
        }

        private void OnDestroy()
        {
            Stop();
        }
    }

    /// <summary>Sets its listed parameter values on their emitters when triggered.</summary>
    public class StudioParameterTrigger : MonoBehaviour
    {
        [Serializable]
        public class Target
        {
            public StudioEventEmitter emitter;
            [ParamRef] public string parameter;
            public float value;
        }

        public List<Target> targets = new List<Target>();

        public void TriggerParameters()
        {
            foreach (Target target in targets)
            {
                if (target.emitter != null) target.emitter.SetParameter(target.parameter, target.value);
            }
        }
    }

    /// <summary>Sets one global parameter to a value when triggered.</summary>
    public class StudioGlobalParameterTrigger : MonoBehaviour
    {
        [ParamRef] public string parameter;
        public float value;

        /// <summary>Resolves the parameter name; an empty name is an error.</summary>
        public void Lookup()
        {
            if (string.IsNullOrEmpty(parameter)) Debug.LogError("StudioGlobalParameterTrigger: no parameter name set on " + name);
        }

        public void TriggerParameters()
        {
            if (string.IsNullOrEmpty(parameter)) return;
            lock (FmodState.sync) FmodState.globals[parameter] = value;
        }
    }
}
