/// <summary>
/// Records one measure-level outcome: which measure index, and whether it became selected or
/// deselected.
/// </summary>
public enum MeasureSelectionChangeResult{
    None,
    MeasureSelected,
    MeasureDeselected
}

public struct MeasureSelectionsChangeInStaff
{
    public int MeasureIndex;
    public MeasureSelectionChangeResult Result;
}
