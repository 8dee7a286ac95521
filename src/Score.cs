using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Text;
using Functional;

/// <summary>
/// Fundamental object that holds a given score.
/// </summary>
public class Score : IEquatable<Score>
{
    public int ProgramVersion;
    public string Title;
    public string Author;
    public string HexColor;
    public List<Part> Parts;
    public List<Staff> AllStaves;

    private Score () { }

    public Score (List<Part> parts)
    {
        // The list is stored, not copied, so the caller and this score share the same Part
        // objects.
        Parts = parts;
        UpdateAllStavesList();
    }
    public Score (Score other)
    {
        Title = other.Title;
        Author = other.Author;
        // Parts are deep-copied via CopyParts; ProgramVersion and HexColor are not carried over.
        Parts = Part.CopyParts(other.Parts);
        UpdateAllStavesList();
    }

    public void CopyReferencesFromDiscardableScore(Score score)
    {
        Title = score.Title;
        Author = score.Author;
        HexColor = score.HexColor;
        // Takes the other score's Parts list by reference, so that score should not be edited
        // afterwards; both would change together.
        Parts = score.Parts;
        UpdateAllStavesList();
    }

    /// <summary>
    /// Create a new initialized score with 1 part and 1 staff with a treble clef
    /// and a key signature corresponding to C major.
    /// </summary>
    public static Score GetInitializedScore()
    {
        Score score = new Score();
        score.Parts = new List<Part>() { new Part() };

        var newStaff = new Staff();
        score.Parts[0].Staves = new List<Staff>() { newStaff };
        // The part name is taken from the default instrument of the new Part.
        score.Parts[0].Name = score.Parts[0].Instrument.ToLocalizedName();
        score.UpdateAllStavesList();

        return score;
    }

    /// <summary>
    /// Fill out AllStaves based on staves present in Parts.
    /// Warning: Do not use if modifying the score or if updated changes are needed.
    /// </summary>
    public void UpdateAllStavesList()
    {
        // The existing list is cleared and refilled rather than replaced, so code holding a
        // reference to AllStaves sees the new contents.
        if (AllStaves == null) AllStaves = new List<Staff>();
        else AllStaves.Clear();
        foreach (var part in Parts) AllStaves.AddRange(part.Staves);
    }

    /// <summary>
    /// Find the resulting index of the staffIndex when flattening the list of staves.
    /// </summary>
    public int FindStaffIndexInScore(StaffIndex staffIndex)
    {
        // Counts flattened positions in the same part-then-staff order that UpdateAllStavesList
        // uses. If no staff matches, the result is the total staff count minus one, not -1, unless
        // the score has no staves.
        int resultIndex = -1;
        for (int partIndex = 0; partIndex < Parts.Count; partIndex++)
        {
            Part part = Parts[partIndex];
            for (int staffParIndex = 0; staffParIndex < part.Staves.Count; staffParIndex++)
            {
                resultIndex++;
                if (staffIndex.PartIndex == partIndex && staffIndex.StaffIndexInPart == staffParIndex)
                {
                    return resultIndex;
                }
            }
        }
        return resultIndex;
    }

    /// <summary>
    /// Create a staff index from the resulting index of the flattened list of staves.
    /// </summary>
    public StaffIndex CreateStaffIndex(int staffIndexInScore)
    {
        // The counter drops by one per staff, so after a miss it no longer holds the requested
        // index; the exception message shows the reduced value.
        for (int partIndex = 0; partIndex < Parts.Count; partIndex++)
        {
            Part part = Parts[partIndex];
            for (int staffParIndex = 0; staffParIndex < part.Staves.Count; staffParIndex++)
            {
                if (staffIndexInScore == 0) return new StaffIndex(partIndex, staffParIndex);
                staffIndexInScore--;
            }
        }
        throw new ArgumentOutOfRangeException($"ERROR: Invalid index {staffIndexInScore}");
    }

    /// <summary>
    /// Returns the index in the flattened list of staves of the first item that should be visible.
    /// </summary>
    public int GetFirstVisibleStaffIndex()
    {
        // Visibility is per part, so the index jumps by a whole part's staff count. Returns -1
        // when no part is visible.
        int resultIndex = 0;
        foreach (var part in Parts)
        {
            if (part.IsVisible) return resultIndex;
            resultIndex += part.Staves.Count;
        }

        return -1;
    }

    /// <summary>
    /// Returns whether the staff at the staff index of the flattened list of staves is visible.
    /// </summary>
    public bool IsStaffVisible(int staffIndex)
    {
        var index = CreateStaffIndex(staffIndex);
        return Parts[index.PartIndex].IsVisible;
    }

    /*
       Structure of Changes-per-staff and Changes-per-measure lists are as follows:
    
       Changes/Staff List indexes:       [0]                 [1]                 [2]

       Resulting Changes/Measure list:   [0]  <MeasureChange>-                   [1]  <MeasureChange>-                   [2]  <MeasureChange>                     [3]   <MeasureChange>-
                                              | Staff0                                  | Staff0                                  | Staff0                                 | Staff0 
                                              | Staff1                                  | Staff1                                  | Staff1                                 | Staff1    
                                              | Staff2                                  | Staff2                                  | Staff2                                 | Staff2   
                                              | Changes contain Staff index, MeasureIndex
    */


    /// <summary>
    /// Calculate the measure changes for each staff
    /// </summary>
    public List<List<MeasureChange>> CalculateMeasureChanges()
    {
        var changesPerStaff = new List<List<MeasureChange>>();
        foreach (var staff in AllStaves) changesPerStaff.Add(staff.Changes.CalculateMeasureChanges());
        return changesPerStaff;
    }

    /// <summary>
    /// Calculate the changed measure indexes for each staff
    /// </summary>
    public List<List<int>> CalculateChangedMeasureIndexes()
    {
        var changesPerStaff = new List<List<int>>();
        foreach (var staff in AllStaves) changesPerStaff.Add(staff.Changes.CalculateChangedMeasureIndexes());
        return changesPerStaff;
    }

    /// <summary>
    /// Calculate the legacy changed note indexes for each staff
    /// </summary>
    public List<List<NoteIndex>> CalculateLegacyChangedNoteIndexes()
    {
        var changedNoteIndexes = new List<List<NoteIndex>>();
        foreach (var staff in AllStaves) changedNoteIndexes.Add(new List<NoteIndex>(staff.Changes.LegacyChangedNoteIndexes));
        return changedNoteIndexes;
    }

    /// <summary>
    /// Calculate the legacy changed measure indexes for each staff
    /// </summary>
    public List<List<int>> CalculateLegacyChangedMeasureIndexes()
    {
        var changedMeasureIndexes = new List<List<int>>();
        foreach (var staff in AllStaves) changedMeasureIndexes.Add(new List<int>(staff.Changes.LegacyChangedMeasureIndexes));
        return changedMeasureIndexes;
    }

    /// <summary>
    /// Clear all staff changes.
    /// </summary>
    public void ClearChanges()
    {
        foreach (var staff in AllStaves) staff.Changes.Clear();
    }

    /// <summary>
    /// When two MeasureChange have the same MeasureIndex, this function will remove
    /// (i.e. discard) the changeType if it has a valid MeasureChangeType.
    /// This allows preserving a prior change of type != changeType at an index
    /// when overriding a change at that index.
    /// Note: This creates changes if they don't already exist, to preserve an
    /// absence of changes when one already existed.
    /// </summary>
    public void BlockMeasureChangesThatAlreadyHadChangeType(MeasureChangeType changeType)
    {
        foreach (var staff in AllStaves) staff.Changes.BlockMeasureChangesThatAlreadyHadChangeType(changeType);
    }

