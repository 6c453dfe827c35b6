// Stand-in for Unity's WWW (a CustomYieldInstruction that downloads a URL, file:// included) and WWWForm
// (fields sent url-encoded as application/x-www-form-urlencoded). The download is real (WebTransport)
// and finishes within one frame of the player loop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in m_Fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(pair.Key)).Append('=').Append(WebUtility.UrlEncode(pair.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Task<WebResult> m_Task;
        private readonly int m_SentFrame = Time.frameCount;

        public WWW(string url)
        {
            this.url = url;
            m_Task = WebTransport.Start("GET", url, null, null, 0);
        }

        public string url { get; private set; }

        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>As in Unity, the download finishes in a later frame than the one it was started in.</summary>
        public bool isDone { get { return m_Task.IsCompleted && Time.frameCount != m_SentFrame; } }

        private WebResult Result { get { return isDone ? m_Task.Result : null; } }

        /// <summary>Null on success; the connection failure, or the HTTP status line ("404 Not Found").</summary>
        public string error
        {
            get
            {
                WebResult r = Result;
                if (r == null) return null;
                if (r.networkError != null) return r.networkError;
                return r.responseCode >= 400 ? r.statusLine : null;
            }
        }

        public byte[] bytes { get { return Result != null ? Result.data : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        /// <summary>A new Texture2D of the downloaded PNG/JPEG's size; an 8x8 placeholder when the data is no image (as Unity's question mark).</summary>
        public Texture2D texture
        {
            get
            {
                int width, height;
                if (!WebTransport.ImageSize(bytes, out width, out height)) width = height = 8;
                return new Texture2D(width, height);
            }
        }

        public void Dispose() { }
    }
}
