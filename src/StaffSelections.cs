/*
 * Tracks which notes of a staff are selected, using a three-level sorted map keyed by measure
 * index, then note index in the measure, then index in the chord, where chord index -1 stands for
 * the whole note with all its chord members. A measure counts as selected while it has a key in
 * the map, so the note methods add the measure key when its first note is selected and drop it
 * when its last one leaves. A note is stored either as one -1 entry or as separate member entries,
 * and SelectNote and DeselectNote convert between the two when a chord becomes complete or is
 * split. Select and deselect calls append records to two public change lists that other code
 * reads, while the query and iterate methods only read the map.
 */
using System.Collections.Generic;

public class StaffSelections
{
    /// <summary>
    /// Adds the note and returns how the selection changed, appending the same result to
    /// NoteSelectionsChanges; an entry already present, or a chord member already covered by a -1
    /// entry, yields None and changes nothing.
    /// </summary>
    public NoteSelectionChangeResult SelectNote(Staff staff, NoteIndex noteIndex)
    {
        SortedList<int, SortedList<int, NoteIndex>> selectionsInMeasure;
        SortedList<int, NoteIndex> selectionsInNote;
        if (selections.TryGetValue(noteIndex.MeasureIndex, out selectionsInMeasure))
        {
            if (selectionsInMeasure.TryGetValue(noteIndex.NoteIndexInMeasure, out selectionsInNote))
            {
                if (selectionsInNote.ContainsKey(noteIndex.IndexInChord))
                {
                    NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.None });
                    return NoteSelectionChangeResult.None;
                }
                if (noteIndex.IndexInChord != -1 && selectionsInNote.ContainsKey(-1))
                {
                    NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.None });
                    return NoteSelectionChangeResult.None;
                }
                // Selecting the whole note replaces any separately stored chord members with the
                // single -1 entry, so -1 does not sit beside member keys.
                if (noteIndex.IndexInChord == -1)
                {
                    if (selectionsInNote.Count > 0)
                    {
                        selectionsInNote.Clear();
                        selectionsInNote[noteIndex.IndexInChord] = noteIndex;
                        NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteSelected });
                        return NoteSelectionChangeResult.NoteSelected;
                    }
                    selectionsInNote[noteIndex.IndexInChord] = noteIndex;
                    NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteSelected });
                    return NoteSelectionChangeResult.NoteSelected;
                }
                selectionsInNote[noteIndex.IndexInChord] = noteIndex;
                // Once every chord member has its own entry, they collapse into one -1 entry, and
                // the logged index carries -1. For example, with 3 chord notes and members 0 and 1
                // stored, selecting 2 brings the count to 3, and only key -1 is left.
                if (selectionsInNote.Count == staff.Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure].ChordNotes.Count)
                {
                    noteIndex.IndexInChord = -1;
                    selectionsInNote.Clear();
                    selectionsInNote[noteIndex.IndexInChord] = noteIndex;
                    NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteAndChordSelected });
                    return NoteSelectionChangeResult.NoteAndChordSelected;
                }
                NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteSelected });
                return NoteSelectionChangeResult.NoteSelected;
            }
            // This is the first entry for this note in a measure that already holds selections, so
            // only the note-level list is created.
            selectionsInNote = new SortedList<int, NoteIndex> { { noteIndex.IndexInChord, noteIndex } };
            selectionsInMeasure[noteIndex.NoteIndexInMeasure] = selectionsInNote;
            NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteSelected });
            return NoteSelectionChangeResult.NoteSelected;
        }
        // This is the first entry in the measure, so both inner lists are created, and from now on
        // the measure counts as selected.
        selectionsInNote = new SortedList<int, NoteIndex> { { noteIndex.IndexInChord, noteIndex } };
        selectionsInMeasure = new SortedList<int, SortedList<int, NoteIndex>> { { noteIndex.NoteIndexInMeasure, selectionsInNote } };
        selections[noteIndex.MeasureIndex] = selectionsInMeasure;
        NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteAndMeasureSelected });
        return NoteSelectionChangeResult.NoteAndMeasureSelected;
    }

    /// <summary>
    /// Removes the note's entry, pruning emptied note and measure lists, and returns the outcome
    /// while also appending it to NoteSelectionsChanges.
    /// </summary>
    public NoteSelectionChangeResult DeselectNote(Staff staff, NoteIndex noteIndex)
    {
        SortedList<int, SortedList<int, NoteIndex>> selectionsInMeasure;
        if (selections.TryGetValue(noteIndex.MeasureIndex, out selectionsInMeasure))
        {
            SortedList<int, NoteIndex> selectionsInNote;
            if (selectionsInMeasure.TryGetValue(noteIndex.NoteIndexInMeasure, out selectionsInNote))
            {
                if (selectionsInNote.Remove(noteIndex.IndexInChord))
                {
                    // Emptied inner lists are removed so that a note or measure with nothing left
                    // does not keep counting as selected.
                    if (selectionsInNote.Count == 0)
                    {
                        selectionsInMeasure.Remove(noteIndex.NoteIndexInMeasure);
                        if (selectionsInMeasure.Count == 0)
                        {
                            selections.Remove(noteIndex.MeasureIndex);
                            NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteAndMeasureDeselected });
                            return NoteSelectionChangeResult.NoteAndMeasureDeselected;
                        }
                    }
                    NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteDeselected });
                    return NoteSelectionChangeResult.NoteDeselected;
                }
                // Deselecting the whole note while only some chord members are stored drops all of
                // those members at once.
                if (noteIndex.IndexInChord == -1)
                {
                    selectionsInMeasure.Remove(noteIndex.NoteIndexInMeasure);
                    if (selectionsInMeasure.Count == 0)
                    {
                        selections.Remove(noteIndex.MeasureIndex);
                        NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteAndMeasureDeselected });
                        return NoteSelectionChangeResult.NoteAndMeasureDeselected;
                    }
                    NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteDeselected });
                    return NoteSelectionChangeResult.NoteDeselected;
                }
                // Deselecting one member of a fully selected chord splits the -1 entry into
                // entries for every other member. With 3 chord notes and member 1 removed, keys 0
                // and 2 remain.
                if (selectionsInNote.ContainsKey(-1))
                {
                    var note = staff.Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure];
                    // A note with no chord-note list has no members to split into, so its -1 entry
                    // is kept.
                    if (note.ChordNotes == null)
                    {
                        NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.None });
                        return NoteSelectionChangeResult.None;
                    }
                    selectionsInNote.Remove(-1);
                    int skipId = noteIndex.IndexInChord;
                    for (int i = note.ChordNotes.Count, j = 0; j < i; j++)
                    {
                        if (j != skipId)
                        {
                            noteIndex.IndexInChord = j;
                            selectionsInNote[noteIndex.IndexInChord] = noteIndex;
                        }
                    }
                    NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.NoteAndChordDeselected });
                    return NoteSelectionChangeResult.NoteAndChordDeselected;
                }
            }
        }
        // This is reached when the measure or note has no entries, or when the member is not
        // stored and no -1 entry covers it.
        NoteSelectionsChanges.Add(new NoteSelectionsChangeInStaff { NoteIndex = noteIndex, Result = NoteSelectionChangeResult.None });
        return NoteSelectionChangeResult.None;
    }
    /// <summary>
    /// Marks every note of the measure as wholly selected and discards partial chord selections. It
    /// appends one MeasureSelected record even if the measure was already selected, and appends no
    /// per-note records.
    /// </summary>
    public void SelectMeasure(Staff staff, int measureIndex)
    {
        SortedList<int, SortedList<int, NoteIndex>> selectionsInMeasure;
        if (!selections.TryGetValue(measureIndex, out selectionsInMeasure))
        {
            selectionsInMeasure = new SortedList<int, SortedList<int, NoteIndex>>();
            selections[measureIndex] = selectionsInMeasure;
        }
        Measure measure = staff.Measures[measureIndex];
        MeasureSelectionsChanges.Add(new MeasureSelectionsChangeInStaff { MeasureIndex = measureIndex, Result = MeasureSelectionChangeResult.MeasureSelected });
        // A measure with no notes still gets a key, so it then counts as selected even though it
        // holds no note entries.
        for (int iNote = 0; iNote < measure.Notes.Count; iNote++)
        {
            SortedList<int, NoteIndex> selectionsInNote;
            if (!selectionsInMeasure.TryGetValue(iNote, out selectionsInNote))
            {
                selectionsInNote = new SortedList<int, NoteIndex>();
                selectionsInMeasure[iNote] = selectionsInNote;
            }
            selectionsInNote.Clear();
            selectionsInNote[-1] = new NoteIndex(measureIndex, iNote, -1);
        }
    }
    /// <summary>
    /// Appends MeasureDeselected whether or not the measure held any selection.
    /// </summary>
    public void DeselectMeasure(int measureIndex)
    {
        MeasureSelectionsChanges.Add(new MeasureSelectionsChangeInStaff { MeasureIndex = measureIndex, Result = MeasureSelectionChangeResult.MeasureDeselected });
        selections.Remove(measureIndex);
    }
    /// <summary>
    /// Appends one MeasureSelected record per measure, through SelectMeasure.
    /// </summary>
    public void SelectAll(Staff staff)
    {
        for (int i = 0; i < staff.Measures.Count; i++)
            SelectMeasure(staff, i);
    }
    /// <summary>
    /// Empties the map without appending any change records.
    /// </summary>
    public void DeselectAll()
    {
        selections.Clear();
    }
    /// <summary>
    /// Counts measures that hold any selection, whether partial or full.
    /// </summary>
    public int NumOfSelectedMeasures()
    {
        return selections.Count;
    }
    public bool AreAnyMeasuresSelected()
    {
        return selections.Count > 0;
    }
    /// <summary>
    /// Returns true when the exact entry is stored, or when a chord member is covered by the -1
    /// entry; asking for -1 while only some members are stored returns false.
    /// </summary>
    public bool IsNoteSelected(NoteIndex noteIndex)
    {
        return selections.TryGetValue(noteIndex.MeasureIndex, out SortedList<int, SortedList<int, NoteIndex>> selectionsInMeasure) &&
            selectionsInMeasure.TryGetValue(noteIndex.NoteIndexInMeasure, out SortedList<int, NoteIndex> selectionsInNote) &&
            (selectionsInNote.ContainsKey(noteIndex.IndexInChord) ||
             (noteIndex.IndexInChord != -1 && selectionsInNote.ContainsKey(-1)));
    }
    /// <summary>
    /// Looks up the exact key only, so a chord member covered by a -1 entry returns false.
    /// </summary>
    public bool IsNoteDirectlySelected(NoteIndex noteIndex)
    {
        return selections.TryGetValue(noteIndex.MeasureIndex, out SortedList<int, SortedList<int, NoteIndex>> selectionsInMeasure) &&
            selectionsInMeasure.TryGetValue(noteIndex.NoteIndexInMeasure, out SortedList<int, NoteIndex> selectionsInNote) &&
            selectionsInNote.ContainsKey(noteIndex.IndexInChord);
    }
    public bool IsMeasureSelected(int measureIndex)
    {
        return selections.ContainsKey(measureIndex);
    }
    /// <summary>
    /// Returns ascending measure indexes as a live view of the keys, so changing the selection
    /// while enumerating makes the enumeration throw.
    /// </summary>
    public IEnumerable<int> IterateSelectedMeasureIndexes()
    {
        return selections.Keys;
    }
    /// <summary>
    /// Yields one index per note with any stored entry, in measure then note order, always with
    /// chord index -1, even when only some chord members are selected.
    /// </summary>
    public IEnumerable<NoteIndex> IterateSelectedNoteIndexes()
    {
        foreach (var pair_measureIndexAndNotes in selections)
        foreach (var pair_indexInMeasureAndNote in pair_measureIndexAndNotes.Value)
            yield return new NoteIndex(pair_measureIndexAndNotes.Key, pair_indexInMeasureAndNote.Key, -1);
    }
    /// <summary>
    /// Yields only notes whose whole chord is selected, meaning those that hold the -1 entry.
    /// </summary>
    public IEnumerable<NoteIndex> IterateSelectedNoteIndexesIgnoringIncompletelySelectedChords()
    {
        foreach (var pair_measureIndexAndNotes in selections)
        foreach (var pair_indexInMeasureAndNote in pair_measureIndexAndNotes.Value)
        {
            if (pair_indexInMeasureAndNote.Value.TryGetValue(-1, out NoteIndex noteIndex))
                yield return noteIndex;
        }
    }
    /// <summary>
    /// Yields the stored entries as they are: a -1 entry for a wholly selected note and separate
    /// member entries otherwise, without expanding -1 into its members.
    /// </summary>
    public IEnumerable<NoteIndex> IterateSelectedNoteIndexesIncludingNotesInChords()
    {
        foreach (var pair_measureIndexAndNotes in selections)
        foreach (var pair_indexInMeasureAndNote in pair_measureIndexAndNotes.Value)
        foreach (var pair_indexInChordAndNote in pair_indexInMeasureAndNote.Value)
            yield return pair_indexInChordAndNote.Value;
    }
    /// <summary>
    /// Maps measure index, then note index in the measure, then chord index (-1 for the whole note)
    /// to the stored NoteIndex, with every level sorted in ascending order.
    /// </summary>
    private SortedList<int, SortedList<int, SortedList<int, NoteIndex>>> selections = new SortedList<int, SortedList<int, SortedList<int, NoteIndex>>>();
    /// <summary>
    /// These change lists are appended to by the select and deselect methods; nothing in this class
    /// clears them, so they keep growing until other code does.
    /// </summary>
    public readonly List<NoteSelectionsChangeInStaff> NoteSelectionsChanges = new List<NoteSelectionsChangeInStaff>();
    public readonly List<MeasureSelectionsChangeInStaff> MeasureSelectionsChanges = new List<MeasureSelectionsChangeInStaff>();
}
