using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Short messages to the user, shown in the log. A plain notification is shown for its duration; a
/// persistent one stays under its id (PersistentNotificationIDs) until it is hidden.
/// </summary>
public static class NotificationSystem
{
    private static readonly Dictionary<int, string> persistentMessages = new Dictionary<int, string>();

    public static void Notify(string text, NotificationType type, float duration = 3f)
    {
        Debug.Log($"Notification ({type}, {duration}s): {text}");
    }

    public static void NotifyPersistently(string text, int id)
    {
        persistentMessages[id] = text;
        Debug.Log($"Notification (until hidden): {text}");
    }

    public static void NotifyPersistently(string text, NotificationCategory category)
    {
        NotifyPersistently(text, (int)category);
    }

    public static void HideNotify(int id)
    {
        // Hiding a notification that is not shown does nothing.
        if (persistentMessages.Remove(id, out var text))
            Debug.Log($"Notification hidden: {text}");
    }

    public static void HideNotify(NotificationCategory category)
    {
        HideNotify((int)category);
    }
}
