/// <summary>
/// Combinable bit flags, where DontMove and ForceVisible can be set together.
/// </summary>
[System.Flags]
public enum CursorOptions
{
    None = 0b0,
    DontMove = 0b01,
    ForceVisible = 0b10,
}
