// Stand-in for the engine's UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP through one shared HttpClient,
// sent on a worker; the operation completes (and raises `completed`) on the main thread in the frame loop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        /// <summary>The one HttpClient the stand-in sends through (no proxy: every address here is local).</summary>
        internal static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

        private readonly string m_url;
        private readonly string m_method;
        private readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation m_operation;

        public UnityWebRequest(string _url, string _method)
        {
            m_url = _url;
            m_method = _method;
        }

        public Uri uri { get { return new Uri(m_url); } }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        /// <summary>The status line ("HTTP/1.1 404 Not Found") for an HTTP error, the failure for a network error, else null.</summary>
        public string error { get; private set; }
        /// <summary>True when nothing answered: no host, connection refused, timeout or abort.</summary>
        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Get(string _uri)
        {
            return new UnityWebRequest(_uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>Sends the text form-encoded, as the engine does.</summary>
        public static UnityWebRequest Post(string _uri, string _postData)
        {
            UnityWebRequest request = new UnityWebRequest(_uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer() };
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(_postData ?? string.Empty)));
            request.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public static string EscapeURL(string _text) { return WebUtility.UrlEncode(_text); }

        /// <summary>A header set here wins over the upload handler's content type.</summary>
        public void SetRequestHeader(string _name, string _value)
        {
            m_headers.RemoveAll(_h => string.Equals(_h.Key, _name, StringComparison.OrdinalIgnoreCase));
            m_headers.Add(new KeyValuePair<string, string>(_name, _value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            }
            m_operation = new UnityWebRequestAsyncOperation();
            Task.Run(Send);
            return m_operation;
        }

        /// <summary>Aborts a running request and disposes the handlers; their data cannot be read afterwards.</summary>
        public void Dispose()
        {
            m_cancel.Cancel();
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(m_method), m_url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (KeyValuePair<string, string> header in m_headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private async Task Send()
        {
            try
            {
                using (HttpRequestMessage message = BuildMessage())
                using (HttpResponseMessage response = await client.SendAsync(message, m_cancel.Token).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(m_cancel.Token).ConfigureAwait(false);
                    downloadHandler?.Receive(body);
                    responseCode = (long)response.StatusCode;
                    if (responseCode >= 400)
                    {
                        error = string.Format("HTTP/{0}.{1} {2} {3}", response.Version.Major, response.Version.Minor, responseCode, response.ReasonPhrase);
                    }
                }
            }
            catch (Exception exception)
            {
                responseCode = 0;
                isNetworkError = true;
                error = exception.Message;
            }
            m_operation.Complete();
        }
    }

    /// <summary>What SendWebRequest returns; done once the response (or the failure) is in.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }
}
