// Stand-in for the BugsnagUnity crash reporter: nothing is sent; each notified exception is kept in a list and logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BugsnagUnity
{
    public static class Bugsnag
    {
        /// <summary>Every exception passed to Notify, in order (tests read and clear it).</summary>
        public static readonly List<Exception> notified = new List<Exception>();
        /// <summary>The user set by SetUser: id, email, name.</summary>
        public static (string id, string email, string name) user { get; private set; }

        public static void Notify(Exception _exception)
        {
            lock (notified) notified.Add(_exception);
            Debug.Log("Bugsnag notify: " + _exception.GetType().Name + ": " + _exception.Message);
        }

        public static void SetUser(string _id, string _email, string _name) { user = (_id, _email, _name); }

        /// <summary>Nothing is sent, so there is no session to end.</summary>
        public static void StopSession() { }
    }
}
