// Stand-in for UnityEngine.Application: an Android player. persistentDataPath comes from the setting
// GAME_DATA_PATH (default: a folder under the system temp folder); OpenURL and Quit are logged.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Answers platform and build queries with fixed or settable values, and passes Quit and log
    /// lines on to EngineLoop and to the listeners of quitting and logMessageReceived.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        English = 10
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string dataPath;

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string configured = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    dataPath = string.IsNullOrEmpty(configured) ? Path.Combine(Path.GetTempPath(), "game-data") : configured;
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }

        /// <summary>
        /// Unity keeps a separate cache folder, but here this is the persistent data folder itself.
        /// </summary>
        public static string temporaryCachePath { get { return persistentDataPath; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return true; } }
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.example.game";
        public static string productName { get; set; } = "Game";
        public static string unityVersion { get { return "2017.4"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Ignored here, whereas Unity changes how stack traces are captured for that log type.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        /// <summary>Sends OnApplicationQuit and the quitting event; the process itself goes on (the host decides).</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.SendQuit();
            if (quitting != null) quitting();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }
}
