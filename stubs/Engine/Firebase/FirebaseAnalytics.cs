// Stand-in for Firebase Analytics (namespace Firebase.Analytics): each event is logged with its parameters through
// Debug.Log and kept in FirebaseAnalytics.loggedEvents; nothing is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public sealed class Parameter
    {
        public Parameter(string _name, string _value)
        {
            Name = _name;
            Value = _value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public static class FirebaseAnalytics
    {
        public const string EventLogin = "login";

        /// <summary>Stand-in only: every event logged so far, in order (lock the list to read it while others log).</summary>
        public static readonly List<(string name, Parameter[] parameters)> loggedEvents = new List<(string, Parameter[])>();

        public static void LogEvent(string _name)
        {
            LogEvent(_name, new Parameter[0]);
        }

        public static void LogEvent(string _name, params Parameter[] _parameters)
        {
            Parameter[] parameters = (_parameters ?? new Parameter[0]).ToArray();
            lock (loggedEvents) loggedEvents.Add((_name, parameters));
            Debug.Log("Analytics event " + _name + "(" + string.Join(", ", parameters.Select(_p => _p.Name + "=" + _p.Value)) + ")");
        }
    }
}
