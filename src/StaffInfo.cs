    /// <summary>
    /// Pairs a clef with a key signature; the two-argument constructor is private, so other code
    /// uses the default value and sets the public fields.
    /// </summary>
    public struct StaffInfo
    {
        public Clef Clef;
        public KeySignature KeySignature;

        private StaffInfo(Clef clef, KeySignature keySignature)
        {
            Clef = clef;
            KeySignature = keySignature;
        }
    }
