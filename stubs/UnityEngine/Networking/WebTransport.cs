// Stand-in for the transport under Unity's UnityWebRequest and WWW: one shared HttpClient sends the
// request for real (file:// URLs are read from disk). Not a Unity API. The task is registered with the
// player loop, which waits for it at the start of the next frame, so a request finishes within one frame.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebResult
    {
        public long responseCode;
        public byte[] data = new byte[0];
        public string networkError;
        public string statusLine;
    }

    internal static class WebTransport
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        /// <summary>Starts the request and tracks it with the player loop; never throws, errors land in the result.</summary>
        internal static Task<WebResult> Start(string method, string url, byte[] body, string contentType, int timeoutSeconds)
        {
            Task<WebResult> task = Run(method, url, body, contentType, timeoutSeconds);
            EngineLoop.TrackTask(task);
            return task;
        }

        private static async Task<WebResult> Run(string method, string url, byte[] body, string contentType, int timeoutSeconds)
        {
            WebResult result = new WebResult();
            Uri uri;
            // Names under the reserved .example domain (the scripts' placeholder hosts) never resolve:
            // they are answered without a lookup, so no run calls them.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                result.networkError = "Cannot resolve destination host";
                return result;
            }
            if (uri.IsFile)
            {
                try { result.data = await Task.Run(() => File.ReadAllBytes(uri.LocalPath)).ConfigureAwait(false); result.responseCode = 200; }
                catch (Exception) { result.networkError = "Cannot connect to destination host"; }
                return result;
            }
            using (CancellationTokenSource cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), uri))
            {
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    if (contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                try
                {
                    using (HttpResponseMessage response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        result.data = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                        result.responseCode = (long)response.StatusCode;
                        result.statusLine = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (OperationCanceledException) { result.networkError = "Request timeout"; }
                catch (HttpRequestException e)
                {
                    SocketException socket = e.InnerException as SocketException;
                    bool unresolved = socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.NoData);
                    result.networkError = unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host";
                }
                catch (Exception) { result.networkError = "Cannot connect to destination host"; }
            }
            return result;
        }

        /// <summary>Reads width and height from a PNG or JPEG header; false when the data is neither.</summary>
        internal static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 8 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                byte marker = d[i + 1];
                int length = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = d[i + 5] << 8 | d[i + 6];
                    width = d[i + 7] << 8 | d[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }
    }
}
