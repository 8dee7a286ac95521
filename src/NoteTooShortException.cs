using System;

/// <summary>
/// Thrown when an edit would need a note shorter than the model supports. exceptionString is the
/// message shown to the user.
/// </summary>
public class NoteTooShortException : Exception
{
    public string exceptionString;

    public NoteTooShortException() : this("The note is too short for this change.") { }

    /// <summary>
    /// replacedLength is the length (in quarter notes) the change would have needed.
    /// </summary>
    public NoteTooShortException(float replacedLength)
        : this("The note is too short for this change: it would need notes of " + replacedLength + " quarter notes.") { }

    /// <summary>
    /// For a length read from a file; isEdit false says the note came from an imported file.
    /// </summary>
    public NoteTooShortException(float length, bool isEdit)
        : this(isEdit
            ? "The note is too short for this change: " + length + " quarter notes."
            : "The file holds a note too short to be shown (shorter than 1/" + length + " of a whole note).") { }

    private NoteTooShortException(string message) : base(message)
    {
        exceptionString = message;
    }
}
