// Stand-in for Unity's device classes: Input (no tilt, orientation unknown; no key is down but one the
// player loop presses for a frame, EngineLoop.PressKey), KeyCode, DeviceOrientation, Screen (a
// 1920x1080 screen), SleepTimeout and SystemInfo (read from the machine).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        F = 102,
        Insert = 277
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public static class Input
    {
        public static Vector3 acceleration { get { return Vector3.zero; } }

        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }

        private static KeyCode pressedKey;
        private static int pressedFrame = -1;

        internal static void Press(KeyCode key, int frame) { pressedKey = key; pressedFrame = frame; }

        public static bool GetKeyDown(KeyCode key) { return key == pressedKey && Time.frameCount == pressedFrame; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }

        public static int height { get { return 1080; } }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }

        /// <summary>MHz; .NET does not report it, so 0 (Unity's answer when unknown).</summary>
        public static int processorFrequency { get { return 0; } }

        public static int processorCount { get { return Environment.ProcessorCount; } }

        public static string deviceModel { get { return "PC"; } }

        /// <summary>MB of memory available to the process.</summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }
}
