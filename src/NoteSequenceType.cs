    /// <summary>
    /// Note patterns, where each name gives a note value and how many notes, such as two eighths;
    /// the rest patterns come last.
    /// </summary>
    public enum NoteSequenceType
    {
        Whole1,
        Half1,
        Quarter1,
        Eighth2,
        Sixteenth4,
        TripletEighth3,
        Eighth1Sixteenth2,
        Sixteenth2Eighth1,
        Eighth1,
        Sixteenth1,
        WholeRest1,
        HalfRest1,
        QuarterRest1,
        EighthRest1,
        SixteenthRest1,
    }
