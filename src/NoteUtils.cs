using UnityEngine;

/// <summary>
/// Conversions between steps (tones 0..6 = C..B) and semitones.
/// </summary>
public static class NoteUtils
{
    private static readonly int[] toneToSemitone = { 0, 2, 4, 5, 7, 9, 11 };
    // The natural at or below each semitone of the octave.
    private static readonly int[] semitoneToTone = { 0, 0, 1, 1, 2, 3, 3, 4, 4, 5, 5, 6 };
    private static readonly string[] semitoneNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

    public static int ToneToSemitone(int tone)
    {
        return toneToSemitone[tone];
    }

    public static int IndexToOctave(int totalSemitones)
    {
        return (int)System.Math.Floor(totalSemitones / 12.0);
    }

    public static int IndexToSemitone(int totalSemitones)
    {
        return ((totalSemitones % 12) + 12) % 12;
    }

    public static int IndexToTone(int totalSemitones)
    {
        return semitoneToTone[IndexToSemitone(totalSemitones)];
    }

    /// <summary>
    /// True for the semitones of the black keys (those that are not a natural).
    /// </summary>
    public static bool IsAccidental(int semitone)
    {
        return toneToSemitone[semitoneToTone[semitone]] != semitone;
    }

    /// <summary>
    /// Steps from the second position up to the first (positive when the first is higher).
    /// </summary>
    public static int ToneDifference(int tone1, int octave1, int tone2, int octave2)
    {
        return (octave1 * 7 + tone1) - (octave2 * 7 + tone2);
    }

    /// <summary>
    /// The colour the user's settings give notes of this step.
    /// </summary>
    public static Color ToneToColor(int tone)
    {
        return UserSettings.Active.GetActiveNoteColor(tone);
    }

    public static string SemitoneToName(int semitone)
    {
        return semitoneNames[semitone];
    }
}
