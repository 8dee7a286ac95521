/*
 * Static helpers that apply one editing command each (tempo, time signature, clef, key signature,
 * tuplets, note and decorator deletion, note replacement, transposition fix-ups) to the Score held
 * by a ScoreObject, then bring the view and selection back in line. Most edits follow the same
 * order: capture the current selection per staff, call Score.ClearChanges, mutate staves or
 * measures, and hand off to Cleanup, which records undo, deselects, reloads changed measures and
 * reselects. A NoteTooShortException during a mutation makes the caller discard every tracked
 * change through UndoSystem.DiscardChanges, restore note references and show the exception text.
 * Selections travel as lists indexed by staff, holding NoteIndex values per staff. The remaining
 * helpers compute selection ranges for click handling and clamp transposition amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Functional;
using UnityEngine;

public static class SheetStaticMethods
{
    /// <summary>
    /// Applies one tempo to the given measures at score level. The captured selection is reapplied
    /// once the measures are reloaded. Score.ChangeBpm fills only slot 0 of the per-staff result
    /// array. The other slots stay null, and AfterChanges_RestoreSelections_ShowNotifications skips
    /// null slots.
    /// </summary>
    public static void ChangeBpm(List<int> measuresIndexes, TempoDialog changeBPMDialog, SelectionsController selections, ScoreObject scoreObject)
    {
        var selectedNoteIndexes = selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();

        var bpm = changeBPMDialog.Bpm;

        // Resets change tracking so that Cleanup's CalculateMeasureChanges later reports only what
        // this tempo change touched, both for the undo entry and for the reload.
        scoreObject.Score.ClearChanges();

        bool[][] groupsChangesWereSuccessfulForEachStaff = new bool[scoreObject.Score.AllStaves.Count][];

        scoreObject.Score.ChangeBpm(measuresIndexes, bpm,
            out groupsChangesWereSuccessfulForEachStaff[0]);

        AfterChanges_RestoreSelections_ShowNotifications(selectedNoteIndexes, selections, scoreObject, groupsChangesWereSuccessfulForEachStaff, "msg-measures-in-range-already-have-tempo");

    }

    /// <summary>
    /// Reduces the requested measures to ranges that really need a new signature and stops with a
    /// warning if none remain. It then builds a text listing the markers that the change would
    /// lose. When that text is non-empty the edit runs only after the user confirms it; otherwise
    /// it runs at once.
    /// </summary>
    public static void ChangeTimeSignature(List<int> measuresIndexes, TimeSignatureDialog timeSignatureDialog, SelectionsController selections, ScoreObject scoreObject)
    {
        var nBeats = timeSignatureDialog.UpperNumber;
        var beat = timeSignatureDialog.LowerNumber;

        var selectedMeasureRanges = CalculateValidTimeSignatureChangeRanges(scoreObject.Score, measuresIndexes,
            nBeats, beat);

        // Every requested range already has the requested signature, so the score is left
        // untouched.
        if (selectedMeasureRanges.Count == 0)
        {
            NotificationSystem.Notify(Language.Get("msg-measures-in-range-already-have-time-signature"),
                NotificationType.Warning, 5f);
            return;
        }

        string warning = ProcessChangeTimeSignatureWarnings(scoreObject.Score, selectedMeasureRanges);
        if (!string.IsNullOrEmpty(warning))
        {
            // The closure captures the computed ranges and numbers. If the dialog is dismissed
            // without confirming, nothing has been cleared or changed yet.
            ConfirmationDialog.Create(warning,
            () => ChangeTimeSignature_TheRealCallback(selectedMeasureRanges, nBeats, beat, selections, scoreObject));
        }
        else
        {
            ChangeTimeSignature_TheRealCallback(selectedMeasureRanges, nBeats, beat, selections, scoreObject);
        }
    }

    /// <summary>
    /// Returns without touching the score when nothing is selected, so ClearChanges is not called
    /// for an empty command.
    /// </summary>
    public static void ReplaceWithTuplet(TupletType tupletType, SelectionsController selections, ScoreObject scoreObject)
    {
        var selectedNoteIndexes = selections.Selections.IterateSelectedNoteIndexes().ToListOfLists();

        if (selectedNoteIndexes.Count == 0) return;

        ReplaceWithTuplet(selectedNoteIndexes, tupletType, selections, scoreObject);
    }
    /// <summary>
    /// The position of each outer list is taken as the staff index in the score. The method returns
    /// true when at least one staff converted at least one of its notes. A NoteTooShortException on
    /// any staff discards the changes of every staff, including staves already converted earlier in
    /// the loop, and returns false.
    /// </summary>
    public static bool ReplaceWithTuplet(List<List<NoteIndex>> selectedNotes, TupletType tupletType, SelectionsController selections, ScoreObject scoreObject)
    {
        scoreObject.Score.ClearChanges();

        bool success = false;

        for (int i = 0; i < selectedNotes.Count; i++)
        {
            if (selectedNotes[i].Count > 0) 
            {
                var noteIndexes = selectedNotes[i];
                List<NoteIndex> failedIndexesOut = null;

                try
                {
                    // failedIndexesOut comes back null or lists the notes that could not be
                    // converted. Each listed note produces its own error notification.
                    scoreObject.Score.AllStaves[i].ConvertToTuplets(noteIndexes, tupletType, out failedIndexesOut);
                }
                catch (NoteTooShortException exc)
                {
                    UndoSystem.DiscardChanges(scoreObject.Score, scoreObject.Score.CalculateMeasureChanges());
                    scoreObject.RestoreNoteReferences();

                    NotificationSystem.Notify(exc.exceptionString, NotificationType.Error, 5f);

                    return false;
                }

                if (failedIndexesOut != null) 
                {
                    foreach (var index in failedIndexesOut)
                    {
                        // Measure and note positions are shown 1-based: a failure at measure index
                        // 2, note index 0 is reported as note 1 of measure 3.
                        NotificationSystem.Notify(string.Format(Language.Get("msg-couldnt-place-in-note-of-measure"),
                            tupletType.ToLocalizedName(), index.NoteIndexInMeasure + 1, index.MeasureIndex + 1),
                            NotificationType.Error, 5f);
                    }
                }

                // A staff counts as successful unless all of its notes failed. With 4 selected and
                // 1 failed, 1 < 4 sets success. With 4 of 4 failed, success keeps whatever earlier
                // staves set.
                if (failedIndexesOut == null || failedIndexesOut.Count < noteIndexes.Count) success = true;
            }
        }

        if (success)
        {
            // The changed note positions become the new selection after reload, because the tuplet
            // conversion shifts or replaces the originally selected notes.
            var changedNoteIndexes = scoreObject.Score.CalculateLegacyChangedNoteIndexes();

            // success can only be true after a staff with selected notes was processed, so the
            // filtered range is not empty here.
            var firstNonEmptyStaffIndex = F.Range(selectedNotes.Count).Filter(s => selectedNotes[s].Count > 0).Head();

            var cursorNoteIndex = new GlobalNoteIndex(firstNonEmptyStaffIndex, selectedNotes[firstNonEmptyStaffIndex].Last());

            // Cleanup records the undo entry, reloads the changed measures and selects the changed
            // notes.
            Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, changedNoteIndexes, cursorNoteIndex, null);
            // Called after Cleanup so that the cursor, on the last selected note, and the anchor,
            // on the first selected note of the same staff, are set on the reloaded score.
            selections.ChangeCursorNoteIndex(cursorNoteIndex, new GlobalNoteIndex(firstNonEmptyStaffIndex, selectedNotes[firstNonEmptyStaffIndex][0]));
        }

        return success;
    }

    // Internal static scoreobject posterior methods

    private static void ChangeTimeSignature_TheRealCallback(List<IndexRange> selectedMeasureRanges, int nBeats, int beat, SelectionsController selections, ScoreObject scoreObject)
    {
        // ClearChanges sits inside the try so that, if the signature change throws part way
        // through, DiscardChanges rolls back exactly what this call tracked.
        try
        {
            scoreObject.Score.ClearChanges();
            scoreObject.Score.ChangeTimeSignature(selectedMeasureRanges, nBeats, beat);
        }
        catch (NoteTooShortException exc)
        {
            UndoSystem.DiscardChanges(scoreObject.Score, scoreObject.Score.CalculateMeasureChanges());
            scoreObject.RestoreNoteReferences();

            NotificationSystem.Notify(exc.exceptionString, NotificationType.Error, 5f);

            return;
        }

        // One list of changed measure indexes per staff. It also becomes the measure selection
        // passed to Cleanup.
        var changedMeasureIndexes = scoreObject.Score.CalculateLegacyChangedMeasureIndexes();

        int firstNonEmptyStaffIndex = 0;
        // The scan starts at the last staff and breaks at the first staff it meets with changes,
        // so firstNonEmptyStaffIndex ends as the highest-indexed staff that changed. It stays 0 if
        // no staff did.
        for (int i = changedMeasureIndexes.Count - 1; i >= 0; i--)
        {
            if (changedMeasureIndexes[i].Count > 0) 
            {
                firstNonEmptyStaffIndex = i;
                break;
            } 
        }

        // The cursor goes on the last changed measure of that staff.
        var lastModifiedMeasureIndex = changedMeasureIndexes[firstNonEmptyStaffIndex].Last();

        // The note position is the count minus one, so the cursor sits on the final note of that
        // measure.
        var cursorNoteIndex = new GlobalNoteIndex(firstNonEmptyStaffIndex, lastModifiedMeasureIndex,
            scoreObject.Score.AllStaves[firstNonEmptyStaffIndex].Measures[lastModifiedMeasureIndex].Notes.Count - 1, -1);

        // Passing the measure lists as selectedMeasureIndexes makes Cleanup record undo with a
        // measure selection and select whole measures instead of notes.
        Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select,
            null, cursorNoteIndex, changedMeasureIndexes);

        // The anchor is note 0 of the first changed measure, so the cursor and anchor together
        // span every changed measure on that staff.
        selections.ChangeCursorNoteIndex(cursorNoteIndex, new GlobalNoteIndex(firstNonEmptyStaffIndex, changedMeasureIndexes[firstNonEmptyStaffIndex][0], 0), null, BehaviourOptions.None, SelectionRectOptions.None);
    }
    
    /// <summary>
    /// Groups the selected measure indexes into ranges with GroupingUtils.IterateMeasureGroups.
    /// Only staff 0 is read to compare signatures. A range is kept if any of its measures has a
    /// signature different from nBeats/beat; a range whose measures all match is removed.
    /// </summary>
    private static List<IndexRange> CalculateValidTimeSignatureChangeRanges(Score score, List<int> selectedMeasureIndexes, int nBeats, int beat)
    {
        var selectedMeasureRanges = new List<IndexRange>(GroupingUtils.IterateMeasureGroups(selectedMeasureIndexes));
        TimeSignature timeSignature = new TimeSignature(nBeats, beat);

        for (int r = 0; r < selectedMeasureRanges.Count; r++) //Excludes measures with the same time signature as requested (otherwise repeated ones will break)
        {
            var range = selectedMeasureRanges[r];
            bool allEquals = false;
            for (int m = range.First; m <= range.Last; m++)//Go through the measures of this range
            {
                // The flag is set as soon as one measure differs from the request. Only ranges
                // with the flag set survive the check below.
                if (!score.AllStaves[0].Measures[m].TimeSignature.Equals(timeSignature))
                {
                    allEquals = true;
                    break;
                }
            }
            if (!allEquals)
            {
                // Stepping r back after RemoveAt makes the loop revisit slot r, which now holds
                // the next range, so no range is skipped.
                selectedMeasureRanges.RemoveAt(r);
                r--;
            }
        }

        return selectedMeasureRanges;
    }

    /// <summary>
    /// For each range of two or more measures, compares the later measures on staff 0 with the
    /// range's first measure. Any clef, key signature, repeat, repeat-ending or tempo difference is
    /// reported as something the change would destroy. Each range with differences adds one
    /// paragraph, and a closing question is appended once. An empty string means no warnings, and
    /// the caller then skips the confirmation dialog.
    /// </summary>
    private static string ProcessChangeTimeSignatureWarnings(Score score, List<IndexRange> selectedMeasureRanges)
    {
        var builder = new StringBuilder();
        List<string> warningStrings = new List<string>();

        bool gotWarnings = false;

        for (int r = 0; r < selectedMeasureRanges.Count; r++)
        {
            var range = selectedMeasureRanges[r];

            // A one-measure range has no later measures to compare with its first.
            if (range.First == range.Last) continue;

            //Variables to check if will be destroyed

            bool firstHasDifferentClef = false;
            bool firstHasDifferentKeySig = false;
            bool firstHasDifferentRepeatStart = false;
            bool firstHasDifferentRepeatEnd = false;
            bool firstHasDifferentRepeatEndNumber = false;
            bool firstHasDifferentBpm = false;

            // A repeat end on the first measure of a multi-measure range is flagged on its own,
            // before the loop starts.
            if (!firstHasDifferentRepeatEnd && score.AllStaves[0].Measures[range.First].HasRepeatEnd && range.First != range.Last)
                firstHasDifferentRepeatEnd = true;

            //Do the check for this range
            var firstMeasure = score.AllStaves[0].Measures[range.First];

            // Each flag is guarded so that, once set, it is not tested again for the rest of the
            // range.
            for (int m = range.First + 1; m <= range.Last; m++)//Go through the measures of this range
            {
                var measure = score.AllStaves[0].Measures[m];

                if (!firstHasDifferentClef)
                    if (!measure.Clef.Equals(firstMeasure.Clef)) firstHasDifferentClef = true;

                if (!firstHasDifferentKeySig)
                    if (!measure.KeySignature.Equals(firstMeasure.KeySignature)) firstHasDifferentKeySig = true;

                if (!firstHasDifferentRepeatStart)
                    if (measure.HasRepeatStart) firstHasDifferentRepeatStart = true;

                // A repeat end on the range's last measure is not flagged here. That measure is
                // instead checked for a differing repeat ending number on the next test.
                if (!firstHasDifferentRepeatEnd)
                    if (measure.HasRepeatEnd && m != range.Last) firstHasDifferentRepeatEnd = true;

                if (!firstHasDifferentRepeatEndNumber)
                    if (firstMeasure.RepeatEndingNumber != measure.RepeatEndingNumber && measure.HasRepeatEnd && m == range.Last) firstHasDifferentRepeatEndNumber = true;

                if (!firstHasDifferentBpm)
                    if (measure.Bpm != firstMeasure.Bpm) firstHasDifferentBpm = true;
            }

            warningStrings.Clear();
            if (firstHasDifferentClef) warningStrings.Add(Language.Get("clef"));
            if (firstHasDifferentKeySig) warningStrings.Add(Language.Get("key-signature"));
            // A differing repeat start and a differing repeat end both produce a single
            // "repeat-section" entry.
            if (firstHasDifferentRepeatStart | firstHasDifferentRepeatEnd) warningStrings.Add(Language.Get("repeat-section"));
            if (firstHasDifferentRepeatEndNumber) warningStrings.Add(Language.Get("repeat-ending"));
            if (firstHasDifferentBpm) warningStrings.Add(Language.Get("tempo-marker"));

            if (warningStrings.Count > 0)
            {
                string listOfMarkers;
                // Joins all entries except the last with commas and adds the localized "and"
                // before the last. For example, clef, key signature and tempo marker become "clef,
                // key-signature and tempo-marker" in their localized forms.
                if (warningStrings.Count > 1)
                {
                    listOfMarkers = string.Join(", ", warningStrings.ToArray(), 0, warningStrings.Count - 1) +
                                                                 " " + Language.Get("and") + " " + warningStrings.Last();
                }
                else
                {
                    listOfMarkers = warningStrings.Last();
                }

                var stringFormat = Language.Get("msg-changing-measures-will-destroy") + "\n\n";

                // The format receives 1-based measure numbers: a range from index 4 to index 7 is
                // shown as measures 5 to 8.
                builder.AppendFormat(stringFormat, range.First + 1, range.Last + 1, listOfMarkers);

                gotWarnings = true;
            }
        }

        if (gotWarnings)
        {
            // The closing question is added once, after the paragraphs for all ranges.
            builder.AppendLine(Language.Get("question-continue"));
        }

        return builder.ToString();
    }

    /// <summary>
    /// With the default staffIndexInScore of -1, every staff that has at least one selected note
    /// gets the clef. Otherwise only the given staff changes, whatever is selected. Each changed
    /// staff writes its own slot in the result array, and the slots of untouched staves stay null.
    /// </summary>
    public static void ChangeClef(List<int> measures, ClefDialog clefDialog, SelectionsController selections, ScoreObject scoreObject, int staffIndexInScore = -1)
    {
        var selectedNoteIndexes = selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();

        var clef = new Clef(clefDialog.Clef, clefDialog.OctaveChange);

        scoreObject.Score.ClearChanges();

        bool[][] changedMeasureGroupsForEachStaff = new bool[scoreObject.Score.AllStaves.Count][];
            
        if (staffIndexInScore == -1)
        {
            // The loop is bounded by the selection list, and its position is used as the staff
            // index.
            for (int s = 0; s < selectedNoteIndexes.Count; s++)
            {
                if (selectedNoteIndexes[s].Count > 0)
                {
                    scoreObject.Score.AllStaves[s].ChangeClef(measures, clef,
                        out changedMeasureGroupsForEachStaff[s]);
                }
            }
        }
        else //We're gonna change only the desired staff
        {
            scoreObject.Score.AllStaves[staffIndexInScore].ChangeClef(measures, clef,
                    out changedMeasureGroupsForEachStaff[staffIndexInScore]);
        }

        AfterChanges_RestoreSelections_ShowNotifications(selectedNoteIndexes, selections, scoreObject, changedMeasureGroupsForEachStaff, "msg-measures-in-range-already-have-clef");
    }

    /// <summary>
    /// Changes the key signature at score level, and DoTranspose is passed straight through. As
    /// with ChangeBpm, only slot 0 of the result array is filled.
    /// </summary>
    public static void ChangeKeySignature(List<int> measureIndexes, KeySignatureDialog keySignatureDialog, SelectionsController selections, ScoreObject scoreObject)
    {
        var selectedNoteIndexes = selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();

        // The object initializer overwrites the Mode and Fifths set by the constructor with the
        // dialog's values.
        KeySignature keySignature = new KeySignature(KeySignatureMode.Major, 0) { Mode = keySignatureDialog.Mode, Fifths = keySignatureDialog.Fifths };

        scoreObject.Score.ClearChanges();

        bool[][] changedMeasureGroupsForEachStaff = new bool[scoreObject.Score.AllStaves.Count][];

        scoreObject.Score.ChangeKeySignature(measureIndexes, keySignature, keySignatureDialog.DoTranspose,
            out changedMeasureGroupsForEachStaff[0]);

        AfterChanges_RestoreSelections_ShowNotifications(selectedNoteIndexes, selections, scoreObject, changedMeasureGroupsForEachStaff, "msg-measures-in-range-already-have-key-signature");
    }

    /// <summary>
    /// Reads a success flag per changed group for each staff. A true flag anywhere marks the
    /// command as successful, and each false flag raises a warning carrying the group number,
    /// 1-based. For example, flags [true, false] on staff 0 produce one warning with "2" and still
    /// count as success. When no flag is true, Cleanup is not called, so no undo entry is added and
    /// the selection stays as it was.
    /// </summary>
    private static void AfterChanges_RestoreSelections_ShowNotifications(List<List<NoteIndex>> selectedNoteIndexes, SelectionsController selections, ScoreObject scoreObject, bool[][] groupsChangesWereSuccessfulForEachStaff, string msgId)
    {
        bool success = false;

        for (int s = 0; s < groupsChangesWereSuccessfulForEachStaff.Length; s++)
        {
            var changesWereSuccessfulForEachGroup = groupsChangesWereSuccessfulForEachStaff[s];
            if (changesWereSuccessfulForEachGroup != null)
            {
                for (int i = 0; i < changesWereSuccessfulForEachGroup.Length; i++)
                {
                    if (changesWereSuccessfulForEachGroup[i])
                    {
                        success = true;
                    }
                    else
                    {
                        NotificationSystem.Notify(string.Format(Language.Get(msgId), i + 1),
                            NotificationType.Warning, 5f);
                    }
                }
            }
        }

        if (success)
        {
            GlobalNoteIndex? cursorNoteIndex = null;

            var firstNonEmptyStaffIndex = 0;
            // When measures are selected, the cursor and anchor span the first non-empty staff's
            // selection. Otherwise the cursor is reset.
            bool anyMeasuresSelected = selections.Selections.AreAnyMeasuresSelected();
            if (anyMeasuresSelected)
            {
                // Picks the lowest staff index that has a selected note. The cursor goes on that
                // staff's last selected note.
                firstNonEmptyStaffIndex = F.Range(selectedNoteIndexes.Count).Filter(s => selectedNoteIndexes[s].Count > 0).Head();
                cursorNoteIndex = new GlobalNoteIndex(
                    firstNonEmptyStaffIndex, selectedNoteIndexes[firstNonEmptyStaffIndex].Last());
            }

            // Reselects the note positions captured before the edit. cursorNoteIndex is null here
            // unless measures were selected.
            Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, cursorNoteIndex, null);

            if (anyMeasuresSelected)
            {
                selections.ChangeCursorNoteIndex(cursorNoteIndex,
                    new GlobalNoteIndex(firstNonEmptyStaffIndex, selectedNoteIndexes[firstNonEmptyStaffIndex][0]),
                    behaviourOptions: BehaviourOptions.None,
                    selectionRectOptions: SelectionRectOptions.None);
            }
            else
            {
                selections.ChangeCursorNoteIndex(null, null,
                    behaviourOptions: BehaviourOptions.None,
                    selectionRectOptions: SelectionRectOptions.None);
            }
        }
    }

    /// <summary>
    /// The steps run in a fixed order: compute the changes; push an undo entry when there are any;
    /// deselect; reload whole measures or only pitches; run onAfterReload; reselect or select;
    /// reprocess ties and slurs. The undo entry is added before deselection, so it records the
    /// selection passed in. When nothing changed, no undo entry is added and nothing reloads, but
    /// the deselect and select flags still apply.
    /// </summary>
    public static void Cleanup(ScoreObject scoreObject, SelectionsController selections, CleanupType cleanupFlags,
        List<List<NoteIndex>> selectedNoteIndexes, GlobalNoteIndex? cursorNoteIndex, List<List<int>> selectedMeasureIndexes = null, System.Action onAfterReload = null)
    {
        var changes = scoreObject.Score.CalculateMeasureChanges();
        // anyChanges is true when at least one staff reports at least one changed measure.
        var anyChanges = F.Range(changes.Count).Any(s => changes[s].Count > 0);

        // A non-null measure list decides both the shape of the undo record and whether
        // SelectMeasures or SelectNotes runs below.
        bool measuresAreSelected = selectedMeasureIndexes != null;

        if (anyChanges)
        {
            if (measuresAreSelected)
                UndoSystem.Add(scoreObject.Score, changes, selectedMeasureIndexes, cursorNoteIndex);
            else
                UndoSystem.Add(scoreObject.Score, changes, selectedNoteIndexes, cursorNoteIndex);
        }

        if (cleanupFlags.HasFlag(CleanupType.DeselectAll))
        {
            selections.DeselectAllNotes();
            selections.DeselectAllDecorators();
        }

        if (anyChanges)
        {
            if (cleanupFlags.HasFlag(CleanupType.Reload))
            {
                // Reload takes precedence: ReloadPitches is considered only when Reload is not
                // set.
                scoreObject.ReloadMeasures(changes);
            }
            else if (cleanupFlags.HasFlag(CleanupType.ReloadPitches))
            {
                // Pitch reload uses the changed measure indexes of only the lowest-indexed staff
                // with changes, passed as a single list.
                var firstNonEmptyStaff = F.Range(changes.Count).Filter(s => changes[s].Count > 0).Head();

                var modifiedMeasureIndexes = scoreObject.Score.AllStaves[firstNonEmptyStaff].Changes.CalculateChangedMeasureIndexes();
                scoreObject.ReloadMeasurePitches(modifiedMeasureIndexes);
            }
        }

        // Runs after reloading and before Reselect or Select, so the callback sees the reloaded
        // score and can adjust the selection before it is reapplied.
        onAfterReload?.Invoke();

        if (cleanupFlags.HasFlag(CleanupType.Reselect))
        {
            selections.ReselectNotesAndMeasures();
        }

        if (cleanupFlags.HasFlag(CleanupType.Select))
        {
            if (measuresAreSelected)
                selections.SelectMeasures(selectedMeasureIndexes);
            else
                selections.SelectNotes(selectedNoteIndexes);
        }

        if (cleanupFlags.HasFlag(CleanupType.ProcessAllTiesAndSlurs))
        {
            scoreObject.ProcessAllTiesAndSlurs();
        }
    }

    /// <summary>
    /// Extends a click selection from the last clicked note towards lastNoteToSelect. The move
    /// counts as backwards when the target is in an earlier measure, or in the same measure with a
    /// start time at or before the clicked note's. Going backwards, the range end becomes the
    /// clicked note, or the end of the previous range when there was one and either isBeam is set
    /// or the measures differ; the keyboard cursor moves to firstNoteToSelect. Going forwards, the
    /// range start is set the same way from the previous range's First, and the keyboard cursor is
    /// left unchanged.
    /// </summary>
    public static void UpdateSelectionRangeForBeamsAndMeasures(Score score, NoteRange lastRangedPressed, GlobalNoteIndex lastClickSelectedNoteIndex, ref GlobalNoteIndex firstNoteToSelect, ref GlobalNoteIndex lastNoteToSelect, ref GlobalNoteIndex keyboardCursorIndex, bool isBeam = true)
    {
        bool hadPreviousRange = lastRangedPressed != null;

        var measureFirst = score.AllStaves[lastClickSelectedNoteIndex.StaffIndexInScore].Measures[lastClickSelectedNoteIndex.MeasureIndex];
        var measureSecond = score.AllStaves[lastNoteToSelect.StaffIndexInScore].Measures[lastNoteToSelect.MeasureIndex];

        // Start times are compared only when both notes are in the same measure; otherwise the
        // measure indexes alone decide.
        float lastClickedNoteIndexStartTime = measureFirst.CalculateTimeOfNoteAt(lastClickSelectedNoteIndex.NoteIndexInMeasure);
        float lastNoteToSelectStartTime = measureSecond.CalculateTimeOfNoteAt(lastNoteToSelect.NoteIndexInMeasure);

        if (lastNoteToSelect.MeasureIndex < lastClickSelectedNoteIndex.MeasureIndex
            || (lastNoteToSelect.MeasureIndex == lastClickSelectedNoteIndex.MeasureIndex && lastNoteToSelectStartTime <= lastClickedNoteIndexStartTime))
        { 
            //Backwards

            if (hadPreviousRange && (isBeam || lastClickSelectedNoteIndex.MeasureIndex != lastNoteToSelect.MeasureIndex))
            {
                // The rebuilt index takes its staff from the clicked note and its note position
                // from the previous range.
                lastNoteToSelect = new GlobalNoteIndex(lastClickSelectedNoteIndex.StaffIndexInScore, lastRangedPressed.Last);
            }
            else
            {
                lastNoteToSelect = lastClickSelectedNoteIndex;
            }

            keyboardCursorIndex = firstNoteToSelect;
        }
        else
        { 
            //Forwards

            if (hadPreviousRange && (isBeam || lastClickSelectedNoteIndex.MeasureIndex != lastNoteToSelect.MeasureIndex))
            {
                firstNoteToSelect = new GlobalNoteIndex(lastClickSelectedNoteIndex.StaffIndexInScore, lastRangedPressed.First);
            }
            else
            {
                firstNoteToSelect = lastClickSelectedNoteIndex;
            }
        }
    }

    /// <summary>
    /// Does nothing when there is no previous range. If the last note comes before the first, the
    /// selection is turned to run from that last note to the end of the previous range. Otherwise
    /// its start is moved to the previous range's start. Example: first (4,2), last (2,0) and
    /// previous range (4,0)–(4,3) give first (2,0) and last (4,3).
    /// </summary>
    public static void UpdateSelectionRangeForSingleNotes(NoteRange lastRangedPressed, ref NoteIndex indexOfFirstNoteToSelect, ref NoteIndex indexOfLastNoteToSelect)
    {
        if (lastRangedPressed != null)
        {
            if (indexOfLastNoteToSelect.ComesBefore(indexOfFirstNoteToSelect))
            {
                indexOfFirstNoteToSelect = indexOfLastNoteToSelect;
                indexOfLastNoteToSelect = lastRangedPressed.Last;
            }
            else
            {
                indexOfFirstNoteToSelect = lastRangedPressed.First;
            }
        }
    }

    /// <summary>
    /// Captures the cursor and selection before deleting and removes the deleted note from that
    /// captured selection. Cleanup then reselects what remains after reload. When the note was a
    /// chord member, the onAfterReload callback replaces its stale selection with the renumbered
    /// chord indexes computed by FixSelectionsWhenDeletingNoteInChord.
    /// </summary>
    public static void DeleteSingleNote(NoteObject noteObj, ScoreObject scoreObject, SelectionsController selections)
    {
        if (noteObj.Note.IsRest) return; //Can't we delete rests!
        var noteIndex = noteObj.NoteIndex;
        var staffIndexInScore = noteIndex.StaffIndexInScore;

        var cursorNoteIndex = selections.GetCursorNoteIndex();
        var selectedNoteIndexes = selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();

        List<NoteIndex> noteIndexesToSelect = null;

        if (noteObj.ChordNoteObjects == null)
        {
            // Removes only the entry equal to this exact note index, chord position included.
            selectedNoteIndexes[staffIndexInScore].Remove(noteIndex.NoteIndexStruct);

            // An IndexInChord of -1 marks a note outside a chord, so the chord fix-up is needed
            // only for other values.
            if (noteIndex.IndexInChord != -1)
            {
                cursorNoteIndex = FixSelectionsWhenDeletingNoteInChord(scoreObject, noteIndex, cursorNoteIndex,
                    selectedNoteIndexes[staffIndexInScore], out noteIndexesToSelect);
            }
        }
        else
        {
            // Drops every selected entry at this measure and note position, whatever its chord
            // index.
            selectedNoteIndexes[staffIndexInScore].RemoveAll(selectedNoteIndex => selectedNoteIndex.MeasureIndex == noteIndex.MeasureIndex && selectedNoteIndex.NoteIndexInMeasure == noteIndex.NoteIndexInMeasure);
        }

        scoreObject.Score.ClearChanges();

        scoreObject.Score.AllStaves[staffIndexInScore].DeleteNote(noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure, noteIndex.IndexInChord);

        Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reselect | CleanupType.Reload,
            selectedNoteIndexes, cursorNoteIndex, null, () =>
            {
                if (noteIndexesToSelect != null)
                {
                    // Add new indexes to cache
                    noteIndex.IndexInChord = -1;
                    // With IndexInChord set to -1, this deselects the entry for the whole position
                    // before the adjusted chord members are selected one by one.
                    selections.Selections.AllStavesSelections[staffIndexInScore].DeselectNote(scoreObject.Score.AllStaves[staffIndexInScore], noteIndex.NoteIndexStruct);
                    foreach (var newIndex in noteIndexesToSelect)
                    {
                        selections.Selections.AllStavesSelections[staffIndexInScore].SelectNote(scoreObject.Score.AllStaves[staffIndexInScore], newIndex);
                    }
                }
            });

        // The anchor is placed on the deleted note's staff, at the cursor's note position.
        selections.ChangeCursorNoteIndex(cursorNoteIndex, new GlobalNoteIndex(staffIndexInScore, cursorNoteIndex.NoteIndexStruct));
    }

    /// <summary>
    /// Expects selectedNoteIndexes to be ordered by measure, then by note position. The scan skips
    /// earlier entries and stops at the first entry past the deleted note, so only entries of the
    /// same chord are adjusted. If the chord will keep a single note, all of them lose their chord
    /// index (set to -1). Otherwise entries above the deleted index shift down by one: with a
    /// four-note chord, deleting index 1 turns selected 0, 2, 3 into 0, 1, 2.
    /// </summary>
    private static GlobalNoteIndex FixSelectionsWhenDeletingNoteInChord(ScoreObject scoreObject,
        GlobalNoteIndex noteIndex, GlobalNoteIndex cursorNoteIndex, List<NoteIndex> selectedNoteIndexes,
        out List<NoteIndex> noteIndexesToSelect)
    {
        // The count is taken before deletion, so 2 means one note will remain.
        bool deletingNoteWillLeaveOnlyTwoNotesInChord =
            scoreObject[noteIndex.StaffIndexInScore, noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure].ChordNoteObjects.Count == 2;

        noteIndexesToSelect = new List<NoteIndex>();

        for (var j = 0; j < selectedNoteIndexes.Count; j++)
        {
            var selectedNoteIndex = selectedNoteIndexes[j];

            if (selectedNoteIndex.MeasureIndex < noteIndex.MeasureIndex)
            {
                continue;
            }
            else if (selectedNoteIndex.MeasureIndex > noteIndex.MeasureIndex)
            {
                break;
            }
            else if (selectedNoteIndex.NoteIndexInMeasure < noteIndex.NoteIndexInMeasure)
            {
                continue;
            }
            else if (selectedNoteIndex.NoteIndexInMeasure > noteIndex.NoteIndexInMeasure)
            {
                break;
            }

            if (deletingNoteWillLeaveOnlyTwoNotesInChord)
            {
                selectedNoteIndex.IndexInChord = -1;
                // Assigned back into the list so that the list holds the updated index.
                selectedNoteIndexes[j] = selectedNoteIndex;
            }
            else if (selectedNoteIndex.IndexInChord > noteIndex.IndexInChord)
            {
                selectedNoteIndex.IndexInChord--;
                selectedNoteIndexes[j] = selectedNoteIndex;
            }

            noteIndexesToSelect.Add(selectedNoteIndex);
        }

        // A cursor on the affected chord loses its chord position and points at the note position
        // as a whole.
        if (cursorNoteIndex.MeasureIndex == noteIndex.MeasureIndex &&
            cursorNoteIndex.NoteIndexInMeasure == noteIndex.NoteIndexInMeasure)
        {
            cursorNoteIndex.IndexInChord = -1;
        }

        return cursorNoteIndex;
    }

    /// <summary>
    /// For each staff, walks the index list and groups consecutive entries that have a chord index
    /// and share measure and note position into one run, firstIndexInChord to i; entries of one
    /// chord must therefore be adjacent. Each run is deselected, its chord is re-sorted and
    /// renumbered 0..n−1, and the deselected members are then reselected under their new indexes,
    /// which are also written back into the list. Finally the run is ordered by chord index.
    /// </summary>
    public static void FixNotesInChordsAfterTranspose(List<List<NoteIndex>> noteIndexes, ScoreObject scoreObject, SelectionsController selections)
    {
        int firstIndexInChord = -1;

        for (int staffIndex = 0; staffIndex < scoreObject.Score.AllStaves.Count; staffIndex++)
        {
            var noteIndexesForThisStaff = noteIndexes[staffIndex];

            for (int i = 0; i < noteIndexesForThisStaff.Count; i++)
            {
                var noteIndex = noteIndexesForThisStaff[i];

                if (noteIndex.IndexInChord == -1) continue;

                if (firstIndexInChord == -1) firstIndexInChord = i;

                if (i < noteIndexesForThisStaff.Count - 1 && noteIndex.MeasureIndex == noteIndexesForThisStaff[i + 1].MeasureIndex && noteIndex.NoteIndexInMeasure == noteIndexesForThisStaff[i + 1].NoteIndexInMeasure)
                {
                    //There is a following note index in chord, so we can continue
                }
                else
                {
                    //Found last note index in chord

                    var note = scoreObject[staffIndex, noteIndex.MeasureIndex, noteIndex.NoteIndexInMeasure];

                    note.SortChordAccordingToNoteIndexes();//The objects aren't modified, so we sort them here mostly so that we won't have crossing accidentals

                    // Starts as an empty delegate so that += can append one reselect action per
                    // member.
                    Action setToRightIndexes = () => { };

                    for (int j = firstIndexInChord; j <= i; j++)
                    {
                        var selNoteIndex = noteIndexesForThisStaff[j];
                        // The chord note object is fetched before SortChord, so after renumbering
                        // its NoteIndex reflects the member's new chord position.
                        var chordNoteObj = note.ChordNoteObjects[selNoteIndex.IndexInChord];
                        var selectionResult = selections.Selections.AllStavesSelections[staffIndex].DeselectNote(scoreObject.Score.AllStaves[staffIndex], selNoteIndex);

                        // Only members whose deselection actually changed the selection are queued
                        // for reselection.
                        if (selectionResult != NoteSelectionChangeResult.None)
                        {
                            // A copy is taken because a lambda that captured j itself would see
                            // the loop variable's final value when it runs.
                            int closure_j = j;

                            setToRightIndexes += () =>
                            {
                                selections.SelectNote(chordNoteObj.NoteIndex);
                                noteIndexesForThisStaff[closure_j] = chordNoteObj.NoteIndex.NoteIndexStruct;
                            };
                        }
                    }

                    note.SortChord(); //This is for actual app usage

                    //Set index in chord according to final sort
                    for (int j = 0; j < note.ChordNoteObjects.Count; j++)
                    {
                        note.ChordNoteObjects[j].NoteIndex.IndexInChord = j;
                    }

                    // Runs after renumbering, so each queued action selects and stores the final
                    // index.
                    setToRightIndexes();

                    var comparer = new FuncComparer<NoteIndex>((a, b) => a.IndexInChord.CompareTo(b.IndexInChord));
                    // Sorts only the run: for a run from position 3 to position 5, the call sorts
                    // 3 entries starting at 3.
                    noteIndexesForThisStaff.Sort(firstIndexInChord, (i - firstIndexInChord) + 1, comparer);

                    firstIndexInChord = -1;
                }
            }
        }
    }

    /// <summary>
    /// Runs after the transposition has already been applied to the score. Cleanup gets only
    /// ReloadPitches, plus tie and slur processing when needed, so the selection is not cleared or
    /// reapplied; the captured selection and cursor go into the undo entry.
    /// </summary>
    public static void ActOnTransposeResult(List<List<NoteIndex>> transposedNoteIndexes, ScoreObject scoreObject, SelectionsController selections)
    {
        var cursorNoteIndex = selections.GetCursorNoteIndex();
        var selectedNoteIndexes = selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();

        var cleanupType = CleanupType.ReloadPitches;

        if (CheckIfTiesOrSlursChanged(transposedNoteIndexes, scoreObject.Score))
        {
            cleanupType |= CleanupType.ProcessAllTiesAndSlurs;
        }

        Cleanup(scoreObject, selections, cleanupType,
        selectedNoteIndexes, cursorNoteIndex, null, null);
    }

    /// <summary>
    /// score is used only for the staff count; the notes are read from UndoSystem.Score. Returns
    /// true at the first note that starts or ends a slur, or has any sub-note that starts or ends a
    /// tie.
    /// </summary>
    private static bool CheckIfTiesOrSlursChanged(List<List<NoteIndex>> noteIndexes, Score score)
    {
        for (int s = 0; s < score.AllStaves.Count; s++)
        {
            foreach (var noteIndex in noteIndexes[s])
            {
                var note = UndoSystem.Score.AllStaves[s].Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure];
                if (note.IsStartOfSlur || note.IsEndOfSlur) return true;
                var noteCount = note.GetNoteCount();
                for (int j = 0; j < noteCount; j++)
                {
                    var subNote = note.GetNote(j);
                    if (subNote.IsStartOfTie || subNote.IsEndOfTie) return true;
                }
            }
        }

        return false;
    }

    // Decorators

    public static void DeleteDecorators(IList<DecoratorObject> decorators, ScoreObject scoreObject, SelectionsController selections)
    {
        // Dot removal rebuilds measure content, while removing the other decorator types changes
        // pitches or marks only. The two cases therefore end in different Cleanup calls, chosen by
        // whether newSelectedNoteIndexes was created.
        scoreObject.Score.ClearChanges();

        List<List<NoteIndex>> newSelectedNoteIndexes = null;

        // Destroy decorators and fix indexes in new selections
        foreach (var decorator in decorators)
        {
            // Null entries are skipped here and in the staff and cursor lookups after the loop.
            if (decorator == null) continue;

            // Deselected first so that no selected decorator refers to a removed mark.
            if (selections.IsDecoratorSelected(decorator)) selections.DeselectDecorator(decorator);
            var staffIndex = decorator.NoteObject.NoteIndex.StaffIndexInScore;

            switch (decorator.Type)
            {
                case DecoratorType.Dot:
                    DeleteDecorator_Dot(decorator.NoteObject, scoreObject);

                    // The per-staff lists are created on the first dot, and no index shifting is
                    // needed for that first dot.
                    if (newSelectedNoteIndexes == null) //If the this is the first dot, initialize lists
                    {
                        int nStaffs = scoreObject.Score.AllStaves.Count;
                        newSelectedNoteIndexes = new List<List<NoteIndex>>(nStaffs);

                        for (int n = 0; n < nStaffs; n++)
                        {
                            newSelectedNoteIndexes.Add(new List<NoteIndex>());
                        }
                    }
                    else
                    {
                        // Walks back from the end of this staff's list while entries are in the
                        // same measure as the current dot's note, moving each one a position later
                        // within that measure.
                        var selNoteIndexesForThisStaff = newSelectedNoteIndexes[staffIndex];
                        for (int n = selNoteIndexesForThisStaff.Count - 1; n >= 0; n--)
                        {
                            var selNoteIndex = selNoteIndexesForThisStaff[n];
                            if (decorator.NoteObject.NoteIndex.MeasureIndex != selNoteIndex.MeasureIndex) break;
                            selNoteIndex.NoteIndexInMeasure++;
                            selNoteIndexesForThisStaff[n] = selNoteIndex;
                        }
                    }

                    // The dotted note's own position is added so it becomes part of the selection
                    // after reload.
                    newSelectedNoteIndexes[staffIndex].Add(decorator.NoteObject.NoteIndex.NoteIndexStruct);
                    break;
                case DecoratorType.Natural:
                case DecoratorType.Flat:
                case DecoratorType.Sharp:
                    // Natural, flat and sharp all use the same accidental removal.
                    scoreObject.Score.AllStaves[staffIndex].DeleteDecorator_Accidental(decorator.NoteObject.NoteIndex.NoteIndexStruct);
                    break;
                case DecoratorType.Tie:
                    scoreObject.Score.AllStaves[staffIndex].DeleteDecorator_Tie(decorator.NoteObject.NoteIndex.NoteIndexStruct);
                    break;
                case DecoratorType.Slur:
                    scoreObject.Score.AllStaves[staffIndex].DeleteDecorator_Slur(decorator.NoteObject.NoteIndex.NoteIndexStruct);
                    break;
                default:
                    throw new System.Exception("Tried to destroy decorator of unknown type " + decorator.Type);
            }
        }

        // Get lowest staffIndex of selections
        var firstChangedStaff = decorators.Where(decorator => decorator != null).Select(decorator => decorator.NoteObject.NoteIndex.StaffIndexInScore).Min();
        // The cursor takes the lowest staff touched and the note position of the last non-null
        // decorator in the list.
        var cursorNoteIndex = new GlobalNoteIndex(firstChangedStaff, decorators.Last(decorator => decorator != null).NoteObject.NoteIndex.NoteIndexStruct);

        // No dot was removed, so only pitches reload. The previous note selection is reselected,
        // ties and slurs are reprocessed, and unused pooled objects other than ties and slurs are
        // disabled afterwards.
        if (newSelectedNoteIndexes == null)
        {
            selections.DeselectAllDecorators();

            var selectedNoteIndexes = selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists();
            Cleanup(scoreObject, selections, CleanupType.Reselect | CleanupType.ReloadPitches | CleanupType.ProcessAllTiesAndSlurs,
                selectedNoteIndexes, cursorNoteIndex, null);
            ScorePools.DisableUnusedObjectsExceptTiesAndSlurs();
        }
        else
        {
            // Dots were removed, so the changed measures fully reload and the notes whose dots
            // were removed are selected.
            Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select,
            newSelectedNoteIndexes, cursorNoteIndex, null);
        }

        // The cursor and anchor are the same index, leaving a single-point cursor.
        selections.ChangeCursorNoteIndex(cursorNoteIndex, cursorNoteIndex);
    }

    /// <summary>
    /// Replaces the note with a copy whose length is divided by 1.5: a value of 0.75 becomes 0.5.
    /// If the copy still reports a dot, the dot is cleared anyway. The method returns false, after
    /// logging, for a note that is not dotted, and also when the replacement fails or throws.
    /// </summary>
    private static bool DeleteDecorator_Dot(NoteObject noteObj, ScoreObject scoreObject)
    {
        if (!noteObj.Note.Length.IsDotted)
        {
            Debug.LogError("Trying to remove dot from note that isn't dotted!");
            return false;
        }

        int measureIndex = noteObj.NoteIndex.MeasureIndex;
        int noteIndexInMeasure = noteObj.NoteIndex.NoteIndexInMeasure;
        int staffIndex = noteObj.NoteIndex.StaffIndexInScore;

        var origNoteObj = scoreObject[staffIndex, measureIndex, noteIndexInMeasure];

        var replacementNote = new Note(origNoteObj.Note);
        replacementNote.SetLength(origNoteObj.Note.Length.Value / 1.5f);
        if (replacementNote.Length.IsDotted)
        {
            Debug.LogWarning("Reduced original note duration by 1.5 but it still has a dot!\nIs this an imported note with a weird duration? Removing the dot anyway");
            replacementNote.Length.IsDotted = false;
        }

        bool success;

        try
        {
            // The measure is marked as changed before the replacement, so it appears in
            // CalculateMeasureChanges for undo and reload, and the catch's DiscardChanges covers
            // it.
            scoreObject.Score.AllStaves[staffIndex].Changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
            success = scoreObject.Score.AllStaves[staffIndex].Measures[measureIndex].ReplaceAt(
                noteIndexInMeasure,
                new List<Note>() { replacementNote });
        }
        catch (NoteTooShortException exc)
        {
            UndoSystem.DiscardChanges(scoreObject.Score, scoreObject.Score.CalculateMeasureChanges());
            scoreObject.RestoreNoteReferences();

            NotificationSystem.Notify(exc.exceptionString, NotificationType.Error, 5f);

            return false;
        }

        if (success)
        {
            // Called only after a successful replacement, so a failed or thrown replacement leaves
            // ties and slurs unprocessed.
            scoreObject.Score.AllStaves[staffIndex].FixTiesAndSlurs(0);
        }

        return success;
    }

    /// <summary>
    /// Replaces the note at one position in one measure with notesToAdd. The onReplaceNote callback
    /// collects the positions of the inserted notes in that measure. On success they become the
    /// selection, or a temporary highlight, for the target staff only; every other staff gets an
    /// empty list. On failure a notification shows the measure number, 1-based, and the measure's
    /// time signature length.
    /// </summary>
    public static bool SingleReplaceAt(ScoreObject scoreObject, SelectionsController selections, GlobalNoteIndex globalNoteIndex, List<Note> notesToAdd, bool isTemporaryHighlight = false)
    {
        scoreObject.Score.ClearChanges();

        var insertedNotes = new List<NoteIndex>();

        int staffIndexInScore = globalNoteIndex.StaffIndexInScore;
        int measureIndex = globalNoteIndex.MeasureIndex;
        int noteIndexInMeasure = globalNoteIndex.NoteIndexInMeasure;

        bool success;
        
        try
        {
            scoreObject.Score.AllStaves[staffIndexInScore].Changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
            success = scoreObject.Score.AllStaves[staffIndexInScore].Measures[measureIndex].ReplaceAt(
                noteIndexInMeasure, notesToAdd, onReplaceNote: n => 
                {
                    // Each callback value n is paired with the measure index to form one
                    // selectable position.
                    insertedNotes.Add(new NoteIndex(measureIndex, n));
                });
        }
        catch (NoteTooShortException exc)
        {
            UndoSystem.DiscardChanges(scoreObject.Score, scoreObject.Score.CalculateMeasureChanges());
            scoreObject.RestoreNoteReferences();

            NotificationSystem.Notify(exc.exceptionString, NotificationType.Error, 5f);
            
            return false;
        }

        if (success)
        {
            scoreObject.Score.AllStaves[staffIndexInScore].FixTiesAndSlurs(0);

            var selList = new List<List<NoteIndex>>();
            for (int i = 0; i < scoreObject.Score.AllStaves.Count; i++)
            {
                if (i == staffIndexInScore) selList.Add(insertedNotes);
                else selList.Add(new List<NoteIndex>());
            }

            // FinishReplaceAt needs one list per staff, which is why the empty lists above were
            // added.
            FinishReplaceAt(scoreObject, selections, selList, isTemporaryHighlight);
        }
        else
        {
            NotificationSystem.Notify(string.Format(Language.Get("msg-measure-duration-exceeded"), measureIndex + 1, scoreObject.Score.AllStaves[staffIndexInScore].Measures[measureIndex].TimeSignature.Length()) + "in staffIndex " + staffIndexInScore, 
                NotificationType.Error, 5f);
        }

        return success;
    }

    /// <summary>
    /// Puts the cursor on the last inserted note of the highest-indexed staff with insertions. The
    /// staff defaults to 0 if none is found. When isTemporaryHighlight is set, Cleanup receives a
    /// null note selection and the notes are highlighted instead of selected.
    /// </summary>
    public static void FinishReplaceAt(ScoreObject scoreObject, SelectionsController selections, List<List<NoteIndex>> insertedNotes, bool isTemporaryHighlight = false)
    {
        int staffIndex = 0;
        for (int i = scoreObject.Score.AllStaves.Count - 1; i >= 0; i--)
        {
            if (insertedNotes[i].Count > 0)
            {
                staffIndex = i;
                break;
            }
        }

        var cursorNoteIndex = new GlobalNoteIndex(staffIndex, insertedNotes[staffIndex].Last());

        var selList = isTemporaryHighlight ? null : insertedNotes;

        // Select is not among the flags, so the selection or highlight is applied explicitly after
        // the reload.
        Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload, selList, cursorNoteIndex, null);

        if (isTemporaryHighlight)
        {
            selections.PlaceTemporaryHighlights(insertedNotes);
        }
        else
        {
            selections.SelectNotes(insertedNotes);
        }
    }

    /// <summary>
    /// Narrows diff so that every non-rest sub-note stays within 20 steps of the clef's middle
    /// step, measured in staff steps or, with calculateForSemitones, in semitones. diff is adjusted
    /// in place note by note, so each later note is checked against the already-clamped value.
    /// </summary>
    public static void ClampTransposeDiffBasedOnClef(Score score, int staffIndexInScore, IEnumerable<NoteIndex> noteIndexes, ref int diff, bool calculateForSemitones = false)
    {
        ClefType previousClefType = ClefType.None;
        int pitchMiddleStep = 0;

        foreach (var index in noteIndexes)
        {
            var note = score.AllStaves[staffIndexInScore].Measures[index.MeasureIndex].Notes[index.NoteIndexInMeasure];
            if (note.IsRest) continue;

            var measure = score.AllStaves[staffIndexInScore].Measures[index.MeasureIndex];

            if (measure.Clef.ClefType != previousClefType)
            {
                // The middle step is the clef's middle tone plus seven times its octave; for
                // example, tone 6 in octave 4 gives 34.
                pitchMiddleStep = measure.Clef.ClefType.ToneOfMiddleNote() + measure.Clef.OctaveOfMiddleNote() * 7;
            }

            int noteCount = note.GetNoteCount();
            for (int n = 0; n < noteCount; n++)
            {
                var subNote = note.GetNote(n);
                var pitch = new Pitch(subNote.Pitch);

                if (calculateForSemitones)
                {
                    int upStepIndex = pitchMiddleStep + 10 * 2;
                    // The step index splits into octave (/7) and tone (%7); for example, 54 gives
                    // octave 7 and tone 5. Only the upper limit takes an alter value, from
                    // TransposeSemitoneToAlter.
                    Pitch upperLimit = new Pitch(upStepIndex / 7, upStepIndex % 7, TransposeSemitoneToAlter(NoteUtils.ToneToSemitone(upStepIndex % 7)));

                    int downStepIndex = pitchMiddleStep - 10 * 2;
                    Pitch lowerLimit = new Pitch(downStepIndex / 7, downStepIndex % 7, 0);

                    int upperLimitSemitone = upperLimit.ToTotalSemitones();
                    int lowerLimitSemitone = lowerLimit.ToTotalSemitones();

                    int finalNewSemitoneHeight = pitch.ToTotalSemitones() + diff;
                    if (finalNewSemitoneHeight > upperLimitSemitone)
                    {
                        // Pulls diff back by the overshoot. A target of 70 against a limit of 67
                        // subtracts 3, and a target below the lower limit adds the shortfall.
                        diff -= (finalNewSemitoneHeight - upperLimitSemitone);//add difference between final and limit
                    }
                    else if (finalNewSemitoneHeight < lowerLimitSemitone)
                    {
                        diff -= (finalNewSemitoneHeight - lowerLimitSemitone);
                    }
                }
                else
                {
                    var pitchStep = pitch.ToTotalStep();
                    var newToneHeight = diff + pitchStep - pitchMiddleStep;

                    // Example: middle step 30, note step 35 and diff 20 give a height of 25, which
                    // is above 20, so diff becomes 20 − 5 = 15.
                    if (newToneHeight > 10 * 2)
                    {
                        diff = 10 * 2 - (pitchStep - pitchMiddleStep);
                    }
                    else if (newToneHeight < -10 * 2)
                    {
                        diff = -10 * 2 - (pitchStep - pitchMiddleStep);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 or 1 for the semitone values 0, 2, 4, 5, 7, 9 and 11 and throws ArgumentException
    /// for any other value. The caller passes it NoteUtils.ToneToSemitone of a tone index, which
    /// must yield one of those values.
    /// </summary>
    static int TransposeSemitoneToAlter(int semitone)
    {
        switch (semitone)
        {
            case 0:
                return 1;

            case 2:
                return 1;

            case 4:
                return 0;

            case 5:
                return 1;

            case 7:
                return 1;

            case 9:
                return 1;

            case 11:
                return 0;
                
            default:
                throw new System.ArgumentException("TransposeSemitoneToAlter called with " + semitone);
        }
    }
}
