/*
 * Identifies a note by measure, position within the measure and optional chord member, and
 * supplies ordering, grouping and value equality with matching hashing so it can key dictionaries
 * and sets.
 */
using System.Collections.Generic;

[System.Serializable]
public struct NoteIndex : System.IEquatable<NoteIndex>
{
    // Tolerance for comparing note times, the same as Measure.Eps.
    public const float COMPARE_EPSILON = Measure.Eps;

    public int MeasureIndex;
    public int NoteIndexInMeasure;
    /// <summary>
    /// -1 means no specific chord member, and ToString then leaves it out.
    /// </summary>
    public int IndexInChord;

    public NoteIndex(int measureIndex, int noteIndexInMeasure, int indexInChord = -1)
    {
        MeasureIndex = measureIndex;
        NoteIndexInMeasure = noteIndexInMeasure;
        IndexInChord = indexInChord;
    }

    /// <summary>
    /// Ignores IndexInChord, so two members of one chord never come before each other.
    /// </summary>
    public bool ComesBefore(NoteIndex other)
    {
        return other.MeasureIndex > MeasureIndex || other.MeasureIndex == MeasureIndex && other.NoteIndexInMeasure > NoteIndexInMeasure;
    }

    /// <summary>
    /// Yields one index per consecutive run, e.g. measures 2,2,3,2 give 2,3,2, so input must be
    /// sorted by measure for each to appear once.
    /// </summary>
    public static IEnumerable<int> IterateMeasureIndexes(IEnumerable<NoteIndex> noteIndexes)
    {
        int lastMeasureIndex = -1;
        foreach (NoteIndex noteIndex in noteIndexes)
        {
            if (noteIndex.MeasureIndex != lastMeasureIndex)
            {
                yield return noteIndex.MeasureIndex;
		        lastMeasureIndex = noteIndex.MeasureIndex;
            }
        }
    }

    /// <summary>
    /// Unlike Equals, ignores IndexInChord, so (1,4,0) and (1,4,-1) match.
    /// </summary>
    public bool IsSameBaseNote(NoteIndex other)
    {
        return NoteIndexInMeasure == other.NoteIndexInMeasure && MeasureIndex == other.MeasureIndex;
    }

    public bool Equals(NoteIndex other)
    {
        return NoteIndexInMeasure == other.NoteIndexInMeasure && MeasureIndex == other.MeasureIndex && IndexInChord == other.IndexInChord;
    }

    public override bool Equals(object other)
    {
        if (!(other is NoteIndex))
        {
            return false;
        }
        NoteIndex other2 = (NoteIndex)other;
        return this.Equals(other2);
    }

    public override int GetHashCode()
    {
        // Mixes the same three fields Equals compares, so equal values hash alike.
        return ((92821 + MeasureIndex.GetHashCode()) * 92821 + NoteIndexInMeasure.GetHashCode()) * 92821 + IndexInChord.GetHashCode();
    }

    public override string ToString()
    {
        return MeasureIndex + ", " + NoteIndexInMeasure + (IndexInChord == -1 ? "" : ", " + IndexInChord);
    }
}
