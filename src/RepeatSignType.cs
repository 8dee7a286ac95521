    /// <summary>
    /// Whether a repeat sign opens or closes a repeated section.
    /// </summary>
    public enum RepeatSignType
    {
        Start,
        End
    }
