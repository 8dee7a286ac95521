    /// <summary>
    /// Note durations ordered shortest to longest, so their integer values grow with length; None
    /// comes last.
    /// </summary>
    public enum LengthType
    {
        TwoHundredFiftySixth,
        HundredTwentyEighth,
        SixtyFourth,
        ThirtySecond,
        Sixteenth,
        Eighth,
        Quarter,
        Half,
        Whole,
        Breve,
        Longa,
        Maxima,
        None,
    }
