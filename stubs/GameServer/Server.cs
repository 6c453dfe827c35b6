// Stand-in for the game's HTTP server: an HttpListener on 127.0.0.1 that answers the CDN file, the
// data files and their hashes, the news, the internet check and requestHandler.php (Requests.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
    public partial class Server : IDisposable
    {
        public static readonly string[] DataFiles = { "units", "bosses", "consumables", "challengeConsumables", "saves", "botSettings", "ranks" };

        readonly HttpListener listener = new HttpListener();
        volatile bool stopping;
        readonly object gate = new object();

        public int Port { get; }
        public string Address => "http://127.0.0.1:" + Port;
        /// <summary>When set, the login (0) and the keep-alive (8) answer maintenance:1.</summary>
        public bool Maintenance { get; set; }
        /// <summary>The gameVersion hashes.dat serves; a client with an older GameSettings.gameVersion shows the version check.</summary>
        public int GameVersion { get; set; } = 20;
        /// <summary>Hours until maintenance that the keep-alive (8) warns of; 0: no warning.</summary>
        public int WarnMaintenance { get; set; }
        public string DataFolder { get; }
        public GameData Data { get; }
        /// <summary>The player record; null until the first request. A login with pid -1 (or an unknown pid/secret) replaces it.</summary>
        public PlayerRecord Player { get; private set; }
        public Random Random { get; set; } = new Random();
        /// <summary>Seconds added to the clock, so a test can let timers run out.</summary>
        public int TimeShift { get; set; }
        public int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + TimeShift;

        public Server(int port = 0)
        {
            Port = port > 0 ? port : FreePort();
            DataFolder = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "DataFiles");
            Data = new GameData(DataFolder);
            listener.Prefixes.Add(Address + "/");
        }

        /// <summary>
        /// A server set by GAME_SERVER_PORT (unset or 0: a free port), GAME_SERVER_MAINTENANCE (1: maintenance),
        /// GAME_SERVER_VERSION (unset: 20) and GAME_SERVER_WARN_MAINTENANCE (hours; unset: 0).
        /// </summary>
        public static Server FromEnvironment()
        {
            int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int port);
            int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_WARN_MAINTENANCE"), out int warn);
            Server server = new Server(port) { Maintenance = Environment.GetEnvironmentVariable("GAME_SERVER_MAINTENANCE") == "1", WarnMaintenance = warn };
            if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_VERSION"), out int version)) server.GameVersion = version;
            return server;
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "GameServer" }.Start();
        }

        public void Stop()
        {
            stopping = true;
            if (listener.IsListening)
            {
                listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (stopping)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            string text;
            try
            {
                // "//requestHandler.php" and "/requestHandler.php" are the same path.
                string path = string.Join("/", context.Request.RawUrl.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries));
                text = Answer(path, ReadForm(context.Request));
                context.Response.StatusCode = text == null ? 404 : 200;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
                text = e.Message;
            }
            byte[] body = Encoding.UTF8.GetBytes(text ?? "not found");
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>The body for a path (without leading slash), or null when there is nothing there.</summary>
        public string Answer(string path, Form form)
        {
            if (path.EndsWith("_domain.ini"))
            {
                return Address;
            }
            switch (path)
            {
                case "internetCheck.html": return "ok";
                case "requestHandler.php":
                    lock (gate)
                    {
                        return Handle(form);
                    }
                case "DataFiles/hashes.dat":
                    return "gameVersion:" + GameVersion + string.Concat(DataFiles.Select(n => ";" + n + ":" + Md5(n)));
                case "news/news.dat": return ReadFile("news");
                case "news/newsHash.dat": return Md5("news");
            }
            string name = path.StartsWith("DataFiles/") && path.EndsWith(".dat") ? path.Substring(10, path.Length - 14) : null;
            return DataFiles.Contains(name) ? ReadFile(name) : null;
        }

        string ReadFile(string name) => File.ReadAllText(Path.Combine(DataFolder, name + ".dat"));

        /// <summary>Lowercase hex md5 of a data file's bytes, as the client hashes its saved copy.</summary>
        public string Md5(string name) => Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(Path.Combine(DataFolder, name + ".dat"))));

        static Form ReadForm(HttpListenerRequest request)
        {
            Form form = new Form();
            form.AddEncoded(request.Url.Query.TrimStart('?'));
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string type = request.ContentType ?? string.Empty;
            if (type.StartsWith("multipart/form-data"))
            {
                string boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9).Trim('"');
                foreach (string part in body.Split(boundary))
                {
                    int split = part.IndexOf("\r\n\r\n");
                    Match name = Regex.Match(split < 0 ? string.Empty : part.Substring(0, split), "name=\"?([^\";\r\n]*)");
                    if (name.Success)
                    {
                        form.Add(name.Groups[1].Value, part.Substring(split + 4).TrimEnd('\r', '\n'));
                    }
                }
            }
            else
            {
                form.AddEncoded(body);
            }
            return form;
        }
    }

    /// <summary>The fields of a request; a field sent more than once ("areaIDs[]") keeps every value.</summary>
    public class Form
    {
        readonly Dictionary<string, List<string>> fields = new Dictionary<string, List<string>>();

        public void Add(string key, string value)
        {
            if (!fields.TryGetValue(key, out List<string> list))
            {
                fields[key] = list = new List<string>();
            }
            list.Add(value);
        }

        public void AddEncoded(string text)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                Add(Decode(kv[0]), kv.Length > 1 ? Decode(kv[1]) : string.Empty);
            }
        }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        public bool Has(string key) => fields.ContainsKey(key);

        public string this[string key] => fields.TryGetValue(key, out List<string> list) ? list[list.Count - 1] : null;

        public int Int(string key, int fallback = 0) => int.TryParse(this[key], out int value) ? value : fallback;

        public IEnumerable<string> All(string key) => fields.TryGetValue(key, out List<string> list) ? list : Enumerable.Empty<string>();
    }

    /// <summary>A reply in the client's "key:value;key:value" form. Values lose any ':' or ';'.</summary>
    public class Reply
    {
        readonly StringBuilder text = new StringBuilder();

        public Reply Add(string key, object value)
        {
            string s = Convert.ToString(value, CultureInfo.InvariantCulture).Replace(":", string.Empty).Replace(";", string.Empty);
            text.Append(key).Append(':').Append(s).Append(';');
            return this;
        }

        public override string ToString() => text.ToString();
    }
}
