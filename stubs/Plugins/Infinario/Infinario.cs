// Stand-in for the Infinario analytics plug-in: its service isn't here, and the game only keeps a
// reference to it. Utils holds the notch device list the game downloads (lower case) and checks the
// device model against it.
using System;
using UnityEngine;

namespace Infinario
{
    public class Infinario
    {
    }

    public static class Utils
    {
        public static string s_notchDevices;

        public static bool IsNotchDevice()
        {
            string model = (SystemInfo.deviceModel ?? string.Empty).Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(s_notchDevices) || model.Length == 0) return false;
            foreach (string device in s_notchDevices.Split(new[] { '\n', '\r', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (device.Trim() == model) return true;
            }
            return false;
        }

        public static bool isIpad()
        {
            return (SystemInfo.deviceModel ?? string.Empty).StartsWith("iPad", StringComparison.Ordinal);
        }
    }
}
