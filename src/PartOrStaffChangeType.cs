    /// <summary>
    /// Kinds of edit to a part or staff, with Nothing meaning no change.
    /// </summary>
    public enum PartOrStaffChangeType
    {
        DeletePart,
        AddPart,
        ReorderPart,
        RenamePart,
        ChangeInstrument,
        DeleteStaff,
        AddStaff,
        ReorderStaff,
        Nothing,
    }