    /// <summary>
    /// Checks if the NoteIndex is inside the bounds of the score.
    /// </summary>
    public bool IsNoteIndexValid(GlobalNoteIndex noteIndex)
    {
        if (noteIndex.StaffIndexInScore < 0 || noteIndex.StaffIndexInScore >= AllStaves.Count) return false;
        return AllStaves[noteIndex.StaffIndexInScore].IsNoteIndexValid(new NoteIndex(
            noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure, noteIndex.IndexInChord));
    }

    /// <summary>
    /// Go through and lift any oddly long ties, and lower long slurs
    /// </summary>
    public void FixTiesAndSlurs(int measureStartIndex = 0, int measureEndIndex = -1)
    {
        foreach (var staff in AllStaves)
        {
            staff.FixTiesAndSlurs(measureStartIndex, measureEndIndex);
        }
    }

    public void FixRepeatSections()
    {
        // Staff 0 of part 0 holds the reference repeat layout; it is fixed first and then copied
        // to every other staff, which assumes the score has at least one part with one staff.
        var firstStaff = Parts[0].Staves[0];
        firstStaff.FixRepeatSections();
        if (Parts.Count > 1 || Parts[0].Staves.Count > 1)
        {
            CopyRepeatSectionsAndEndings(firstStaff, this);
        }
    }

