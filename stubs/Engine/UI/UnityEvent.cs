// Stand-in for the engine's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners
// (AddListener, RemoveAllListeners, Invoke); runtime listeners are not serialized, so a copy starts without them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 _arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 _arg0, T1 _arg1, T2 _arg2);

    /// <summary>Holds the runtime listeners; Invoke calls a snapshot in the order they were added.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_listeners;

        protected void Add(Delegate _listener)
        {
            if (m_listeners == null) m_listeners = new List<Delegate>();
            m_listeners.Add(_listener);
        }

        protected Delegate[] Listeners() { return m_listeners == null ? new Delegate[0] : m_listeners.ToArray(); }

        public void RemoveAllListeners() { m_listeners?.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction _call) { Add(_call); }

        public void Invoke()
        {
            foreach (Delegate listener in Listeners()) ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> _call) { Add(_call); }

        public void Invoke(T0 _arg0)
        {
            foreach (Delegate listener in Listeners()) ((UnityAction<T0>)listener)(_arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> _call) { Add(_call); }

        public void Invoke(T0 _arg0, T1 _arg1, T2 _arg2)
        {
            foreach (Delegate listener in Listeners()) ((UnityAction<T0, T1, T2>)listener)(_arg0, _arg1, _arg2);
        }
    }
}
