/// <summary>
/// Notification severities, numbered Error zero, Warning one and Info two.
/// </summary>
public enum NotificationType
{
  Error,
  Warning,
  Info,
}