    /// <summary>
    /// Copies the repeat sections and repeat endings of one staff to the other staffs of a score.
    /// </summary>
    static private void CopyRepeatSectionsAndEndings(Staff staffToCopy, Score score)
    {
        // Assumes each staff has no more measures than staffToCopy; a longer staff would index
        // past its end. The source staff itself is also visited, and its values compare equal, so
        // it records no change.
        foreach (var staff in score.AllStaves)
        {
            for (int i = 0; i < staff.Measures.Count; i++)
            {
                var measure = staff.Measures[i];
                var measureStaffToCopy = staffToCopy.Measures[i];
                if (measure.HasRepeatStart != measureStaffToCopy.HasRepeatStart)
                {
                    measure.HasRepeatStart = measureStaffToCopy.HasRepeatStart;
                    staff.Changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
                if (measure.HasRepeatEnd != measureStaffToCopy.HasRepeatEnd)
                {
                    measure.HasRepeatEnd = measureStaffToCopy.HasRepeatEnd;
                    staff.Changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
                if (measure.RepeatEndingNumber != measureStaffToCopy.RepeatEndingNumber)
                {
                    measure.RepeatEndingNumber = measureStaffToCopy.RepeatEndingNumber;
                    staff.Changes.AddMeasureChange(i, MeasureChangeType.Change);
                }
            }
        }
    }

    /// <summary>
    /// Delete Notes at the given staff and note index.
    /// </summary>
    public bool DeleteNotes(List<List<NoteIndex>> noteIndexes)
    {
        var anyChanged = false;
        for (int staffIndex = 0, nStaves = AllStaves.Count; staffIndex < nStaves; staffIndex++)
        {
            var staff = AllStaves[staffIndex];
            // noteIndexes holds one list per flattened staff, in AllStaves order, and must have at
            // least AllStaves.Count entries.
            var noteIndexForStaff = noteIndexes[staffIndex];
            if (noteIndexForStaff.Count == 0) continue; // no changes will be generated, so no need to run
            anyChanged |= staff.DeleteNotes(noteIndexForStaff);
        }

        return anyChanged;
    }

    /// <summary>
    /// Delete the measures at the given measure indexes in every staff.
    /// </summary>
    public void DeleteMeasures(List<int> measureIndexes)
    {
        foreach (var staff in AllStaves) staff.DeleteMeasures(measureIndexes);
    }

    /// <summary>
    /// Create a repeat section and its ending on the selected measures.
    /// </summary>
    public void AddRepeatSection(List<int> measureIndexes, out int nSections, out int nFailedSections)
    {
        nSections = 0;
        nFailedSections = 0;
        // Each staff overwrites the out values, so the caller gets the counts from the last staff
        // only.
        foreach (var staff in AllStaves) staff.AddRepeatSection(measureIndexes, out nSections, out nFailedSections);
    }

    // Iterate each group of measure indexes separately.
    public void DeleteRepeatSections(IList<int> measuresIndexes)
    {
        foreach (var measureRange in GroupingUtils.IterateMeasureGroups(measuresIndexes))
        {
            foreach (var staff in AllStaves)
            {
                staff.DeleteRepeatSections(measureRange.First, measureRange.Last);
            }
        }
    }

    /// <summary>
    /// Create a repeat ending on the first selected measure.
    /// </summary>
    public List<AddRepeatEndingState> AddRepeatEnding(IList<int> measureIndexes)
    {
        List<AddRepeatEndingState> result = null;
        // Only the last staff's result is returned; null when the score has no staves.
        foreach (var staff in AllStaves) result = staff.AddRepeatEnding(measureIndexes);
        return result;
    }

    /// <summary>
    /// Delete repeat endings related to the selected measures.
    /// </summary>
    public void DeleteRepeatEnding(IList<int> measuresIndexes)
    {
        foreach (var measureRange in GroupingUtils.IterateMeasureGroups(measuresIndexes))
        {
            foreach (var staff in AllStaves)
            {
                staff.DeleteRepeatEnding(measureRange.First, measureRange.Last);
            }
        }
    }

    /// <summary>
    /// Moves the note at the given note index to a step just above or below the middle pitch, preserving the note's accidental.
    /// Pass a callback to perform an action on each note for which the pitch did change
    /// (e.g. for checking if the note needs to be fixed for sounding in-tune).
    /// </summary>
    public bool ChangePitchToStep(List<List<NoteIndex>> noteIndexes, int step, bool isAboveMiddleNote, Action<NoteIndex> onReplaceNote = null)
    {
        var anyChanged = false;
        for (int staffIndex = 0, nStaves = AllStaves.Count; staffIndex < nStaves; staffIndex++)
        {
            var noteIndexesForStaff = noteIndexes[staffIndex];
            anyChanged |= AllStaves[staffIndex].ChangePitchToStep(noteIndexesForStaff, step, isAboveMiddleNote, onReplaceNote);
        }

        return anyChanged;
    }

    /// <summary>
    /// Moves the note at the given note index up or down by a certain amount of pitch steps.
    /// If the transposed note would move above/below middleTransposeAmount steps from the
    /// middle note of the staff it will be moved to the other side of it (if transposed down)
    /// or one octave below (if transposed up).
    /// </summary>
    public void Transpose(List<List<NoteIndex>> noteIndexes, int transposeAmount, bool useSemitones = true)
    {
        for (int staffIndex = 0, nStaves = AllStaves.Count; staffIndex < nStaves; staffIndex++)
        {
            List<NoteIndex> noteIndexesForStaff = noteIndexes[staffIndex];
            // A null entry skips the staff; an empty list is still passed on.
            if (noteIndexesForStaff == null) { continue; }
            AllStaves[staffIndex].Transpose(noteIndexesForStaff, transposeAmount, useSemitones);
        }
    }

    /// <summary>
    /// Convert notes at note indexes to tuplets of the given tuplet type
    /// </summary>
    public void ConvertToTuplets(List<IList<NoteIndex>> noteIndexes, TupletType tupletType, out List<List<NoteIndex>> tupletFailedNoteIndexes)
    {
        tupletFailedNoteIndexes = new List<List<NoteIndex>>();
        for (int staffIndex = 0, nStaves = AllStaves.Count; staffIndex < nStaves; staffIndex++)
        {
            var noteIndexesForStaff = noteIndexes[staffIndex];
            List<NoteIndex> tupletFailedNoteIndexesForStaff = null;
            if (noteIndexesForStaff != null)
            {
                AllStaves[staffIndex].ConvertToTuplets(noteIndexesForStaff, tupletType, out tupletFailedNoteIndexesForStaff);
            }
            // A null entry is kept for skipped staves so the result stays aligned with AllStaves
            // by index.
            tupletFailedNoteIndexes.Add(tupletFailedNoteIndexesForStaff);
        }
    }

    /// <summary>
    /// Change the time signature of the given measure range into another, where the time signature is given by nBeats and beat
    /// </summary>
    public void ChangeTimeSignature(IEnumerable<IndexRange> measureRanges, int nBeats, int beat)
    {
        foreach (var staff in AllStaves)
        {
            staff.ChangeTimeSignature(measureRanges, nBeats, beat);
        }
    }

    /// <summary>
    /// Change the bpm of the given measures into another.
    /// </summary>
    public void ChangeBpm(List<int> measureIndexes, float bpm, out bool[] groupHasSuccessfullyChanged)
    {
        groupHasSuccessfullyChanged = null;
        foreach (var staff in AllStaves)
        {
            // As with the other per-staff out values, only the last staff's flags are kept.
            staff.ChangeBpm(measureIndexes, bpm, out groupHasSuccessfullyChanged);
        }
    }

    /// <summary>
    /// Change the clef at the given measures into another.
    /// </summary>
    public void ChangeClef(List<List<int>> measureIndexes, Clef clef, out List<bool[]> groupHasSuccessfullyChanged)
    {
        groupHasSuccessfullyChanged = new List<bool[]>();
        for (int staffIndex = 0, nStaves = AllStaves.Count; staffIndex < nStaves; staffIndex++)
        {
            var measureIndexesForStaff = measureIndexes[staffIndex];
            bool[] groupHasSuccessfullyChangedStaff = null;
            // A null entry is a staff with no selected measures; null is still added so the result
            // list stays aligned with AllStaves.
            if (measureIndexesForStaff != null) // no changes will be generated, so no need to run
            {
                AllStaves[staffIndex].ChangeClef(measureIndexesForStaff, clef, out groupHasSuccessfullyChangedStaff);
            }
            groupHasSuccessfullyChanged.Add(groupHasSuccessfullyChangedStaff);
        }
    }
    /// <summary>
    /// Change the key signature at the given measures into another.
    /// </summary>
    public void ChangeKeySignature(List<int> measureIndexes, KeySignature keySignature, bool doTransposeNotes,
        out bool[] groupHasSuccessfullyChanged)
    {
        groupHasSuccessfullyChanged = null;
        foreach (var staff in AllStaves)
        {
            staff.ChangeKeySignature(measureIndexes, keySignature, doTransposeNotes, out groupHasSuccessfullyChanged);
        }
    }

    /// <summary>
    /// Toggle dotted notes at the given note indexes
    /// </summary>
    public bool ToggleDottedNotes(List<List<NoteIndex>> noteIndexes, out bool hadError)
    {
        bool anyChanged = false;
        // First go through and figure out whether or not we want to toggle dotted-ness for all notes
        // i.e. if one of the notes is NonDotted, then all notes will be toggled to Dotted
        bool isNotCurrentlyDotted = true;
        // The first pass sets the target state for the whole selection: if any selected note is
        // not dotted, the shared flag becomes false and the second pass uses it for every staff.
        // The first pass does not skip null entries, so every entry must be non-null even though
        // the second pass allows null.
        hadError = false;
        for (int staffIndex = 0; staffIndex < AllStaves.Count; staffIndex++)
        {
            foreach (var noteIndex in noteIndexes[staffIndex])
            {
                if (!AllStaves[staffIndex][noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure].Length.IsDotted)
                {
                    isNotCurrentlyDotted = false;
                    break;
                }
            }
        }

        for (int staffIndex = 0, nStaves = AllStaves.Count; staffIndex < nStaves; staffIndex++)
        {
            var noteIndexesForStaff = noteIndexes[staffIndex];
            if (noteIndexesForStaff == null) continue;
            anyChanged |= AllStaves[staffIndex].ToggleDottedNotes(noteIndexesForStaff, isNotCurrentlyDotted, out hadError);
            // Stops at the first staff that reports an error; later staves are left unchanged, and
            // earlier staves keep their edits.
            if (hadError) return anyChanged;
        }

        return anyChanged;
    }

    /// <summary>
    /// Calculates the value of some repeat signs related to the clicked repeat sign.
    /// </summary>
    public void CalculateSupportValuesForRepeatSign(int measureIndex, RepeatSignType repeatSignType,
        out int previousRepeatSignMeasureIndex, out int nextRepeatSignMeasureIndex, out int repeatSectionNumberMeasureIndex)
    {
        // It's fine to just get the first staff because repeat signs are the same for all staffs.
        Parts[0].Staves[0].CalculateSupportValuesForRepeatSign(measureIndex, repeatSignType,
            out previousRepeatSignMeasureIndex, out nextRepeatSignMeasureIndex, out repeatSectionNumberMeasureIndex);
    }

    /// <summary>
    /// Moves the repeat sign.
    /// </summary>
    public void MoveRepeatSign(int repeatSignMeasureIndex, int finalDestinationMeasureIndex,
        RepeatSignType repeatSignType, int previousRepeatSignMeasureIndex, int nextRepeatSignMeasureIndex, int repeatSectionNumberMeasureIndex)
    {
        foreach (var staff in AllStaves)
        {
            staff.MoveRepeatSign(repeatSignMeasureIndex, finalDestinationMeasureIndex, repeatSignType,
                previousRepeatSignMeasureIndex, nextRepeatSignMeasureIndex, repeatSectionNumberMeasureIndex);
        }
    }

    /// <summary>
    /// Paste notes in a visible staff, starting at the given index. For each invisible staff, paste the selection as if the staff were visible.
    /// </summary>
    public void PasteNotes(int startMeasureIndex, float startMeasureTime, List<bool> shouldPasteInStaff, List<List<Note>> notesToAdd, List<List<float>> noteIntervals)
    {
        // Single target staff: the clipboard's staff lists are spread over the visible staves from
        // that staff downward. currentStaffIndex counts hidden staves skipped so far, so the diff
        // counts only visible staves. Example: target 2, staff 3 hidden, staff 4 visible gives
        // diff 4 - 1 - 2 = 1, the next clipboard list.
        if (shouldPasteInStaff.Filter(b => b).Length() == 1)
        {
            var staffFlattenedIndex = shouldPasteInStaff.FindIndex(e => e);
            var notesToAddIndex = notesToAdd.FindIndex(e => e.Count > 0);
            int currentStaffIndex = 0;
            for (int i = staffFlattenedIndex, n = AllStaves.Count; i < n; i++)
            {
                if (!IsStaffVisible(i))
                {
                    currentStaffIndex++;
                    continue;
                }
                int currentStaffIndexDiff = i - currentStaffIndex - staffFlattenedIndex;
                if (notesToAdd.Count > notesToAddIndex + currentStaffIndexDiff)
                {
                    var notesToAddStaff = notesToAdd[notesToAddIndex + currentStaffIndexDiff];
                    if (notesToAddStaff.Count == 0) continue;
                    var noteIntervalsStaff = noteIntervals[notesToAddIndex + currentStaffIndexDiff];
                    ReplaceAtTimeWithOverflow(i, startMeasureIndex, startMeasureTime, notesToAddStaff, noteIntervalsStaff);
                }
            }
        }
        else if (notesToAdd.Filter(e => e.Count > 0).Length() > 1)
        {
            var notesToAddIndex = 0;
            for (int i = 0, n = AllStaves.Count; i < n; i++)
            {
                if (shouldPasteInStaff[i])
                {
                    for (; notesToAddIndex < notesToAdd.Count; notesToAddIndex++)
                    {
                        var notesToAddStaff = notesToAdd[notesToAddIndex];
                        if (notesToAddStaff.Count > 0)
                        {
                            var noteIntervalsStaff = noteIntervals[notesToAddIndex];
                            ReplaceAtTimeWithOverflow(i, startMeasureIndex, startMeasureTime, notesToAddStaff, noteIntervalsStaff);
                            notesToAddIndex++;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // One non-empty clipboard list is pasted into every target staff. This branch expects
            // at least one non-empty list; otherwise FindIndex returns -1 and the indexing throws.
            var notesToAddIndex = notesToAdd.FindIndex(e => e.Count > 0);
            var notesToAddStaff = notesToAdd[notesToAddIndex];
            var noteIntervalsStaff = noteIntervals[notesToAddIndex];
            for (int i = 0, n = AllStaves.Count; i < n; i++)
            {
                if (!shouldPasteInStaff[i]) continue;
                ReplaceAtTimeWithOverflow(i, startMeasureIndex, startMeasureTime, notesToAddStaff, noteIntervalsStaff);
            }
        }
    }

    /// <summary>
    /// Paste measures in a visible staff, starting at the given index and modifying the given times. For each invisible staff, paste the
    /// selection as if the staff were visible.
    /// </summary>
    public void PasteMeasures(List<int> selectedMeasureIndexes, List<bool> shouldPasteInStaff, List<List<Measure>> measuresToPaste)
    {
        // Pasting uses the same three cases as PasteNotes. In the last case the target flags are
        // not checked, so every staff is pasted into.
        var nStavesToPasteIn = shouldPasteInStaff.Filter(b => b).Length();
        var staffFlattenedIndex = shouldPasteInStaff.FindIndex(e => e);
        var measuresToPasteIndex = measuresToPaste.FindIndex(e => e.Count > 0);
        if (nStavesToPasteIn == 1)
        {
            int currentStaffIndex = 0;
            for (int i = staffFlattenedIndex; i < AllStaves.Count; i++)
            {
                if (!IsStaffVisible(i))
                {
                    currentStaffIndex++;
                    continue;
                }
                int currentStaffIndexDiff = i - currentStaffIndex - staffFlattenedIndex;
                if (measuresToPaste.Count > measuresToPasteIndex + currentStaffIndexDiff)
                {
                    var measuresToPasteStaff = measuresToPaste[measuresToPasteIndex + currentStaffIndexDiff];
                    if (measuresToPasteStaff.Count == 0) continue;
                    AllStaves[i].PasteMeasures(selectedMeasureIndexes, measuresToPasteStaff);
                }
            }
        }
        else if (measuresToPaste.Filter(e => e.Count > 0).Length() > 1)
        {
            int staffIndex = 0;
            int measuresToPasteStaffIndex = 0;
            foreach (var staff in AllStaves)
            {
                if (shouldPasteInStaff[staffIndex])
                {
                    for (; measuresToPasteStaffIndex < measuresToPaste.Count; measuresToPasteStaffIndex++)
                    {
                        var measuresToPasteStaff = measuresToPaste[measuresToPasteStaffIndex];
                        if (measuresToPasteStaff.Count > 0)
                        {
                            staff.PasteMeasures(selectedMeasureIndexes, measuresToPasteStaff);
                            measuresToPasteStaffIndex++;
                            break;
                        }
                    }
                }
                staffIndex++;
            }
        }
        else
        {
            var measuresToPasteStaff = measuresToPaste[measuresToPasteIndex];
            foreach (var staff in AllStaves)
            {
                if (measuresToPasteStaff.Count > 0)
                {
                    staff.PasteMeasures(selectedMeasureIndexes, measuresToPasteStaff);
                }
            }
        }

        // Get the list of measures that were updated and add a new measure for every add that hasn't yet been added
        var mainStaff = AllStaves[staffFlattenedIndex];
        var changes = mainStaff.Changes.CalculateMeasureChanges();
        int originalMeasureCount = mainStaff.Measures.Count;
        foreach (var staff in AllStaves)
        {
            if (staff.Measures.Count != originalMeasureCount)
            {
                for (int j = 0; j < changes.Count; j++)
                {
                    if (changes[j].ChangeType == MeasureChangeType.Add)
                    {
                        // Adds empty measures to any staff whose measure count differs from the
                        // main staff so measure indexes line up across staves before the
                        // properties are copied.
                        Staff.GenerateEmptyMeasuresAtIndex(1, changes[j].MeasureIndex, staff.Measures, staff.Measures[changes[j].MeasureIndex - 1]);
                        staff.Changes.AddMeasureChange(changes[j].MeasureIndex, MeasureChangeType.Add);
                    }
                }
            }
        }

        // Fix all of the added measures to match the main staff's measure
        foreach (var staff in AllStaves)
        {
            for (int j = 0; j < changes.Count; j++)
            {
                // Only measures listed in the main staff's changes are compared; tempo, repeat
                // marks, key and time signature are copied from the main staff so these stay
                // uniform across staves.
                int index1 = changes[j].MeasureIndex;
                var measure = staff.Measures[index1];
                var measureMainStaff = mainStaff[index1];
                if (measure != measureMainStaff)
                {
                    bool hasChanged = false;
                    if (measure.Bpm != measureMainStaff.Bpm)
                    {
                        measure.Bpm = measureMainStaff.Bpm;
                        hasChanged = true;
                    }
                    if (measure.HasRepeatStart != measureMainStaff.HasRepeatStart)
                    {
                        measure.HasRepeatStart = measureMainStaff.HasRepeatStart;
                        hasChanged = true;
                    }
                    if (measure.HasRepeatEnd != measureMainStaff.HasRepeatEnd)
                    {
                        measure.HasRepeatEnd = measureMainStaff.HasRepeatEnd;
                        hasChanged = true;
                    }
                    if (measure.RepeatEndingNumber != measureMainStaff.RepeatEndingNumber)
                    {
                        measure.RepeatEndingNumber = measureMainStaff.RepeatEndingNumber;
                        hasChanged = true;
                    }
                    if (!measure.KeySignature.Equals(measureMainStaff.KeySignature))
                    {
                        measure.KeySignature = new KeySignature(measureMainStaff.KeySignature);
                        hasChanged = true;
                    }
                    // If the time signature was changed, regenerate the measure (and not have the main staff contain rests)
                    if (!measure.TimeSignature.Equals(measureMainStaff.TimeSignature))
                    {
                        // A different time signature needs the notes laid out again into a new
                        // measure rather than just relabelled; only the first generated measure is
                        // kept.
                        var tempMeasures = Staff.GenerateMeasures(measure.Notes, measureMainStaff.TimeSignature, measure.Bpm, measure.Clef, measure.KeySignature, measure.RepeatEndingNumber);
                        staff.Measures[index1] = tempMeasures[0];
                        tempMeasures[0].FixRests();
                        hasChanged = true;
                    }
                    if (hasChanged)
                    {
                        staff.Changes.AddMeasureChange(index1, MeasureChangeType.Change);
                    }
                }
            }
            staff.FixTiesAndSlurs();
        }

        // Repeat layout is rebuilt from staff 0 last, after the per-staff copies above.
        FixRepeatSections();
    }

    /// <summary>
    /// Paste measures in a visible staff, starting after the given index and modifying the given times. For each invisible staff, paste the
    /// selection as if the staff were visible.
    /// </summary>
    public void PasteMeasuresAfter(List<int> selectedMeasureIndexes, List<bool> shouldPasteInStaff, List<List<Measure>> measuresToPaste)
    {
        // Same process as PasteMeasures, but each staff inserts after the selected measures; keep
        // the two methods in step when changing either.
        var nStavesToPasteIn = shouldPasteInStaff.Filter(b => b).Length();
        var staffFlattenedIndex = shouldPasteInStaff.FindIndex(e => e);
        var measuresToPasteIndex = measuresToPaste.FindIndex(e => e.Count > 0);
        if (nStavesToPasteIn == 1)
        {
            int currentStaffIndex = 0;
            for (int i = staffFlattenedIndex; i < AllStaves.Count; i++)
            {
                if (!IsStaffVisible(i))
                {
                    currentStaffIndex++;
                    continue;
                }
                int currentStaffIndexDiff = i - currentStaffIndex - staffFlattenedIndex;
                if (measuresToPaste.Count > measuresToPasteIndex + currentStaffIndexDiff)
                {
                    var measuresToPasteStaff = measuresToPaste[measuresToPasteIndex + currentStaffIndexDiff];
                    if (measuresToPasteStaff.Count == 0) continue;
                    AllStaves[i].PasteMeasuresAfter(selectedMeasureIndexes, measuresToPasteStaff);
                }
            }
        }
        else if (measuresToPaste.Filter(e => e.Count > 0).Length() > 1)
        {
            int staffIndex = 0;
            int measuresToPasteStaffIndex = 0;
            foreach (var staff in AllStaves)
            {
                if (shouldPasteInStaff[staffIndex])
                {
                    for (; measuresToPasteStaffIndex < measuresToPaste.Count; measuresToPasteStaffIndex++)
                    {
                        var measuresToPasteStaff = measuresToPaste[measuresToPasteStaffIndex];
                        if (measuresToPasteStaff.Count > 0)
                        {
                            staff.PasteMeasuresAfter(selectedMeasureIndexes, measuresToPasteStaff);
                            measuresToPasteStaffIndex++;
                            break;
                        }
                    }
                }
                staffIndex++;
            }
        }
        else
        {
            var measuresToPasteStaff = measuresToPaste[measuresToPasteIndex];
            foreach (var staff in AllStaves)
            {
                if (measuresToPasteStaff.Count > 0)
                {
                    staff.PasteMeasuresAfter(selectedMeasureIndexes, measuresToPasteStaff);
                }
            }
        }

        // Get the list of measures that were updated and add a new measure for every add that hasn't yet been added
        var mainStaff = AllStaves[staffFlattenedIndex];
        var changes = mainStaff.Changes.CalculateMeasureChanges();
        int originalMeasureCount = mainStaff.Measures.Count;
        foreach (var staff in AllStaves)
        {
            if (staff.Measures.Count != originalMeasureCount)
            {
                for (int j = 0; j < changes.Count; j++)
                {
                    if (changes[j].ChangeType == MeasureChangeType.Add)
                    {
                        Staff.GenerateEmptyMeasuresAtIndex(1, changes[j].MeasureIndex, staff.Measures, staff.Measures[changes[j].MeasureIndex - 1]);
                        staff.Changes.AddMeasureChange(changes[j].MeasureIndex, MeasureChangeType.Add);
                    }
                }
            }
        }

        // Fix all of the added measures to match the main staff's measure
        foreach (var staff in AllStaves)
        {
            for (int j = 0; j < changes.Count; j++)
            {
                int index1 = changes[j].MeasureIndex;
                var measure = staff.Measures[index1];
                var measureMainStaff = mainStaff[index1];
                if (measure != measureMainStaff)
                {
                    bool hasChanged = false;
                    if (measure.Bpm != measureMainStaff.Bpm)
                    {
                        measure.Bpm = measureMainStaff.Bpm;
                        hasChanged = true;
                    }
                    if (measure.HasRepeatStart != measureMainStaff.HasRepeatStart)
                    {
                        measure.HasRepeatStart = measureMainStaff.HasRepeatStart;
                        hasChanged = true;
                    }
                    if (measure.HasRepeatEnd != measureMainStaff.HasRepeatEnd)
                    {
                        measure.HasRepeatEnd = measureMainStaff.HasRepeatEnd;
                        hasChanged = true;
                    }
                    if (measure.RepeatEndingNumber != measureMainStaff.RepeatEndingNumber)
                    {
                        measure.RepeatEndingNumber = measureMainStaff.RepeatEndingNumber;
                        hasChanged = true;
                    }
                    if (!measure.KeySignature.Equals(measureMainStaff.KeySignature))
                    {
                        measure.KeySignature = new KeySignature(measureMainStaff.KeySignature);
                        hasChanged = true;
                    }
                    // If the time signature was changed, regenerate the measure (and not have the main staff contain rests)
                    if (!measure.TimeSignature.Equals(measureMainStaff.TimeSignature))
                    {
                        var tempMeasures = Staff.GenerateMeasures(measure.Notes, measureMainStaff.TimeSignature, measure.Bpm, measure.Clef, measure.KeySignature, measure.RepeatEndingNumber);
                        staff.Measures[index1] = tempMeasures[0];
                        tempMeasures[0].FixRests();
                        hasChanged = true;
                    }
                    if (hasChanged)
                    {
                        staff.Changes.AddMeasureChange(index1, MeasureChangeType.Change);
                    }
                }
            }
            staff.FixTiesAndSlurs();
        }

        FixRepeatSections();
    }

    /// <summary>
    /// Replace the notes starting at the given index with the notes in notesToAdd, allowing the rest to be shifted/overwritten in the following 1+ measures.
    /// </summary>
    public void ReplaceAtTimeWithOverflow(int staffIndex, int measureIndex, float timeInMeasure, List<Note> notesToAdd, IList<float> noteIntervals)
    {
        var nMeasuresAdded = AllStaves[staffIndex].ReplaceAtTimeWithOverflow(measureIndex, timeInMeasure, notesToAdd, noteIntervals);

        // Add a measure to the end if needed for the changes to be valid
        if (nMeasuresAdded > 0)
        {
            List<int> measureIndexesToAddTo = new List<int>();
            // Measures are added after the last measure that existed before the overflow. Example:
            // 10 measures after 2 were added gives index 10 - 1 - 2 = 7.
            measureIndexesToAddTo.Add(AllStaves[staffIndex].Measures.Count - 1 - nMeasuresAdded);
            for (int i = 0; i < AllStaves.Count; i++)
            {
                // Exclude the staffIndex, since that should be taken care of by the addition of the note
                if (i != staffIndex) AllStaves[i].AddMeasures(measureIndexesToAddTo, nMeasuresAdded, false, false);
            }
        }
    }

    /// <summary>
    /// Replace the note at the note index with the notes in notesToAdd, moving the note that was replaced to newPitchStep.
    /// If newPitchStepisAboveMiddleNote then the note will be moved the above middleTransposeAmount steps
    /// above middle pitch (or loop around the staff and add a note to the to the pitch equivalent step
    /// below the middle step), otherwise it'll be moved below the pitch at middleTransposeAmount steps to below it (or to the pitch
    /// equivalent step above middle step).
    /// </summary>
    public void ReplaceNoteWithNotesAtPitchStep(int staffIndex, NoteIndex noteIndex, List<Note> notesToAdd, int newPitchStep, bool isAboveMiddleNote)
    {
        var nMeasuresAdded = AllStaves[staffIndex].ReplaceNoteWithNotesAtPitchStep(noteIndex, notesToAdd, newPitchStep, isAboveMiddleNote);

        // Add a measure to the end if needed for the changes to be valid
        if (nMeasuresAdded > 0)
        {
            List<int> measureIndexesToAddTo = new List<int>();
            // Same alignment rule as in ReplaceAtTimeWithOverflow: the other staves grow by as
            // many measures as the edited staff.
            measureIndexesToAddTo.Add(AllStaves[staffIndex].Measures.Count - 1 - nMeasuresAdded);
            for (int i = 0; i < AllStaves.Count; i++)
            {
                // Exclude the staffIndex, since that should be taken care of by the addition of the note
                if (i != staffIndex) AllStaves[i].AddMeasures(measureIndexesToAddTo, nMeasuresAdded, false, false);
            }
        }
    }

    /// <summary>
    /// Insert nMeasuresToInsert measures at the given measure indexes in every staff.
    /// </summary>
    public void AddMeasures(List<int> measureIndexes, int nMeasuresToInsert, bool addMeasureBefore = false)
    {
        // The trailing true differs from the overflow paths above, which pass false for the same
        // parameter when they grow the other staves.
        foreach (var staff in AllStaves) staff.AddMeasures(measureIndexes, nMeasuresToInsert, addMeasureBefore, true);
    }

    /// <summary>
    /// Changes the tied notes state of the list of note indexes per staff in such a way that all tied notes
    /// are included in the list of note indexes per staff.
    /// Example:
    /// When calculating the list of notes per staff that are after the click position, there may be notes
    /// at the click position that have a tie with a previous note. The result of the click position will
    /// include the note with the tie. The list of notes after the click position will not include
    /// the tied notes though. It's only by applying this function that the tied notes will be included.
    /// </summary>
    public List<List<NoteIndex>> CalculateNoteIndexesIncludingTiedNoteIndexes(List<List<NoteIndex>> noteIndexesWithoutTies)
    {
        var noteIndexesWithTiesPerStaff = new List<List<NoteIndex>>();
        for (int staffIndex = 0, nStaves = AllStaves.Count; staffIndex < nStaves; staffIndex++)
        {
            var noteIndexesWithoutTiesInStaff = noteIndexesWithoutTies[staffIndex];
            // Null entries are skipped without adding a placeholder, so the result no longer lines
            // up with AllStaves once any entry is null.
            if (noteIndexesWithoutTiesInStaff == null) { continue; }
            var noteIndexesWithTiesInStaff = AllStaves[staffIndex].CalculateNoteIndexesIncludingTiedNoteIndexes(noteIndexesWithoutTiesInStaff);
            noteIndexesWithTiesPerStaff.Add(noteIndexesWithTiesInStaff);
        }
        return noteIndexesWithTiesPerStaff;
    }


    /// <summary>
    /// Creates a list of list of per staff measure changes where each list of measure changes contains the same
    /// number of items and every item share the same measure index.
    /// </summary>
    public static List<MeasureChange[]> CreateChangesByMeasureIndex(
        List<List<MeasureChange>> measureChangesPerStaff)
    {
        // At the end of this method, there be the same number of entries for measures and order of measures,
        // regardless if they are included in the changes. 
        var measureChangesByMeasureIndex = new List<MeasureChange[]>();
        // indexes of each MeasureChange in each staff.
        var indexInMeasures = new int[measureChangesPerStaff.Count];
        // variables of the outer loop.
        var measureIndex = 0;
        while (true)
        {
            var hasChangesLeft = false;
            var isFirstHasInitialized = true;

            // In each iteration of the inner loop, it tries to find the lowest measure index that can be set to a value
            // and leaves empty measures that don't have any changes.
            for (int staffIndex = 0; staffIndex < measureChangesPerStaff.Count; staffIndex++)
            {
                var measureChanges = measureChangesPerStaff[staffIndex];
                // Check if the measure changes of each staff had iterated all of its items.
                if (measureChanges.Count <= indexInMeasures[staffIndex]) continue;

                var measureChange = measureChanges[indexInMeasures[staffIndex]];
                if (isFirstHasInitialized)
                {
                    measureIndex = measureChange.MeasureIndex;
                    isFirstHasInitialized = false;
                }
                else if (measureChange.MeasureIndex < measureIndex)
                {
                    measureIndex = measureChange.MeasureIndex;
                }
                hasChangesLeft = true;
            }

            // If there is no changes left for all staves, we can stop the loop.
            if (!hasChangesLeft) break;

            var changesSameMeasureIndex = new MeasureChange[measureChangesPerStaff.Count];
            for (int staffIndex = 0; staffIndex < measureChangesPerStaff.Count; staffIndex++)
            {
                var measureChanges = measureChangesPerStaff[staffIndex];
                // Setting empty changes for all staves that don't have any change left.
                // Check explanation in the definition of the loop.
                if (measureChanges.Count > indexInMeasures[staffIndex])
                {
                    var measureChange = measureChanges[indexInMeasures[staffIndex]];
                    if (measureChange.MeasureIndex == measureIndex)
                    {
                        changesSameMeasureIndex[staffIndex] = measureChange;
                        indexInMeasures[staffIndex]++;
                        continue;
                    }
                }
                changesSameMeasureIndex[staffIndex] = new MeasureChange(measureIndex, MeasureChangeType.Nothing);
            }

            // At the end of each loop, append changes.
            measureChangesByMeasureIndex.Add(changesSameMeasureIndex);
        }
        return measureChangesByMeasureIndex;
    }

    public PartOrStaffChange AddPart(PartInstrumentType partInstrumentType, int index = -1)
    {
        // Create the new part
        var newPart = new Part()
        {
            Name = partInstrumentType.ToLocalizedName(),
            Staves = new List<Staff>(),
            Instrument = partInstrumentType,
            IsUnmuted = true,
            IsVisible = true
        };

        // A new part copies the structure of part 0's first staff, so it gets the same measure
        // count and time signatures, and each measure is then filled with one rest of the full
        // measure length.
        var firstStaffFirstPart = Parts[0].Staves[0];
        var numberOfMeasuresForStaff = firstStaffFirstPart.Measures.Count;

        foreach (var staffInfo in partInstrumentType.ToStavesInfo())
        {
            var newStaff = new Staff(firstStaffFirstPart);
            for (int measure = 0; measure < numberOfMeasuresForStaff; measure++)
            {
                var newMeasure = newStaff.Measures[measure];
                newMeasure.Notes.Clear(); // Remove the notes from the single measure
                newMeasure.Clef = staffInfo.Clef;
                newMeasure.KeySignature = staffInfo.KeySignature;

                var newNoteRest = new Note()
                {
                    Length = new Length(firstStaffFirstPart.Measures[measure].TimeSignature.Length()),
                    IsRest = true,
                };

                newMeasure.Notes.Add(newNoteRest);
                newMeasure.FixRests();
                
            }
            newPart.Staves.Add(newStaff);
        }

        // The change record keeps a copy of the part, so later edits to the live part do not alter
        // the stored state.
        var changeInfo = new PartOrStaffChange.AddInfo<Part>()
        {
            New = new Part(newPart)
        };
        // An index of -1 appends; any other value must be a valid Insert position.
        if (index == -1)
        {
            Parts.Add(newPart);
            UpdateAllStavesList();
            return new PartOrStaffChange(Parts.Count - 1, PartOrStaffChangeType.AddPart, changeInfo);
        }
        else
        {
            Parts.Insert(index, newPart);
            UpdateAllStavesList();
            return new PartOrStaffChange(index, PartOrStaffChangeType.AddPart, changeInfo);
        }

    }

    public PartOrStaffChange RenamePart(int index, string completeName, string abbreviatedName)
    {
        PartOrStaffChange.RenameInfo changeInfo = new PartOrStaffChange.RenameInfo()
        {
            OldCompleteName = Parts[index].Name,
            NewCompleteName = completeName,
            OldAbbreviatedName = Parts[index].AbbreviatedName,
            NewAbbreviatedName = abbreviatedName
        };
        Parts[index].Name = completeName;
        Parts[index].AbbreviatedName = abbreviatedName;
        return new PartOrStaffChange(index, PartOrStaffChangeType.RenamePart, changeInfo);
    }

    public PartOrStaffChange ChangeInstrument(int index, PartInstrumentType instrument)
    {
        string name = instrument.ToLocalizedName();
        PartOrStaffChange.ChangeInstrumentInfo changeInfo = new PartOrStaffChange.ChangeInstrumentInfo()
        {
            OldCompleteName = Parts[index].Name,
            NewCompleteName = name,
            OldAbbreviatedName = Parts[index].AbbreviatedName,
            NewAbbreviatedName = name,
            OldInstrument = Parts[index].Instrument,
            NewInstrument = instrument
        };
        Parts[index].Name = name;
        Parts[index].AbbreviatedName = name;
        Parts[index].Instrument = instrument;
        return new PartOrStaffChange(index, PartOrStaffChangeType.ChangeInstrument, changeInfo);
    }

    public PartOrStaffChange DeletePart(int index)
    {
        // A score must keep at least one part; other methods read Parts[0].Staves[0] directly.
        if (Parts.Count > 1)
        {
            PartOrStaffChange.DeleteInfo<Part> changeInfo = new PartOrStaffChange.DeleteInfo<Part>
            {
                Old = new Part(Parts[index])
            };
            Parts.RemoveAt(index);
            UpdateAllStavesList();
            return new PartOrStaffChange(index, PartOrStaffChangeType.DeletePart, changeInfo);
        }
        else
        {
            throw new ArgumentException("Cannot delete the only part in Score");
        }
    }

    public PartOrStaffChange ReorderPart(int oldIndex, int newIndex)
    {
        // newIndex is a position in the list after the removal.
        var tempPart = Parts[oldIndex];
        Parts.RemoveAt(oldIndex);
        Parts.Insert(newIndex, tempPart);
        UpdateAllStavesList();
        PartOrStaffChange.ReorderInfo<Part> changeInfo = new PartOrStaffChange.ReorderInfo<Part>
        {
            NewIndex = newIndex
        };
        return new PartOrStaffChange(oldIndex, PartOrStaffChangeType.ReorderPart, changeInfo);
    }

    public PartOrStaffChange AddStaff(StaffInfo staffInfo, int partIndex, int indexInPart = -1)
    {
        var part = Parts[partIndex];
        // The new staff copies the part's first staff, so it has the same measures and time
        // signatures, then each measure's clef and key are replaced and its notes replaced by a
        // full-measure rest.
        var firstStaffOfPart = part.Staves[0];
        var numberOfMeasuresForStaff = firstStaffOfPart.Measures.Count;
        var newStaff = new Staff(firstStaffOfPart);

        for (int measure = 0; measure < numberOfMeasuresForStaff; measure++)
        {
            var newMeasure = newStaff.Measures[measure];
            newMeasure.Clef = staffInfo.Clef;
            newMeasure.KeySignature = staffInfo.KeySignature;

            var newNoteRest = new Note()
            {
                Length = new Length(firstStaffOfPart.Measures[measure].TimeSignature.Length()),
                IsRest = true,
            };

            newMeasure.Notes.Clear(); // Remove the notes from the single measure
            newMeasure.Notes.Add(newNoteRest);
            newMeasure.FixRests();

        }

        PartOrStaffChange.AddInfo<Staff> changeInfo = new PartOrStaffChange.AddInfo<Staff>()
        {
            New = new Staff(newStaff)
        };

        if (indexInPart == -1)
        {
            part.Staves.Add(newStaff);
            UpdateAllStavesList();
            return new PartOrStaffChange(partIndex, part.Staves.Count - 1, PartOrStaffChangeType.AddStaff, changeInfo);
        }
        else
        {
            part.Staves.Insert(indexInPart, newStaff);
            UpdateAllStavesList();
            return new PartOrStaffChange(partIndex, indexInPart, PartOrStaffChangeType.AddStaff, changeInfo);
        }
    }

    public PartOrStaffChange DeleteStaff(int partIndex, int staffIndex)
    {
        var part = Parts[partIndex];
        // The copy is taken before the size check, so it is made even when the deletion is
        // refused.
        PartOrStaffChange.DeleteInfo<Staff> changeInfo = new PartOrStaffChange.DeleteInfo<Staff>()
        {
            Old = new Staff(part.Staves[staffIndex])
        };
        // A part must keep at least one staff.
        if (part.Staves.Count > 1)
        {
            part.Staves.RemoveAt(staffIndex);
            UpdateAllStavesList();
            return new PartOrStaffChange(partIndex, staffIndex, PartOrStaffChangeType.DeleteStaff, changeInfo);
        }
        else
        {
            throw new ArgumentException("Cannot delete the only Staff in Part");
        }
    }

    public PartOrStaffChange ReorderStaff(int partIndex, int oldStaffIndex, int newStaffIndex)
    {
        var part = Parts[partIndex];
        var toMove = part.Staves[oldStaffIndex];
        PartOrStaffChange.ReorderInfo<Staff> changeInfo = new PartOrStaffChange.ReorderInfo<Staff>
        {
            NewIndex = newStaffIndex
        };
        part.Staves.RemoveAt(oldStaffIndex);
        part.Staves.Insert(newStaffIndex, toMove);
        UpdateAllStavesList();
        return new PartOrStaffChange(partIndex, oldStaffIndex, PartOrStaffChangeType.ReorderStaff, changeInfo);
    }

    public PartOrStaffChange CloneStaff(int partIndex, int staffIndexToCopyFrom)
    {
        var part = Parts[partIndex];
        var newStaff = new Staff(part.Staves[staffIndexToCopyFrom]);

        PartOrStaffChange.AddInfo<Staff> changeInfo = new PartOrStaffChange.AddInfo<Staff>()
        {
            New = new Staff(newStaff)
        };

        // The clone goes directly after its source staff.
        part.Staves.Insert(staffIndexToCopyFrom + 1, newStaff);
        UpdateAllStavesList();
        return new PartOrStaffChange(partIndex, staffIndexToCopyFrom + 1, PartOrStaffChangeType.AddStaff, changeInfo);
    }

    public void Save(BinaryWriter writer)
    {
        // Field order here is the file format: Load reads the same fields in the same order, so
        // adding, removing or reordering a write needs the matching change in Load and, for older
        // files, a ProgramVersion check there.
        writer.Write(ProgramVersion);
        // BinaryWriter.Write(string) throws on null, so Title and Author must be set before
        // saving, unlike HexColor and the part names, which fall back to an empty string.
        writer.Write(Title);
        writer.Write(Author);

        writer.Write(HexColor ?? "");

        writer.Write(Parts.Count);
        for (int i = 0; i < Parts.Count; i++)
        {
            var part = Parts[i];
            writer.Write(part.Name ?? "");
            writer.Write(part.AbbreviatedName ?? "");
            writer.Write((Int32)part.Instrument);
            writer.Write(part.IsVisible);
            writer.Write(part.IsUnmuted);
            writer.Write(part.Staves.Count);
            for (int j = 0; j < part.Staves.Count; j++)
            {
                var staff = part.Staves[j];
                writer.Write(staff.Measures.Count);
                for (int measureIndex = 0; measureIndex < staff.Measures.Count; measureIndex++)
                {
                    var measure = staff.Measures[measureIndex];
                    // Write Clef
                    writer.Write((int)measure.Clef.ClefType);
                    writer.Write(measure.Clef.OctaveChange);
                    // Write Key Signature
                    writer.Write((int)measure.KeySignature.Mode);
                    writer.Write(measure.KeySignature.Fifths);
                    // Write Time Signature
                    writer.Write(measure.TimeSignature.NBeats);
                    writer.Write(measure.TimeSignature.Beat);
                    // Write bpm
                    writer.Write(measure.Bpm);
                    // Write Repeat Section
                    writer.Write(measure.HasRepeatStart);
                    writer.Write(measure.HasRepeatEnd);
                    // Write Repeat Ending
                    writer.Write(measure.RepeatEndingNumber);
                    // Write Notes
                    var nNotes = measure.Notes.Count;
                    writer.Write(nNotes);
                    for (int noteIndex = 0; noteIndex < nNotes; noteIndex++)
                    {
                        var note = measure.Notes[noteIndex];
                        WriteNote(writer, note);

                        // Write chord notes, if any
                        int nChordNotes = note.ChordNotes != null ? note.ChordNotes.Count : 0;
                        // The chord-note count is always written, 0 when ChordNotes is null, so
                        // Load can always read an int here; Load then gives every note a non-null,
                        // possibly empty, ChordNotes list.
                        writer.Write(nChordNotes);
                        for (int chordNoteIndex = 0; chordNoteIndex < nChordNotes; chordNoteIndex++)
                        {
                            var chordNote = note.ChordNotes[chordNoteIndex];
                            WriteNote(writer, chordNote);
                        }
                    }
                }
            }
        }
    }

    private static void WriteNote(BinaryWriter writer, Note note)
    {
        // Write Length
        writer.Write(note.Length.Value);
        writer.Write((int)note.Length.Type);
        writer.Write(note.Length.IsDotted);
        // A presence flag precedes each optional object so Load knows whether to read the
        // following ints; the Pitch block below follows the same rule, and a rest with no pitch
        // writes only the false flag.
        bool hasTimeModification = note.Length.TimeModification != null;
        writer.Write(hasTimeModification);
        if (hasTimeModification)
        {
            writer.Write(note.Length.TimeModification.Numerator);
            writer.Write(note.Length.TimeModification.Denominator);
        }
        // Write Pitch
        bool hasPitch = note.Pitch != null;
        writer.Write(hasPitch);
        if (hasPitch)
        {
            writer.Write(note.Pitch.Octave);
            writer.Write(note.Pitch.Step);
            writer.Write(note.Pitch.Alter);
        }
        // Write boolean flags
        writer.Write(note.IsRest);
        writer.Write(note.IsEndOfTie);
        writer.Write(note.IsStartOfTie);
        writer.Write(note.IsEndOfSlur);
        writer.Write(note.IsStartOfSlur);
    }

    /// <summary>
    /// Load and return the score from the given reader.
    /// </summary>
    public static Score Load(BinaryReader reader)
    {
        // The read order must mirror Save field for field; any change to one side without the
        // other shifts every later value. Part fields beyond Name are read only when
        // ProgramVersion is at least 13000, so older files leave them at the Part defaults.
        Score retScore = new Score();
        retScore.ProgramVersion = reader.ReadInt32();
        retScore.Title = reader.ReadString();
        retScore.Author = reader.ReadString();
        retScore.HexColor = reader.ReadString();
        int nParts = reader.ReadInt32();
        retScore.Parts = new List<Part>(nParts);
        while (nParts-- > 0)
        {
            Part part = new Part();
            retScore.Parts.Add(part);
            part.Name = reader.ReadString();
            // Files from versions below 13000 store only the part name, so the abbreviated name,
            // instrument, visibility and mute flags come from the Part defaults for those files.
            if (retScore.ProgramVersion >= 13000)
            {
                part.AbbreviatedName = reader.ReadString();
                part.Instrument = (PartInstrumentType)reader.ReadInt32();
                part.IsVisible = reader.ReadBoolean();
                part.IsUnmuted = reader.ReadBoolean();
            }
            int nStaves = reader.ReadInt32();
            part.Staves = new List<Staff>(nStaves);
            while (nStaves-- > 0)
            {
                Staff staff = new Staff();
                part.Staves.Add(staff);
                int nMeasures = reader.ReadInt32();
                staff.Measures = new List<Measure>(nMeasures);
                while (nMeasures-- > 0)
                {
                    Measure measure = new Measure();
                    staff.Measures.Add(measure);
                    // Read Clef
                    ClefType clefType = (ClefType)reader.ReadInt32();
                    int clefOctaveChange = reader.ReadInt32();
                    measure.Clef = new Clef(clefType, clefOctaveChange);
                    // Read Key Signature
                    KeySignatureMode keyMode = (KeySignatureMode)reader.ReadInt32();
                    int keyFifths = reader.ReadInt32();
                    measure.KeySignature = new KeySignature(keyMode, keyFifths);
                    // Read Time Signature
                    int nBeats = reader.ReadInt32();
                    int nBeat = reader.ReadInt32();
                    measure.TimeSignature = new TimeSignature(nBeats, nBeat);
                    // Read bpm
                    measure.Bpm = reader.ReadSingle();
                    // Read Repeat Section
                    measure.HasRepeatStart = reader.ReadBoolean();
                    measure.HasRepeatEnd = reader.ReadBoolean();
                    // Read Repeat Ending
                    measure.RepeatEndingNumber = reader.ReadInt32();
                    // Read Notes
                    int nNotes = reader.ReadInt32();
                    measure.Notes = new List<Note>(nNotes);
                    while (nNotes-- > 0)
                    {
                        var note = ReadNote(reader);
                        measure.Notes.Add(note);
                        // Read chord notes, if any
                        int nChordNotes = reader.ReadInt32();
                        note.ChordNotes = new List<Note>(nChordNotes);
                        while (nChordNotes-- > 0) note.ChordNotes.Add(ReadNote(reader));
                    }
                }
            }
        }
        // AllStaves is derived from Parts and is not stored in the file, so it must be rebuilt
        // after loading.
        retScore.UpdateAllStavesList();
        return retScore;
    }

    private static Note ReadNote(BinaryReader reader)
    {
        Note note = new Note();
        float lengthValue = reader.ReadSingle();
        LengthType lengthType = (LengthType)reader.ReadInt32();
        bool lengthIsDotted = reader.ReadBoolean();
        TimeModification tmodif;
        bool hasTimeModification = reader.ReadBoolean();
        if (hasTimeModification)
        {
            int modifNum = reader.ReadInt32();
            int modifDenom = reader.ReadInt32();
            tmodif = new TimeModification(modifNum, modifDenom);
        }
        else
        {
            tmodif = null;
        }
        note.Length = new Length(lengthValue, lengthType, lengthIsDotted, tmodif);
        bool hasPitch = reader.ReadBoolean();
        if (hasPitch)
        {
            int pitchOctave = reader.ReadInt32();
            int pitchStep = reader.ReadInt32();
            int pitchAlter = reader.ReadInt32();
            note.Pitch = new Pitch(pitchOctave, pitchStep, pitchAlter);
        }
        note.IsRest = reader.ReadBoolean();
        note.IsEndOfTie = reader.ReadBoolean();
        note.IsStartOfTie = reader.ReadBoolean();
        note.IsEndOfSlur = reader.ReadBoolean();
        note.IsStartOfSlur = reader.ReadBoolean();
        return note;
    }

    /// <inheritdoc/>
    public bool Equals(Score other)
    {
        // Compares the part and staff structure and every measure, then Title and Author;
        // ProgramVersion, HexColor and part properties are ignored. other must not be null.
        if (other.Parts.Count != Parts.Count)
            return false;

        int partIndex = 0;
        foreach (Part part in Parts)
        {
            if(other.Parts[partIndex].Staves.Count != part.Staves.Count)
                return false;
            int staffIndex = 0;
            foreach (Staff staff in part.Staves)
            {
                if (other.Parts[partIndex].Staves[staffIndex].Measures.Count != staff.Measures.Count)
                    return false;

                for (int measureIndex = 0; measureIndex < staff.Measures.Count; measureIndex++)
                {
                    if (!staff.Measures[measureIndex].Equals(other.Parts[partIndex].Staves[staffIndex].Measures[measureIndex]))
                        return false;
                }
                staffIndex++;
            }
            partIndex++;
        }

        return Title == other.Title && Author == other.Author;
    }

    /// <inheritdoc/>
    public override bool Equals(object _other)
    {
        if (!(_other is Score other)) return false;
        return Equals(other);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Compute a very rough hashcode for the score by taking some
        // prime-number product of the constituents' own hash-codes
        return (
            ((92821 + Parts.GetHashCode()) * 92821
            + (Title == null ? 0 : Title.GetHashCode())
            ) * 92821 + (Author == null ? 0 : Author.GetHashCode())
        );
    }

    public string ToStringButNotReally()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("Title: {0}\nAuthor: {1}.\n", Title, Author);
        for (int i = 0; i < Parts.Count; i++)
        {
            sb.AppendFormat("\nPart {0} ===========================================\n\n", i);
            sb.Append(Parts[i].ToString());
        }
        sb.Append("\n====================================================\n");
        return sb.ToString();
    }
}
