/// <summary>
/// Fixed integer IDs for persistent notifications, each constant with a distinct value.
/// </summary>
public static class PersistentNotificationIDs
{
  public const int InsertionMode = 1;
  public const int InsertTieMode = 2;
  public const int HelpModeActive = 3;
}
