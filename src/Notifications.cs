using UnityEngine;

/// <summary>
/// Local notifications of the device. The device service is not here, so scheduling and clearing
/// are only logged.
/// </summary>
public static class Notifications
{
    private static int lastUID = 0;

    /// <summary>
    /// A new id for each notification of this run.
    /// </summary>
    public static int NotificationUID()
    {
        return ++lastUID;
    }

    /// <summary>
    /// delaySeconds is the time from now until the notification shows.
    /// </summary>
    public static void ScheduleLocalNotificationAndroid(int id, int delaySeconds, string title, string message, Color32 color)
    {
        Debug.Log("Notifications: #" + id + " in " + delaySeconds + " s: " + title + " - " + message);
    }

    public static void ClearLocalNotifications()
    {
        Debug.Log("Notifications: cleared");
    }
}
