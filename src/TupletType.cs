    /// <summary>
    /// Tuplet kinds whose integer values equal the number of notes in the group.
    /// </summary>
    public enum TupletType
    {    
        Unknown,
        None,
        Duplet,
        Triplet,
        Quadruplet,
        Quintuplet,
        Sextuplet,
        Septuplet,
        Octuplet,
        Nonuplet
    }
