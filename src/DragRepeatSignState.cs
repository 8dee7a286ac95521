    /// <summary>
    /// Outcomes of dragging a repeat sign: two refusal reasons, Nothing, Successful.
    /// </summary>
    public enum DragRepeatSignState
    {
        BeforeOrAfterCorrespondentSign,
        OverlappingAnotherSection,
        Nothing,
        Successful,
    }
