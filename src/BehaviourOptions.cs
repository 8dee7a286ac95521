/// <summary>
/// Combinable bit flags; KeepPivotAndRange sets both the KeepPivot and KeepRange bits.
/// </summary>
[System.Flags]
public enum BehaviourOptions
{
    None = 0b0,
    KeepPivot = 0b01,
    KeepRange = 0b10,
    KeepPivotAndRange = 0b11,
}
