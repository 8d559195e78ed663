// Stand-in for the engine's obsolete WWW: reads a local path on a worker (the streaming assets are plain files here); a
// coroutine that yields it resumes once it is done (it is an IEnumerator that keeps waiting, as the engine's is).
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IEnumerator, IDisposable
    {
        private readonly Task<byte[]> m_task;

        public WWW(string _url)
        {
            m_task = Task.Run(() => File.ReadAllBytes(_url));
        }

        /// <summary>The bytes read; empty when the read failed (blocks until done).</summary>
        public byte[] bytes
        {
            get
            {
                try
                {
                    return m_task.Result;
                }
                catch (AggregateException)
                {
                    return new byte[0];
                }
            }
        }

        /// <summary>The failed read's message; null when the read succeeded (blocks until done).</summary>
        public string error
        {
            get
            {
                try
                {
                    m_task.Wait();
                    return null;
                }
                catch (AggregateException exception)
                {
                    return exception.InnerException.Message;
                }
            }
        }

        /// <summary>Frees the request; the stand-in holds nothing beyond the bytes read.</summary>
        public void Dispose() { }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !m_task.IsCompleted; }
        void IEnumerator.Reset() { }
    }
}
