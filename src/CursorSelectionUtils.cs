/// <summary>
/// Selection-rect options shared by the keyboard's cursor moves.
/// </summary>
public static class CursorSelectionUtils
{
    /// <summary>
    /// Reports the selection rect as a keyboard move, even when no measure is selected.
    /// </summary>
    public static readonly SelectionRectOptions selectionOptionsUseRangeAndIgnoreEmptiness =
        SelectionRectOptions.ReportNotes | SelectionRectOptions.UsedKeyboard | SelectionRectOptions.Force;
}
