using System;

/// <summary>
/// A written pitch: Step 0..6 is C D E F G A B, Alter counts semitones of sharps (+) or flats (-),
/// and C4 is 48 semitones (middle C is C4).
/// </summary>
public class Pitch : IEquatable<Pitch>, IComparable<Pitch>
{
    public int Octave;
    public int Step;
    public int Alter;

    public Pitch(int octave, int step, int alter = 0)
    {
        Octave = octave;
        Step = step;
        Alter = alter;
    }

    public Pitch(Pitch other)
    {
        Octave = other.Octave;
        Step = other.Step;
        Alter = other.Alter;
    }

    /// <summary>
    /// Spells a total semitone count as a natural or a sharp, e.g. 49 gives C#4.
    /// </summary>
    public Pitch(int totalSemitones)
    {
        Octave = NoteUtils.IndexToOctave(totalSemitones);
        Step = NoteUtils.IndexToTone(totalSemitones);
        Alter = NoteUtils.IsAccidental(NoteUtils.IndexToSemitone(totalSemitones)) ? 1 : 0;
    }

    public int ToTotalSemitones()
    {
        return Octave * 12 + NoteUtils.ToneToSemitone(Step) + Alter;
    }

    public int ToTotalStep()
    {
        return Octave * 7 + Step;
    }

    /// <summary>
    /// Brings Step back into 0..6, carrying into Octave.
    /// </summary>
    public void NormalizePitch()
    {
        Octave += (int)Math.Floor(Step / 7.0);
        Step = ((Step % 7) + 7) % 7;
    }

    /// <summary>
    /// Respells double (or more) sharps and flats on a neighbouring step with the same sound,
    /// e.g. C double sharp becomes D and F double flat becomes E flat.
    /// </summary>
    public void SimplifyPitch()
    {
        while (Alter > 1)
        {
            int semitones = ToTotalSemitones();
            Step++;
            NormalizePitch();
            Alter = 0;
            Alter = semitones - ToTotalSemitones();
        }
        while (Alter < -1)
        {
            int semitones = ToTotalSemitones();
            Step--;
            NormalizePitch();
            Alter = 0;
            Alter = semitones - ToTotalSemitones();
        }
    }

    /// <summary>
    /// Hash of the staff position only (octave and step), so pitches that differ only by
    /// accidental share it.
    /// </summary>
    public static int SpecialHashCode(Pitch pitch)
    {
        return (92821 + pitch.Octave.GetHashCode()) * 92821 + pitch.Step.GetHashCode();
    }

    /// <summary>
    /// Higher sounding pitches are greater; enharmonic spellings are ordered by step.
    /// </summary>
    public int CompareTo(Pitch other)
    {
        int result = ToTotalSemitones().CompareTo(other.ToTotalSemitones());
        return result != 0 ? result : ToTotalStep().CompareTo(other.ToTotalStep());
    }

    public bool Equals(Pitch other)
    {
        return other != null && Octave == other.Octave && Step == other.Step && Alter == other.Alter;
    }

    public override bool Equals(object _other)
    {
        return Equals(_other as Pitch);
    }

    public override int GetHashCode()
    {
        return (SpecialHashCode(this) * 92821) + Alter.GetHashCode();
    }

    public override string ToString()
    {
        return "[Pitch Octave: " + Octave + ", Step: " + Step + ", Alter: " + Alter + "]";
    }
}
