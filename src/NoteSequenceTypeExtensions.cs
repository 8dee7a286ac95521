/*
 * Turns a note sequence type into note data. IsRest picks out the five single-rest types. GetNote
 * passes a fixed list of lengths to CreateNotes, which builds one new Note per length in the same
 * order. The lengths of a multi-note type add up to the span the group fills, and rests get no
 * pitch.
 */
using System.Collections.Generic;

public static class NoteSequenceTypeExtensions
{
    public static bool IsRest(this NoteSequenceType sequenceType)
    {
        switch (sequenceType)
        {
            case NoteSequenceType.WholeRest1:
            case NoteSequenceType.HalfRest1:
            case NoteSequenceType.QuarterRest1:
            case NoteSequenceType.EighthRest1:
            case NoteSequenceType.SixteenthRest1:
                return true;
        }
        // Every type not listed above returns false instead of throwing, so an unknown value
        // counts as a note here, unlike in GetNote.
        return false;
    }

    /// <summary>
    /// The notes a sequence type names, lengths in quarter notes. Notes get the middle line of the
    /// treble staff (B4) as pitch until they are dropped on a staff.
    /// </summary>
    public static List<Note> GetNote(this NoteSequenceType sequenceType)
    {
        switch (sequenceType)
        {
            case NoteSequenceType.Whole1: return CreateNotes(false, 4f);
            case NoteSequenceType.Half1: return CreateNotes(false, 2f);
            case NoteSequenceType.Quarter1: return CreateNotes(false, 1f);
            case NoteSequenceType.Eighth2: return CreateNotes(false, .5f, .5f);
            case NoteSequenceType.Sixteenth4: return CreateNotes(false, .25f, .25f, .25f, .25f);
            // Three triplet eighths of 1/3f each together fill one quarter, the span of two plain
            // eighths.
            case NoteSequenceType.TripletEighth3: return CreateNotes(false, 1 / 3f, 1 / 3f, 1 / 3f);
            // Mixed groups keep their order: an eighth then two sixteenths gives 0.5 + 0.25 + 0.25
            // = 1 quarter, and the next case reverses it.
            case NoteSequenceType.Eighth1Sixteenth2: return CreateNotes(false, .5f, .25f, .25f);
            case NoteSequenceType.Sixteenth2Eighth1: return CreateNotes(false, .25f, .25f, .5f);
            case NoteSequenceType.Eighth1: return CreateNotes(false, .5f);
            case NoteSequenceType.Sixteenth1: return CreateNotes(false, .25f);
            case NoteSequenceType.WholeRest1: return CreateNotes(true, 4f);
            case NoteSequenceType.HalfRest1: return CreateNotes(true, 2f);
            case NoteSequenceType.QuarterRest1: return CreateNotes(true, 1f);
            case NoteSequenceType.EighthRest1: return CreateNotes(true, .5f);
            case NoteSequenceType.SixteenthRest1: return CreateNotes(true, .25f);
        }
        // Reached for any value without a case above, such as a newly added member or an integer
        // cast to the enum.
        throw new System.ArgumentException("Unknown NoteSequenceType " + sequenceType);
    }

    private static List<Note> CreateNotes(bool isRest, params float[] lengths)
    {
        // The capacity is set to the number of lengths, since each length becomes exactly one
        // note.
        var notes = new List<Note>(lengths.Length);
        foreach (var length in lengths)
        {
            // Rests get a null Pitch, so readers of Pitch must check IsRest first; each note gets
            // its own new Pitch and Length instead of a shared one.
            notes.Add(new Note {
                Length = new Length(length),
                IsRest = isRest,
                Pitch = isRest ? null : new Pitch(4, 6)
            });
        }
        return notes;
    }
}
