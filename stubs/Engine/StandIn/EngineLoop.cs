// Stand-in for the engine's player loop: the host (and tests) drive frames through this class. Each frame runs Start
// for new behaviours, FixedUpdate, Update, main-thread callbacks (awaits resume here, as in the engine), coroutines,
// LateUpdate, end-of-frame coroutines and pending destroys, then advances Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class EngineLoop
    {
        private enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Routine, Operation }

        private sealed class State
        {
            public bool awoken;
            public bool enabledCalled;
            public bool started;
        }

        private sealed class Pending
        {
            public Coroutine coroutine;
            public Wait wait;
            public float until;
            public object target;
        }

        private static readonly Dictionary<Component, State> s_states = new Dictionary<Component, State>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Pending> s_coroutines = new List<Pending>();
        private static readonly List<(Object target, float at)> s_destroys = new List<(Object, float)>();
        private static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly MainThreadContext s_context = new MainThreadContext();

        /// <summary>Every line logged through Debug, for the host and tests to read.</summary>
        public static readonly List<(LogType type, string message)> log = new List<(LogType, string)>();
        /// <summary>When set, only exceptions are written to the console (the log list still gets every line).</summary>
        public static bool quiet;

        /// <summary>Makes the calling thread the main thread: awaits started on it resume inside the frame loop.</summary>
        public static void Install()
        {
            SynchronizationContext.SetSynchronizationContext(s_context);
        }

        /// <summary>Queues an action to run on the main thread in the next frame (safe from any thread).</summary>
        public static void Post(Action _action) { s_posted.Enqueue(_action); }

        internal static void Record(LogType _type, string _message)
        {
            lock (log) log.Add((_type, _message));
        }

        #region Frames

        /// <summary>Runs the action as main-thread code, so that awaits in it resume in the frame loop; the calling
        /// thread's own SynchronizationContext is back when it returns.</summary>
        public static void Run(Action _action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            Install();
            try
            {
                _action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Runs one frame.</summary>
        public static void Step() { Run(Frame); }

        private static void Frame()
        {
            RunDestroys();
            RunStarts();
            Send("FixedUpdate");
            RunCoroutines(Wait.FixedUpdate);
            Send("Update");
            RunPosted();
            RunCoroutines(Wait.NextFrame);
            Send("LateUpdate");
            // No render step comes between LateUpdate and the end-of-frame coroutines here,
            // whereas Unity resumes WaitForEndOfFrame only after the frame has been rendered.
            RunCoroutines(Wait.EndOfFrame);
            RunDestroys();
            // Game time moves only when a frame is stepped, by one Time.deltaTime at the frame's
            // end. This differs from Unity, whose frames follow real elapsed time.
            Time.time += Time.deltaTime;
            Time.frameCount++;
        }

        /// <summary>Runs frames until the condition holds; false when the real-time limit passes first.</summary>
        public static bool RunUntil(Func<bool> _condition, double _timeoutSeconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!_condition())
            {
                if (watch.Elapsed.TotalSeconds > _timeoutSeconds) return false;
                Step();
                if (s_posted.IsEmpty) Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int _count)
        {
            for (int i = 0; i < _count; i++) Step();
        }

        /// <summary>Destroys every object and forgets all frame state (a fresh, empty scene).</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                if (gameObject.transform.parent == null) gameObject.DestroyNow();
            }
            s_states.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroys.Clear();
            while (s_posted.TryDequeue(out _)) { }
            lock (log) log.Clear();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                State state = s_states[behaviour];
                if (!state.started && behaviour.isActiveAndEnabled && !behaviour.destroyed)
                {
                    state.started = true;
                    object result = Send(behaviour, "Start");
                    if (result is IEnumerator routine) behaviour.StartCoroutine(routine);
                }
            }
        }

        private static void Send(string _message)
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (s_states.TryGetValue(behaviour, out State state) && state.started && behaviour.isActiveAndEnabled && !behaviour.destroyed)
                {
                    Send(behaviour, _message);
                }
            }
        }

        private static void RunPosted()
        {
            int count = s_posted.Count;
            for (int i = 0; i < count && s_posted.TryDequeue(out Action action); i++)
            {
                Guard(action);
            }
        }

        private static void RunDestroys()
        {
            foreach (var destroy in s_destroys.Where(_d => _d.at <= Time.time).ToArray())
            {
                s_destroys.Remove(destroy);
                Guard(() => Object.DestroyImmediate(destroy.target));
            }
        }

        private static void Guard(Action _action)
        {
            try
            {
                _action();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception);
            }
        }

        #endregion

        #region Messages

        /// <summary>Calls a message method (Awake, Start, Update, ...) declared anywhere up the behaviour's class chain.</summary>
        internal static object Send(MonoBehaviour _behaviour, string _message)
        {
            MethodInfo method = FindMessage(_behaviour.GetType(), _message);
            if (method == null) return null;
            object result = null;
            Guard(() => result = method.Invoke(_behaviour, null));
            return result;
        }

        /// <summary>The app gains or loses focus: OnApplicationFocus(bool) on every active behaviour that declares it.</summary>
        public static void SendApplicationFocus(bool _focus)
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour.isActiveAndEnabled || behaviour.destroyed) continue;
                MethodInfo method = FindMessage(behaviour.GetType(), "OnApplicationFocus", typeof(bool));
                if (method != null) Guard(() => method.Invoke(behaviour, new object[] { _focus }));
            }
        }

        private static MethodInfo FindMessage(Type _type, string _message, params Type[] _parameters)
        {
            if (s_messages.TryGetValue((_type, _message), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type type = _type; type != null && type != typeof(MonoBehaviour) && found == null; type = type.BaseType)
            {
                found = type.GetMethod(_message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, _parameters, null);
            }
            s_messages[(_type, _message)] = found;
            return found;
        }

        /// <summary>Awake once, then OnEnable when the component is enabled and active.</summary>
        internal static void Awaken(Component _component)
        {
            if (!(_component is MonoBehaviour behaviour)) return;
            if (!s_states.TryGetValue(behaviour, out State state))
            {
                state = new State();
                s_states[behaviour] = state;
                s_behaviours.Add(behaviour);
            }
            if (!state.awoken)
            {
                state.awoken = true;
                Send(behaviour, "Awake");
            }
            if (!state.enabledCalled && behaviour.isActiveAndEnabled && !behaviour.destroyed)
            {
                state.enabledCalled = true;
                Send(behaviour, "OnEnable");
            }
        }

        /// <summary>OnDisable for a component that had OnEnable; its coroutines stop when its object goes inactive.</summary>
        internal static void Disable(Component _component)
        {
            if (!(_component is MonoBehaviour behaviour) || !s_states.TryGetValue(behaviour, out State state)) return;
            if (!behaviour.gameObject.activeInHierarchy || behaviour.destroyed) StopCoroutines(behaviour, null);
            if (state.enabledCalled)
            {
                state.enabledCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void Destroyed(Component _component)
        {
            if (!(_component is MonoBehaviour behaviour) || !s_states.TryGetValue(behaviour, out State state)) return;
            StopCoroutines(behaviour, null);
            if (state.awoken) Send(behaviour, "OnDestroy");
            s_states.Remove(behaviour);
            s_behaviours.Remove(behaviour);
        }

        internal static void ScheduleDestroy(Object _target, float _delay) { s_destroys.Add((_target, Time.time + _delay)); }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            Coroutine coroutine = new Coroutine(_owner, _routine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour _owner, Coroutine _only)
        {
            foreach (Pending pending in s_coroutines.Where(_p => _p.coroutine.owner == _owner && (_only == null || _p.coroutine == _only)).ToArray())
            {
                pending.coroutine.finished = true;
                s_coroutines.Remove(pending);
            }
        }

        /// <summary>Runs the coroutine's innermost routine to its next yield and files it under what it waits for.</summary>
        private static void Advance(Coroutine _coroutine)
        {
            while (_coroutine.stack.Count > 0)
            {
                IEnumerator routine = _coroutine.stack.Peek();
                bool more = false;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    _coroutine.stack.Clear();
                    break;
                }
                if (!more)
                {
                    _coroutine.stack.Pop();
                    continue;
                }
                object current = routine.Current;
                if (current is IEnumerator nested)
                {
                    _coroutine.stack.Push(nested);
                    continue;
                }
                s_coroutines.Add(Park(_coroutine, current));
                return;
            }
            _coroutine.finished = true;
        }

        private static Pending Park(Coroutine _coroutine, object _current)
        {
            Pending pending = new Pending { coroutine = _coroutine, wait = Wait.NextFrame, target = _current };
            switch (_current)
            {
                case WaitForSeconds seconds: pending.wait = Wait.Seconds; pending.until = Time.time + seconds.seconds; break;
                case WaitForEndOfFrame _: pending.wait = Wait.EndOfFrame; break;
                case WaitForFixedUpdate _: pending.wait = Wait.FixedUpdate; break;
                case Coroutine _: pending.wait = Wait.Routine; break;
                case AsyncOperation _: pending.wait = Wait.Operation; break;
            }
            return pending;
        }

        /// <summary>Resumes the parked coroutines whose wait is over; NextFrame also covers seconds, routines and operations.</summary>
        private static void RunCoroutines(Wait _kind)
        {
            foreach (Pending pending in s_coroutines.ToArray())
            {
                if (!s_coroutines.Contains(pending) || !Ready(pending, _kind)) continue;
                s_coroutines.Remove(pending);
                Advance(pending.coroutine);
            }
        }

        private static bool Ready(Pending _pending, Wait _kind)
        {
            if (_kind != Wait.NextFrame) return _pending.wait == _kind;
            switch (_pending.wait)
            {
                case Wait.NextFrame: return true;
                case Wait.Seconds: return Time.time >= _pending.until;
                case Wait.Routine: return ((Coroutine)_pending.target).finished;
                case Wait.Operation: return ((AsyncOperation)_pending.target).isDone;
                default: return false;
            }
        }

        #endregion

        /// <summary>Sends continuations of awaits on the main thread into the frame loop, as the engine does.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback _callback, object _state) { s_posted.Enqueue(() => _callback(_state)); }

            public override SynchronizationContext CreateCopy() { return this; }
        }
    }
}
