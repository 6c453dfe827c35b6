// Stand-in for Unity's UnityWebRequest, UnityWebRequestAsyncOperation and DownloadHandler: a real HTTP
// request through the shared HttpClient (WebTransport). It finishes in the frame after the one it was
// sent in (never sooner, as in Unity); a refused connection or an HTTP error status is reported through
// isNetworkError / isHttpError and error, never as an exception.
using System;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal Func<byte[]> m_Source;

        public byte[] data { get { return (m_Source != null ? m_Source() : null) ?? new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(data); } }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(() => request.isDone) { webRequest = request; }

        public UnityWebRequest webRequest { get; private set; }
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly string m_Method;
        private readonly byte[] m_Body;
        private readonly string m_ContentType;
        private Task<WebResult> m_Task;
        private int m_SentFrame;
        private UnityWebRequestAsyncOperation m_Operation;

        private UnityWebRequest(string url, string method, byte[] body, string contentType)
        {
            this.url = url;
            m_Method = method;
            m_Body = body;
            m_ContentType = contentType;
            downloadHandler = new DownloadHandler { m_Source = () => Result != null ? Result.data : null };
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", null, null); }

        /// <summary>Sends the form's fields url-encoded, with the form's Content-Type, as Unity does.</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST", formData.data, formData.headers["Content-Type"]);
        }

        public string url { get; set; }

        public bool chunkedTransfer { get; set; } = true;

        /// <summary>Seconds before the request is aborted; 0 waits without limit.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        private WebResult Result { get { return m_Task != null && m_Task.IsCompleted && Time.frameCount != m_SentFrame ? m_Task.Result : null; } }

        public bool isDone { get { return Result != null; } }

        public bool isNetworkError { get { return Result != null && Result.networkError != null; } }

        public bool isHttpError { get { return Result != null && Result.networkError == null && Result.responseCode >= 400; } }

        public long responseCode { get { return Result != null ? Result.responseCode : 0; } }

        public string error
        {
            get
            {
                if (isNetworkError) return Result.networkError;
                if (isHttpError) return "HTTP/1.1 " + Result.statusLine;
                return null;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) return m_Operation;
            m_Operation = new UnityWebRequestAsyncOperation(this);
            m_SentFrame = Time.frameCount;
            m_Task = WebTransport.Start(m_Method, url, m_Body, m_ContentType, timeout);
            return m_Operation;
        }

        public AsyncOperation Send() { return SendWebRequest(); }

        public void Dispose() { }
    }
}
