/*
 * Groups a sequence of note indexes into ranges of notes that follow one another on one measure
 * line.
 */
using System.Collections.Generic;

public class ObjectGroupingUtils {
    /// <summary>
    /// Empty input yields nothing. An index extends the open range only if it is not in a chord and
    /// is either the next note in the same measure or the first note of the next measure on the
    /// same line, right after that measure's last note. Otherwise the open range is yielded and a
    /// new one starts there: with m0 and m1 on one line and four notes in m0,
    /// (m0,n3),(m1,n0),(m1,n2) gives two ranges.
    /// </summary>
    public static IEnumerable<NoteRange> IterateNoteGroups_SplitLines(
        IEnumerable<NoteIndex> noteIndexes,
        IList<MeasureObject> measureObjects) {
        var it = noteIndexes.GetEnumerator();

        if (!it.MoveNext()) yield break;

        var start = it.Current;
        var end = it.Current;

        while (it.MoveNext()) {
            if (it.Current.IndexInChord == -1) {
                if (it.Current.MeasureIndex == end.MeasureIndex &&
                    it.Current.NoteIndexInMeasure == end.NoteIndexInMeasure + 1) {
                    end = it.Current;
                    continue;
                }

                if (it.Current.MeasureIndex == end.MeasureIndex + 1 &&
                    measureObjects[it.Current.MeasureIndex].IndexOfMeasureLine ==
                    measureObjects[end.MeasureIndex].IndexOfMeasureLine &&
                    it.Current.NoteIndexInMeasure == 0 &&
                    end.NoteIndexInMeasure == measureObjects[end.MeasureIndex].NoteObjects.Count - 1) {
                    end = it.Current;
                    continue;
                }
            }

            yield return new NoteRange(0, start, end);

            start = it.Current;
            end = it.Current;
        }

        yield return new NoteRange(0, start, end);
    }
}
