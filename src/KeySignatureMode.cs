    /// <summary>
    /// Whether a key signature is read as major or minor.
    /// </summary>
    public enum KeySignatureMode
    {
        Major,
        Minor
    }
