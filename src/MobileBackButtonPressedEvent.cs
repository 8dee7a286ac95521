/// <summary>
/// Raised when the device's back button is pressed. Carries no data; the event's type alone is
/// the signal.
/// </summary>
public class MobileBackButtonPressedEvent
{
}
