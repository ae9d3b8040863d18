// Stand-in for the Android local-notification plugin (AndroidLocalNotification): nothing is shown; it keeps what is scheduled, by id, until cancelled.
using System.Collections.Generic;
using UnityEngine;

public static class AndroidLocalNotification
{
    public enum NotificationExecuteMode { Inexact, Exact, ExactAndAllowWhileIdle }

    static readonly Dictionary<int, string> s_Scheduled = new Dictionary<int, string>();

    public static void SendNotification(int id, long delaySeconds, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon, string smallIcon, NotificationExecuteMode executeMode)
    {
        s_Scheduled[id] = title + ": " + message;
        Debug.Log("AndroidLocalNotification: " + id + " in " + delaySeconds + " s: " + s_Scheduled[id]);
    }

    public static void CancelNotification(int id)
    {
        s_Scheduled.Remove(id);
    }
}
