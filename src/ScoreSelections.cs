using System;
using System.Collections.Generic;
using Functional;
using DG.Tweening;
using System.Linq;

public static class ScoreSelectionsExtensions
{
    public static List<List<T>> ToListOfLists<T>(this List<IEnumerable<T>> listOfEnumerables)
    {
        return listOfEnumerables.Map(e => e.ToList()).ToList();
    }
}

/// <summary>
/// Holds one StaffSelections per staff, in the same order as score.AllStaves, so every staff index
/// here is also an index into the score's staves.
/// </summary>
public class ScoreSelections
{
    private const float RANGE_DETECTION_TOLERANCE = 0.0001f;

    /// <summary>
    /// Filled once in the constructor; if staves are added to the score later, indexing by staff
    /// index here goes out of range.
    /// </summary>
    private readonly List<StaffSelections> allStavesSelections = new();
    // look at the comment in StaffSelections for the rest of the documentation

    public List<StaffSelections> AllStavesSelections => allStavesSelections;

    public ScoreSelections(Score score)
    {
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            allStavesSelections.Add(new StaffSelections());
        }
    }

    // extra selections (of the other staves) that may have happened can be accessed through the returned event's NoteSelectionsChanges field
    public List<List<NoteSelectionsChangeInStaff>> SelectNote(Score score, GlobalNoteIndex noteIndex)
    {
        // Each staff's change list is cleared first so that the lists returned at the end hold
        // only the changes made by this call.
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            allStavesSelections[i].NoteSelectionsChanges.Clear();
        }

        int staffIndex = noteIndex.StaffIndexInScore;
        Staff staff = score.AllStaves[staffIndex];
        // The selection is copied into lists before the areas are iterated, because the SelectNote
        // calls below change the live selections in this staff.
        foreach (SelectionArea selectionArea in IterateSelectionAreas(score, IterateSelectedNoteIndexes().ToListOfLists()))
        {
            float startTime = selectionArea.StartTime;
            float duration = selectionArea.Duration;

            int measureIndex = selectionArea.StartMeasureIndex;
            float endTime = startTime + duration;
            int noteIndexInMeasure = 0;
            float sumOfPreviousNotes = 0;
            while (measureIndex < staff.Measures.Count)
            {
                Note note = staff.Measures[measureIndex].Notes[noteIndexInMeasure];
                // Only notes whose start lies in [startTime, endTime) of the area are selected;
                // the tolerance absorbs float error, so a note starting at 0.49999 counts as
                // starting at 0.5.
                if (sumOfPreviousNotes >= startTime - RANGE_DETECTION_TOLERANCE)
                {
                    if (sumOfPreviousNotes >= endTime - RANGE_DETECTION_TOLERANCE)
                    {
                        break;
                    }
                    NoteIndex otherNoteIndex = new(measureIndex, noteIndexInMeasure, -1);
                    // The clicked note is skipped here and selected once after the loop, so it is
                    // never selected twice.
                    if (!otherNoteIndex.IsSameBaseNote(noteIndex.NoteIndexStruct))
                    {
                        allStavesSelections[staffIndex].SelectNote(staff, otherNoteIndex);
                    }
                }
                sumOfPreviousNotes += note.Length.Value;
                noteIndexInMeasure++;

                if (noteIndexInMeasure >= staff.Measures[measureIndex].Notes.Count)
                {
                    measureIndex++;
                    noteIndexInMeasure = 0;
                }
            }
        }
        allStavesSelections[staffIndex].SelectNote(staff, noteIndex.NoteIndexStruct);

        Measure selectedMeasure = staff.Measures[noteIndex.MeasureIndex];
        float startTimeInMeasureOfSelectedNote = selectedMeasure.CalculateTimeOfNoteAt(noteIndex.NoteIndexInMeasure);
        float endTimeInMeasureOfSelectedNote = startTimeInMeasureOfSelectedNote +  
            selectedMeasure.Notes[noteIndex.NoteIndexInMeasure].Length.Value;

        // Spreads the selection only into staves that already have something selected, and only
        // over the clicked note's time span within the same measure index.
        for (int i = 0; i < allStavesSelections.Count; i++)
        {
            if (allStavesSelections[i].AreAnyMeasuresSelected())
            {
                Staff otherStaff = score.AllStaves[i];
                if (otherStaff == staff)
                {
                    continue;
                }

                // Assumes every staff has the same number of measures, since the measure index of
                // the clicked note is used directly on the other staff.
                int measureIndex = noteIndex.MeasureIndex;
                Measure otherMeasure = otherStaff.Measures[measureIndex];
                // since we're individually selecting each new note before, there can't be notes "sticking" out to the right thus we will always find notes, even if they don't have the proper length
                int otherNoteIndexInMeasure = 0;
                float sumOfPreviousNotesInOtherMeasure = 0;
                for (; otherNoteIndexInMeasure < otherMeasure.Notes.Count; otherNoteIndexInMeasure++)
                {
                    Note otherNote = otherMeasure.Notes[otherNoteIndexInMeasure];
                    if (sumOfPreviousNotesInOtherMeasure >= startTimeInMeasureOfSelectedNote - RANGE_DETECTION_TOLERANCE)
                    {
                        if (sumOfPreviousNotesInOtherMeasure >= endTimeInMeasureOfSelectedNote - RANGE_DETECTION_TOLERANCE)
                        {
                            break;
                        }
                        NoteIndex otherNoteIndex = new(measureIndex, otherNoteIndexInMeasure, -1);
                        if (!allStavesSelections[i].IsNoteSelected(otherNoteIndex))
                        {
                            allStavesSelections[i].SelectNote(otherStaff, otherNoteIndex);
                        }
                        // else if it is a note in a chord that we have not selected in this staff
                        // we break the loop if this was the last note in a chord
                        // otherwise we will end up selecting the next note or hitting an IndexOutOfRangeException
                        else if (
                            otherNote.Length.Value + sumOfPreviousNotesInOtherMeasure >= endTimeInMeasureOfSelectedNote - RANGE_DETECTION_TOLERANCE
                            )
                        {
                            break;
                        }
                    }
                    // sum the time of the note in the other staff, not the time of the note that was selected, lengths might differ across staves
                    sumOfPreviousNotesInOtherMeasure += otherNote.Length.Value;
                }
            }
        }

        var noteSelectionsChanges = new List<List<NoteSelectionsChangeInStaff>>();
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            noteSelectionsChanges.Add(allStavesSelections[i].NoteSelectionsChanges);
        }
        return noteSelectionsChanges;
    }

    // extra selections (of the other staves) that may have happened can be accessed through the returned event's NoteSelectionsChanges field
    public List<List<NoteSelectionsChangeInStaff>> DeselectNote(Score score, GlobalNoteIndex noteIndex)
    {
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            allStavesSelections[i].NoteSelectionsChanges.Clear();
        }

        int staffIndex = noteIndex.StaffIndexInScore;
        // Counts staves with any selection; if this staff is the only one, only the single note is
        // deselected, otherwise the whole score is cleared.
        int numStavesWithSelections = 0;
        int numOfSelectedNotesInSelectedBaseNote = 0;

        // NOTE: this has to be an explicit list of list conversion because foreach is not capable of doing implicit conversion, which would have happened if we
        // attempted to implicitly cast the result of IterateSelectedNoteIndexes() into "foreach (List<NoteIndex> selectedNoteIndexes in ...)"
        List<List<NoteIndex>> selectedNoteIndexes = new();
        foreach (IEnumerable<NoteIndex> noteIndexes in IterateSelectedNoteIndexes())
        {
            selectedNoteIndexes.Add(new(noteIndexes));
        }
        foreach ((Staff staff, int staffIndexInScore, List<NoteIndex> selectedNoteIndexesInStaff)
            in EnumerateStavesWithSelections(score, selectedNoteIndexes))
        {
            numStavesWithSelections++;
        }
        if (noteIndex.IndexInChord != -1)
        {
            foreach (NoteIndex otherNoteIndex in allStavesSelections[staffIndex].IterateSelectedNoteIndexesIncludingNotesInChords())
            {
                if (otherNoteIndex.IndexInChord != -1 && otherNoteIndex.IsSameBaseNote(noteIndex.NoteIndexStruct))
                {
                    numOfSelectedNotesInSelectedBaseNote++;
                }
            }
            // Zero matches means the chord was selected as a whole, so every note of the chord
            // counts as selected.
            if (numOfSelectedNotesInSelectedBaseNote == 0)
            {
                numOfSelectedNotesInSelectedBaseNote = 
                    score.AllStaves[noteIndex.StaffIndexInScore].Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure].ChordNotes.Count;
            }
        }

        // A whole note, or the last selected note of a chord, is being removed; if selections span
        // several staves, clearing everything keeps the staves time-aligned.
        if (noteIndex.IndexInChord == -1 || numOfSelectedNotesInSelectedBaseNote == 1)
        {
            if (numStavesWithSelections == 1)
            {
                // Works on a copy of the staff, so whatever StaffSelections.DeselectNote does to
                // the staff it is given does not reach the score's own staff.
                Staff clonedStaff = new(score.AllStaves[staffIndex]);
                allStavesSelections[staffIndex].DeselectNote(clonedStaff, noteIndex.NoteIndexStruct);
            }
            else
            {
                // deselect all notes in every staff
                for (int otherStaffIndex = 0; otherStaffIndex < score.AllStaves.Count; otherStaffIndex++)
                {
                    Staff otherStaff = score.AllStaves[otherStaffIndex];
                    for (int measureIndex = 0; measureIndex < otherStaff.Measures.Count; measureIndex++)
                    {
                        Measure measure = otherStaff.Measures[measureIndex];
                        for (int noteIndexInMeasure = 0;  noteIndexInMeasure < measure.Notes.Count; noteIndexInMeasure++)
                        {
                            // NOTE: there is no issue with the order of the change events for the undo
                            allStavesSelections[otherStaffIndex].DeselectNote(otherStaff, new(measureIndex, noteIndexInMeasure, -1));
                        }
                    }
                }
            }
        }
        // if there are more than one note in the chord, clone the staff and deselect only the specified note
        else if (numOfSelectedNotesInSelectedBaseNote > 1)
        {
            Staff clonedStaff = new(score.AllStaves[staffIndex]);

            allStavesSelections[staffIndex].DeselectNote(clonedStaff, noteIndex.NoteIndexStruct);
        }

        var noteSelectionsChanges = new List<List<NoteSelectionsChangeInStaff>>();
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            noteSelectionsChanges.Add(allStavesSelections[i].NoteSelectionsChanges);
        }
        return noteSelectionsChanges;
    }

    // extra selections (of the other staves) that may have happened can be accessed through the returned event's NoteSelectionsChanges field
    public List<List<MeasureSelectionsChangeInStaff>> SelectMeasure(Score score, int initialStaffIndex, int initialMeasureIndex)
    {
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            allStavesSelections[i].MeasureSelectionsChanges.Clear();
        }

        StaffSelections initialSelections = allStavesSelections[initialStaffIndex];
        Staff staff = score.AllStaves[initialStaffIndex];
        // Same time-range walk as in SelectNote, but every note in range is selected in the
        // clicked staff, including the one at the clicked position.
        foreach (SelectionArea selectionArea in IterateSelectionAreas(score, IterateSelectedNoteIndexes().ToListOfLists()))
        {
            float endTime = selectionArea.StartTime + selectionArea.Duration;
            int measureIndex = selectionArea.StartMeasureIndex;
            int noteIndexInMeasure = 0;
            float sumOfPreviousNotes = 0;
            while (measureIndex < staff.Measures.Count)
            {
                Note note = staff.Measures[measureIndex].Notes[noteIndexInMeasure];
                if (sumOfPreviousNotes >= selectionArea.StartTime - RANGE_DETECTION_TOLERANCE)
                {
                    if (sumOfPreviousNotes >= endTime - RANGE_DETECTION_TOLERANCE)
                    {
                        break;
                    }
                    NoteIndex otherNoteIndex = new(measureIndex, noteIndexInMeasure, -1);

                    // select the notes themselves, not individual notes in chords
                    allStavesSelections[initialStaffIndex].SelectNote(staff, otherNoteIndex);
                }
                sumOfPreviousNotes += note.Length.Value;
                noteIndexInMeasure++;

                if (noteIndexInMeasure >= staff.Measures[measureIndex].Notes.Count)
                {
                    measureIndex++;
                    noteIndexInMeasure = 0;
                }
            }
        }

        // select all notes in the measure, regardless of whether we selected the staff or not
        // and select all measures in the staff if at least one measure in the staff is already selected
        initialSelections.SelectMeasure(staff, initialMeasureIndex);
        // Other staves that already have measures selected get the same measure, keeping measure
        // selections aligned across staves.
        for (int i = 0; i < allStavesSelections.Count; i++)
        {
            if (i != initialStaffIndex)
            {
                StaffSelections otherStaffSelections = allStavesSelections[i];
                if (otherStaffSelections.AreAnyMeasuresSelected())
                {
                    otherStaffSelections.SelectMeasure(score.AllStaves[i], initialMeasureIndex);
                }
            }
        }

        var measureSelectionsChanges = new List<List<MeasureSelectionsChangeInStaff>>();
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            measureSelectionsChanges.Add(allStavesSelections[i].MeasureSelectionsChanges);
        }
        return measureSelectionsChanges;
    }

    public void DeselectMeasureColumn(int measureIndex)
    {
        foreach (StaffSelections selections in allStavesSelections)
        {
            selections.DeselectMeasure(measureIndex);
        }
    }

    // extra selections (of the other staves) that may have happened can be accessed through the returned event's NoteSelectionsChanges field
    public List<List<MeasureSelectionsChangeInStaff>> DeselectMeasure(Score score, int staffIndexInScore, int measureIndex)
    {
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            allStavesSelections[i].MeasureSelectionsChanges.Clear();
        }

        StaffSelections selections = allStavesSelections[staffIndexInScore];
        // Deselecting any selected measure clears every measure selection in that staff; the
        // measure count is read from staff 0, assuming all staves have the same number of
        // measures.
        if (selections.IsMeasureSelected(measureIndex))
        {
            int measuresCount = score.AllStaves[0].Measures.Count;
            for (int otherMeasureIndex = 0; otherMeasureIndex < measuresCount; otherMeasureIndex++)
            {
                selections.DeselectMeasure(otherMeasureIndex);
            }
        }

        var measureSelectionsChanges = new List<List<MeasureSelectionsChangeInStaff>>();
        for (int i = 0; i < score.AllStaves.Count; i++)
        {
            measureSelectionsChanges.Add(allStavesSelections[i].MeasureSelectionsChanges);
        }
        return measureSelectionsChanges;
    }

    public void SelectAllScore(Score score)
    {
        int staffIndex = 0;
        foreach (Part part in score.Parts)
        {
            foreach (Staff staff in part.Staves)
            {
                allStavesSelections[staffIndex].SelectAll(staff);
                staffIndex++;
            }
        }
    }

    public void SelectAllInStaff(Score score, int staffIndexInScore)
    {
        allStavesSelections[staffIndexInScore].SelectAll(score.AllStaves[staffIndexInScore]);

        // The loop also reaches the staff just filled, which is selected a second time; other
        // staves are filled only if they already had selections.
        for (int j = 0; j < allStavesSelections.Count; j++)
        {
            var selections = allStavesSelections[j];
            if (selections.AreAnyMeasuresSelected())
            {
                selections.SelectAll(score.AllStaves[j]);
            }
        }
    }

    public void DeselectAll()
    {
        foreach (StaffSelections selections in allStavesSelections)
        {
            selections.DeselectAll();
        }
    }

    // NOTE: this returns the number of selected measures in an arbitrary staff that has at least 1 measure selected
    // or 0 if no measures are selected, maybe not good design, but we usually want to detect if some measure is selected
    // HACK: this relies on the property (which is not really enforced) that if one staff has at least one measure selected,
    // then all staves have that measure selected as well, but this is the best I could do since we really want to know whether a measure is selected
    // not to check each staff
    public int NumOfSelectedMeasures()
    {
        foreach (StaffSelections selections in allStavesSelections)
        {
            int numberOfMeasures = selections.NumOfSelectedMeasures();
            if (numberOfMeasures != 0)
            {
                return numberOfMeasures;
            }
        }
        return 0;
    }

    public bool AreAnyMeasuresSelected()
    {
        foreach (var selections in allStavesSelections)
        {
            if (selections.AreAnyMeasuresSelected())
            {
                return true;
            }
        }
        return false;
    }
    
    public List<bool> CalculateHasSelectionsForAllStaves()
    {
        return allStavesSelections.Map(selections => selections.AreAnyMeasuresSelected()).ToList();
    }

    public bool IsNoteSelected(GlobalNoteIndex noteIndex)
    {
        int staffIndex = noteIndex.StaffIndexInScore;
        return allStavesSelections[staffIndex].IsNoteSelected(noteIndex.NoteIndexStruct);
    }

    public bool IsNoteDirectlySelected(GlobalNoteIndex noteIndex)
    {
        int staffIndex = noteIndex.StaffIndexInScore;
        return allStavesSelections[staffIndex].IsNoteDirectlySelected(noteIndex.NoteIndexStruct);
    }

    public bool IsMeasureSelected(int measureIndex)
    {
        foreach (StaffSelections selections in allStavesSelections)
        {
            if (selections.IsMeasureSelected(measureIndex))
            {
                return true;
            }
        }
        return false;
    }

    // NOTE: this iterates over the measures of an arbitrary staff that has selected measures
    // HACK: this relies on the property (which is not really enforced) that if one staff has at least one measure selected,
    // then all staves have that measure selected as well, but this is the best I could do since we really want to know whether a measure is selected
    // not to check each staff
    public IEnumerable<int> IterateSelectedMeasureIndexes()
    {
        // Uses the staff with the most selected measures; on a tie the lower staff index wins, and
        // if nothing is selected it returns staff 0's empty set.
        int conversionStaffIndex = 0;
        int numberOfSelectedMeasuresOfConversionStaff = 0;
        for (int i = 0; i < allStavesSelections.Count; i++)
        {
            int numberOfSelectedMeasuresOfCurrentStaff = allStavesSelections[i].NumOfSelectedMeasures();
            if (numberOfSelectedMeasuresOfConversionStaff < numberOfSelectedMeasuresOfCurrentStaff)
            {
                numberOfSelectedMeasuresOfConversionStaff = numberOfSelectedMeasuresOfCurrentStaff;
                conversionStaffIndex = i;
            }
        }
        return allStavesSelections[conversionStaffIndex].IterateSelectedMeasureIndexes();
    }

    // IMPORTANT: The note index structs don't contain any information about what measure / staff they are from
    // for that purpose, the bigger list contains over the staff index, over note indexes
    public List<IEnumerable<NoteIndex>> IterateSelectedNoteIndexes()
    {
        List<IEnumerable<NoteIndex>> selectedNoteIndexes = new();
        foreach (var selections in allStavesSelections)
        {
            selectedNoteIndexes.Add(selections.IterateSelectedNoteIndexes());
        }
        return selectedNoteIndexes;
    }

    // IMPORTANT: The note index structs don't contain any information about what measure / staff they are from
    // for that purpose, the bigger list contains over the staff index, over note indexes
    public List<IEnumerable<NoteIndex>> IterateSelectedNoteIndexesIgnoringIncompletelySelectedChords()
    {
        List<IEnumerable<NoteIndex>> selectedNoteIndexes = new();
        foreach (var selections in allStavesSelections)
        {
            selectedNoteIndexes.Add(selections.IterateSelectedNoteIndexesIgnoringIncompletelySelectedChords());
        }
        return selectedNoteIndexes;
    }

    // IMPORTANT: The note index structs don't contain any information about what measure / staff they are from
    // for that purpose, the bigger list contains over the staff index, over note indexes
    public List<IEnumerable<NoteIndex>> IterateSelectedNoteIndexesIncludingNotesInChords()
    {
        List<IEnumerable<NoteIndex>> selectedNoteIndexes = new();
        foreach (var selections in allStavesSelections)
        {
            selectedNoteIndexes.Add(selections.IterateSelectedNoteIndexesIncludingNotesInChords());
        }
        return selectedNoteIndexes;
    }

    // Goes through the areas of selected note indexes (i.e. between spaces) 
    // and determines whether or not one or more staves are missing selections in the middle of the selection range
    // if one or more staves do have missing selections in the middle of a selection range, break the selection area into two areas
    // it keeps ignoring missing selections until it finds the end of the selection range for that specific staff
    // and then changes to the next selection range, splitting the previous selection range into two
    // Takes a List<List<NoteIndex>> since the selectedNoteIndexes property of StaffSelections returns an exposed reference
    // to the list, which can now be modified while this method is running
    public static IEnumerable<SelectionArea> IterateSelectionAreas(Score score, List<List<NoteIndex>> selectedNoteIndexes)
    {
        int numberOfStaves = score.AllStaves.Count;
        // Per staff, the list of group sizes (number of selected indexes in each chord or run); it
        // stays null for staves without selections, and the loop below changes it in place.
        List<int>[] differenceOfNoteIndexesForEachStaff = new List<int>[numberOfStaves];
        bool hasSelections = false;
        foreach (var (staff, staffIndexInScore, selectedNoteIndexesInStaff) in EnumerateStavesWithSelections(score, selectedNoteIndexes))
        {
            // get difference between note indexes of every selection
            List<int> componentNoteIndexDifferences = GroupingUtils.IterateNoteGroupSizes(selectedNoteIndexesInStaff, staff, false).ToList();

            differenceOfNoteIndexesForEachStaff[staffIndexInScore] = componentNoteIndexDifferences;
            hasSelections = true;
        }
        // if there are no selections in any of the staves, terminate the coroutine
        if (!hasSelections)
        {
            yield break;
        }

        // A single SelectionArea instance is reused and changed after each yield, so callers must
        // read its fields before moving to the next item and must not keep it.
        SelectionArea selectionArea = new()
        {
            GroupStartIndexesForEachStaff = new int[numberOfStaves],
            GroupStartTimeForEachStaff = new float[numberOfStaves],
            GroupDurationForEachStaff = new float[numberOfStaves],
            NoteGroupSizesForEachStaff = differenceOfNoteIndexesForEachStaff,
        };
        // for every selection range, find the earliest timestamp in any of the staves
        selectionArea.GroupIndex = 0;
        // only terminate the loop if we have reached the end of a selection range for all staves
        while (differenceOfNoteIndexesForEachStaff.Any(e => e != null && e.Count > selectionArea.GroupIndex))
        {
            // NOTE: calculate measure first, so that we can know whether we need to add up the whole measure length
            // to the note start time when we're calculating the time (the one in a measure with a lower start measure is earlier)
            selectionArea.StartMeasureIndex = Int32.MaxValue;
            foreach (var (staff, staffIndexInScore, selectedNoteIndexesInStaff)
                in EnumerateStavesWithSelections(score, selectedNoteIndexes))
            {
                int noteIndexInStaff = selectionArea.GroupStartIndexesForEachStaff[staffIndexInScore];
                // we're not terminating the loop even though we have finished this staff, because
                // we want to keep processing the rest of the staves to determine the lowest measure start time
                if (noteIndexInStaff >= selectedNoteIndexesInStaff.Count)
                {
                    continue;
                }
                NoteIndex noteIndex = selectedNoteIndexesInStaff[noteIndexInStaff];
                if (noteIndex.MeasureIndex < selectionArea.StartMeasureIndex)
                {
                    selectionArea.StartMeasureIndex = noteIndex.MeasureIndex;
                }
            }

            selectionArea.StartTime = Single.MaxValue;
            selectionArea.Duration = Single.MaxValue;
            foreach (var (staff, staffIndexInScore, selectedNoteIndexesInStaff)
                in EnumerateStavesWithSelections(score, selectedNoteIndexes))
            {
                // if we have reached the end of this range and there's still one staff left then don't calculate its time
                if (selectionArea.GroupIndex >= differenceOfNoteIndexesForEachStaff[staffIndexInScore].Count)
                {
                    continue;
                }
                int firstNoteIndexInGroup = selectionArea.GroupStartIndexesForEachStaff[staffIndexInScore];
                int lastNoteIndexInGroup = firstNoteIndexInGroup + differenceOfNoteIndexesForEachStaff[staffIndexInScore][selectionArea.GroupIndex];

                // get the time in measure, calculate the time of previous measures and later add it to the note start time
                NoteIndex noteIndex = selectedNoteIndexesInStaff[firstNoteIndexInGroup];
                Measure measure = staff.Measures[noteIndex.MeasureIndex];
                var timeInMeasure = measure.CalculateTimeOfNoteAt(noteIndex.NoteIndexInMeasure);
                // A group that starts after the end of the area found so far is left out of the
                // start and duration calculation; it is split off below.
                if (selectionArea.StartTime == Single.MaxValue || timeInMeasure <= selectionArea.StartTime + selectionArea.Duration)
                {
                    if (noteIndex.MeasureIndex > selectionArea.StartMeasureIndex)
                    {
                        timeInMeasure += measure.TimeSignature.Length();
                    }
                    // note: we could conditionally decide the min time using the measure indexes as well, but it won't matter
                    // if the note is in the next bar since it will for sure be greater than the other ones
                    if (timeInMeasure < selectionArea.StartTime)
                    {
                        // update duration since start time is now lower
                        if (selectionArea.Duration != Single.MaxValue)
                        {
                            // The start moves earlier, so the duration is extended by the same
                            // amount to keep the end where it was; for example start 0.5 with
                            // duration 0.25 that moves to 0.25 gets duration 0.5.
                            selectionArea.Duration += selectionArea.StartTime - timeInMeasure;
                        }
                        selectionArea.StartTime = timeInMeasure;
                    }
                    // NOTE: we could conditionally decide the min duration using the measure indexes as well, but it won't matter
                    // if the notes have different measure indexes since they will always fit the smallest one
                    NoteIndex anotherNoteIndex = selectedNoteIndexesInStaff[lastNoteIndexInGroup - 1];
                    float duration = (float) staff.SumLengthOfNotesOfRange(noteIndex, anotherNoteIndex);
                    // get the duration of the range and add to it the timing difference of the start of the range
                    duration += timeInMeasure - selectionArea.StartTime;
                    // update duration if it is lower
                    if (selectionArea.Duration > duration)
                    {
                        // The area ends at the earliest group end, so every staff's selected notes
                        // fit within it.
                        selectionArea.Duration = duration;
                    }
                }

                selectionArea.GroupStartTimeForEachStaff[staffIndexInScore] = timeInMeasure;
            }

            foreach (var (staff, staffIndexInScore, selectedNoteIndexesInStaff)
                in EnumerateStavesWithSelections(score, selectedNoteIndexes))
            {
                if (selectionArea.GroupIndex >= differenceOfNoteIndexesForEachStaff[staffIndexInScore].Count)
                {
                    // A staff with no groups left gets an empty group of size 0, so the indexing
                    // by GroupIndex in the next pass stays in range.
                    differenceOfNoteIndexesForEachStaff[staffIndexInScore].Add(0);
                    continue;
                }
                int firstNoteIndexInGroup = selectionArea.GroupStartIndexesForEachStaff[staffIndexInScore];
                int lastNoteIndexInGroup = firstNoteIndexInGroup + differenceOfNoteIndexesForEachStaff[staffIndexInScore][selectionArea.GroupIndex];

                if (selectionArea.GroupStartTimeForEachStaff[staffIndexInScore]
                    > selectionArea.StartTime + selectionArea.Duration)
                {
                    // A staff whose group starts after this area adds nothing to it; a 0-size
                    // group is inserted so its real group is handled at the next GroupIndex.
                    differenceOfNoteIndexesForEachStaff[staffIndexInScore].Insert(selectionArea.GroupIndex, 0);
                    continue;
                }

                // this is to simulate the fact that, when we push notes in a staff in a multi-staff selection range, the range must end at the same time for selected notes in every staff
                // but we don't want non selected notes to count when pushing notes, and we also don't want to push notes further away from our selection
                // for example we want to select [1/8,1/8]
                // [1/32,1/32,1/32,1/32,1/8,1/16,1/32,1/8]
                // [                       1/8]
                // to end up being
                // [1/32,1/32,1/32,1/32,1/8]
                // [                   1/4,1/8]
                float prevSelectionTimeDifference = selectionArea.GroupStartTimeForEachStaff[staffIndexInScore] - selectionArea.StartTime;
                for (int i = firstNoteIndexInGroup; i < lastNoteIndexInGroup; i++)
                {
                    NoteIndex currentNoteIndex = selectedNoteIndexesInStaff[i];
                    // this skips every note that isn't the first note in the chord, i.e. it will add to the time only for a chord
                    if (i > firstNoteIndexInGroup && currentNoteIndex.IsSameBaseNote(selectedNoteIndexesInStaff[i - 1]))
                    {
                        continue;
                    }

                    // NOTE: we could check that the note length doesn't "stick out" from the selected note's length, but it won't matter since it will
                    // select notes as we expect even if the selected notes from the other staves start in the middle of the note
                    prevSelectionTimeDifference += staff[currentNoteIndex].Length.Value;
                    // add a small tolerance to floating point errors
                    if (prevSelectionTimeDifference > selectionArea.Duration + RANGE_DETECTION_TOLERANCE && i < lastNoteIndexInGroup - 1)
                    {
                        // update the differences between sizes of groups
                        differenceOfNoteIndexesForEachStaff[staffIndexInScore][selectionArea.GroupIndex]
                            = i + 1 - firstNoteIndexInGroup;
                        differenceOfNoteIndexesForEachStaff[staffIndexInScore].Insert(selectionArea.GroupIndex + 1, lastNoteIndexInGroup - 1 - i);
                        break;
                    }
                }
                selectionArea.GroupDurationForEachStaff[staffIndexInScore] = prevSelectionTimeDifference;
            }

            yield return selectionArea;

            foreach (var (staff, staffIndexInScore, selectedNoteIndexesInStaff)
                in EnumerateStavesWithSelections(score, selectedNoteIndexes))
            {
                // Each staff's start index moves past the group just yielded, using the sizes as
                // they were adjusted above.
                selectionArea.GroupStartIndexesForEachStaff[staffIndexInScore]
                    += differenceOfNoteIndexesForEachStaff[staffIndexInScore][selectionArea.GroupIndex];

            }
            selectionArea.GroupIndex++;
        }

    }

    public static IEnumerable<(Staff staff, int staffIndexInScore, List<NoteIndex> selectedNoteIndexesInStaff)>
        EnumerateStavesWithSelections(Score score, List<List<NoteIndex>> selectedNoteIndexes)
    {
        // Staves whose list is null or empty are skipped, so the callers only ever see staves that
        // have selected notes.
        for (int staffIndexInScore = 0; staffIndexInScore < score.AllStaves.Count; staffIndexInScore++)
        {
            List<NoteIndex> selectedNoteIndexesInStaff = selectedNoteIndexes[staffIndexInScore];
            if (selectedNoteIndexesInStaff != null && selectedNoteIndexesInStaff.Count > 0)
            {
                yield return (score.AllStaves[staffIndexInScore], staffIndexInScore, selectedNoteIndexesInStaff);
            }
        }
    }
}
