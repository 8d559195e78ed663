// Stand-in for the engine's obsolete WWW: reads a local path (plain or file://) or fetches http(s) on a worker; a
// coroutine that yields it resumes once it is done (it is an IEnumerator that keeps waiting, as the engine's is).
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IEnumerator
    {
        private readonly Task<byte[]> m_task;

        public WWW(string _url)
        {
            m_task = Task.Run(() => Fetch(_url));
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

        private static async Task<byte[]> Fetch(string _url)
        {
            if (_url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || _url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return await Networking.UnityWebRequest.client.GetByteArrayAsync(_url).ConfigureAwait(false);
            }
            string path = _url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(_url).LocalPath : _url;
            return await File.ReadAllBytesAsync(path).ConfigureAwait(false);
        }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !m_task.IsCompleted; }
        void IEnumerator.Reset() { }
    }
}
