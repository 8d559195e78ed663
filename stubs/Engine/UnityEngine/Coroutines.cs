// Stand-in for the engine's coroutine handle, yield instructions and AsyncOperation; StandIn.EngineLoop runs them.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float _seconds) { seconds = _seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal bool finished;
        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine) { owner = _owner; stack.Push(_routine); }
    }

    /// <summary>Finishes on a worker or the main thread; <see cref="completed"/> is raised on the main thread in the frame loop.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_completed;
        private volatile bool m_isDone;

        public bool isDone { get { return m_isDone; } }
        public float progress { get; protected set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_isDone) StandIn.EngineLoop.Post(() => value(this));
                else m_completed += value;
            }
            remove { m_completed -= value; }
        }

        /// <summary>Marks the operation done and raises <see cref="completed"/> on the main thread.</summary>
        protected internal void Complete()
        {
            progress = 1f;
            StandIn.EngineLoop.Post(() =>
            {
                m_isDone = true;
                Action<AsyncOperation> handlers = m_completed;
                m_completed = null;
                handlers?.Invoke(this);
            });
        }
    }
}
