/// <summary>
/// A NoteIndex together with the index of its staff in Score.AllStaves.
/// </summary>
public struct GlobalNoteIndex : System.IEquatable<GlobalNoteIndex>
{
    /// <summary>
    /// Every index here is a plain public field, so code that holds a copy can change it; as a
    /// struct, the copy does not affect the original.
    /// </summary>
    public int StaffIndexInScore;
    public int MeasureIndex;
    public int NoteIndexInMeasure;
    /// <summary>
    /// Left at -1 when the fourth constructor argument is omitted.
    /// </summary>
    public int IndexInChord;

    /// <summary>
    /// A new NoteIndex is built on each read from the three note fields, dropping the staff, so
    /// comparisons can be handed to NoteIndex.
    /// </summary>
    public NoteIndex NoteIndexStruct => new NoteIndex(MeasureIndex, NoteIndexInMeasure, IndexInChord);

    public GlobalNoteIndex(int staffIndexInScore, NoteIndex noteIndex)
        : this(staffIndexInScore, noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure, noteIndex.IndexInChord) { }

    public GlobalNoteIndex(int staffIndexInScore, int measureIndex, int noteIndexInMeasure, int indexInChord = -1)
    {
        StaffIndexInScore = staffIndexInScore;
        MeasureIndex = measureIndex;
        NoteIndexInMeasure = noteIndexInMeasure;
        IndexInChord = indexInChord;
    }

    /// <summary>
    /// Like NoteIndex.IsSameBaseNote, but the staff must match too.
    /// </summary>
    public bool IsSameBaseNote(GlobalNoteIndex other)
    {
        // Different staves give false without calling NoteIndex.IsSameBaseNote.
        return StaffIndexInScore == other.StaffIndexInScore && NoteIndexStruct.IsSameBaseNote(other.NoteIndexStruct);
    }

    public bool Equals(GlobalNoteIndex other)
    {
        return StaffIndexInScore == other.StaffIndexInScore && NoteIndexStruct.Equals(other.NoteIndexStruct);
    }

    public override bool Equals(object other)
    {
        return other is GlobalNoteIndex index && Equals(index);
    }

    public override int GetHashCode()
    {
        // Uses the same parts that Equals compares, so equal values hash alike; for staff 2 this
        // is (92821 + 2) * 92821 plus the note's hash.
        return (92821 + StaffIndexInScore.GetHashCode()) * 92821 + NoteIndexStruct.GetHashCode();
    }

    public override string ToString()
    {
        // For staff 2 this gives "2: " followed by the NoteIndex's own text.
        return StaffIndexInScore + ": " + NoteIndexStruct;
    }
}
