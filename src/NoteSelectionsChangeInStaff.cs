/// <summary>
/// Pairs a note index with a selection outcome; the compound results mean the chord's whole-note
/// entry or the measure's presence changed as well.
/// </summary>
public enum NoteSelectionChangeResult {
    None,
    NoteSelected,
    NoteAndChordSelected,
    NoteAndMeasureSelected,
    NoteDeselected,
    NoteAndChordDeselected,
    NoteAndMeasureDeselected
}

public struct NoteSelectionsChangeInStaff
{
    public NoteIndex NoteIndex;
    public NoteSelectionChangeResult Result;
}
