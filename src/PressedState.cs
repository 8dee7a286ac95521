/// <summary>
/// Stored as ints in recordings, so keep the member order as it is.
/// </summary>
public enum PressedState
{
    None,
    Down, // GetKeyDown, GetButtonDown, GetMouseButtonDown
    Up, // GetKeyUp, GetButtonUp, GetMouseButtonUp
    Pressed, // GetKey, GetButton, GetMouseButton
}
