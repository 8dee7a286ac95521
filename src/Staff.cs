using System;
using System.Collections.Generic;
using Functional;
using UnityEngine;

public class Staff : IEquatable<Staff>
{
    public List<Measure> Measures;

    // a class that contains information about the changes to the staff
    // since it was last calculated for rendering.
    // this evolved from having the Staff contain two arrays of this data,
    // so we wouldn't have to recalculate the entire staff if only a
    // few things changed.

    public MeasuresChanges Changes {
        get {
            return changes;
        }
    }

    public Measure this[int measureIndex] {
        get {
            return Measures[measureIndex];
        }
    }

    public Note this[int measureIndex, int noteIndexInMeasure] {
        get {
            return Measures[measureIndex].Notes[noteIndexInMeasure];
        }
    }

    public Note this[NoteIndex noteIndex] {
        get {
            // -1 in IndexInChord addresses the base note. Any other value addresses that chord
            // note.
            if(noteIndex.IndexInChord == -1) {
                return Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure];
            } else  {
                return Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure].ChordNotes[noteIndex.IndexInChord];
            }
        }
    }

    /// <summary>
    /// Every edit records the measures it touches here. Index-shifting edits renumber existing
    /// entries so they still point at the right measures.
    /// </summary>
    private readonly MeasuresChanges changes = new MeasuresChanges();
    // these fields are cached to avoid recreation on each invokation of
    // PreProcessTiesAndPitchesForTranspose
    private readonly List<Note> usedTieStarters = new List<Note>();
    private readonly List<Note> usedTieEnders = new List<Note>();

    public Staff() { }

    /// <summary>
    /// The copy does not take the change record, which starts empty.
    /// </summary>
    public Staff(Staff other) {
        Measures = Measure.CopyMeasures(other.Measures);
    }

    public static List<Staff> CopyStaves(List<Staff> staves) {
        var stavesCount = staves.Count;
        var newStaves = new List<Staff>(stavesCount);
        for(int i = 0;i<stavesCount;i++) {
            newStaves.Add(new Staff(staves[i]));
        }
        return newStaves;
    }

    public bool IsNoteIndexValid(NoteIndex noteIndex) {
        if(noteIndex.MeasureIndex < 0 || noteIndex.MeasureIndex >= Measures.Count) {
            return false;
        }
        var measure = Measures[noteIndex.MeasureIndex];
        if(noteIndex.NoteIndexInMeasure < 0 ||
            noteIndex.NoteIndexInMeasure >= measure.Notes.Count) {
            return false;
        }
        // A chord index is only valid on a base note that is a chord.
        if(noteIndex.IndexInChord != -1) {
            var mainChordNote = measure[noteIndex.NoteIndexInMeasure];
            if(!mainChordNote.IsChord) {
                return false;
            }
            var chordCount = mainChordNote.ChordNotes.Count;
            if(noteIndex.IndexInChord < 0 ||
                noteIndex.IndexInChord >= chordCount) {
                return false;
            }
        }
        return true;
    }

    public bool AreNotesConsecutiveInOrder(NoteIndex noteIndex1, NoteIndex noteIndex2) {
        if(noteIndex1.MeasureIndex == noteIndex2.MeasureIndex) {
            // This is true only for directly adjacent notes, including the last note of one
            // measure followed by the first note of the next.
            return noteIndex1.NoteIndexInMeasure == noteIndex2.NoteIndexInMeasure - 1;
        } else {
            if(noteIndex1.MeasureIndex + 1 == noteIndex2.MeasureIndex &&
            noteIndex2.NoteIndexInMeasure == 0 &&
            noteIndex1.NoteIndexInMeasure == Measures[noteIndex1.MeasureIndex].Notes.Count - 1) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The index is clamped at the staff's first and last notes. Steps past either end leave it
    /// unchanged instead of failing.
    /// </summary>
    public NoteIndex IterateNoteIndex(NoteIndex noteIndex, Int32 advancement) {
        if (advancement > 0) {
            while (advancement-- > 0) {
                if (noteIndex.NoteIndexInMeasure < Measures[noteIndex.MeasureIndex].Notes.Count - 1) {
                    noteIndex.NoteIndexInMeasure++;
                } else if (noteIndex.MeasureIndex < Measures.Count - 1) {
                    noteIndex.MeasureIndex++;
                    noteIndex.NoteIndexInMeasure = 0;
                }
            }
        } else {
            while (advancement++ < 0) {
                if (noteIndex.NoteIndexInMeasure > 0) {
                    noteIndex.NoteIndexInMeasure--;
                } else if (noteIndex.MeasureIndex > 0) {
                    noteIndex.MeasureIndex--;
                    noteIndex.NoteIndexInMeasure = Measures[noteIndex.MeasureIndex].Notes.Count - 1;
                }
            }
        }
        return noteIndex;
    }

    public bool DeleteNote(Int32 measureIndex, Int32 noteIndexInMeasure, Int32 indexInChord = -1) {
        // A rest cannot be deleted again, so false tells callers nothing changed.
        Note baseNote = this[measureIndex, noteIndexInMeasure];

        if (baseNote.IsRest) {
            return false;
        }

        // Ties and slurs are removed while the note still has its pitch and flags, so the partner
        // notes can still be found.
        DeleteTiesAndSlursFromNote(measureIndex, noteIndexInMeasure, indexInChord);

        // update this measure on the next rendering
        changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);

        // if note is chord, delete from chord
        if (indexInChord == -1) {
            baseNote.TransformToRest();
        } else {
            baseNote.RemoveFromChord(indexInChord);

            // if there are only 2 notes left, remove the chord and substitute
            if (baseNote.ChordNotes.Count == 1) {
                var chordNote = baseNote.ChordNotes[0];
                baseNote.Pitch = chordNote.Pitch;
                baseNote.IsStartOfTie = chordNote.IsStartOfTie;
                baseNote.IsEndOfTie = chordNote.IsEndOfTie;
                baseNote.ChordNotes = null;
            }
        }
        return true;
    }

    public void AddMeasures(List<Int32> selectedMeasureIndexes, Int32 nMeasuresToInsert,
                            Boolean addMeasureBefore = false, Boolean doAdjustRepeats = true) {
        Int32 measureAddedCount = 0;
        foreach(IndexRange measureRange in GroupingUtils.IterateMeasureGroups(selectedMeasureIndexes)) {
            // measure insertion index
            Int32 insertionIndex =  addMeasureBefore ? measureRange.First + measureAddedCount : measureRange.Last + 1 + measureAddedCount;

            // reference measure to be copied
            Measure referenceMeasure  =  addMeasureBefore ? Measures[insertionIndex] : Measures[insertionIndex - 1];

            // add measures
            GenerateEmptyMeasuresAtIndex(nMeasuresToInsert, insertionIndex, Measures, referenceMeasure);

            // update legacy measure indexes, so they are updated during recalculation
            for(Int32 i = 0;i<nMeasuresToInsert;i++) {
                changes.AddLegacyMeasureIndex(insertionIndex + i);
                changes.AddMeasureChange(insertionIndex + i, MeasureChangeType.Add);
            }

            // fix repeat signs and endings after measure insertion
            if (doAdjustRepeats) {
                AdjustRepeatsAfterMeasuresInsertion(referenceMeasure, insertionIndex, nMeasuresToInsert, false, addMeasureBefore);
            }

            measureAddedCount += nMeasuresToInsert;
        }
    }

    public void AdjustRepeatsAfterMeasuresInsertion(Measure templateMeasure, Int32 insertionIndex, Int32 nMeasuresToAdd,
                                                    Boolean addInsideRepeatSection = false, Boolean addMeasureBefore = false) {
        // remove repeat markings from copied measures
        for(Int32 i = insertionIndex;i<insertionIndex + nMeasuresToAdd;i++) {
            var measure = Measures[i];
            if (measure.HasRepeatStart || measure.HasRepeatEnd || measure.RepeatEndingNumber != 0) {
                measure.HasRepeatStart = false;
                measure.HasRepeatEnd = false;
                measure.RepeatEndingNumber = 0;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            }
        }

        // This is the first measure after the inserted block. It may be past the end of the staff.
        var measureAfterLastInserted = insertionIndex + nMeasuresToAdd;

        // update repeat ending numbers if they need to be
        if (templateMeasure.RepeatEndingNumber != 0) {
            // Inserting before the reference measure: if measures on both sides of the block are
            // in a first ending, the block joins that ending.
            if(addMeasureBefore) {
                Int32 measureAfterInsertion = insertionIndex + nMeasuresToAdd;

                if (Measures[measureAfterInsertion].RepeatEndingNumber == 1 &&
                    Measures[measureAfterInsertion - 1 - nMeasuresToAdd].RepeatEndingNumber == 1) {
                    UpdateRepeatEndingNumberInMeasures(templateMeasure, insertionIndex, nMeasuresToAdd);
                }

                // A second ending that followed the insertion point moves to the start of the new
                // block.
                ProcessRepeatEndingNumber2(insertionIndex, measureAfterInsertion);
            } else if (addInsideRepeatSection || !templateMeasure.HasRepeatEnd) {
                Int32 measureAfterLastInsertion = insertionIndex + nMeasuresToAdd;

                // if [measureAfterLastInsertion] is outside of staff bounds, or it has a repeat ending number,
                // then we are adding measures inside a repeat ending
                // if that's the case, update the repeat ending number of every new measure
                // to match the original measure's [templateMeasure]
                if (measureAfterLastInsertion >= Measures.Count || Measures[measureAfterLastInsertion].RepeatEndingNumber != 0) {
                    UpdateRepeatEndingNumberInMeasures(templateMeasure, insertionIndex, nMeasuresToAdd);
                }
            }
        }

        if(templateMeasure.HasRepeatEnd) {
            // For pastes inside a section, the repeat end moves from the reference measure to the
            // last new measure so the block stays inside the repeat.
            if(addInsideRepeatSection) {
                // remove repeat end from original measure
                changes.AddMeasureChange(insertionIndex - 1, MeasureChangeType.Change);
                templateMeasure.HasRepeatEnd = false;

                // add repeat end to last new measure
                var lastMeasureIndex = insertionIndex + nMeasuresToAdd - 1;
                this[lastMeasureIndex].HasRepeatEnd = true;
                changes.AddMeasureChange(lastMeasureIndex, MeasureChangeType.Change);
            } else {
                // Without an inside-section paste, a second ending right after the block moves to
                // its first measure.
                if (measureAfterLastInserted < Measures.Count) {
                    ProcessRepeatEndingNumber2(insertionIndex, measureAfterLastInserted);
                }
            }
        }
    }

    private void UpdateRepeatEndingNumberInMeasures(Measure templateMeasure, Int32 insertionIndex, Int32 nMeasuresToAdd) {
        for (Int32 i = 0; i<nMeasuresToAdd;i++) {
            Measures[insertionIndex + i].RepeatEndingNumber = templateMeasure.RepeatEndingNumber;
            changes.AddMeasureChange(insertionIndex + i, MeasureChangeType.Change);
        }
    }

    private void ProcessRepeatEndingNumber2(Int32 insertionIndex, Int32 nextMeasureIndex) {
        var nextMeasure = Measures[nextMeasureIndex];
        if (nextMeasure.RepeatEndingNumber == 2) {
            changes.AddMeasureChange(nextMeasureIndex, MeasureChangeType.Change);

            nextMeasure.RepeatEndingNumber = 0;
            Measures[insertionIndex].RepeatEndingNumber = 2;
            changes.AddMeasureChange(insertionIndex, MeasureChangeType.Change);
        }
    }

    public void PasteMeasures(List<Int32> measureIndexes, List<Measure> measuresToPaste) {
        Int32 measuresAddedCount = 0;
        foreach(IndexRange range in GroupingUtils.IterateMeasureGroups(measureIndexes)) {
            // measure insertion index
            for(var i = 0;i<measuresToPaste.Count;i++) {
                changes.AddLegacyMeasureIndex(range.First + measuresAddedCount + i);
            }

            // get count of selected measures
            Int32 nSelectedMeasures = range.Last - range.First + 1;
            // measure insertion index
            Int32 insertionIndex = range.First + measuresAddedCount;

            // preserve repeat info
            for (Int32 i = 0; i < nSelectedMeasures && i < measuresToPaste.Count; i++) {
                var measure = Measures[insertionIndex + i];
                var pasted = measuresToPaste[i];
                pasted.HasRepeatStart     = measure.HasRepeatStart;
                pasted.HasRepeatEnd       = measure.HasRepeatEnd;
                pasted.RepeatEndingNumber = measure.RepeatEndingNumber;
            }

            InsertWithPartialOverwrite(insertionIndex, nSelectedMeasures, measuresToPaste);

            // Measures pasted beyond the selected count are inserted. Repeat marks are fixed as
            // for an insertion inside a section, and the offset grows by the net addition.
            if (measuresToPaste.Count > nSelectedMeasures) {
                Measure lastInsertedMeasure = Measures[insertionIndex + nSelectedMeasures - 1];
                // fix repeat signs and endings after measure insertion
                AdjustRepeatsAfterMeasuresInsertion(lastInsertedMeasure, insertionIndex + nSelectedMeasures, measuresToPaste.Count - nSelectedMeasures, true);
                measuresAddedCount -= nSelectedMeasures;
                measuresAddedCount += measuresToPaste.Count;
            }
        }

        FixTiesAndSlurs();
    }

    public void PasteMeasuresAfter(List<Int32> measureIndexes, List<Measure> measuresToPaste) {
        Int32 nMeasuresToInsert = measuresToPaste.Count;

        Int32 measuresAddedCount = 0;
        foreach(IndexRange range in GroupingUtils.IterateMeasureGroups(measureIndexes)) {
            // measure insertion index
            Int32 insertionIndex = range.Last + 1 + measuresAddedCount;

            for (Int32 i = 0; i < nMeasuresToInsert; i++) {
                changes.AddLegacyMeasureIndex(insertionIndex + i);
            }

            InsertWithPartialOverwrite(insertionIndex, 0, measuresToPaste);

            // fix repeat signs and endings after measure insertion
            Measure insertedMeasure = Measures[insertionIndex - 1];
            AdjustRepeatsAfterMeasuresInsertion(insertedMeasure, insertionIndex, nMeasuresToInsert);

            measuresAddedCount += nMeasuresToInsert;
        }

        FixTiesAndSlurs();
    }

    /// <summary>
    /// The first nOverwrittenIndexes slots are replaced and the rest of measures are inserted after
    /// them. Every stored measure is a new copy, so the source list is never shared with the staff.
    /// </summary>
    private void InsertWithPartialOverwrite(Int32 insertionIndex, Int32 nOverwrittenIndexes, List<Measure> measures) {
        // verify if the insertion keeps the staff with the same quantity of measures
        // if it is, we can replace the measures directly
        Int32 overwriteMeasureIndex = 0;
        // This stops at the shorter of the two counts. With fewer pasted measures than overwritten
        // slots, the extra old measures stay.
        for (; overwriteMeasureIndex < nOverwrittenIndexes && overwriteMeasureIndex < measures.Count; overwriteMeasureIndex++) {
            // change measures in place
            Measures[insertionIndex + overwriteMeasureIndex] = new Measure(measures[overwriteMeasureIndex]);
            changes.AddMeasureChange(insertionIndex + overwriteMeasureIndex, MeasureChangeType.Change);
        }

        // if the measure count changed, we need two things:
        // - verify if we are inserting or removing measures
        // - update the measures' buffer and the measures to be deleted later, since the measure count has now changed
        if (overwriteMeasureIndex < measures.Count) {
            // auxiliary int
            Int32 addInsertionIndex = insertionIndex + nOverwrittenIndexes;

            // This is the exclusive end of the inserted block. For example, insertion at 4 with 2
            // overwritten of 5 pasted gives 6 + 3 = 9.
            Int32 newMeasureCount = addInsertionIndex + (measures.Count - nOverwrittenIndexes);

            // this way we can avoid creating pointers to existing measures in the staff again, smh
            // that is why we are creating a new Measure instead of reusing ones we already have
            List<Measure> tempMeasures=new List<Measure>();
            for (Int32 measureIndex=nOverwrittenIndexes;measureIndex<measures.Count;measureIndex++)
            {
                tempMeasures.Add(new Measure( measures[measureIndex]));
            }
            
            Measures.InsertRange(addInsertionIndex, tempMeasures);

            for (Int32 i = addInsertionIndex; i < newMeasureCount; i++) {
                changes.AddMeasureChange(i, MeasureChangeType.Add);
            }
        }
    }

    public bool DeleteNotes(List<NoteIndex> noteIndexes) {
        Int32 noteIndex = 0;
        Int32 measureRange = 0;

        Int32 measureIndexPrev = -1;
        Boolean notesDeleted = false;

        // Each group is a run of consecutive selected notes as GroupingUtils yields it. noteIndex
        // walks the flat selection list across groups in the same order.
        foreach (var currentSequentialNoteCount in GroupingUtils.IterateNoteGroupSizes(noteIndexes, this, true)) {
            var deleteIndex = noteIndexes[noteIndex];
            // measureIndex + measureRange is used here instead of just deleteIndex.MeasureIndex
            // because while we are deleting notes, the remainder of notes
            // that aren't deleted are moved to the left
            // so we need to take this into account if the selected notes are
            // between two or more measures.

            if (deleteIndex.MeasureIndex != measureIndexPrev) {
                measureRange = 0;
            }

            var measure = this[deleteIndex.MeasureIndex];

            NoteIndex lastNoteIndex = new NoteIndex();
            var noteIndexInMeasure = deleteIndex.NoteIndexInMeasure;
            Int32 indexInChordRange = 0;

            for(Int32 deletedNotesCount = 0;deletedNotesCount<currentSequentialNoteCount;deletedNotesCount++) {
                lastNoteIndex = noteIndexes[noteIndex];
                noteIndex++;
                if (lastNoteIndex.NoteIndexInMeasure != noteIndexInMeasure) {
                    indexInChordRange = 0;
                    noteIndexInMeasure = lastNoteIndex.NoteIndexInMeasure;
                }
                // Earlier FixRests calls in this measure can change the note count, so
                // measureRange shifts the stored indexes to their current positions.
                notesDeleted |= DeleteNote(lastNoteIndex.MeasureIndex,
                                            lastNoteIndex.NoteIndexInMeasure + measureRange,
                                            lastNoteIndex.IndexInChord + indexInChordRange);
                if (lastNoteIndex.IndexInChord != -1) {
                    indexInChordRange--;
                }
            }

            var measureCountChange = 0;
            // Rests are merged only for runs of two or more notes. A single deleted note becomes a
            // rest of the same length and leaves the count unchanged.
            if(currentSequentialNoteCount > 1) {
                Int32 firstDeletedNoteAbsolutePositionInMeasure = deleteIndex.NoteIndexInMeasure + measureRange;
                Int32 lastDeletedNoteAbsolutePositionInMeasure = (lastNoteIndex).NoteIndexInMeasure + measureRange;
                Int32 previousNoteCount = measure.Notes.Count;

                // FixRests gets an exclusive end, so the last deleted position has 1 added to it.
                var applyChanges = measure.FixRests(firstDeletedNoteAbsolutePositionInMeasure, lastDeletedNoteAbsolutePositionInMeasure + 1);
                if (applyChanges) {
                    changes.AddMeasureChange(deleteIndex.MeasureIndex, MeasureChangeType.Change);
                    notesDeleted |= applyChanges;
                }

                // This is negative when rests were merged. For example, three adjacent quarter
                // rests merged into one dotted half give -2.
                measureCountChange = measure.Notes.Count - previousNoteCount;
            }

            // add legacy note indexes, so these can be updated during visual recalculation
            Int32 firstLegacyNoteIndexInMeasure = deleteIndex.NoteIndexInMeasure + measureRange;
            // The legacy range is shortened by the same count change, so indexes that no longer
            // exist after the merge are not marked.
            Int32 lastLegacyNoteIndexInMeasure = (lastNoteIndex).NoteIndexInMeasure + measureRange + measureCountChange;
            for(Int32 i = firstLegacyNoteIndexInMeasure;i<=lastLegacyNoteIndexInMeasure;i++) {
                changes.AddLegacyNoteIndex(new NoteIndex(deleteIndex.MeasureIndex, i, -1));
            }

            measureRange += measureCountChange;
            measureIndexPrev = deleteIndex.MeasureIndex;
        }

        return notesDeleted;
    }

    public void DeleteMeasures(List<Int32> selectedMeasureIndexes) {
        var selectedMeasureRanges = new List<IndexRange>(GroupingUtils.IterateMeasureGroups(selectedMeasureIndexes));

        // First, delete all ties, slurs and repeat endings starting or ending in the measure.
        foreach (IndexRange rangeOfMeasuresToDelete in selectedMeasureRanges) {
            var firstSelectedMeasureIndex = rangeOfMeasuresToDelete.First;
            var lastSelectedMeasureIndex = rangeOfMeasuresToDelete.Last;
            var hasStartOfRepeat = false;
            var hasEndOfRepeat = false;
            var hasRepeatSection = false;
            var hasRepeatEndingSection = false;
            var hasSelectedEndOfRepeat = false;
            var hasSecondRepeatEnding = false;

            if (Measures[firstSelectedMeasureIndex].HasRepeatStart) {
                hasStartOfRepeat = true;
            }
            if (Measures[firstSelectedMeasureIndex].RepeatEndingNumber == 2) {
                hasSecondRepeatEnding = true;
            }

            // Ties and slurs are cleared before any measure is removed, while the search helpers
            // can still reach notes on both sides of the range.
            for (var measureIndex = firstSelectedMeasureIndex; measureIndex <= lastSelectedMeasureIndex; measureIndex++) {
                DeleteTiesAndSlursFromMeasure(measureIndex);
                if (hasRepeatEndingSection && Measures[measureIndex].RepeatEndingNumber == 0) {
                    hasRepeatEndingSection = false; //We are outside of the repeat endings
                }
                if (Measures[measureIndex].HasRepeatStart) {
                    hasRepeatSection = true; //We are inside a RepeatSection
                }
                if (Measures[measureIndex].HasRepeatEnd) {
                    //It's at the last mesasure
                    if (measureIndex == lastSelectedMeasureIndex && !hasRepeatSection) {
                        hasSelectedEndOfRepeat = true;
                    }
                    if (!hasRepeatSection) {
                        hasEndOfRepeat = true;
                    }
                    hasRepeatSection = false;
                    hasRepeatEndingSection = true;
                    hasStartOfRepeat = false;
                }
            }

            // If the selection cuts a repeat section or its endings without removing it whole, the
            // whole section and its endings are removed rather than left half-formed.
            if (hasEndOfRepeat && !hasSelectedEndOfRepeat ||
                hasRepeatSection && !hasStartOfRepeat ||
                hasRepeatEndingSection && !hasSelectedEndOfRepeat) {
                DeleteRepeatSections(firstSelectedMeasureIndex, lastSelectedMeasureIndex);
            } else {
                // Here the only repeat end removed is the one on the last selected measure, and it
                // moves to the preceding measure (see below). Second endings that follow are
                // dropped unless the preceding measure itself holds a first ending. This reads
                // index first - 1, so a selection starting at measure 0 with this flag would fail.
                if (hasSelectedEndOfRepeat && Measures[firstSelectedMeasureIndex  -1].RepeatEndingNumber != 1) {
                    //If we delete the end of a repeat and the measure that stays has a 1 repeat ending we need to keep this information
                    //So we don't keep the ending repeat signs in the rest of the score and delete them only in this measure.
                    for (var measureIndex = lastSelectedMeasureIndex + 1; measureIndex < Measures.Count; measureIndex++) {
                        if (Measures[measureIndex].RepeatEndingNumber != 2) {
                            break;
                        }
                        Measures[measureIndex].RepeatEndingNumber = 0;
                        changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                    }
                }
            }

            // A deleted repeat start moves to the first measure after the range, and a second
            // ending right after it is cleared because it would now follow no section.
            if (hasStartOfRepeat) {
                if (lastSelectedMeasureIndex + 1 < Measures.Count) {
                    if (!Measures[lastSelectedMeasureIndex + 1].HasRepeatStart) {
                        Measures[lastSelectedMeasureIndex + 1].HasRepeatStart = true;
                        Measures[lastSelectedMeasureIndex + 1].RepeatEndingNumber = 0;
                        changes.AddMeasureChange(lastSelectedMeasureIndex + 1, MeasureChangeType.Change);
                    }
                    if (lastSelectedMeasureIndex + 2 < Measures.Count && Measures[lastSelectedMeasureIndex + 2].RepeatEndingNumber == 2) {
                        Measures[lastSelectedMeasureIndex + 2].RepeatEndingNumber = 0;
                        changes.AddMeasureChange(lastSelectedMeasureIndex + 2, MeasureChangeType.Change);
                    }

                }
            }

            // A deleted second ending carries over to the measure that now follows the range.
            if (hasSecondRepeatEnding && lastSelectedMeasureIndex + 1 < Measures.Count &&
                Measures[lastSelectedMeasureIndex + 1].RepeatEndingNumber != 2) {
                Measures[lastSelectedMeasureIndex + 1].RepeatEndingNumber = 2;
                changes.AddMeasureChange(lastSelectedMeasureIndex + 1, MeasureChangeType.Change);
            }

            // A deleted repeat end on the last selected measure is re-placed on the measure just
            // before the range.
            if (hasSelectedEndOfRepeat && firstSelectedMeasureIndex - 1 >= 0 && !Measures[firstSelectedMeasureIndex - 1].HasRepeatEnd) {
                Measures[firstSelectedMeasureIndex - 1].HasRepeatEnd = true;
                changes.AddMeasureChange(firstSelectedMeasureIndex - 1, MeasureChangeType.Change);
            }

        }

        // Update first, then delete.
        var orderedMeasureChanges = changes.CalculateMeasureChanges();
        // This is kept before removal so a staff emptied by the delete can regenerate a measure
        // with the same attributes.
        var firstMeasure = Measures[0];
        // This starts at minus the total deleted count. After each range is removed, that range's
        // size is added back, so changes past a range shift by the count of deleted measures
        // before them. With ranges {2..3} and {6}, changes after 6 shift by -3 and those between 3
        // and 6 shift by -2.
        Int32 measureRange = -selectedMeasureIndexes.Count;
        Int32 nextLegacyMeasureIndex = orderedMeasureChanges.Count - 1;
        for(Int32 i = selectedMeasureRanges.Count - 1;i>=0;i--) {
            var rangeOfMeasuresToDelete = selectedMeasureRanges[i];
            var firstSelectedMeasureIndex = rangeOfMeasuresToDelete.First;
            var lastSelectedMeasureIndex = rangeOfMeasuresToDelete.Last;
            var nOfMeasuresToDelete = lastSelectedMeasureIndex - firstSelectedMeasureIndex + 1;

            // So we add all legacy measure IDs in the selected range.
            while (nextLegacyMeasureIndex >= 0 && orderedMeasureChanges[nextLegacyMeasureIndex].MeasureIndex > lastSelectedMeasureIndex) {
                var prevChange = orderedMeasureChanges[nextLegacyMeasureIndex];
                changes.ModifyMeasureChange(prevChange, prevChange.MeasureIndex + measureRange, prevChange.ChangeType);
                nextLegacyMeasureIndex--;
            }
            // Pending changes on measures that are about to be removed are discarded, so no render
            // entry points at a deleted measure.
            for(Int32 j = lastSelectedMeasureIndex;j>=firstSelectedMeasureIndex;j--) {
                if (nextLegacyMeasureIndex >= 0 && orderedMeasureChanges[nextLegacyMeasureIndex].MeasureIndex == j) {
                    var change = orderedMeasureChanges[nextLegacyMeasureIndex];
                    changes.RemoveMeasureChange(change);
                    nextLegacyMeasureIndex--;
                }
            }

            // remove measures
            Measures.RemoveRange(firstSelectedMeasureIndex, nOfMeasuresToDelete);

            measureRange += nOfMeasuresToDelete;
        }

        var entireStaffDeleted = Measures.Count == 0;
        var start = entireStaffDeleted ? 1 : 0;
        // When the whole staff is gone, one replacement measure is generated at index 0 below. The
        // first Delete entry is then dropped and the rest shift up by one, so index 0 is recorded
        // as a Change instead.
        for (Int32 i = 0; i < selectedMeasureIndexes.Count - start; i++) {
            var deletedIndex = selectedMeasureIndexes[i];
            // Subtracting i turns the pre-delete indexes into the position where each delete
            // happens in sequence. Selection {2, 3, 5} records deletes at 2, 2 and 3.
            changes.AddMeasureChange( deletedIndex - i + start, MeasureChangeType.Delete);
        }

        if(Measures.Count == 0) {
            // score must have at least one measure
            GenerateEmptyMeasuresAtIndex(1, 0, Measures, firstMeasure);
            changes.AddMeasureChange(0, MeasureChangeType.Change);
        }
    }

    public void DeleteTiesAndSlursFromMeasure(int measureIndex) {
        var measure = Measures[measureIndex];
        for(Int32 i = 0;i<measure.Notes.Count;i++) {
            DeleteTiesAndSlursFromNote(measureIndex, i);
        }
    }

    private void DeleteTiesAndSlursFromNote(Int32 measureIndex, Int32 noteIndexInMeasure, Int32 indexInChord = -1) {
        Note note = this[measureIndex, noteIndexInMeasure];
        if (indexInChord != -1) {
            note = note.ChordNotes[indexInChord];
        }

        // delete ties
        Pitch tieEndPitch = null;
        Int32 noteAmount = note.GetNoteCount();
        for (Int32 i = 0; i < noteAmount; i++) {
            var subNote = note.GetNote(i);
            if (subNote.IsStartOfTie) {
                subNote.IsStartOfTie = false;
                changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);

                tieEndPitch = subNote.Pitch;
                // The partner end is the first later note of the same pitch, searching inside
                // chords. It is cleared only if it carries an end flag.
                if (SearchForwardForNote(measureIndex, noteIndexInMeasure,
                                         (n) => !n.IsRest && n.Pitch.Equals(tieEndPitch),
                                         out var tieEndNoteIndex, true)) {
                    var tieEndNote = this[tieEndNoteIndex];
                    if (tieEndNote.IsEndOfTie) {
                        tieEndNote.IsEndOfTie = false;
                        changes.AddMeasureChange(tieEndNoteIndex.MeasureIndex, MeasureChangeType.Change);
                    }
                }
            }
        }

        for (Int32 i = 0; i < noteAmount; i++) {
            var subNote = note.GetNote(i);
            if (subNote.IsEndOfTie) {
                subNote.IsEndOfTie = false;
                changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                tieEndPitch = subNote.Pitch;
                if (SearchBackwardForNote(measureIndex, noteIndexInMeasure,
                                          (n) => !n.IsRest && n.Pitch.Equals(tieEndPitch),
                                          out var tieStartNoteIndex, true)) {
                    var tieStartNote = this[tieStartNoteIndex];
                    if (tieStartNote.IsStartOfTie) {
                        tieStartNote.IsStartOfTie = false;
                        changes.AddMeasureChange(tieStartNoteIndex.MeasureIndex, MeasureChangeType.Change);
                    }
                }
            }
        }

        // delete slurs
        if (note.IsStartOfSlur) {
            note.IsStartOfSlur = false;
            changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);

            // Slurs pair with the nearest end or start found in the search direction. Chord notes
            // are not searched because slurs live on base notes.
            if (SearchForwardForNote(measureIndex, noteIndexInMeasure, (n) => { return !n.IsRest && n.IsEndOfSlur; }, out var slurEndNoteIndex, false)) {
                var slurEndNote = this[slurEndNoteIndex];
                if (slurEndNote.IsEndOfSlur) {
                    slurEndNote.IsEndOfSlur = false;
                    changes.AddMeasureChange(slurEndNoteIndex.MeasureIndex, MeasureChangeType.Change);
                }
            }
        }
        if (note.IsEndOfSlur) {
            note.IsEndOfSlur = false;
            changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);

            if (SearchBackwardForNote(measureIndex, noteIndexInMeasure, (n) => { return !n.IsRest && n.IsStartOfSlur; }, out var slurStartNoteIndex, false)) {
                var slurStartNote = this[slurStartNoteIndex];
                if (slurStartNote.IsStartOfSlur) {
                    slurStartNote.IsStartOfSlur = false;
                    changes.AddMeasureChange(slurStartNoteIndex.MeasureIndex, MeasureChangeType.Change);
                }
            }
        }
    }

    public void ChangeValueInMeasuresAccordingToGroups<T>(List<Int32> measureIndexes, T value, out Boolean[] groupHasSuccessfullyChanged,
                                                                    Func<Measure, T> getValue, Action<Measure, Int32, T> cloneAndSetValue) {
        // Operate on all measure groups from last to first, so measure indexes are preserved while changing.
        List<IndexRange> selectedMeasureRanges = new List<IndexRange>(GroupingUtils.IterateMeasureGroups(measureIndexes));
        groupHasSuccessfullyChanged = new Boolean[selectedMeasureRanges.Count];
        // Groups are processed from last to first so a cascade from a later group runs before
        // earlier groups change anything.
        for (var rangeIndex = selectedMeasureRanges.Count - 1; rangeIndex >= 0; rangeIndex--) {
            var range = selectedMeasureRanges[rangeIndex];
            Int32 first = range.First;
            Int32 last = range.Last;

            // Cascade change if it is a single measure spanning to the end.
            if (first == last) {
                T prevValue = getValue(Measures[last]);
                // Equals is called on the boxed value. For class types such as Clef or
                // KeySignature, this relies on their own value equality.
                if (!prevValue.Equals(value)) {
                    for (var measureIndex = last + 1; measureIndex < Measures.Count; measureIndex++) {
                        var measure = Measures[measureIndex];
                        if (!getValue(measure).Equals(prevValue)) {
                            break;
                        }
                        cloneAndSetValue(measure, measureIndex, value);
                        changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                    }
                    groupHasSuccessfullyChanged[rangeIndex] = true;
                }
            }

            // Apply change.
            for(var measureIndex = first;measureIndex<=last;measureIndex++) {
                var measure = Measures[measureIndex];
                if (!getValue(measure).Equals(value)) {
                    cloneAndSetValue(measure, measureIndex, value);
                    changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                    groupHasSuccessfullyChanged[rangeIndex] = true;
                }
            }
        }
    }

    public void ChangeBpm(List<Int32> measureIndexes, Single bpm, out Boolean[] groupHasSuccessfullyChanged) {
            ChangeValueInMeasuresAccordingToGroups(measureIndexes, bpm, out groupHasSuccessfullyChanged,
            measure => measure.Bpm,
            (measure, measureIndex, value) => measure.Bpm = value);
    }

    public void ChangeClef(List<Int32> measureIndexes, Clef clef, out Boolean[] groupHasSuccessfullyChanged) {
            ChangeValueInMeasuresAccordingToGroups(measureIndexes, clef, out groupHasSuccessfullyChanged,
            measure => measure.Clef,
            (measure, measureIndex, value) => measure.Clef = new Clef(value));
    }

    public void ChangeKeySignature(List<Int32> measureIndexes, KeySignature keySignature, Boolean doTransposeNotes, out Boolean[] groupHasSuccessfullyChanged) {
        var transposingIndexes = new List<NoteIndex>();
        ChangeValueInMeasuresAccordingToGroups(measureIndexes, keySignature, out groupHasSuccessfullyChanged,
        measure => measure.KeySignature,
        (measure, measureIndex, value) => {
            if(doTransposeNotes) {
                for(Int32 i = 0, endCount = measure.Notes.Count;i<endCount;i++) {
                    transposingIndexes.Add(new NoteIndex(measureIndex, i));
                }
                // Notes are transposed under the old key signature before the measure takes the
                // new one, because the pitch respelling reads the measure's key.
                TransposeByKeySignatureChange(transposingIndexes, measure.KeySignature, value);
                transposingIndexes.Clear();
            }
            measure.KeySignature = new KeySignature(value);
        });
    }

    /// <summary>
    /// This function changes time signatures of the measures.
    /// The time signature is determined by two inputs: [nBeats] and [beat].
    /// Every measure must be updated with at least one change notification. Even if the number of resultant measures in the group is equal
    /// to the original measures of the group, we do not have a guarantee that the notes will be kept in the same measures.
    /// This could result from the conversion between four-four time signature to three-four, for example.
    /// It is necessary to assume that every measure indexed [measureIndexes] have been changed, instead of checking whether the time signature
    /// of every index is equal and then incrementally updating the measures accordingly - which would be costly for performance reasons.
    /// </summary>
    public void ChangeTimeSignature(IEnumerable<IndexRange> measureRanges, Int32 nBeats, Int32 beat) {
        List<IndexRange> measureRangesCopy = new List<IndexRange>(measureRanges);
        // Clear repeats inside all groups.
        for (int rangeIndex = 0; rangeIndex < measureRangesCopy.Count; rangeIndex++) {
            var range = measureRangesCopy[rangeIndex];
            var first = range.First;
            var last = range.Last;
            for (int measureIndex = first; measureIndex <= last; measureIndex++) {
                var measure = Measures[measureIndex];
                if (measure.HasRepeatStart && measureIndex != first || measure.HasRepeatEnd && measureIndex != last) {
                    DeleteRepeatSections(measureIndex, measureIndex);
                }
            }
        }

        // Snapshot of the pending changes ordered by index, taken before any measure count
        // changes, so each can be renumbered exactly once as ranges grow or shrink.
        var orderedMeasureChanges = new List<MeasureChange>(changes.CalculateMeasureChanges());

        Int32 measureRange = 0;
        Int32 measureRangeChangesIndex = 0;
        TimeSignature newTimeSignature = new TimeSignature(nBeats, beat);

        for (Int32 rangeIndex = 0; rangeIndex < measureRangesCopy.Count; rangeIndex++) {
            var range = measureRangesCopy[rangeIndex];
            // Earlier ranges may have added or removed measures, so the original indexes are
            // shifted by the net count change so far.
            var first = range.First + measureRange;
            var last = range.Last + measureRange;

            var measureCountBefore = Measures.Count;

            // update this time signature
            ChangeTimeSignature(first, last, newTimeSignature);

            var measureCountChange = Measures.Count - measureCountBefore;
            Int32 minPullBackMeasureIndex = last;
            // When this range shrank, changes past its new end belong to measures that no longer
            // exist. Only changes up to the new end are shifted here.
            if (measureCountChange < 0) minPullBackMeasureIndex += measureCountChange;

            while (measureRangeChangesIndex < orderedMeasureChanges.Count && orderedMeasureChanges[measureRangeChangesIndex].MeasureIndex <= minPullBackMeasureIndex) {
                // also pull back measure changes that will be affected in the future
                var change = orderedMeasureChanges[measureRangeChangesIndex];
                changes.ModifyMeasureChange(change, change.MeasureIndex + measureRange, change.ChangeType);
                measureRangeChangesIndex++;
            }

            measureRange += measureCountChange;

            // Remaining changes up to the old last index refer to measures that were removed and
            // are dropped.
            if (measureCountChange < 0) {
                // this range was deleted
                while(measureRangeChangesIndex < orderedMeasureChanges.Count && orderedMeasureChanges[measureRangeChangesIndex].MeasureIndex <= last ) {
                    var change = orderedMeasureChanges[measureRangeChangesIndex];
                    changes.RemoveMeasureChange(change);
                    measureRangeChangesIndex++;
                }
            } else if(measureCountChange > 0) {
                // added measures.
                while(measureRangeChangesIndex < orderedMeasureChanges.Count && orderedMeasureChanges[measureRangeChangesIndex].MeasureIndex <= last + measureCountChange) {
                    var change = orderedMeasureChanges[measureRangeChangesIndex];
                    changes.ModifyMeasureChange(change, change.MeasureIndex + measureRange, change.ChangeType);
                    measureRangeChangesIndex++;
                }
            }
        }

        // Changes after the last range take the total count change.
        for (; measureRangeChangesIndex < orderedMeasureChanges.Count; ++measureRangeChangesIndex) {
            var change = orderedMeasureChanges[measureRangeChangesIndex];
            changes.ModifyMeasureChange(change, change.MeasureIndex + measureRange, change.ChangeType);
        }

        // Rebuilt measures can leave repeat marks in odd combinations, so the whole staff is
        // normalized afterwards.
        FixRepeatSections();
    }

    /// <summary>
    /// The measures in the range are merged into one note stream and regrouped under the new time
    /// signature. The result may have more or fewer measures, and callers compare Measures.Count
    /// before and after.
    /// </summary>
    public void ChangeTimeSignature(Int32 firstMeasureIndex, Int32 lastMeasureIndex, TimeSignature timeSignature) {
        // verify if repeat ending number is valid for every measure in the range
        // if not, the entire range of the measures become repeat ending number == 0
        var notes = UnmakeMeasures(Measures, firstMeasureIndex, lastMeasureIndex+1);
        // Regrouped measures share one ending number. A range that mixes ending numbers gets 0 for
        // all.
        var repeatEndingNumber = Measures[firstMeasureIndex].RepeatEndingNumber;
        for(Int32 i = firstMeasureIndex + 1;i<=lastMeasureIndex;i++) {
            if(repeatEndingNumber != Measures[i].RepeatEndingNumber) {
                repeatEndingNumber = 0;
                break;
            }
        }

        // Get reference measure to give measure attributes to the newly created ones
        var referenceMeasure = Measures[firstMeasureIndex];

        // generate measures from raw notes
        var newMeasures = GenerateMeasures(notes, timeSignature, referenceMeasure.Bpm, referenceMeasure.Clef,
                                                          referenceMeasure.KeySignature, repeatEndingNumber);
        // The repeat start stays on the first new measure and the repeat end on the last, whatever
        // the new count.
        if (referenceMeasure.HasRepeatStart) {
            newMeasures[0].HasRepeatStart = true;
        }

        Int32 currentMeasureCount = lastMeasureIndex - firstMeasureIndex + 1;
        Int32 newMeasureCount = newMeasures.Count;

        if(Measures[lastMeasureIndex].HasRepeatEnd) {
            newMeasures[newMeasureCount - 1].HasRepeatEnd = true;
        }

        // Existing slots are replaced in place first. Extra measures are then inserted, or
        // leftover old slots removed, after them.
        Int32 minMeasureCount = Mathf.Min(newMeasureCount, currentMeasureCount);
        for (Int32 i = 0; i < minMeasureCount; i++) {
            Measures[firstMeasureIndex + i] = newMeasures[i];
            changes.AddMeasureChange(firstMeasureIndex + i, MeasureChangeType.Change);
        }

        Int32 afterInsertionIndex = firstMeasureIndex + minMeasureCount;

        if (newMeasureCount > currentMeasureCount) {
            Int32 measureCountToAdd = newMeasureCount - minMeasureCount;
            // Add the remaining new measures at the end
            Measures.InsertRange(afterInsertionIndex,
                                    F.Repeat((Measure)null, measureCountToAdd));
            for (Int32 i = 0; i < measureCountToAdd; i++) {
                Measures[afterInsertionIndex + i] = newMeasures[minMeasureCount + i];
                changes.AddMeasureChange(afterInsertionIndex + i, MeasureChangeType.Add);
            }
        } else {
            // remove the remaining measures
            Measures.RemoveRange(afterInsertionIndex, currentMeasureCount - minMeasureCount);
            for (Int32 i = 0; i < currentMeasureCount - minMeasureCount; i++) {
                // Every delete is recorded at the same index because each removal shifts the next
                // measure into that slot.
                changes.AddMeasureChange(afterInsertionIndex, MeasureChangeType.Delete);
            }
        }

        for (Int32 i = 0; i < newMeasureCount; i++) {
            changes.AddLegacyMeasureIndex(firstMeasureIndex + i);
        }
    }

    /// <summary>
    /// This function must behave differently from [Transpose], otherwise the effect of the transposition would be annuled.
    /// During [Transpose] the new pitches of notes and substitution steps are calculated, which annuls the [KeySignature] change;
    /// instead, the transposition implied by changing key signatures
    /// </summary>
    public void TransposeByKeySignatureChange(List<NoteIndex> noteIndexes, KeySignature oldKeySignature, KeySignature newKeySignature) {
        // Get Semitone of a KeySignature Fifth interval so we can determine how many semitones do the new KeySignature change to.
        int oldKeySignatureSemitone = oldKeySignature.FifthsToSemitone();
        // The semitone offset between the keys is applied as a semitone transpose. Going from 0 to
        // 2 fifths shifts every note by the difference FifthsToSemitone gives.
        int newKeySignatureSemitone = newKeySignature.FifthsToSemitone();

        Transpose(noteIndexes, newKeySignatureSemitone - oldKeySignatureSemitone);
    }

    public void Transpose(List<NoteIndex> noteIndexes, Int32 transposeAmount, Boolean useSemitones = true) {
        Transpose(noteIndexes, new List<int> { transposeAmount }, useSemitones);
    }

    private void Transpose(List<NoteIndex> noteIndexes, List<Int32> transposeAmounts, Boolean useSemitones = true) {
        // similarly to render queue, we need to mark the note indexes with staff changes.
        // all pitches of the new notes take into account the key signature of the measure.
        // So changing the key signature also changes the pitches.

        if(transposeAmounts.Count == 1 && transposeAmounts[0] == 0) {
            return;
        }
        // All new pitches and tie pairs are computed against the unchanged staff before any pitch
        // is written, so tie searches still match the old pitches.
        PreProcessTiesAndPitchesForTranspose(noteIndexes, transposeAmounts, useSemitones,
                                             out List<ConnectionPair> tiePairs, out List<Pitch> newPitches);

        // Every measure containing a selected note is marked once, even when all its selected
        // notes are rests.
        foreach (var measureIndex in NoteIndex.IterateMeasureIndexes(noteIndexes)) {
            changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
        }

        // actually apply transposition
        // store all actions that change notes to chords during transposition
        // we store this in a formerly null "cummulative" action that is only instantiated
        // when there is a chord that must be sorted later in the callstack.
        // note that if we don't do this, there will be unpredictable results that
        // are likely to crash the game
        Action chordFixesDuringTransposition = null;
        // This follows the same order in which PreProcessTiesAndPitchesForTranspose filled
        // newPitches: chord notes in order, rests skipped.
        Int32 transposeAmountIndex = 0;
        for (int i = 0; i < noteIndexes.Count; i++)  {
            NoteIndex baseNoteIndex = noteIndexes[i];
            var note = this[baseNoteIndex];
            if (note.IsRest) {
                continue;
            }
            changes.AddLegacyNoteIndex(baseNoteIndex);
            if (note.IsChord) {
                foreach (var subNote in note.ChordNotes) {
                    subNote.Pitch = newPitches[transposeAmountIndex];
                    transposeAmountIndex++;
                }
            } else {
                note.Pitch = newPitches[transposeAmountIndex];
                transposeAmountIndex++;
            }

            // if note was one of or converted into a chord, add notification of action
            if (baseNoteIndex.IndexInChord != -1) {
                if (i == noteIndexes.Count - 1 || noteIndexes[i + 1].MeasureIndex != baseNoteIndex.MeasureIndex ||
                    noteIndexes[i + 1].NoteIndexInMeasure != baseNoteIndex.NoteIndexInMeasure) {
                    if(chordFixesDuringTransposition == null) {
                        // if we are creating the action for the first time, we need to
                        // give it a "virgin" event to invoke.
                        chordFixesDuringTransposition += () => {};
                    }
                    var measureIndex = baseNoteIndex.MeasureIndex;
                    var noteIndexInMeasure = baseNoteIndex.NoteIndexInMeasure;
                    chordFixesDuringTransposition += () => {
                        this[measureIndex, noteIndexInMeasure].SortChord();
                    };
                }
            }
        }

        // delete all inconsistent ties
        foreach (var tiePair in tiePairs) {
            var tieStart = this[tiePair.TieStartIndex];
            var tieEnd = this[tiePair.TieEndIndex];
            tieStart.IsStartOfTie = false;
            tieEnd.IsEndOfTie = false;
            changes.AddMeasureChange(tiePair.TieStartIndex.MeasureIndex, MeasureChangeType.Change);
            changes.AddMeasureChange(tiePair.TieEndIndex.MeasureIndex, MeasureChangeType.Change);
        }

        // it is necessary to specify a new "usedTieStarts" list for
        // PlaceTie, that shares the same lifecycle of tiePairs list.
        foreach (var tiePair in tiePairs) {
            var tieStart = this[tiePair.TieStartIndex];
            var tieEnd = this[tiePair.TieEndIndex];

            // After transposition both ends must share a pitch for the tie to be restored.
            // Otherwise it stays removed.
            if (tieStart.Pitch.Equals(tieEnd.Pitch)) {
                PlaceTie(tiePair.TieStartIndex, tiePair.TieEndIndex);
            }
        }

        if(chordFixesDuringTransposition != null) {
            chordFixesDuringTransposition();
        }

        FixTiesAndSlurs();
    }

    private void PreProcessTiesAndPitchesForTranspose(List<NoteIndex> noteIndexes, List<int> transposeAmounts,
                                                      Boolean useSemitones, out List<ConnectionPair> tiePairs, out List<Pitch> newPitches) {
        tiePairs = new List<ConnectionPair>();
        newPitches = new List<Pitch>(noteIndexes.Count);
        usedTieStarters.Clear();
        usedTieEnders.Clear();
        // This starts at -1 because it is incremented before each use. Rests also advance it so
        // per-note amounts stay aligned with the selection.
        int transposeAmountIndex = -1;
        for (int noteIndexIndex = 0; noteIndexIndex < noteIndexes.Count; noteIndexIndex++) {
            NoteIndex baseNoteIndex = noteIndexes[noteIndexIndex];

            var measure = this[baseNoteIndex.MeasureIndex];

            Note note = measure[baseNoteIndex.NoteIndexInMeasure];
            if (baseNoteIndex.IndexInChord != -1) {
                note = note.ChordNotes[baseNoteIndex.IndexInChord];
            }
            if (note.IsRest) {
                //We add +1 into transposeAmounts so it's in sync with noteIndexes
                transposeAmountIndex++;
                continue;
            }

            Int32 subNoteIndex = 0;
            Int32 noteAmount = note.GetNoteCount();
            for (Int32 i = 0; i < noteAmount; i++) {
                var subNote = note.GetNote(i);
                //We add +1 into transposeAmounts so it's in sync with noteIndexes
                transposeAmountIndex++;
                var noteIndex = noteIndexes[noteIndexIndex];
                if (note.IsChord) {
                    noteIndex.IndexInChord = subNoteIndex;
                    subNoteIndex++;
                }
                // A single amount applies to every note. Otherwise there is one amount per
                // sub-note, in visiting order.
                var transposeAmount = transposeAmounts.Count == 1 ? transposeAmounts[0] : transposeAmounts[transposeAmountIndex];

                // calculate new pitch
                Pitch newPitch;
                if (useSemitones) {
                    // Semitone mode rebuilds the pitch from an absolute semitone count, so the
                    // octave carries over. For example, B plus 1 semitone gives C in the next
                    // octave.
                    Int32 totalSteps = subNote.Pitch.ToTotalSemitones();
                    totalSteps += transposeAmount;

                    newPitch = new Pitch(NoteUtils.IndexToOctave(totalSteps),
                                        NoteUtils.IndexToTone(totalSteps), 0);

                    // simulate influence of key signature (fifth => alter)
                    if (NoteUtils.IsAccidental(NoteUtils.IndexToSemitone(totalSteps))) {
                        Int32 previousToneIndex = measure.KeySignature.Fifths < 0 ? newPitch.Step + 1 : newPitch.Step;
                        var previousToneInFifths = measure.KeySignature.AffectsStep(previousToneIndex);
                        if (previousToneInFifths && measure.KeySignature.Fifths > 0 || !previousToneInFifths && transposeAmount > 0) {
                            newPitch.Alter = 1;
                        } else {
                            newPitch.Step++;
                            newPitch.NormalizePitch();
                            newPitch.Alter = -1;
                        }
                    }
                } else {
                    // Step mode moves along the scale letters. The alteration is then adjusted so
                    // the key signature's sharps or flats apply to the new step.
                    newPitch = new Pitch(subNote.Pitch);
                    Boolean wasHalfStepBecauseOfKeySignature = measure.KeySignature.AffectsStep(newPitch.Step);
                    newPitch.Step += transposeAmount;
                    newPitch.NormalizePitch();
                    Boolean isHalfStepBecauseOfKeySignature = measure.KeySignature.AffectsStep(newPitch.Step);

                    if (!wasHalfStepBecauseOfKeySignature) {
                        if (isHalfStepBecauseOfKeySignature && newPitch.Alter == 0) {
                            if (measure.KeySignature.Fifths > 0) {
                                newPitch.Alter = 1;
                            } else {
                                newPitch.Alter = -1;
                            }
                        }
                    } else if (!isHalfStepBecauseOfKeySignature && (measure.KeySignature.Fifths < 0) == (newPitch.Alter < 0)) {
                        newPitch.Alter = 0;
                    }
                }

                newPitches.Add(newPitch);

                // collect tie information

                if (subNote.IsStartOfTie && !usedTieStarters.ContainsByReference(subNote)) {  //start of tie
                    NoteIndex tieEndIndex;
                    if (SearchForwardForNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure,
                                             (n) => !n.IsRest && n.Pitch.Equals(subNote.Pitch) && !usedTieEnders.ContainsByReference(n),
                                             out tieEndIndex, true)) {
                        if (this[tieEndIndex].IsEndOfTie) {
                            // ConnectionPair holds NoteIndex values, and the Contains check relies
                            // on their equality to skip duplicates.
                            var entry = new ConnectionPair(noteIndex, tieEndIndex);
                            if(!tiePairs.Contains(entry)) {
                                tiePairs.Add(entry);
                                usedTieStarters.Add(subNote);
                                usedTieEnders.Add(this[tieEndIndex]);
                            }
                        } else {
                            LogNoEndOfTieFoundError(noteIndex);
                        }
                    } else {
                        LogNoEndOfTieFoundError(noteIndex);
                    }
                }
                if (subNote.IsEndOfTie && !usedTieEnders.ContainsByReference(subNote)) { //end of tie
                    NoteIndex tieStartIndex;
                    if (SearchBackwardForNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure,
                                              (n) => !n.IsRest && n.Pitch.Equals(subNote.Pitch) && !usedTieStarters.ContainsByReference(n),
                                              out tieStartIndex, true)) {
                        if (this[tieStartIndex].IsStartOfTie) {
                            var entry = new ConnectionPair(tieStartIndex, noteIndex);
                            if(!tiePairs.Contains(entry)) {
                                tiePairs.Add(entry);
                                usedTieStarters.Add(this[tieStartIndex]);
                                usedTieEnders.Add(subNote);
                            }
                        } else {
                            LogNoStartOfTieFoundError(noteIndex);
                        }
                    } else {
                        LogNoStartOfTieFoundError(noteIndex);
                    }
                }
                // one-pitch ties
                NoteIndex prevTieNoteIndex;
                NoteIndex nextTieNoteIndex;

                // halved due to the fact it has both tie conditions
                if (SearchBackwardForNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure,
                                          (n) => !n.IsRest && n.Pitch.Equals(newPitch),
                                          out prevTieNoteIndex, true)) {
                    if (this[prevTieNoteIndex].IsStartOfTie) {
                        if (SearchForwardForNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure,
                                                 (n) => !n.IsRest && n.Pitch.Equals(newPitch),
                                                 out nextTieNoteIndex, true)) {
                            if(this[nextTieNoteIndex].IsEndOfTie) {
                                var entry = new ConnectionPair(prevTieNoteIndex, nextTieNoteIndex);
                                if(!tiePairs.Contains(entry)) {
                                    tiePairs.Add(entry);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private void LogNoEndOfTieFoundError(NoteIndex index) {
        Debug.LogError("Note [" + index + "] has Start of Tie but no End was found");
    }

    private void LogNoStartOfTieFoundError(NoteIndex index) {
        Debug.LogError("Note [" + index + "] has End of Tie but no Start was found");
    }

    public List<NoteIndex> CalculateNoteIndexesIncludingTiedNoteIndexes(List<NoteIndex> noteIndexesWithoutTies) {
        var noteIndexesIncludingTies = new List<NoteIndex>(noteIndexesWithoutTies);

        foreach (var noteIndexWithoutTie in noteIndexesWithoutTies) {
            var note = this[noteIndexWithoutTie];

            if (note.IsChord) {
                for (int i = 0, endCount = note.ChordNotes.Count; i < endCount; i++) {
                    NoteIndex noteIndexWithTieInChord = new NoteIndex(noteIndexWithoutTie.MeasureIndex, noteIndexWithoutTie.NoteIndexInMeasure, i);
                    var noteInChord = this[noteIndexWithTieInChord];
                    if (noteInChord.IsStartOfTie || noteInChord.IsEndOfTie) {
                        AddTiedNoteIndexes(noteIndexWithTieInChord, noteIndexesIncludingTies);
                    }
                }
            } else if (note.IsStartOfTie || note.IsEndOfTie) {
                AddTiedNoteIndexes(noteIndexWithoutTie, noteIndexesIncludingTies);
            }
        }
        return noteIndexesIncludingTies;
    }

    private void AddTiedNoteIndexes(NoteIndex noteIndex, List<NoteIndex> noteIndexesIncludingTies) {
        Note note = this[noteIndex];
        // add another note if starting another tie
        if (note.IsStartOfTie) {
            // Indexes that are to be added to the selected notes.
            // Before, two subsequent note selection functions were performed - and this assumed that tied notes are of the same pitch,
            // because on [PlaceTie] the notes are transposed automatically, so there is no need of reporting the notes that
            // got different pitch after this, since later the exact pitches will be replaced again.
            // In here, instead of using the [SearchFor/BackwardForNote] functions with a precise, operational filter, it was
            // chosen to use a permissive filter, getting all the notes that should possibly have been selected before

            NoteIndex nextTiedNoteIndex = noteIndex;
            var filter = new Func<Note, Boolean>((c) => c.IsEndOfTie && c.Pitch.Equals(note.Pitch));

            // Following ties forward through chained notes adds each note of the chain once. Chord
            // notes are skipped when their base note is already selected.
            while (this[nextTiedNoteIndex].IsStartOfTie && SearchForwardForNote(nextTiedNoteIndex.MeasureIndex, nextTiedNoteIndex.NoteIndexInMeasure, filter,
                                                                                out nextTiedNoteIndex, true)) {
                if (!noteIndexesIncludingTies.Contains(nextTiedNoteIndex)) {
                    if ( ! (nextTiedNoteIndex.IndexInChord != -1 && noteIndexesIncludingTies.Contains(new NoteIndex(nextTiedNoteIndex.MeasureIndex, nextTiedNoteIndex.NoteIndexInMeasure, -1)))) {
                        noteIndexesIncludingTies.Add(nextTiedNoteIndex);
                    }
                }
            }
        }

        if (note.IsEndOfTie) {
            NoteIndex prevTiedNoteIndex = noteIndex;
            var filter = new Func<Note, Boolean>((c) => c.IsStartOfTie && c.Pitch.Equals(note.Pitch));

            while (this[prevTiedNoteIndex].IsEndOfTie && SearchBackwardForNote(prevTiedNoteIndex.MeasureIndex, prevTiedNoteIndex.NoteIndexInMeasure, filter,
                                                                               out prevTiedNoteIndex, true)) {
                if (!noteIndexesIncludingTies.Contains(prevTiedNoteIndex)) {
                    if ( ! (prevTiedNoteIndex.IndexInChord != -1 && noteIndexesIncludingTies.Contains(new NoteIndex(prevTiedNoteIndex.MeasureIndex, prevTiedNoteIndex.NoteIndexInMeasure, -1)))) {
                        noteIndexesIncludingTies.Add(prevTiedNoteIndex);
                    }
                }
            }
        }
    }

    public void PlaceSlur(NoteIndex noteIndex1, NoteIndex noteIndex2) {
        if (noteIndex1.MeasureIndex == noteIndex2.MeasureIndex && noteIndex1.NoteIndexInMeasure == noteIndex2.NoteIndexInMeasure) {
            //Don't let the user create a self loop
            return;
        }

        Note note1 = this[noteIndex1.MeasureIndex, noteIndex1.NoteIndexInMeasure];
        Note note2 = this[noteIndex2.MeasureIndex, noteIndex2.NoteIndexInMeasure];

        var measureIndex = noteIndex1.MeasureIndex;
        var noteIndexInMeasure = noteIndex1.NoteIndexInMeasure;

        var startSlurs = true;
        var endSlurs = false;

        if (note1.IsStartOfSlur || note1.IsEndOfSlur) { //noteIndexes can only be a start of a slur or end of a slur
            startSlurs = false;
            if (note1.IsEndOfSlur) {
                note1.IsEndOfSlur = false;
                changes.AddLegacyNoteIndex(noteIndex1);
                changes.AddMeasureChange(noteIndex1.MeasureIndex, MeasureChangeType.Change);
            } else {
                endSlurs = true;
            }
        } else {
            //If the note is already within another slur, we need to know if we are going to end said slur or start our own
            //we find these by searching if our selection is within the range
            NoteIndex backNoteIndex;
            // Starting at noteIndexInMeasure + 1 makes the backward search include note1 itself. A
            // start found before any end means note1 lies inside an open slur, which this call
            // ends instead of starting a new one.
            if (SearchBackwardForNote(measureIndex, noteIndexInMeasure + 1, (n) => { return n.IsStartOfSlur || n.IsEndOfSlur || n == note2; }, out backNoteIndex, false)) {
                if (this[backNoteIndex].IsStartOfSlur) {
                    startSlurs = false;
                    endSlurs = true;
                }
            }
        }
        //Search for the other selected note
        while (true) {
            NoteIndex backNoteIndex;
            // Scanning forward toward note2 clears every slur mark on the way, so the new slur
            // replaces any that overlap it. This assumes note2 lies after note1 and throws if it
            // is not found.
            if (!SearchForwardForNote(measureIndex, noteIndexInMeasure, (n) => { return n.IsStartOfSlur || n.IsEndOfSlur || n == note2; }, out backNoteIndex, false)) {
                throw new Exception("Error: couldn't find note on SearchForwardForNote starting at " + measureIndex + " " + noteIndexInMeasure + ", but should have!");
            }
            measureIndex = backNoteIndex.MeasureIndex;
            noteIndexInMeasure = backNoteIndex.NoteIndexInMeasure;
            Note note = this[backNoteIndex];
            if (note == note2) {
                //Found other selection
                if (startSlurs) {
                    note1.IsStartOfSlur = true;
                    changes.AddLegacyNoteIndex(noteIndex1);
                    changes.AddMeasureChange(noteIndex1.MeasureIndex, MeasureChangeType.Change);
                }
                // A slur start on note2 merges with the new slur, since note2 is already part of a
                // following slur.
                if (note2.IsStartOfSlur) {
                    note2.IsStartOfSlur = false;
                    changes.AddLegacyNoteIndex(noteIndex2);
                    changes.AddMeasureChange(noteIndex2.MeasureIndex, MeasureChangeType.Change);
                } else if (!endSlurs) {
                    note2.IsEndOfSlur = true;
                    changes.AddLegacyNoteIndex(noteIndex2);
                    changes.AddMeasureChange(noteIndex2.MeasureIndex, MeasureChangeType.Change);
                }
                break;
            } else if (note.IsStartOfSlur) {
                //We are going to start our own slur, we're not going to cho
                if (endSlurs) {
                    Debug.LogError("Found start of slur when pending end of slur in measure index " + measureIndex + ", note index " + noteIndexInMeasure);
                }
                endSlurs = true;
                note.IsStartOfSlur = false;
                changes.AddLegacyNoteIndex(new NoteIndex(measureIndex, noteIndexInMeasure));
                changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);

            } if (note.IsEndOfSlur) {
                if (endSlurs) {
                    endSlurs = false;
                } else {
                    startSlurs = false;
                }
                note.IsEndOfSlur = false;
                changes.AddLegacyNoteIndex(new NoteIndex(measureIndex, noteIndexInMeasure));
                changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
            }
        }
    }

    public void PlaceTie(NoteIndex noteIndex1, NoteIndex noteIndex2) {
        if (noteIndex1.IsSameBaseNote(noteIndex2)) {
            //Don't let the user create a self loop
            return;
        }
        Note note1 = this[noteIndex1.MeasureIndex, noteIndex1.NoteIndexInMeasure];
        Note note2 = this[noteIndex2.MeasureIndex, noteIndex2.NoteIndexInMeasure];
        if (note1.IsRest || note2.IsRest) {
            //can't make a tie from or to a rest
            return;
        }

        var subNote1 = noteIndex1.IndexInChord == -1 ? note1 : note1.ChordNotes[noteIndex1.IndexInChord];
        var subNote2 = noteIndex2.IndexInChord == -1 ? note2 : note2.ChordNotes[noteIndex2.IndexInChord];

        if (!subNote1.Pitch.Equals(subNote2.Pitch)) {
            //new pitch can't be tied
            return;
        }

        // In chords the first chord note with the same pitch is used, so duplicates of one pitch
        // share a single tie.
        if (noteIndex1.IndexInChord != -1) { //find the proper note
            var subNote = note1.FindNote((n) => { return n.Pitch.Equals(subNote1.Pitch); });
            if(subNote != subNote1) {
                subNote1 = subNote;
            }
        }

        if (noteIndex2.IndexInChord != -1) {
            var subNote = note2.FindNote((n) => { return n.Pitch.Equals(subNote2.Pitch); });
            if(subNote != subNote2) {
                subNote2 = subNote;
            }
        }

        //remove all other ties from the chord
        if(note1.IsChord && RemoveChordTiesInRepeatedPitches(note1)) {
            changes.AddMeasureChange(noteIndex1.MeasureIndex, MeasureChangeType.Change);
        }

        if(note2.IsChord && RemoveChordTiesInRepeatedPitches(note2)) {
            changes.AddMeasureChange(noteIndex2.MeasureIndex, MeasureChangeType.Change);
        }

        if (!subNote1.IsStartOfTie) {
            subNote1.IsStartOfTie = true;
            changes.AddLegacyNoteIndex(noteIndex1);
            changes.AddMeasureChange(noteIndex1.MeasureIndex, MeasureChangeType.Change);
        }
        if (!subNote2.IsEndOfTie) {
            subNote2.IsEndOfTie = true;
            changes.AddLegacyNoteIndex(noteIndex2);
            changes.AddMeasureChange(noteIndex2.MeasureIndex, MeasureChangeType.Change);
        }

        // also set midnotes as ties, to signify that they are one single tied note

        var measureIndex = noteIndex1.MeasureIndex;
        var noteIndexInMeasure = noteIndex1.NoteIndexInMeasure;
        // Every note of the same pitch between the two ends is marked as both end and start, so
        // the tie spans them as one note. This throws when note2 is not found ahead of note1.
        while (true) {
            NoteIndex otherPitch;
            if (!SearchForwardForNote(measureIndex, noteIndexInMeasure, (n) => { return !n.IsRest && n.Pitch.Equals(subNote1.Pitch); }, out otherPitch,
                                      true)) {
                throw new Exception("Error: couldn't find note on SearchForwardForNote starting at " + measureIndex + " " + noteIndexInMeasure + ", but should have!");
            }
            measureIndex = otherPitch.MeasureIndex;
            noteIndexInMeasure = otherPitch.NoteIndexInMeasure;
            // find out which notes we should tie
            Note foundNote = this[otherPitch];
            if (otherPitch.IsSameBaseNote(noteIndex2)) {
                // we've now put the needed ties
                break;
            } else if (foundNote.IsStartOfTie && foundNote.IsEndOfTie) {
                continue; // search again, we don't care for this note
            }

            foundNote.IsStartOfTie = true;
            foundNote.IsEndOfTie = true;

            changes.AddLegacyNoteIndex(otherPitch);
            changes.AddMeasureChange(otherPitch.MeasureIndex, MeasureChangeType.Change);
        }
    }

    /// <summary>
    /// Convert the selected notes to tuplets using the given tuplet type.
    /// </summary>
    public void ConvertToTuplets(IList<NoteIndex> selectedNoteIndexes, TupletType tupletType, out List<NoteIndex> tupletFailedNoteIndexes) {
        TimeModification tupletTimeModification = new TimeModification(tupletType);
        tupletFailedNoteIndexes = null;

        bool hasChangedTies = false;

        int tupletNoteCount = -1;
        // This is a one-element array rather than a plain local so the lambda below reads the
        // measure index current at call time, which the loop keeps updating.
        int[] insertedNoteMeasureIndex = new System.Int32[] { -1 };

        Action<Int32> updateLegacyNoteIndex = noteIndex => {
            changes.AddLegacyNoteIndex(new NoteIndex(insertedNoteMeasureIndex[0], noteIndex));
        };

        bool isSuccessful = true;

        // Iterate over selected notes
        for (int i = 0; i < selectedNoteIndexes.Count; i++) {
            Int32 noteIndex = selectedNoteIndexes[i].NoteIndexInMeasure;
            if (insertedNoteMeasureIndex[0] == selectedNoteIndexes[i].MeasureIndex) {
                // isSuccessful is false only when the previous note was split, so the shift
                // counter grows by one per split, not once per selected note.
                if (!isSuccessful) {
                    tupletNoteCount++;
                }
                // Each earlier tuplet split in this measure turned one note into Denominator
                // notes, so later selected indexes shift right by Denominator - 1 per split. With
                // a Denominator of 3 and two earlier splits, index 5 becomes 5 + 2 * 2 = 9.
                noteIndex += (tupletTimeModification.Denominator - 1) * tupletNoteCount;
            } else {
                tupletNoteCount = 0;
            }
            isSuccessful = true;
            insertedNoteMeasureIndex[0] = selectedNoteIndexes[i].MeasureIndex;
            Note baseNote = this[insertedNoteMeasureIndex[0], noteIndex];

            // The tuplet note starts one length type above the base note (for example, an
            // eighth-note tuplet for a quarter note), and each loop pass below moves one step
            // further.
            LengthType prevNoteLengthType = baseNote.Length.Type - 1;
            float baseNoteLength = baseNote.Length.Value;
            Single tupletLengthF = prevNoteLengthType.ToFloatValue();
            float replacedLength = tupletTimeModification.Numerator * tupletLengthF;

            if (prevNoteLengthType < 0) {
                throw new NoteTooShortException();
            }

            if (prevNoteLengthType < LengthType.Sixteenth) {
                throw new NoteTooShortException(replacedLength);
            }

            // We should compare with the original note values, not the dotted ones,
            // because otherwise we could not convert any dotted note.
            while (prevNoteLengthType >= LengthType.Sixteenth && replacedLength >= baseNoteLength - Measure.Eps) {
                // A match means Numerator tuplet notes of this length fill exactly the base note's
                // span. Each of the Denominator copies gets replacedLength / Denominator.
                if (replacedLength < baseNoteLength + Measure.Eps && replacedLength > baseNoteLength - Measure.Eps) { // should happen
                    Note[] notes = new Note[tupletTimeModification.Denominator];
                    var measure = this[selectedNoteIndexes[i].MeasureIndex];
                    var note = new Note(baseNote);
                    var newLength = new Length(replacedLength / tupletTimeModification.Denominator, prevNoteLengthType, false, tupletTimeModification);
                    note.Length = newLength;
                    // The copies would repeat the base note's tie and slur flags, so the flags are
                    // cleared and FixTiesAndSlurs is run once after the loop.
                    if(note.IsEndOfTie || note.IsStartOfTie || note.IsEndOfSlur || note.IsStartOfSlur) {
                        hasChangedTies = true;
                        note.IsEndOfTie = note.IsStartOfTie = note.IsEndOfSlur = note.IsStartOfSlur = false;
                    }

                    // If it's a rest we don't need to worry about chord sub notes.
                    if (note.IsChord) {
                        for (int k = 0; k < note.ChordNotes.Count; k++) {
                            var subNote = note.ChordNotes[k];
                            subNote.Length = new Length(newLength);
                            if(subNote.IsEndOfTie || subNote.IsStartOfTie) {
                                hasChangedTies = true;
                                subNote.IsEndOfTie = subNote.IsStartOfTie = false;
                            }
                        }
                    }

                    notes[0] = note;

                    // Fill notes with the same length
                    for (int k = 1; k < notes.Length; k++) {
                        notes[k] = new Note(note);
                    }

                    measure.ReplaceAt(noteIndex, notes, updateLegacyNoteIndex);

                    // Here isSuccessful means "still unsplit". Setting it to false marks this note
                    // as converted and drives the index shift for the next selected note in the
                    // same measure.
                    isSuccessful = false;
                    changes.AddMeasureChange(selectedNoteIndexes[i].MeasureIndex, MeasureChangeType.Change);
                    break;
                }

                prevNoteLengthType--;

                // Every tuplet conversion stops at sixteenth-note granularity. Shorter notes throw
                // instead of returning a failure entry.
                if (prevNoteLengthType < 0) {
                    throw new NoteTooShortException();
                }

                tupletLengthF = prevNoteLengthType.ToFloatValue();
                replacedLength = tupletTimeModification.Numerator * tupletLengthF;

                if(prevNoteLengthType < LengthType.Sixteenth) {
                    throw new NoteTooShortException(replacedLength);
                }
            }

            // Notes for which no length type matched before the loop ended are reported back. The
            // out list stays null when every note converted.
            if (isSuccessful) {
                if (tupletFailedNoteIndexes == null) {
                    tupletFailedNoteIndexes = new List<NoteIndex>();
                }
                tupletFailedNoteIndexes.Add(selectedNoteIndexes[i]);
            }
        }

        if (hasChangedTies) {
            FixTiesAndSlurs();
        }
    }

    public Int32 ReplaceAtTimeWithOverflow(Int32 measureIndex, Single timeInMeasure, List<Note> notesToAdd, IList<Single> noteIntervals) {
        var notesToMigrate = new List<Note>();
        var initialMeasureCount = Measures.Count;
        Measure measure = Measures[measureIndex];
        // This is the time left in the current measure after timeInMeasure. For example, at 1 beat
        // into a 4-beat measure, 3 remain.
        Single remainingNoteLengthInMeasure = measure.TimeSignature.Length() - timeInMeasure;

        for (int addNoteIndex = 0; addNoteIndex < notesToAdd.Count; addNoteIndex++) {
            Single noteInterval = noteIntervals[addNoteIndex];
            // A gap before a note can cross one or more bar lines. Pending notes are written
            // first, and the gap is then consumed measure by measure.
            while (noteInterval > 0) { // edge case for useTimeBetweenNotes == true && timeBetweenNotes is too big
                if (notesToMigrate.Count > 0) {
                    Action<int> updateLegacyNoteIndex = noteIndexInMeasure => {
                        changes.AddLegacyNoteIndex(new NoteIndex(measureIndex,  noteIndexInMeasure));
                    };
                    Measures[measureIndex].ReplaceAtTime(timeInMeasure, notesToMigrate, updateLegacyNoteIndex);
                    notesToMigrate.Clear();

                    changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                }

                // A gap that reaches the bar line (within 0.0001) moves to the next measure,
                // appending an empty copy of the current one when the staff ends.
                if(noteInterval >= remainingNoteLengthInMeasure - Measure.Eps) {
                    measureIndex++;
                    // Add new empty measures if needed
                    if (measureIndex < Measures.Count) {
                        measure = Measures[measureIndex];
                    } else {
                        measure = Measure.GenerateEmptyMeasure(measure);
                        Measures.Add(measure);
                        changes.AddMeasureChange(measureIndex, MeasureChangeType.Add);
                    }
                    noteInterval -= remainingNoteLengthInMeasure;
                    remainingNoteLengthInMeasure = measure.TimeSignature.Length();
                    timeInMeasure = 0;
                } else {
                    remainingNoteLengthInMeasure -= noteInterval;
                    noteInterval = 0;
                    timeInMeasure = measure.TimeSignature.Length() - remainingNoteLengthInMeasure;
                }
            }

            Note note = notesToAdd[addNoteIndex];
            while (note != null) {
                remainingNoteLengthInMeasure -= note.Length.Value;
                // The note ends before the bar line, so it waits in notesToMigrate to be written
                // together with the next ones.
                if (remainingNoteLengthInMeasure > Measure.Eps) {
                    notesToMigrate.Add(note);
                    note = null;
                    break;
                } else {
                    // The note ends exactly on the bar line, so it is taken whole and the measure
                    // is flushed.
                    if (remainingNoteLengthInMeasure < Measure.Eps && remainingNoteLengthInMeasure > -Measure.Eps) {
                        notesToMigrate.Add(note);
                        note = null;
                    } else if (remainingNoteLengthInMeasure < 0) {
                        // The note crosses the bar line. The part up to the line stays tied
                        // forward, and the overhang becomes the next note to place, tied back.
                        float overhangOfNote = -remainingNoteLengthInMeasure;
                        var notePart = new Note(note);
                        notePart.SetLength(note.Length.Value - overhangOfNote);
                        // Here a long rest part is capped at 4 and the rest of its length is added
                        // to the overhang. Rests never get tie flags.
                        if(notePart.Length.Type >= LengthType.Breve && notePart.IsRest) {
                            notePart.SetLength(4f);
                            var remainingNoteTime = note.Length.Value - overhangOfNote - 4f;
                            overhangOfNote += remainingNoteTime;
                        }
                        Int32 noteAmount = notePart.GetNoteCount();
                        for (Int32 j = 0; j < noteAmount; j++) {
                            Note partialNote = notePart.GetNote(j);
                            partialNote.IsStartOfTie = !note.IsRest;
                        }
                        notesToMigrate.Add(notePart);
                        var partMigratedToNextMeasure = new Note(note);
                        partMigratedToNextMeasure.SetLength(overhangOfNote);
                        noteAmount = partMigratedToNextMeasure.GetNoteCount();
                        for (Int32 j = 0; j < noteAmount; j++) {
                            Note partialNote = partMigratedToNextMeasure.GetNote(j);
                            partialNote.IsEndOfTie = !note.IsRest;
                        }
                        note = partMigratedToNextMeasure;
                    }

                    Action<int> updateLegacyNoteIndex = noteIndexInMeasure => {
                        changes.AddLegacyNoteIndex(new NoteIndex(measureIndex, noteIndexInMeasure));
                    };
                    Measures[measureIndex].ReplaceAtTime(timeInMeasure, notesToMigrate, updateLegacyNoteIndex);
                    notesToMigrate.Clear();

                    // Measures appended during this call already carry an Add change, so only
                    // existing measures get Change.
                    if(measureIndex < initialMeasureCount) {
                        changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                    }

                    // Add new empty measures if needed
                    if (addNoteIndex < notesToAdd.Count - 1 || note != null) {
                        measureIndex++;
                        // Add new empty measures if needed
                        if (measureIndex < Measures.Count) {
                            measure = Measures[measureIndex];
                        } else {
                            measure = Measure.GenerateEmptyMeasure(measure);
                            Measures.Add(measure);
                            changes.AddMeasureChange(measureIndex, MeasureChangeType.Add);
                        }

                        remainingNoteLengthInMeasure = measure.TimeSignature.Length();
                        timeInMeasure = 0;
                    }
                }
            }
        }

        // Notes that ended before the bar line in the last measure have not been written yet.
        if (notesToMigrate.Count > 0) {
            Action<int> updateLegacyNoteIndex = noteIndexInMeasure => {
                changes.AddLegacyNoteIndex(new NoteIndex(measureIndex, noteIndexInMeasure));
            };
            Measures[measureIndex].ReplaceAtTime(timeInMeasure, notesToMigrate, updateLegacyNoteIndex);

            if(measureIndex < initialMeasureCount) {
                changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
            }
        }

        FixTiesAndSlurs();
        // Returns how many measures were appended to the staff.
        return Measures.Count - initialMeasureCount;
    }

    /// <summary>
    /// Fix all cases in which a note has a StartTie but no EndTie or vice versa,
    /// and remove notes in a chord too similar one from another.
    /// </summary>
    public void FixTiesAndSlurs(Int32 measureStartIndex = 0, Int32 measureEndIndex = -1) {
        // -1 means "to the last measure". The range end is exclusive.
        if (measureEndIndex == -1) {
            measureEndIndex = Measures.Count;
        }

        // This maps each pitch with an open tie start to where that start sits. An end of the same
        // pitch closes it, and whatever is left after the pass has no end.
        var pitchDictionary = new Dictionary<Pitch, NoteIndex>();
        Note slurStartNoteWithoutEnding = null;
        Int32 slurMeasureStart = 0;

        // Calculate and configure staff. Must parse left to right.
        for (Int32 measureIndex = measureStartIndex; measureIndex < measureEndIndex; measureIndex++) {
            var measure = Measures[measureIndex];
            Int32 measureNoteCount = measure.Notes.Count;
            for (Int32 noteIndex = 0; noteIndex < measureNoteCount; noteIndex++) {
                var note = this[measureIndex, noteIndex];

                #region Fix Slur

                // An end is kept only while a slur start is open. Otherwise it is an orphan and is
                // cleared.
                if (note.IsEndOfSlur) {
                    if (slurStartNoteWithoutEnding != null) {
                        //Slur fixed, remove this variable.
                        slurStartNoteWithoutEnding = null;
                    } else {
                        note.IsEndOfSlur = false;
                        changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                    }
                }

                if (note.IsStartOfSlur) {
                    // A second start before an end invalidates the earlier open start. Only the
                    // latest start stays open.
                    if (slurStartNoteWithoutEnding != null) {
                        // if there is already a previous slur start without an end, get it
                        slurStartNoteWithoutEnding.IsStartOfSlur = false;
                        changes.AddMeasureChange(slurMeasureStart, MeasureChangeType.Change);
                    }
                    slurStartNoteWithoutEnding = note;
                    slurMeasureStart = measureIndex;
                }

                #endregion

                Int32 subNoteCount = note.GetNoteCount();

                if(note.IsChord && RemoveChordTiesInRepeatedPitches(note)) {
                    changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                }

                // Delete ends of ties without corresponding start of tie

                for (Int32 subNoteIndex = 0; subNoteIndex < subNoteCount; subNoteIndex++) {
                    var subNote = note.GetNote(subNoteIndex);
                    if (subNote.IsEndOfTie) {
                        if (pitchDictionary.TryGetValue(subNote.Pitch, out NoteIndex prevPitchNote)) {
                            // Notes of this pitch between the tie start and this end are marked as
                            // both end and start, so the chain is continuous.
                            foreach (var midNote in IterateNotesBetween(prevPitchNote, new NoteIndex(measureIndex, noteIndex))) {
                                Note midBaseNote = this[midNote];
                                Note midNoteAsSubnote = midBaseNote.NoteWithPitch(subNote.Pitch);
                                if (midNoteAsSubnote != null) {
                                    midNoteAsSubnote.IsStartOfTie = true;
                                    midNoteAsSubnote.IsEndOfTie = true;
                                    changes.AddMeasureChange(midNote.MeasureIndex, MeasureChangeType.Change);
                                }
                            }
                            // The end is handled before the starts of the same note, so a note
                            // that is both end and start closes the old chain and then opens a new
                            // one.
                            pitchDictionary.Remove(subNote.Pitch);
                        } else {
                            subNote.IsEndOfTie = false;
                            changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
                        }
                    }
                }

                for (Int32 subNoteIndex = 0; subNoteIndex < subNoteCount; subNoteIndex++) {
                    var subNote = note.GetNote(subNoteIndex);
                    if (subNote.IsStartOfTie) {
                        if(pitchDictionary.TryGetValue(subNote.Pitch, out NoteIndex prevPitchNote)) {
                            // A new start of the same pitch before any end leaves the earlier
                            // start without an end, so its flag is cleared. This clears the base
                            // note's flag even when the stored index points into a chord.
                            this[prevPitchNote].IsStartOfTie = false;
                            changes.AddMeasureChange(prevPitchNote.MeasureIndex, MeasureChangeType.Change);
                        }
                        pitchDictionary[subNote.Pitch] = new NoteIndex(measureIndex, noteIndex, note.IsChord ? subNoteIndex : -1);
                    }
                }
            }
        }

        if (slurStartNoteWithoutEnding != null) {
            //End trailing slur
            slurStartNoteWithoutEnding.IsStartOfSlur = false;
            changes.AddMeasureChange(slurMeasureStart, MeasureChangeType.Change);
        }

        // Delete trailing ties.
        foreach (var keyPair in pitchDictionary) {
            this[keyPair.Value].NoteWithPitch(keyPair.Key).IsStartOfTie = false;
            changes.AddMeasureChange(keyPair.Value.MeasureIndex, MeasureChangeType.Change);
        }
    }

    /// <returns>True if all notes have been dotted, false if all notes have been un-dotted.</returns>
    public Boolean ToggleDottedNotes(List<NoteIndex> noteIndexes, Boolean areAllNotesDotted, out Boolean hadError) {
        var foundDifference = false;
        Int32 chordOffset = 0; //offset to increase index used for chord selection indexes
        hadError = false;

        for (Int32 i = 0; i < noteIndexes.Count; i++) {
            NoteIndex selectedNote = noteIndexes[i];

            Int32 measureIndex = selectedNote.MeasureIndex;
            if (i > 0 && noteIndexes[i - 1].MeasureIndex != measureIndex) {
                chordOffset = 0;
            }
            Int32 noteIndexInMeasure = selectedNote.NoteIndexInMeasure + chordOffset;

            var parentMeasure = Measures[measureIndex];
            var note = parentMeasure.Notes[noteIndexInMeasure];

            Note dottedNote = new Note(note);
            // When every note is already dotted, the call un-dots by dividing by 1.5. For example,
            // a dotted quarter of 1.5 becomes 1.
            if (areAllNotesDotted) {
                dottedNote.SetLength(note.Length.Value / 1.5f);
            } else {
                if (!note.Length.IsDotted) {
                    dottedNote.SetLength(note.Length.Value * 1.5f);
                } else {
                    changes.AddLegacyNoteIndex(new NoteIndex(measureIndex, noteIndexInMeasure));
                    continue;
                }
            }
            // A replacement length longer than a whole note stops the whole operation, and notes
            // changed before it stay changed.
            if(dottedNote.Length.Type >= LengthType.Breve) {
                hadError = true;
                return foundDifference;
            }

            var replacingNotePossibilities = new List<Note>(1);
            replacingNotePossibilities.Add(dottedNote);

            // Check if parentMeasure can replace the note at noteIndexInMeasure with dottedNotes
            Int32 initialNoteCountBelongingToMeasure;
            Single removedNoteOffset;
            Single addedNoteOffset;

            if (parentMeasure.CanReplaceAt(noteIndexInMeasure, replacingNotePossibilities,
                                           out initialNoteCountBelongingToMeasure, out removedNoteOffset, out addedNoteOffset)) {
                foundDifference = true;

                var noteCountBefore = parentMeasure.Notes.Count;

                parentMeasure.ReplaceAt(noteIndexInMeasure, replacingNotePossibilities, (n) => { changes.AddLegacyNoteIndex(new NoteIndex(measureIndex, n)); },
                                        initialNoteCountBelongingToMeasure, removedNoteOffset, addedNoteOffset);

                changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);

                FixTiesAndSlurs();

                // The difference between the dotted note and normal note, is that when we un-dot a note, the substitution is placed exactly where the dotted note is.
                // When we dot notes, we might need to displace the note selection in case the substitution is of the same length as the number of [initialNoteCountBelongingToMeasure], e.g:

                // original note list:          r     r     r     d     d     d      d      d
                // removal range:                       v                        v
                // substitution and insertion:   r     r     r    *d*     r     r     r      d
                //                                                      ^
                // initialNoteCountBelongingToMeasure corresponds to the amount of notes that will be replaced included after the first one

                Boolean becameDotted = !note.Length.IsDotted;
                Int32 noteCountOffset = parentMeasure.Notes.Count - noteCountBefore;
                Int32 noteLastReplacedAfterStartNote = becameDotted ? initialNoteCountBelongingToMeasure - 1 : 0;
                // With the previous logic, will have no effect on un-dotted notes
                if (noteLastReplacedAfterStartNote > 0) {
                    Int32 j = i + 1;
                    for (; j < noteIndexes.Count; j++) {
                        if (noteIndexes[j].MeasureIndex != noteIndexes[i].MeasureIndex ||
                            noteIndexes[j].NoteIndexInMeasure > noteIndexes[i].NoteIndexInMeasure + noteLastReplacedAfterStartNote) {
                            break;
                        }
                    }
                    i = j - 1;
                }

                chordOffset += noteCountOffset; //increase offset of chord selection indexes
            }
        }

        return foundDifference;
    }

    /// <param name="foundNoteIndex">[x] variable from last type of iteration.</param>
    public Boolean SearchForwardForNote(Int32 measureStart, Int32 noteStart, Func<Note, Boolean> noteFilter, out NoteIndex foundNoteIndex,
                                 Boolean doSearchChordNotes) {
        for (Int32 j = measureStart, measureCount = Measures.Count; j < measureCount; j++) {
            // The search starts after noteStart in the first measure, so the start note itself is
            // never matched. The non-short-circuit & still evaluates both sides.
            for (Int32 i = (j == measureStart) ? noteStart + 1 : 0, noteCount = Measures[j].Notes.Count; i < noteCount; i++) {
                Note note = this[j, i];
                if (note.IsChord & doSearchChordNotes) {
                    for (Int32 k = 0, subNoteCount = note.ChordNotes.Count; k < subNoteCount; k++) {
                        Note chordNote = note.ChordNotes[k];
                        if (noteFilter(chordNote)) {
                            foundNoteIndex = new NoteIndex(j, i, k);
                            return true;
                        }
                    }
                } else {
                    if (noteFilter(note)) {
                        foundNoteIndex = new NoteIndex(j, i);
                        return true;
                    }
                }
            }
        }
        foundNoteIndex = default(NoteIndex);
        return false;
    }

    /// <param name="foundNoteIndex">[x] variable from last type of iteration.</param>
    public Boolean SearchBackwardForNote(Int32 measureStart, Int32 noteStart, Func<Note, Boolean> noteFilter, out NoteIndex foundNoteIndex,
                                         Boolean doSearchChordNotes) {
        for (Int32 j = measureStart; j >= 0; j--) {
            // The backward search starts before noteStart, and chord notes are still scanned from
            // index 0 upward.
            for (Int32 i = (j == measureStart) ? noteStart - 1 : Measures[j].Notes.Count - 1; i >= 0; i--) {
                Note note = this[j, i];
                if (note.IsChord & doSearchChordNotes) {
                    for (Int32 k = 0, subNoteCount = note.ChordNotes.Count; k < subNoteCount; k++) {
                        Note chordNote = note.ChordNotes[k];
                        if (noteFilter(chordNote)) {
                            foundNoteIndex = new NoteIndex(j, i, k);
                            return true;
                        }
                    }
                } else {
                    if (noteFilter(note)) {
                        foundNoteIndex = new NoteIndex(j, i);
                        return true;
                    }
                }
            }
        }
        foundNoteIndex = default(NoteIndex);
        return false;
    }

    /// <returns>True if at least one tie was removed or converted into a single long tie</returns>
    private static Boolean RemoveChordTiesInRepeatedPitches(Note baseNote) {
        // This assumes chord notes of the same pitch are next to each other, as in a sorted chord.
        // Tie flags on repeats move onto the first note of that pitch.
        Boolean removedTie = false;

        Note repeatedPitchNote = null;
        for (int i = 0, noteCount = baseNote.GetNoteCount(); i < noteCount; i++) {
            Note subNote = baseNote.GetNote(i);
            if (repeatedPitchNote == null || !subNote.Pitch.Equals(repeatedPitchNote.Pitch)) {
                repeatedPitchNote = subNote;
                continue;
            }
            // We only need to fix the notes if the pitch is repeated
            if (subNote.IsStartOfTie) {
                repeatedPitchNote.IsStartOfTie = true;
                subNote.IsStartOfTie = false;
                removedTie = true;
            }
            if (subNote.IsEndOfTie) {
                repeatedPitchNote.IsEndOfTie = true;
                subNote.IsEndOfTie = false;
                removedTie = true;
            }
        }
        return removedTie;
    }

    /// <returns>A IEnumerator iterating over NoteIndexes</returns>
    public IEnumerable<NoteIndex> IterateNotesBetween(NoteIndex first, NoteIndex last, Boolean includeFirstNote = false, Boolean includeLastNote = false) {
        var m = first.MeasureIndex;
        var i = first.NoteIndexInMeasure;

        if (!includeFirstNote) {
            i++;
            // Starting past the measure's last note wraps to the next measure. The same applies in
            // reverse at the end.
            if (i > Measures[m].Notes.Count - 1) {
                m++;
                i = 0;
            }
        }
        var mLast = last.MeasureIndex;
        var iLast = last.NoteIndexInMeasure;

        if (!includeLastNote) {
            iLast--;
            if (iLast < 0) {
                mLast--;
                iLast = Measures[mLast].Notes.Count - 1;
            }
        }

        // Indexes are yielded in staff order. Empty measures would stop this walk from advancing
        // correctly, since it assumes each measure has notes.
        while (m < mLast || m == mLast && i <= iLast) {
            yield return new NoteIndex(m, i);

            if (i >= Measures[m].Notes.Count - 1) {
                m++;
                i = 0;
            } else {
                i++;
            }
        }
    }

    /// <returns>sum of notes' lengths of notes between selected notes</returns>
    public Double SumLengthOfNotesOfRange(NoteIndex first, NoteIndex last) {
        Double totalLength = 0.0;
        int measure = first.MeasureIndex;

        // A span starting at the first note and reaching a measure's end counts the full time
        // signature length, so rests missing from the note list still count.
        if (first.NoteIndexInMeasure == 0 && (first.MeasureIndex != last.MeasureIndex || last.NoteIndexInMeasure == Measures[last.MeasureIndex].Notes.Count - 1)) {
            //this accounts for measures where the joining of the notes they possess is the span of the measure.
            totalLength += Measures[first.MeasureIndex].TimeSignature.Length();
        } else {
            Int32 notesInCurrentMeasure = first.MeasureIndex != last.MeasureIndex ? Measures[measure].Notes.Count : last.NoteIndexInMeasure + 1;
            for (int j = first.NoteIndexInMeasure; j < notesInCurrentMeasure; j++) {
                totalLength += Measures[measure].Notes[j].Length.Value;
            }
        }

        if (first.MeasureIndex != last.MeasureIndex) {
            measure++;
            for (; measure < last.MeasureIndex; measure++) {
                totalLength += Measures[measure].TimeSignature.Length();
            }

            // The last measure counts whole when the range reaches its final note.
            if (last.NoteIndexInMeasure == Measures[measure].Notes.Count - 1) {
                totalLength += Measures[measure].TimeSignature.Length();
            } else {
                for (int j = 0; j <= last.NoteIndexInMeasure; j++) {
                    totalLength += Measures[measure].Notes[j].Length.Value;
                }
            }
        }
        return totalLength;
    }

    /// <returns>True if the changed measures should be updated in visuals</returns>
    public Boolean ChangePitchToStep(List<NoteIndex> noteIndexes, Int32 step, Boolean isAboveMiddleNote, Action<NoteIndex> onReplaceNote = null) {
        // similarly to ChangeLength, we need to mark a staff as changed and keep track of the changes.
        // The pitches must also be normalized.

        var directTranspose = new List<Int32>(noteIndexes.Count);

        Boolean applyTranspose = false;
        Boolean doVisualUpdate = false;

        for (int i = 0; i < noteIndexes.Count; i++) {
            NoteIndex noteIndex = noteIndexes[i];
            Measure measure = this[noteIndex.MeasureIndex];
            Note note = measure[noteIndex.NoteIndexInMeasure];
            if (noteIndex.IndexInChord != -1) { //Apply changes to the selected sub note
                note = note.ChordNotes[noteIndex.IndexInChord];
            }

            int alter;
            if (measure.KeySignature.AffectsStep(step)) {
                alter = measure.KeySignature.Fifths > 0 ? 1 : -1;
            } else {
                alter = 0;
            }
            int octave = OctaveOfPitch(measure.Clef.ClefType, step, isAboveMiddleNote) + measure.Clef.OctaveChange;

            // A rest becomes a note by replacement. It gets a 0 transpose entry so the amount list
            // stays aligned with noteIndexes.
            if (note.IsRest) {
                Note replacementNote = new Note(note);

                // note won't be a rest anymore.
                replacementNote.IsRest = false;

                // must specify the new pitch
                replacementNote.Pitch = new Pitch(octave, step, alter);

                // this is the first note of a replacement of multiple notes.
                // we declare 0 notes are left behind in this measure, because it makes the function
                // only remove the first note.
                directTranspose.Add(0);
                
                var onReplaceNoteCallback = new Action<int>(n => changes.AddLegacyNoteIndex(new NoteIndex(noteIndex.MeasureIndex, n)));
                if(onReplaceNote != null) {
                    onReplaceNoteCallback += n => onReplaceNote(new NoteIndex(noteIndex.MeasureIndex, n));
                }
                measure.ReplaceAt(noteIndex.NoteIndexInMeasure, new List<Note>(new[] { replacementNote }), onReplaceNoteCallback);

                changes.AddMeasureChange(noteIndex.MeasureIndex, MeasureChangeType.Change);

                doVisualUpdate = true;
            } else {
                // Setting one step on a chord drops it to its first chord note and keeps the base
                // note's slur flags.
                if (note.IsChord) { //Make note a normal note, remove chord
                    Note newNote = new Note(note.ChordNotes[0]);
                    newNote.IsStartOfSlur = note.IsStartOfSlur;
                    newNote.IsEndOfSlur = note.IsEndOfSlur;
                    var onReplaceNoteCallback = new Action<int>(n => changes.AddLegacyNoteIndex(new NoteIndex(noteIndex.MeasureIndex, n)));
                    if(onReplaceNote != null) {
                        onReplaceNoteCallback += n => onReplaceNote(new NoteIndex(noteIndex.MeasureIndex, n));
                    }
                    measure.ReplaceAt(noteIndex.NoteIndexInMeasure, new List<Note>(new[] { newNote }), onReplaceNoteCallback);

                    changes.AddMeasureChange(noteIndex.MeasureIndex, MeasureChangeType.Change);
                    note = this[noteIndex];
                    doVisualUpdate = true;
                }

                // The semitone distance from the current pitch to the target: step difference,
                // minus the current alteration, plus the key's alteration, plus 12 per octave. For
                // example, C to E natural in the same octave is 4.
                var transposeAmount = NoteUtils.ToneToSemitone(step) - NoteUtils.ToneToSemitone(note.Pitch.Step);
                transposeAmount -= note.Pitch.Alter; //This makes the note not play accidentals.
                transposeAmount += alter;

                Int32 octaveDelta = octave - note.Pitch.Octave;
                if (octaveDelta != 0) {
                    transposeAmount += 12 * octaveDelta;
                }

                if (transposeAmount != 0) {
                    applyTranspose = true;
                }
                directTranspose.Add(transposeAmount);
            }
        }

        if (doVisualUpdate) {
            FixTiesAndSlurs();
        }

        if (applyTranspose) {
            // Replaced rests are already at their target pitch. They receive amount 0, so only
            // real notes are moved.
            Transpose(noteIndexes, directTranspose);
            doVisualUpdate = true;
        }

        return doVisualUpdate;
    }

    public Int32 ReplaceNoteWithNotesAtPitchStep(NoteIndex noteIndex, List<Note> notesToAdd, Int32 newPitchStep, Boolean isAboveMiddleNote) {
        // make measure containing note as changed
        Measure measure = Measures[noteIndex.MeasureIndex];
        Pitch newPitch = new Pitch(OctaveOfPitch(measure.Clef.ClefType, newPitchStep, isAboveMiddleNote) + measure.Clef.OctaveChange,
                                   newPitchStep, 0);
        if (measure.KeySignature.AffectsStep(newPitch.Step)) {
            newPitch.Alter = measure.KeySignature.Fifths > 0 ? 1 : -1;
        } else {
            newPitch.Alter = 0;
        }

        foreach(var note in notesToAdd) {
            //New note must not be a rest note
            note.IsRest = false;

            //Assign Pitch
            note.Pitch = new Pitch(newPitch);
        }

        // calculate at what time the note starts being played
        Single timeInMeasure = measure.CalculateTimeOfNoteAt(noteIndex.NoteIndexInMeasure);

        // The notes are placed starting at the replaced note's time. All gaps are zero, and any
        // overflow spills into following measures.
        return ReplaceAtTimeWithOverflow(noteIndex.MeasureIndex, timeInMeasure, notesToAdd, new Single[notesToAdd.Count]);
    }

    public List<NoteIndex> AddAccidentalToNote(NoteIndex noteIndex, Int32 alter) {
        var measure = this[noteIndex.MeasureIndex];
        var baseNote = measure.Notes[noteIndex.NoteIndexInMeasure];

        Note subNote = noteIndex.IndexInChord == -1 ? baseNote : baseNote.ChordNotes[noteIndex.IndexInChord];
        var noteIndexesAffected = new List<NoteIndex>();
        //We loop because the tines that have tie he accidental will apply to every single tied previous note
        //If there is no tie previous note, then we will only apply the accidental to the current note
        while (subNote.Pitch.Alter != alter) {
            // Copy note
            Note newVariant = new Note(baseNote);

            // Assign alter to sub note
            if (noteIndex.IndexInChord != -1) {
                newVariant.ChordNotes[noteIndex.IndexInChord].Pitch.Alter = alter;
            } else {
                newVariant.Pitch.Alter = alter;
            }

            changes.AddMeasureChange(noteIndex.MeasureIndex, MeasureChangeType.Change);
            measure.ReplaceAt(noteIndex.NoteIndexInMeasure, new List<Note>(new[] { newVariant }));
            noteIndexesAffected.Add(new NoteIndex(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure));

            // subNote still refers to the note before replacement, so its tie flag decides whether
            // the chain goes on.
            if (!subNote.IsStartOfTie) {
                break;
            }
            if (SearchForwardForNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure,
                                     (otherNote) => { return !otherNote.IsRest && otherNote.Pitch.Equals(subNote.Pitch); }, out noteIndex, true)) {
                measure = this[noteIndex.MeasureIndex];
                baseNote = measure.Notes[noteIndex.NoteIndexInMeasure];
                subNote = noteIndex.IndexInChord == -1 ? baseNote : baseNote.ChordNotes[noteIndex.IndexInChord];
            } else {
                LogNoEndOfTieFoundError(noteIndex);
                break;
            }
        }
        FixTiesAndSlurs();
        return noteIndexesAffected;
    }

    /// <summary>Returns octave of pitch over given clef depending on whether pitch is above or below middle note.</summary>
    private static Int32 OctaveOfPitch(ClefType clefType, Int32 step, Boolean isAboveMiddleNote) {
        // Two steps the same distance from the clef's middle note differ by an octave. Steps at or
        // below the middle tone move up when the click was above the middle note.
        Int32 octave = clefType.OctaveOfMiddleNote();
        Int32 toneIndex = clefType.ToneOfMiddleNote();
        Int32 deltaTone = step - toneIndex;
        if (isAboveMiddleNote) {
            if (deltaTone <= 0) {
                octave++;
            }
        } else {
            if (deltaTone > 0) {
                octave--;
            }
        }
        return octave;
    }

    /// <summary>
    /// Generates the specified amount of empty measures.
    /// Use this instead of GenerateEmptyMeasures when you want to call GenerateEmptyMeasures, but with a given empty measure count.
    /// </summary>
    public static void GenerateEmptyMeasuresAtIndex(Int32 measuresCount, Int32 insertionIndex, List<Measure> measures, Measure referenceMeasure) {
        var emptyMeasures = new List<Measure>(measuresCount);

        while(measuresCount-- > 0) {
            emptyMeasures.Add(Measure.GenerateEmptyMeasure(referenceMeasure));
        }

        measures.InsertRange(insertionIndex, emptyMeasures);
    }

    /// <summary>Returns raw notes for every measures, so they can be retrofitted in new measure grid.</summary>
    public static List<Note> UnmakeMeasures(IList<Measure> measures, Int32 startIndex = 0, Int32 endIndex = -1) {
        // Consecutive rests merge into one rest, and tied chains merge into one long note. Callers
        // can then re-split by length without keeping old bar lines.
        List<Note> notes = new List<Note>();
        Single remainingNoteLength = 0;
        Single tiedNoteDuration = 0;
        var tiedNotes = new List<Note>();
        if (endIndex == -1) {
            endIndex = measures.Count;
        }

        for (Int32 i = startIndex; i < endIndex; i++) {
            Measure measure = measures[i];
            for (Int32 j = 0; j < measure.Notes.Count; j++) {
                Note note = measure.Notes[j];
                // A rest ends any open tie chain before its length is added.
                if (note.IsRest) {
                    if (tiedNoteDuration > 0) {
                        // end tie when skipping rests
                        notes.Add(CreateFinishedTiedNoteFromDuration(ref tiedNoteDuration, tiedNotes));
                    }
                    remainingNoteLength += note.Length.Value;
                } else {
                    // Rest length that has built up is emitted as one rest before the next
                    // sounding note.
                    if (remainingNoteLength > 0f) {
                        notes.Add(new Note {Length = new Length(remainingNoteLength), IsRest = true});
                        remainingNoteLength = 0f;
                    }
                    // check if note is composed of only ties
                    Boolean isStartOfTie = note.IsChord ? AreAllTrueInChord(note, nt => nt.IsStartOfTie) : note.IsStartOfTie;
                    Boolean isEndOfTie = note.IsChord ? AreAllTrueInChord(note, nt => nt.IsEndOfTie) : note.IsEndOfTie;

                    if (isStartOfTie || isEndOfTie) {
                        // If previous tie has different pitch, close it immediately
                        if (tiedNoteDuration > 0 && !note.HaveSamePitches(tiedNotes[tiedNotes.Count - 1])) {
                            notes.Add(CreateFinishedTiedNoteFromDuration(ref tiedNoteDuration, tiedNotes));
                        }

                        tiedNoteDuration += note.Length.Value;
                        // store all tied notes in a list, to merge later
                        // there is no need in adding a note that is already wholly added to another note
                        // if note is only end of tie, add length to the previous note.

                        tiedNotes.Add(note);

                        // A note that only ends a tie closes the chain. The merged note's length
                        // is the sum, for example a tied quarter plus eighth gives 1.5 beats.
                        if (!isStartOfTie) {
                            // tie end, order the creation of a note
                            notes.Add(CreateFinishedTiedNoteFromDuration(ref tiedNoteDuration, tiedNotes));
                        }
                    } else {
                        // can't tie notes from two nonconsecutive measures
                        if (tiedNoteDuration > 0) {
                            notes.Add(CreateFinishedTiedNoteFromDuration(ref tiedNoteDuration, tiedNotes));
                        }

                        // finally, add pure note
                        notes.Add(new Note(note));
                    }
                }
            }
        }

        if (remainingNoteLength > 0f) {
            notes.Add(new Note {Length = new Length(remainingNoteLength), IsRest = true});
        }

        if (tiedNoteDuration > 0) {
            notes.Add(CreateFinishedTiedNoteFromDuration(ref tiedNoteDuration, tiedNotes));
        }

        return notes;
    }

    private static Boolean AreAllTrueInChord(Note chordNote, Func<Note, Boolean> isTrue) {
        foreach (Note chordSubNote in chordNote.ChordNotes) {
            if (!isTrue(chordSubNote)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>Create tied note, combining first and last notes of tie, calculating its duration.</summary>
    private static Note CreateFinishedTiedNoteFromDuration(ref Single tiedNoteDuration, List<Note> tiedNotes) {
        // The merged note copies the first note but takes the start-tie flag from the last one, so
        // a chain that continues past this range stays tied forward.
        Note newTiedNote;
        if(tiedNotes.Count > 1) {
            // create a copy of the first note, to change its length and store it in notes
            newTiedNote = new Note(tiedNotes[0]);
            newTiedNote.SetLength(tiedNoteDuration);

            // remove tie from new note if necessary
            Note lastNote = tiedNotes[tiedNotes.Count - 1];
            if (newTiedNote.IsChord) {
                for(Int32 i = 0;i<newTiedNote.ChordNotes.Count;i++) {
                    // good to rely on sorted chords to pull off this shortcut
                    newTiedNote.ChordNotes[i].IsStartOfTie = lastNote.ChordNotes[i].IsStartOfTie;
                }
            } else {
                newTiedNote.IsStartOfTie = lastNote.IsStartOfTie;
            }
        } else {
            newTiedNote = new Note(tiedNotes[0]);
        }

        tiedNoteDuration = 0f;
        tiedNotes.Clear();
        return newTiedNote;
    }

    /// <param name="notes">Array containing all notes</param>
    public static List<Measure> GenerateMeasures(List<Note> notes, TimeSignature timeSignature, float bpm, Clef clef, KeySignature keySignature,
                                                 int repeatEndingNumber) {
        List<Measure> measures = new List<Measure>();

        bool tiedNoteMustBePlaced = false;
        bool allNotesPlaced = false;
        Single remainingMeasureLength = 0;

        Int32 currentIndex = 0;
        // notes must hold at least one entry. An empty list throws here.
        Note currentNote = notes[currentIndex];
        Single remainingCurrentNoteLength = currentNote.Length.Value;
        while (!allNotesPlaced) {
            var measure = new Measure {
                Notes = new List<Note>(),
                TimeSignature = new TimeSignature(timeSignature),
                Bpm = bpm,
                Clef = new Clef(clef),
                KeySignature = new KeySignature(keySignature),
                RepeatEndingNumber = repeatEndingNumber
            };
            measures.Add(measure);

            remainingMeasureLength = timeSignature.Length();

            while(remainingMeasureLength > Measure.Eps) {
                // The note fits in what is left of the measure (within 0.0001). It is placed
                // whole, or as the tail of a note split across the previous bar line.
                if(remainingMeasureLength >= remainingCurrentNoteLength - Measure.Eps) {
                    Note noteCopy;
                    // This is the remainder of a note split at a bar line. It is tied back to the
                    // piece before it and cannot start a slur again.
                    if(tiedNoteMustBePlaced) {
                        noteCopy = new Note(currentNote);
                        noteCopy.SetLength(remainingCurrentNoteLength);
                        noteCopy.IsStartOfSlur = false;

                        // Connect tie to previous neighbor
                        var subCount = noteCopy.GetNoteCount();
                        for(Int32 i = 0;i<subCount;i++) {
                            Note subNote = noteCopy.GetNote(i);
                            subNote.IsEndOfTie = !subNote.IsRest;
                        }
                        tiedNoteMustBePlaced = false;
                    } else {
                        noteCopy = new Note(currentNote);
                    }

                    measures[measures.Count - 1].Notes.Add(noteCopy);
                    remainingMeasureLength -= remainingCurrentNoteLength;

                    currentIndex++;
                    if (currentIndex >= notes.Count) {
                        allNotesPlaced = true;
                        break;
                    }
                    currentNote = notes[currentIndex];
                    remainingCurrentNoteLength = currentNote.Length.Value;
                } else {
                    // The note crosses the bar line. The part that fits here is tied forward, and
                    // the remainder is carried into the next measure.
                    Note noteCopy = new Note(currentNote);
                    noteCopy.SetLength(remainingMeasureLength);
                    // The slur end belongs to the last piece only.
                    noteCopy.IsEndOfSlur = false;

                    // Connect tie to next and previous neighbors
                    var subCount = noteCopy.GetNoteCount();
                    for(Int32 i = 0;i<subCount;i++) {
                        Note subNote = noteCopy.GetNote(i);
                        subNote.IsStartOfTie = !currentNote.IsRest;
                        // A piece that is both a remainder and split again ties both ways, so a
                        // note spanning three measures keeps one tie chain.
                        subNote.IsEndOfTie = !currentNote.IsRest && (subNote.IsEndOfTie || tiedNoteMustBePlaced);
                    }
                    measures[measures.Count - 1].Notes.Add(noteCopy);

                    remainingMeasureLength = 0;
                    tiedNoteMustBePlaced = true;
                    remainingCurrentNoteLength -= noteCopy.Length.Value;
                }
            }
        }

        // if notes don't fill the last measure with any notes, fill it with a rest
        if (remainingMeasureLength > 0) {
            Note restNote = new Note {Length = new Length(remainingMeasureLength), IsRest = true};
            measures[measures.Count - 1].Notes.Add(restNote);
        }

        for (Int32 i = 0; i < measures.Count; i++) {
            // FixRests from index 0 regroups each measure's rests after the split.
            measures[i].FixRests(0);
        }

        return measures;
    }

    #region Stems

    public static Boolean AreStemsDown(List<Note> notes, Int32 startIndex, Int32 endIndex, Clef clef) {
        var middleClefTone = clef.ClefType.ToneOfMiddleNote();
        var middleClefOctave = clef.OctaveOfMiddleNote();

        Int32 stemDelta = 0;
        for (Int32 i = startIndex; i <= endIndex; i++) { //Average the stem direction
            Note note = notes[i];
            if (note.IsRest) continue;
            Int32 noteAmount = note.GetNoteCount();
            for (Int32 j = 0; j < noteAmount; j++) {
                Note subNote = note.GetNote(j);
                stemDelta += NoteUtils.ToneDifference(subNote.Pitch.Step, subNote.Pitch.Octave, middleClefTone, middleClefOctave);
            }
        }
        return stemDelta >= 0;
    }

    public static Boolean IsStemDown(Note note, Clef clef) {
        var middleClefTone = clef.ClefType.ToneOfMiddleNote();
        var middleClefOctave = clef.OctaveOfMiddleNote();

        if (note.IsChord) { //Average the stem direction
            Int32 stemDelta = 0;
            for (Int32 i = 0, noteAmount = note.GetNoteCount(); i < noteAmount; i++) {
                Note subNote = note.GetNote(i);
                stemDelta += NoteUtils.ToneDifference(subNote.Pitch.Step, subNote.Pitch.Octave, middleClefTone, middleClefOctave);
            }
            return stemDelta >= 0;
        }
        return NoteUtils.ToneDifference(note.Pitch.Step, note.Pitch.Octave, middleClefTone, middleClefOctave) >= 0;
    }

    #endregion

    #region Delete Decorators

    public void DeleteDecorator_Accidental(NoteIndex noteIndex) {
        Boolean prevAccidentalFound = false;

        Measure measure = Measures[noteIndex.MeasureIndex];
        Note note = measure[noteIndex.NoteIndexInMeasure];
        if (noteIndex.IndexInChord != -1) {
            note = note.ChordNotes[noteIndex.IndexInChord];
        }

        // Removing an accidental goes back to an earlier accidental on the same step and octave
        // within this measure, or to the key signature if there is none.
        for (Int32 i = noteIndex.NoteIndexInMeasure - 1; i >= 0 && !prevAccidentalFound; i--) {
            Note prevNote = measure.Notes[i];
            if (prevNote.IsRest) {
                continue;
            }
            for (Int32 j = 0, noteAmount = prevNote.GetNoteCount(); j < noteAmount; j++) {
                Note prevSubNote = prevNote.GetNote(j);
                if (prevSubNote.Pitch.Alter != 0 && prevSubNote.Pitch.Step == note.Pitch.Step && prevSubNote.Pitch.Octave == note.Pitch.Octave) {
                    note.Pitch.Alter = prevSubNote.Pitch.Alter;
                    prevAccidentalFound = true;
                    break;
                }
            }
        }

        if (!prevAccidentalFound) {
            if (measure.KeySignature.AffectsStep(note.Pitch.Step)) {
                note.Pitch.Alter = measure.KeySignature.Fifths > 0 ? 1 : -1;
            } else {
                note.Pitch.Alter = 0;
            }
        }

        changes.AddMeasureChange(noteIndex.MeasureIndex, MeasureChangeType.Change);
        FixTiesAndSlurs();
    }

    /// <returns>True if a tie is removed</returns>
    public Boolean DeleteDecorator_Tie(NoteIndex noteIndex) {
        var note = this[noteIndex];
        if (!note.IsStartOfTie) {
            Debug.LogError("Trying to delete Tie from a note with no Tie");
            return false;
        }

        if (!SearchForwardForNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure, (n) => { return !n.IsRest && n.Pitch.Equals(note.Pitch) && n.IsEndOfTie; },
                                  out NoteIndex noteOtherPitchTie, true)) {
            Debug.LogError("Could not find Tie pair of note searching forward from " + noteIndex.MeasureIndex + ", " + noteIndex.NoteIndexInMeasure);
            return false;
        }

        note.IsStartOfTie = false;
        this[noteOtherPitchTie].IsEndOfTie = false;

        changes.AddMeasureChange(noteIndex.MeasureIndex, MeasureChangeType.Change);
        changes.AddMeasureChange(noteOtherPitchTie.MeasureIndex, MeasureChangeType.Change);

        return true;
    }

    /// <returns>True if a slur is removed</returns>
    public Boolean DeleteDecorator_Slur(NoteIndex noteIndex) {
        var note = this[noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure];
        if (!note.IsStartOfSlur) {
            Debug.LogError("Trying to delete Slur from a note with no Slur");
            return false;
        }

        if (!SearchForwardForNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure, (n) => { return n.IsEndOfSlur; }, out NoteIndex noteOtherPitchTie, false)) {
            Debug.LogError("Could not find Slur pair of note searching forward from " + noteIndex.MeasureIndex + ", " + noteIndex.NoteIndexInMeasure);
            return false;
        }

        note.IsStartOfSlur = false;
        this[noteOtherPitchTie].IsEndOfSlur = false;

        changes.AddMeasureChange(noteIndex.MeasureIndex, MeasureChangeType.Change);
        changes.AddMeasureChange(noteOtherPitchTie.MeasureIndex, MeasureChangeType.Change);

        return true;
    }

    #endregion

    #region Repeats

    /// <summary>
    /// This function adds a new section of repeats on the selected notes.
    /// If the selection is not correct, the section is not repeated.
    /// </summary>
    public void AddRepeatSection(List<Int32> measureIndexes, out Int32 nSections, out Int32 nFailedSections) {
        nSections = 0;
        nFailedSections = 0;
        foreach (IndexRange measureRange in GroupingUtils.IterateMeasureGroups(measureIndexes)) { //For all sub divisions of the selection
            nSections++;
            Boolean success = true;
            // Check if opening or closing another facture
            for (Int32 i = measureRange.First - 1; i >= 0; i--) {
                if (Measures[i].HasRepeatEnd) {
                    break;
                } else if (Measures[i].HasRepeatStart) {
                    success = false;
                    break;
                }
            }

            // Check if the measure selected already has any facture or repeat sign
            for (Int32 i = measureRange.First; success && i <= measureRange.Last; i++) {
                if (Measures[i].HasRepeatStart || Measures[i].HasRepeatEnd) {
                    success = false;
                    break;
                }
            }

            // Check if the selected measure is overlapping with other repeat sections
            for (Int32 i = measureRange.Last + 1; success && i < Measures.Count; i++) {
                if (Measures[i].HasRepeatStart) {
                    break;
                } else if (Measures[i].HasRepeatEnd) {
                    success = false;
                    break;
                }
            }

            if (success) {
                Measures[measureRange.First].HasRepeatStart = true;
                changes.AddMeasureChange(measureRange.First, MeasureChangeType.Change);

                Measures[measureRange.Last].HasRepeatEnd = true;
                changes.AddMeasureChange(measureRange.Last, MeasureChangeType.Change);
            } else {
                nFailedSections++;
            }
        }
    }

    /// <summary>
    /// This function deletes repeats that affect selected notes.
    /// When the repeat section deleted affects what we already recognized or note we
    /// need to delete the entire section.
    /// </summary>
    public void DeleteRepeatSections(Int32 start, Int32 end) {
        Boolean repeatEndBeforeBool = false;
        Boolean repeatEndDelete;

        // Delete all facture and repeats plus endings affecting the selection.
        for (int i = start - 1; i >= 0; i--) {
            var prevMeasure = Measures[i];
            if (prevMeasure.HasRepeatEnd) {
                break;
            }
            if (prevMeasure.RepeatEndingNumber == 1) {
                prevMeasure.RepeatEndingNumber = 0;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            }
            if (prevMeasure.HasRepeatStart) {
                repeatEndBeforeBool = true;
                prevMeasure.HasRepeatStart = false;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
                break;
            }
        }

        repeatEndDelete = false;
        for (Int32 i = start; i <= end; i++) {
            var measure = Measures[i];
            if (measure.HasRepeatStart) {
                measure.HasRepeatStart = false;
                repeatEndBeforeBool = true;
                repeatEndDelete = false;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            }
            if (measure.RepeatEndingNumber == 1) {
                if (repeatEndBeforeBool) {
                    measure.RepeatEndingNumber = 0;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
            } else if (measure.RepeatEndingNumber == 2) {
                if (repeatEndDelete) {
                    measure.RepeatEndingNumber = 0;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
            } else if (repeatEndDelete) {
                repeatEndDelete = false;
            }
            // A removed repeat end also drops the second ending that follows it, which the scan
            // past the range finishes.
            if (measure.HasRepeatEnd) {
                repeatEndBeforeBool = false;
                measure.HasRepeatEnd = false;
                repeatEndDelete = true;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            }
        }

        // Fix All repeat endings after the selection
        if (repeatEndBeforeBool || repeatEndDelete) {
            for (Int32 i = end + 1; i < Measures.Count; i++) {
                var measure = Measures[i];
                if (repeatEndDelete && measure.RepeatEndingNumber == 2) {
                    measure.RepeatEndingNumber = 0;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                } else if (repeatEndDelete) {
                    break;
                }
                if (repeatEndBeforeBool && measure.RepeatEndingNumber == 1) {
                    measure.RepeatEndingNumber = 0;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
                if (measure.HasRepeatEnd) {
                    measure.HasRepeatEnd = false;
                    repeatEndDelete = true;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
            }
        }
    }

    /// <summary>
    /// This function adds a new ending for the repeats on the selected notes.
    /// When the selection can be connected with another ending it will combine them together.
    /// </summary>
    public List<AddRepeatEndingState> AddRepeatEnding(IList<Int32> measureIndexes) {
        var failedExitState = new List<AddRepeatEndingState>();

        foreach (var selectedMeasureGroup in GroupingUtils.IterateMeasureGroups(measureIndexes)) {
            // If the last selected measure closes a section, the selection becomes the first
            // ending and the next measure becomes the second.
            if (Measures[selectedMeasureGroup.Last].HasRepeatEnd) {
                bool startRepeatIndicator = false;
                bool lastRepeatEnd = true;
                for (int measureIndex = selectedMeasureGroup.First; measureIndex <= selectedMeasureGroup.Last; measureIndex++) {
                    if (Measures[measureIndex].HasRepeatEnd && measureIndex != selectedMeasureGroup.Last) {
                        failedExitState.Add(AddRepeatEndingState.SelectionHasTwoSections);
                        lastRepeatEnd = false;
                        break;
                    }
                    if (Measures[measureIndex].HasRepeatStart) {
                        startRepeatIndicator = true;
                    }
                }
                if (startRepeatIndicator && !Measures[selectedMeasureGroup.First].HasRepeatStart) {
                    failedExitState.Add(AddRepeatEndingState.NotInsideRepeatSection);
                } else if (startRepeatIndicator) {
                    failedExitState.Add(AddRepeatEndingState.FirstMeasureIsSelected);
                } else if (lastRepeatEnd) {
                    int i = selectedMeasureGroup.First - 1;
                    // Measures already in a first ending just before the selection are cleared so
                    // the ending starts with the selection. A first ending that reaches measure 0
                    // would step below zero here.
                    while (Measures[i].RepeatEndingNumber == 1) {
                        Measures[i].RepeatEndingNumber = 0;
                        changes.AddMeasureChange(i, MeasureChangeType.Change);
                        i--;
                    }
                    i = selectedMeasureGroup.First;
                    while (i <= selectedMeasureGroup.Last && Measures[i].RepeatEndingNumber == 0) {
                        Measures[i].RepeatEndingNumber = 1;
                        changes.AddMeasureChange(i, MeasureChangeType.Change);
                        i++;
                    }
                    if (selectedMeasureGroup.Last != Measures.Count - 1 && Measures[selectedMeasureGroup.Last + 1].RepeatEndingNumber != 2) {
                        Measures[selectedMeasureGroup.Last + 1].RepeatEndingNumber = 2;
                        changes.AddMeasureChange(selectedMeasureGroup.Last + 1, MeasureChangeType.Change);
                    }
                    failedExitState.Add(AddRepeatEndingState.Successful);
                }
            } else {
                int secondIndicatorFound = 0;
                int firstIndicatorFound = 0;
                bool lastRepeatEnd = true;
                bool hasTwoSections = false;
                for (int i = selectedMeasureGroup.First; i < selectedMeasureGroup.Last; i++) {
                    if (Measures[i].HasRepeatStart) {
                        lastRepeatEnd = false;
                        firstIndicatorFound += 1;
                    }
                    if (Measures[i].HasRepeatEnd) {
                        lastRepeatEnd = true;
                        secondIndicatorFound += 1;
                    }
                    if (firstIndicatorFound == 2 || secondIndicatorFound == 2) {
                        failedExitState.Add(AddRepeatEndingState.SelectionHasTwoSections);
                        hasTwoSections = true;
                        break;
                    }

                }
                if (hasTwoSections) {
                    continue;
                }

                // If the Measure has a start of Repeat is Successful
                if (Measures[selectedMeasureGroup.First].HasRepeatStart) {
                    if (secondIndicatorFound == 0) {
                        failedExitState.Add(AddRepeatEndingState.SectionIsNotSelectedUntilTheEnd);
                    } else {
                        failedExitState.Add(AddRepeatEndingState.NotInsideRepeatSection);
                    }
                    continue;
                }

                //Fail when user only select a Measure with just an Start of Repeat or end
                if (secondIndicatorFound == 1 && firstIndicatorFound == 1 && !lastRepeatEnd) {
                    failedExitState.Add(AddRepeatEndingState.SelectionHasTwoSections);
                    continue;
                }

                if (secondIndicatorFound == 1 && firstIndicatorFound == 0 ||
                    secondIndicatorFound == 0 && firstIndicatorFound == 1 ||
                    secondIndicatorFound == 1 && firstIndicatorFound == 1 && lastRepeatEnd) {
                    failedExitState.Add(AddRepeatEndingState.NotInsideRepeatSection);
                    continue;
                }

                // Other selections are checked outward on both sides at once. These paths only add
                // failure states and never set an ending.
                int extendMeasures = 1;
                int prevMeasure = selectedMeasureGroup.First - 1;
                int nextMeasure = selectedMeasureGroup.Last + 1;

                //Get what is in the selection if Is inside repeat section continue else fail.
                while (prevMeasure >= 0 && nextMeasure <= Measures.Count - 1) {
                    if (Measures[prevMeasure].HasRepeatEnd || Measures[nextMeasure].HasRepeatStart) {
                        failedExitState.Add(AddRepeatEndingState.NotInsideRepeatSection);
                        break;
                    } else if (Measures[nextMeasure].HasRepeatEnd || Measures[prevMeasure].HasRepeatStart) {
                        failedExitState.Add(AddRepeatEndingState.SectionIsNotSelectedUntilTheEnd);
                        break;
                    }

                    extendMeasures++;
                    nextMeasure = selectedMeasureGroup.Last + extendMeasures;
                    prevMeasure = selectedMeasureGroup.First - extendMeasures;
                }

                if (prevMeasure < 0 || nextMeasure > Measures.Count - 1) {
                    failedExitState.Add(AddRepeatEndingState.NotInsideRepeatSection);
                }
            }
        }
        return failedExitState;
    }

    /// <summary>
    /// This function deletes endings that affect selected notes.
    /// When the repeat endings deleted affects what we already recognized or note we
    /// need to delete the entire endings.
    /// </summary>
    public void DeleteRepeatEnding(Int32 start, Int32 end) {
        // Get all facture and repeats plus endings affecting the selection.
        var endWithSecondRepeatEnding = Measures[start].RepeatEndingNumber == 2;
        for (int i = start - 1; i >= 0; i--) {
            var prevMeasure = Measures[i];
            if (prevMeasure.HasRepeatEnd && !endWithSecondRepeatEnding) {
                break;
            }
            if (prevMeasure.RepeatEndingNumber == 1) {
                if (endWithSecondRepeatEnding) {
                    endWithSecondRepeatEnding = false;
                }
                prevMeasure.RepeatEndingNumber = 0;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            } else if (prevMeasure.RepeatEndingNumber == 2 && endWithSecondRepeatEnding) {
                prevMeasure.RepeatEndingNumber = 0;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            }
            if (prevMeasure.HasRepeatStart) {
                break;
            }
        }

        // Endings after the range are removed only when the range ended inside an ending. Removal
        // continues through the second ending and stops at the first measure after it.
        var beforeHasFirstRepeatEnd = Measures[end].RepeatEndingNumber != 0;
        var beforeHasSecondRepeatEnd = Measures[end].RepeatEndingNumber == 2;
        for (Int32 i = start; i <= end; i++) {
            var measure = Measures[i];
            if (measure.RepeatEndingNumber != 0) {
                measure.RepeatEndingNumber = 0;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            }
        }

        if (beforeHasFirstRepeatEnd) {
            for (var i = end + 1; i < Measures.Count; i++) {
                var measure = Measures[i];
                if (beforeHasSecondRepeatEnd && measure.RepeatEndingNumber < 1) {
                    break;
                }
                if (measure.RepeatEndingNumber == 2) {
                    beforeHasSecondRepeatEnd = true;
                }
                if (measure.RepeatEndingNumber > 0) {
                    measure.RepeatEndingNumber = 0;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
            }
        }
    }

    /// <summary>
    /// This function is also like the title FixRepeatSections that will correct any error that affects the score
    /// since the function just checks for measures that touch in the range.
    /// If a change is applied it affects the measures that will be track 
    /// it is important to call this after any operation that affects the staffV2.
    /// </summary>
    public void FixRepeatSections() {
        // Stack of Repeat second, first and last Position variables initialize.
        List<Int32> repeatStarts = new List<Int32>();
        Int32 repeatRange = 0;
        bool hasRepeatFirstIndicator = false;
        bool ignoreRepeatRange = false;
        int startRepeatFirstEnd = -1;
        bool repeatBegin = true;
        for (int i = 0; i < Measures.Count; i++) {
            // Get current measure from the list.
            var measure = Measures[i];
            // Check if measure is invalid and fix it.
            if (measure.RepeatEndingNumber > 2) { //Invalid RepeatEndingNumber, set to 0 and change
                measure.RepeatEndingNumber = 0;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
            }

            // Check if measure has start of repeat bar indicator.
            if (measure.HasRepeatStart) {
                // Only one open repeat start is kept. Nested starts are removed.
                if (repeatStarts.Count == 0) {
                    // Add measure index to the stack of positions.
                    repeatStarts.Add(i);
                } else {
                    // Remove wrong indicator typing of this measure.
                    measure.HasRepeatStart = false;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
                // Add the number of repeat indicators founds of this measure.
                repeatRange++;

                // If the repeat has begin on the start of the staffV2 we need to remove any repeat ending number that we build
                // before finding this indicator.
                if (repeatBegin) {
                    for (int j = 0; j < i; j++) {
                        Measure measureWithEnding = Measures[j];
                        if (measureWithEnding.RepeatEndingNumber != 0) {
                            measureWithEnding.RepeatEndingNumber = 0;
                            changes.AddMeasureChange(j, MeasureChangeType.Change);
                        }
                    }
                    repeatBegin = false;
                }
            }


            // Check the end reason considering the situation of ignoring any situation.
            if (ignoreRepeatRange) {
                // Fix a special case when ignore the start of repeat, but not end the ignoring when end of measure RepeatEndingNumber is not 0.
                if (measure.RepeatEndingNumber >= 2 || repeatRange != 1) {
                    if (measure.RepeatEndingNumber != 0) {
                        measure.RepeatEndingNumber = 0;
                        changes.AddMeasureChange(i, MeasureChangeType.Change);
                    }
                } else {
                    ignoreRepeatRange = false;
                    hasRepeatFirstIndicator = false;
                }
            } else {
                // Check if is an begin of measure we only keep indicator of Number 1 and 2,
                // any other indicator will be after the first set to 0.
                if (!hasRepeatFirstIndicator) {
                    // In this case Score usually need to be open without no measure
                    // of well compose endings we need to fix the score with the 2 RepeatEndingNumber if any error found.
                    if (!repeatBegin && repeatRange != 1) {
                        if (measure.RepeatEndingNumber != 0) {
                            measure.RepeatEndingNumber = 0;
                            changes.AddMeasureChange(i, MeasureChangeType.Change);
                        }
                    }
                } else {
                    // In this case we normally receive the "1." indicator as start we are going to prove if it is a error.
                    if (measure.RepeatEndingNumber == 1) {
                        // If we found a "1." indicator after a start of repeat bar indicator this is a error.
                        if (repeatRange != 1) {
                            measure.RepeatEndingNumber = 0;
                            changes.AddMeasureChange(i, MeasureChangeType.Change);
                        }
                        // Proceed to the first end ending index.
                    } else if (measure.RepeatEndingNumber == 0) {
                        hasRepeatFirstIndicator = false;
                    }
                }
            }

            // Check and remove any wrong number 2 indicator.
            if (repeatBegin || repeatRange == 1) {
                if (measure.RepeatEndingNumber > 1) {
                    measure.RepeatEndingNumber = 0;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }

                // If this is a "1." RepeatEndingNumber save the position in case of changing to "2.".
                if (measure.RepeatEndingNumber == 1) {
                    if (startRepeatFirstEnd == -1) {
                        startRepeatFirstEnd = i;
                    }
                } else {
                    // Check if has a start on the ending corrections so we check and correct the "2." RepeatEndingNumber.
                    if (startRepeatFirstEnd != -1) {
                        for (int j = startRepeatFirstEnd; j <= i; j++) {
                            Measure measureStartRepeatFirstEnd = Measures[j];
                            if (measureStartRepeatFirstEnd.RepeatEndingNumber != 0) {
                                measureStartRepeatFirstEnd.RepeatEndingNumber = 0;
                                changes.AddMeasureChange(j, MeasureChangeType.Change);
                            }
                        }
                        startRepeatFirstEnd = -1;
                    }
                }
            } else {
                if (startRepeatFirstEnd != -1) {
                    startRepeatFirstEnd = -1;
                }
            }

            // Check and correct a end of repeat indicator.
            if (measure.HasRepeatEnd) {
                // A repeat end with no open start is removed, and endings are ignored until the
                // next valid marker.
                if (!repeatBegin && repeatRange != 1) {
                    // In this case we did not found a start of bar repeat and has a end.
                    // We remove any bar repeat end and ignoring any RepeatEndingNumber indication until
                    // the end of the next or previous repeat bar indicator found.
                    measure.HasRepeatEnd = false;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                    ignoreRepeatRange = true;
                } else if (measure.RepeatEndingNumber == 0 && i + 1 < Measures.Count && Measures[i + 1].RepeatEndingNumber != 1) {
                    //If someone remove the number of the second indicator append this, collect the indicators found before.
                    ignoreRepeatRange = true;
                } else {
                    ignoreRepeatRange = false;
                }

                // Support file in case of error on the RepeatEndingNumber indicator is not well defined.
                if (repeatRange > 0) {
                    repeatRange--;
                }

                // Check and removes any stack Positions in case of one start bar repeat extra.
                if (repeatRange == 0 && repeatStarts.Count > 0) {
                    repeatStarts.RemoveAt(repeatStarts.Count - 1);
                }

                // A first repeat end with no start before it implies a section from the beginning,
                // so measure 0 gets the start.
                if (repeatBegin && !Measures[0].HasRepeatStart) {
                    // If is a bar repeat and it is the first one and has the beginning we must check if there is not a bar repeat start
                    // and fill it.
                    Measures[0].HasRepeatStart = true;
                    changes.AddMeasureChange(0, MeasureChangeType.Change);
                }
                // Start collecting again the indicators of repeat bar found.
                hasRepeatFirstIndicator = true;
                repeatBegin = false;
            }
        }
        // Remove the start of repeat that was never closed.
        if (repeatStarts.Count > 0) {
            int repeatStartFirstMeasure = repeatStarts[0];
            // Support file in case of error on the RepeatEndingNumber indicator is not well defined.
            if (Measures[repeatStartFirstMeasure].HasRepeatStart) {
                Measures[repeatStartFirstMeasure].HasRepeatStart = false;
                changes.AddMeasureChange(repeatStartFirstMeasure, MeasureChangeType.Change);
            }
        }

        // Second loop to correct lost endings and bars repeats.
        bool ignoreRepeatEnds = false;
        // Iterating all Measures and fix exceptions.
        for (var i = 0; i < Measures.Count; i++) {
            var measure = Measures[i];
            // Must be otherwise we will have two start of bars repeats.
            if (measure.HasRepeatStart && measure.RepeatEndingNumber == 1) {
                measure.HasRepeatStart = false;
                changes.AddMeasureChange(i, MeasureChangeType.Change);
                ignoreRepeatEnds = true;
            }
            // This is the fix for errors in the staffV2 avoid any racing in the end of a repeat section.
            // when found a start bar repeat will remove all ending repeats and not allow any scene race.
            if (ignoreRepeatEnds) {
                if (measure.RepeatEndingNumber != 0) {
                    measure.RepeatEndingNumber = 0;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);
                }

                if (measure.HasRepeatEnd) {
                    measure.HasRepeatEnd = false;
                    changes.AddMeasureChange(i, MeasureChangeType.Change);

                    // If we fixing any thing in here is because is an error so we must continue
                    // to remove any wrong indicator in the future Measures.
                    if (i < Measures.Count - 1 && Measures[i + 1].RepeatEndingNumber == 2) {
                        Measures[i + 1].RepeatEndingNumber = 0;
                        changes.AddMeasureChange(i + 1, MeasureChangeType.Change);
                    }
                    ignoreRepeatEnds = false;
                }
            }
        }
    }

    #endregion

    #region Repeat Signs

    /// <summary>
    /// This function will discover what are the repeat signs to be moved around before moving the repeat sign.
    /// There are signs that are on the start of a measure or on the end of a measure and this effects the score also effects
    /// when the RepeatEndingNumber of one or two needs to be discovered and removed.
    /// The values:
    ///
    /// <code>previousRepeatSignMeasureIndex:</code>
    /// will be stored as the previous Start of repeat or the last bar of the score when moving the staff.
    /// Special Cases needs to be catch for example moving (have two numbers):
    /// - The End of Repeat to Any measure point lower of the same string will move the repeatEndingNumber of one to the first end rpt 
    /// - The start of Repeat to Any measure point from a repeatEndingNumber of 2 will remove the Ends, since they have no visual clue in the graphical user interface, since are the next and previous measures.
    /// - If the previous measure of the repeatEndingNumber of one or two has a Start or End bar repeat we need to correct the finished result of the staff.
    /// 
    /// <code>nextRepeatSignMeasureIndex:</code> 
    /// will be stored as the next start of repeat or the last measure of the score when we are calculating.
    /// 
    /// <code>repeatSectionNumberMeasureIndex:</code>
    /// This variable stores the index of repeatEndingNumber == 1 measure this can be the same of the input parameter
    /// when is a repeat Section. This value will behave the same of the variables described before.
    /// </summary>
    /// <param name="measureIndex">Will store the starting measure.</param>
    /// <param name="repeatSignType">The type of repeat sign after the calculations can be Start / End</param>
    public void CalculateSupportValuesForRepeatSign(Int32 measureIndex, RepeatSignType repeatSignType,
                                                    out int previousRepeatSignMeasureIndex, out int nextRepeatSignMeasureIndex,
                                                    out int repeatSectionNumberMeasureIndex) {
        int last = Int32.MaxValue;
        // For a start sign, this walks backward to the previous section's end (or -1 at the staff
        // start) and forward to its own end.
        if (repeatSignType == RepeatSignType.Start) {
            // This index iterates and the next start measure where the possible destination is.
            nextRepeatSignMeasureIndex = measureIndex;
            // This index iterates  and the previous start measure where the possible destination is.
            previousRepeatSignMeasureIndex = measureIndex - 1;

            // Case that the end of repeat is on the first Measure.
            if (previousRepeatSignMeasureIndex == -1) {
                last = -1;
                previousRepeatSignMeasureIndex = 0;
            }
            while (true) {
                // Iterating the previous start.
                if (last != -1) {
                    if (!Measures[previousRepeatSignMeasureIndex].HasRepeatEnd) {
                        if (previousRepeatSignMeasureIndex == 0) {
                            last = -1;
                        } else {
                            previousRepeatSignMeasureIndex -= 1;
                        }
                    }
                }

                //Iterating the next
                if (!Measures[nextRepeatSignMeasureIndex].HasRepeatEnd) {
                    nextRepeatSignMeasureIndex += 1;
                }

                //While loop confition
                if (Measures[nextRepeatSignMeasureIndex].HasRepeatEnd && (last == -1 || Measures[previousRepeatSignMeasureIndex].HasRepeatEnd)) {
                    break;
                }
            }

            // Last measure is the start  so we reset the last start of repeat  to avoid any while loop
            if (last == -1) {
                previousRepeatSignMeasureIndex = -1;
            }

            //Case of repeatEndingNumber == 1 measures we start to push the FirstMeasureIndex back to where teh start is found
            if (Measures[nextRepeatSignMeasureIndex].RepeatEndingNumber == 1) {
                repeatSectionNumberMeasureIndex = nextRepeatSignMeasureIndex;
                while (Measures[repeatSectionNumberMeasureIndex - 1].RepeatEndingNumber == 1) {
                    repeatSectionNumberMeasureIndex -= 1;
                }
            } else {
                repeatSectionNumberMeasureIndex = -1;
            }
        } else {
            previousRepeatSignMeasureIndex = measureIndex;
            nextRepeatSignMeasureIndex = measureIndex + 1;

            //Case that the end of repeat is on the last Measure.
            if (nextRepeatSignMeasureIndex == Measures.Count) {
                last = Measures.Count;
                previousRepeatSignMeasureIndex = Measures.Count - 1;
            }

            while (true) {
                // Iterating the next
                if (last != Measures.Count) {
                    if (!Measures[nextRepeatSignMeasureIndex].HasRepeatStart) {
                        if (nextRepeatSignMeasureIndex == Measures.Count - 1) {
                            last = Measures.Count;
                        } else {
                            nextRepeatSignMeasureIndex += 1;
                        }
                    }
                }

                //Iterating the previous.
                if (!Measures[previousRepeatSignMeasureIndex].HasRepeatStart) {
                    previousRepeatSignMeasureIndex -= 1;
                }

                //While loop confition
                if (Measures[previousRepeatSignMeasureIndex].HasRepeatStart &&
                    (last == Measures.Count || Measures[nextRepeatSignMeasureIndex].HasRepeatStart)) {
                    break;
                }
            }

            // Last measure is the start  so we reset the last start of repeat  to avoid any while loop
            if (last == Measures.Count) {
                nextRepeatSignMeasureIndex = Measures.Count;
            }

            //Case of repeatEndingNumber == 1 measures we start to push the FirstMeasureIndex back to where teh start is found
            if (Measures[measureIndex].RepeatEndingNumber == 1) {
                repeatSectionNumberMeasureIndex = measureIndex;
                while (Measures[repeatSectionNumberMeasureIndex - 1].RepeatEndingNumber == 1) {
                    repeatSectionNumberMeasureIndex -= 1;
                }
            } else {
                repeatSectionNumberMeasureIndex = -1;
            }
        }
    }

    /// <summary>
    /// This function will move the repeat sign and correctly reorder the changes and repeat endings.
    /// This function actually needs the values calculated with the function CalculateSupportValuesForRepeatSign.
    /// The next parameters are given as supported data values and must be easier to calculate than if they were to be calculated in this function.
    /// <code>repeatSignMeasureIndex:</code>
    /// the index of the measure where the repeat sign is placed.
    /// 
    /// <code>finalDestinationMeasureIndex:</code>
    /// the index of the measure where the repeat sign to be dragged.
    /// 
    /// <code>repeatSignType:</code>
    /// the type of the sign RepeatSignType.End or RepeatSignType.Start.
    /// 
    /// The other three parameters are the given as the support data for the function.
    /// </summary>
    ///
    /// Variables need
    /// <param name="previousRepeatSignMeasureIndex"> the index of the starting of the dragging possibility this is an add variable that we used</param>
    /// <param name="nextRepeatSignMeasureIndex">the index of the ending of the dragging possibility this is an add variable that we used</param>
    /// <param name="repeatSectionNumberMeasureIndex">the index of the first Measure of the repeat section this is an add variable that we used</param>
    public void MoveRepeatSign(Int32 repeatSignMeasureIndex, Int32 finalDestinationMeasureIndex, RepeatSignType repeatSignType,
                               Int32 previousRepeatSignMeasureIndex, Int32 nextRepeatSignMeasureIndex, Int32 repeatSectionNumberMeasureIndex) {
        // Actual result of the support value calculation.
        if (repeatSignType == RepeatSignType.End) {
            // Actual result of changes needed to move the end of repeat position to the new measure index.
            this[repeatSignMeasureIndex].HasRepeatEnd = false;
            this[finalDestinationMeasureIndex].HasRepeatEnd = true;

            // Section related change
            if (repeatSectionNumberMeasureIndex != -1) {
                // Case when moving to before start or to the start of the Section
                if (finalDestinationMeasureIndex > repeatSignMeasureIndex) {
                    // First measure changes (Repeat end changes) and update legacy Measureindexes
                    this.changes.AddLegacyMeasureIndex(repeatSignMeasureIndex);
                    this.changes.AddMeasureChange(repeatSignMeasureIndex, MeasureChangeType.Change);

                    // Update every Measure to repeatEndingNumber == 1.
                    for (int i = repeatSignMeasureIndex + 1; i < finalDestinationMeasureIndex + 1; i++) {
                        this[i].RepeatEndingNumber = 1;
                        this.changes.AddLegacyMeasureIndex(i);
                        this.changes.AddMeasureChange(i, MeasureChangeType.Change);
                    }

                    // Update repeatEndingNumber = 2 to the next measure.
                    if (finalDestinationMeasureIndex != Measures.Count - 1) {
                        this[finalDestinationMeasureIndex + 1].RepeatEndingNumber = 2;
                        this.changes.AddLegacyMeasureIndex(finalDestinationMeasureIndex + 1);
                        this.changes.AddMeasureChange(finalDestinationMeasureIndex + 1, MeasureChangeType.Change);
                    }
                }
                // Case when moving to the start of the Section
                else if (finalDestinationMeasureIndex < repeatSectionNumberMeasureIndex) {
                    // First measure changes (Repeat end changes) and update legacy Measureindexes
                    this.changes.AddLegacyMeasureIndex(finalDestinationMeasureIndex);
                    this.changes.AddMeasureChange(finalDestinationMeasureIndex, MeasureChangeType.Change);

                    // Update every Measure after setting the safety range from the backup.
                    int repeatSectionNumberSafetyMeasureIndex = this.Measures.Count - 1 != repeatSignMeasureIndex
                        ? repeatSignMeasureIndex + 1
                        : repeatSignMeasureIndex;
                    while (this[repeatSectionNumberSafetyMeasureIndex].RepeatEndingNumber != 0) {
                        this[repeatSectionNumberSafetyMeasureIndex].RepeatEndingNumber = 0;
                        this.changes.AddLegacyMeasureIndex(repeatSectionNumberSafetyMeasureIndex);
                        this.changes.AddMeasureChange(repeatSectionNumberSafetyMeasureIndex, MeasureChangeType.Change);
                        repeatSectionNumberSafetyMeasureIndex--;
                    }
                }
                // vase when moving inside the section
                else if (finalDestinationMeasureIndex >= repeatSectionNumberMeasureIndex) {
                    // First measure changes (Repeat end changes) and update legacy Measureindexes
                    this.changes.AddLegacyMeasureIndex(finalDestinationMeasureIndex);
                    this.changes.AddMeasureChange(finalDestinationMeasureIndex, MeasureChangeType.Change);

                    // Update every Measure to repeatEndingNumber == 1 and add the repeatEndingNumber == 2 from the backup measure of safemasYeahure range.
                    int repeatSectionNumberSafetyMeasureIndex = this.Measures.Count - 1 != repeatSignMeasureIndex
                        ? repeatSignMeasureIndex + 1
                        : repeatSignMeasureIndex;
                    while (repeatSectionNumberSafetyMeasureIndex > finalDestinationMeasureIndex) {
                        this[repeatSectionNumberSafetyMeasureIndex].RepeatEndingNumber = 0;
                        this.changes.AddLegacyMeasureIndex(repeatSectionNumberSafetyMeasureIndex);
                        this.changes.AddMeasureChange(repeatSectionNumberSafetyMeasureIndex, MeasureChangeType.Change);
                        repeatSectionNumberSafetyMeasureIndex--;
                    }

                    // Update repeatEndingNumber = 2 on the next measure after the final destination.
                    this[finalDestinationMeasureIndex + 1].RepeatEndingNumber = 2;
                }
            }
            // When There is no repeat Section
            else {
                // First measure changes (Repeat end changes) and update legacy Measureindexes
                this.changes.AddLegacyMeasureIndex(repeatSignMeasureIndex);
                this.changes.AddLegacyMeasureIndex(finalDestinationMeasureIndex);
                this.changes.AddMeasureChange(repeatSignMeasureIndex, MeasureChangeType.Change);
                this.changes.AddMeasureChange(finalDestinationMeasureIndex, MeasureChangeType.Change);
            }
        }
        //Move Repeat Sign Type Start
        else {
            //first measure changes (Repeat end changes) and update legacy Measureindexes
            this[repeatSignMeasureIndex].HasRepeatStart = false;
            this[finalDestinationMeasureIndex].HasRepeatStart = true;
            this.changes.AddLegacyMeasureIndex(repeatSignMeasureIndex);
            this.changes.AddMeasureChange(repeatSignMeasureIndex, MeasureChangeType.Change);

            //Verify if we're not moving a Bar Repeat in a measure and the New location is superior than the location of the current Repeated section.
            // If that's true, update
            if (repeatSectionNumberMeasureIndex != -1 && finalDestinationMeasureIndex >= repeatSectionNumberMeasureIndex) {
                // Update repeatEndingNumber = 0 from the start to the end of the selection range.
                for (int i = repeatSectionNumberMeasureIndex; i <= Math.Min(nextRepeatSignMeasureIndex + 1, Measures.Count - 1); i++) {
                    this[i].RepeatEndingNumber = 0;
                    this.changes.AddLegacyMeasureIndex(i);
                    this.changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
            } else {
                //clear only the first inside measure when not crossing an ending number true
                this.changes.AddLegacyMeasureIndex(finalDestinationMeasureIndex);
                this.changes.AddMeasureChange(finalDestinationMeasureIndex, MeasureChangeType.Change);
            }
        }
        // Legacy indexes come from several branches in no set order, so they are sorted once at
        // the end.
        this.changes.SortLegacyMeasureIndexes();
    }

    #endregion

    #region Equality

    /// <summary>
    /// Staves are equal when their measures match in order. Change tracking is not compared.
    /// </summary>
    public Boolean Equals(Staff other) {
        var otherMeasures = other.Measures;

        if(this.Measures.Count != otherMeasures.Count) {
            return false;
        }

        for(Int32 i = 0;i<this.Measures.Count;i ++) {
            if(!this.Measures[i].Equals(otherMeasures[i])) {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object _other) {
        if(!(_other is Staff other)) {
            return false;
        }

        return Equals(other);
    }

    public override int GetHashCode() {
        return 92821 + Measures.GetHashCode();
    }

    public override string ToString() {
        return Measures.ToStringAllElements("\n");
    }

    #endregion

    /// <summary>
    /// Helper class to deal only with start and end indexes of a tie.
    /// </summary>
    private struct ConnectionPair {
        public NoteIndex TieStartIndex;
        public NoteIndex TieEndIndex;

        public ConnectionPair(NoteIndex startOfPair, NoteIndex endOfPair) {
            TieStartIndex = startOfPair;
            TieEndIndex = endOfPair;
        }
    }
}
