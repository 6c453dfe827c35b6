using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared helpers: number and time formatting, Unix time, index and range checks, colours, layers,
/// transforms and UI rects, store and mail links.
/// </summary>
public static class Functions
{
    #region Formatting
    /// <summary>
    /// Groups thousands with a space, e.g. 1250000 gives "1 250 000". Afterscreen removes the spaces
    /// again before parsing a label back to a number.
    /// </summary>
    public static string FormatToCurrency(int value)
    {
        NumberFormatInfo format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        format.NumberGroupSeparator = " ";
        return value.ToString("#,0", format);
    }

    /// <summary>
    /// Counters animated as floats are shown rounded down, so a count-up never shows the target
    /// before it is reached.
    /// </summary>
    public static string FormatToCurrency(float value)
    {
        return FormatToCurrency(Mathf.FloorToInt(value));
    }

    /// <summary>
    /// Wraps text in a rich-text size tag, as Timer does for its unit labels.
    /// </summary>
    public static string FormatWithSize(string text, int size)
    {
        return "<size=" + size + ">" + text + "</size>";
    }

    /// <summary>
    /// A clock part, two digits with precedingZero: 5 gives "05", or "5" without.
    /// </summary>
    public static string FormatTo24HStyleTime(int value, bool precedingZero)
    {
        return precedingZero ? value.ToString("00") : value.ToString();
    }

    /// <summary>
    /// Formats a duration in seconds. With units it shows the two largest parts, the second one
    /// padded as Timer does: 3725 gives "1h 02m", 200 gives "3m 20s", 45 gives "45s". Without units
    /// it is a clock, "1:02:05" (hours left out when showHours is false, minutes then run past 59).
    /// precedingZeros pads the first part too: "01:02:05", "01h 02m".
    /// </summary>
    public static string FormatToTime(int seconds, bool showHours, bool withUnits, bool precedingZeros = false)
    {
        seconds = Mathf.Max(0, seconds);
        TimeSpan span = TimeSpan.FromSeconds(seconds);
        if (withUnits)
        {
            int[] values = { span.Days, span.Hours, span.Minutes, span.Seconds };
            string[] units = { "d", "h", "m", "s" };
            if (!showHours)
            {
                values = new int[] { 0, 0, (int)span.TotalMinutes, span.Seconds };
            }
            int first = 0;
            while (first < 3 && values[first] == 0)
            {
                first++;
            }
            string text = FormatTo24HStyleTime(values[first], precedingZeros) + units[first];
            if (first < 3)
            {
                text += " " + FormatTo24HStyleTime(values[first + 1], true) + units[first + 1];
            }
            return text;
        }
        if (showHours)
        {
            return FormatTo24HStyleTime((int)span.TotalHours, precedingZeros) + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
        }
        return FormatTo24HStyleTime((int)span.TotalMinutes, precedingZeros) + ":" + span.Seconds.ToString("00");
    }

    /// <summary>
    /// Cuts a date-time text to its date, e.g. "2024-01-15 13:20:00" gives "2024-01-15". Text that
    /// is not a date is returned as it is.
    /// </summary>
    public static string ConvertDateTimeToDate(string dateTime)
    {
        DateTime parsed;
        if (DateTime.TryParse(dateTime, out parsed))
        {
            return parsed.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        return dateTime;
    }

    /// <summary>
    /// Chest sprites in Resources are named by the chest index, e.g. RewardChest_2.
    /// </summary>
    public static string GetRewardChestSpriteNameByIndex(int index)
    {
        return "RewardChest_" + index;
    }
    #endregion

    #region Unix time
    static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Seconds since 1.1.1970 UTC, now.
    /// </summary>
    public static int GetUnixTimestamp()
    {
        return (int)ToUnixTimestamp(DateTime.UtcNow);
    }

    /// <summary>
    /// A date without a kind counts as local time, the counterpart of UnixTimeStampToDateTime.
    /// </summary>
    public static double ToUnixTimestamp(DateTime dateTime)
    {
        return (dateTime.ToUniversalTime() - epoch).TotalSeconds;
    }

    /// <summary>
    /// Gives local time.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        return epoch.AddSeconds(unixTimeStamp).ToLocalTime();
    }
    #endregion

    #region Checks and math
    public static bool IsIndexValid<T>(this List<T> list, int index)
    {
        return list != null && index >= 0 && index < list.Count;
    }

    public static bool IsIndexValid(this Array array, int index)
    {
        return array != null && index >= 0 && index < array.Length;
    }

    /// <summary>
    /// True when value lies within range of target, ends included.
    /// </summary>
    public static bool IsInRange(float value, float target, float range = 1f)
    {
        return Mathf.Abs(value - target) <= range;
    }

    /// <summary>
    /// Lerp that lets t leave 0..1, so overshooting curves carry past the ends.
    /// </summary>
    public static float UnclampedLerp(float from, float to, float t)
    {
        return from + (to - from) * t;
    }
    #endregion

