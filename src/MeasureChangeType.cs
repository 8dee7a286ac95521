    /// <summary>
    /// Kinds of change to a measure, with explicit integer values zero to four.
    /// </summary>
    public enum MeasureChangeType {
        Delete = 0,
        Add = 1,
        Change = 2,
        ChangePitchOnly = 3,
        Nothing = 4
    }
