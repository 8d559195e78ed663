// Stand-in for the engine's upload and download handlers of UnityWebRequest (UploadHandlerRaw, DownloadHandlerBuffer).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;

        /// <summary>Sent as the Content-Type header unless the request sets one itself.</summary>
        public string contentType { get; set; }

        public void Dispose() { payload = null; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] _data) { payload = _data; }
    }

    public class DownloadHandler : IDisposable
    {
        private byte[] m_data;
        private bool m_disposed;

        /// <summary>The body as UTF-8 text ("" before anything arrived); throws once the request is disposed.</summary>
        public string text
        {
            get
            {
                if (m_disposed) throw new ObjectDisposedException(GetType().Name, "The download handler was disposed with its UnityWebRequest.");
                return m_data == null ? string.Empty : Encoding.UTF8.GetString(m_data);
            }
        }

        internal void Receive(byte[] _data) { m_data = _data; }

        public void Dispose()
        {
            m_disposed = true;
            m_data = null;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
