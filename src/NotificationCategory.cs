/// <summary>
/// Persistent notices shown under a category rather than a number; each member is the
/// PersistentNotificationIDs number that the notice is kept under.
/// </summary>
public enum NotificationCategory
{
    Informative = PersistentNotificationIDs.InsertionMode,
}