    #region Colours, layers and transforms
    public static void SetColorAlpha(this Graphic graphic, float alpha)
    {
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    /// <summary>
    /// Keeps the alpha.
    /// </summary>
    public static void SetColorRGB(Graphic graphic, float r, float g, float b)
    {
        graphic.color = new Color(r, g, b, graphic.color.a);
    }

    /// <summary>
    /// "#RRGGBB", ready for a rich-text color tag.
    /// </summary>
    public static string ColorToHexString(Color color)
    {
        Color32 c = color;
        return "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
    }

    public static void SetLayerRecursive(GameObject gameObject, int layer)
    {
        SetLayerRecursive(gameObject.transform, layer);
    }

    public static void SetLayerRecursive(Transform transform, int layer)
    {
        transform.gameObject.layer = layer;
        for (int i = 0; i < transform.childCount; i++)
        {
            SetLayerRecursive(transform.GetChild(i), layer);
        }
    }

    /// <summary>
    /// Destroys the children from startIndex on; the first startIndex children stay. Destroy takes
    /// effect at the end of the frame.
    /// </summary>
    public static void RemoveAllChildren(Transform parent, int startIndex = 0)
    {
        for (int i = parent.childCount - 1; i >= startIndex; i--)
        {
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Searches all descendants, breadth first; null when none has the name.
    /// </summary>
    public static Transform FindDeepChild(Transform parent, string name)
    {
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            Transform current = queue.Dequeue();
            for (int i = 0; i < current.childCount; i++)
            {
                Transform child = current.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                queue.Enqueue(child);
            }
        }
        return null;
    }

    /// <summary>
    /// The point on the ground under a transform: GroundLevel's height when the scene has one,
    /// else 0.
    /// </summary>
    public static Vector3 PositionGround(Transform transform)
    {
        Vector3 position = transform.position;
        position.y = GroundLevel.Instance != null ? GroundLevel.Instance.groundLevel : 0f;
        return position;
    }

    /// <summary>
    /// Starts or stops a particle system's emission; particles already out live on.
    /// </summary>
    public static void EnableEmission(ParticleSystem particleSystem, bool enable)
    {
        if (enable)
        {
            if (!particleSystem.isPlaying)
            {
                particleSystem.Play();
            }
        }
        else
        {
            particleSystem.Stop();
        }
    }

    /// <summary>
    /// True when any corner of the rect is inside the camera's view.
    /// </summary>
    public static bool IsVisibleFrom(RectTransform rectTransform, Camera camera)
    {
        if (camera == null)
        {
            return false;
        }
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        for (int i = 0; i < corners.Length; i++)
        {
            Vector3 p = camera.WorldToViewportPoint(corners[i]);
            if (p.z >= 0f && p.x >= 0f && p.x <= 1f && p.y >= 0f && p.y <= 1f)
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region UI
    /// <summary>
    /// Scrolls so the target is centred in the view as far as the content allows. content defaults
    /// to the scroll rect's content; x or y of 0..1 fixes that axis' normalized position instead.
    /// </summary>
    public static void ScrollTo(ScrollRect scrollRect, RectTransform target, Transform content = null, float x = -1f, float y = -1f)
    {
        RectTransform contentRect = content != null ? content as RectTransform : scrollRect.content;
        RectTransform view = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform;
        Rect contentArea = contentRect.rect;
        Rect viewArea = view.rect;
        Vector3 local = contentRect.InverseTransformPoint(target.position);
        Vector2 position = scrollRect.normalizedPosition;

        float scrollableX = contentArea.width - viewArea.width;
        if (scrollRect.horizontal && scrollableX > 0f)
        {
            position.x = Mathf.Clamp01((local.x - contentArea.xMin - viewArea.width * 0.5f) / scrollableX);
        }
        float scrollableY = contentArea.height - viewArea.height;
        if (scrollRect.vertical && scrollableY > 0f)
        {
            position.y = 1f - Mathf.Clamp01((contentArea.yMax - local.y - viewArea.height * 0.5f) / scrollableY);
        }
        if (x >= 0f)
        {
            position.x = x;
        }
        if (y >= 0f)
        {
            position.y = y;
        }
        scrollRect.normalizedPosition = position;
    }

    /// <summary>
    /// Sets the insets from the parent's edges, e.g. all 0 to fill the parent.
    /// </summary>
    public static void SetRect(RectTransform rectTransform, float left, float top, float right, float bottom)
    {
        rectTransform.offsetMin = new Vector2(left, bottom);
        rectTransform.offsetMax = new Vector2(-right, -top);
    }
    #endregion

    #region Coroutines
    public static StoppableCoroutine StartCoroutineEx(MonoBehaviour owner, IEnumerator routine)
    {
        return new StoppableCoroutine(owner, routine);
    }
    #endregion

    #region Encoding
    public static string Base64Encode(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// Lower-case hex of the SHA-1 of the text's UTF-8 bytes.
    /// </summary>
    public static string SHA1HashStringForUTF8String(string text)
    {
        byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text));
        StringBuilder builder = new StringBuilder(hash.Length * 2);
        for (int i = 0; i < hash.Length; i++)
        {
            builder.Append(hash[i].ToString("x2"));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Writes the texture as PNG under persistentDataPath; relativePath starts with "/".
    /// </summary>
    public static void SaveTextureToFile(Texture2D texture, string relativePath)
    {
        string path = Application.persistentDataPath + relativePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }
    #endregion

    #region Device
    /// <summary>
    /// Opens the game's store page (Android's market link).
    /// </summary>
    public static void RateGame()
    {
        Application.OpenURL("market://details?id=" + Application.identifier);
    }

    public static void MailUs()
    {
        Application.OpenURL("mailto:support@example.com?subject=" + Uri.EscapeDataString("Support, version " + Application.version));
    }

    /// <summary>
    /// Android needs no permission for local notifications, so this only records the consent.
    /// </summary>
    public static void RegisterForNotifications()
    {
        Debug.Log("Notifications: registered");
    }
    #endregion
}
