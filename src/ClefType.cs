    /// <summary>
    /// Clef kinds a staff can carry, with None for no clef.
    /// </summary>
    public enum ClefType
    {
        None,
        Treble,
        FrenchViolin,
        Bass,
        BaritoneF,
        SubBass,
        Alto,
        Tenor,
        BaritoneC,
        MezzoSoprano,
        Soprano,
    }
