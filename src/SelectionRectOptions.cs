/// <summary>
/// Four combinable bit flags, one bit each, where None means no flag is set.
/// </summary>
[System.Flags]
public enum SelectionRectOptions
{
    None = 0b0,
    ReportNotes = 0b1,
    ReportMeasures = 0b10,
    UsedKeyboard = 0b100,
    Force = 0b1000
}
