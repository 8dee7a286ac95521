/*
 * Runs the score editor's context-menu commands: copy, paste, cut, delete, repeat sections and
 * endings, transposition, tuplets, measure insertion and per-measure properties. Most commands
 * first require at least one selected measure and report an error otherwise. Each edit follows the
 * same order: call ClearChanges on the score, apply the edit, read the changed note or measure
 * indexes back from the score, pass them to SheetStaticMethods.Cleanup to reload and reselect, and
 * then move the cursor. Commands that need user input open a dialog and do the edit in its confirm
 * callback. All methods share the selection controller and the score object given to the
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Functional;
using static Functional.F;
using static ScoreSelectionsExtensions;


/// <summary>
/// Holds no state of its own apart from the two references below, so one instance can serve every
/// menu invocation against the same sheet.
/// </summary>
public class ContextMenuActions
{
    /// <summary>
    /// Source of the current per-staff selection and of the cursor; commands read it before editing
    /// and reset it through Cleanup and ChangeCursorNoteIndex afterwards.
    /// </summary>
    private SelectionsController selections;
    /// <summary>
    /// Owner of the Score that each command edits; it also restores note references when an edit
    /// throws.
    /// </summary>
    private ScoreObject scoreObject;


    public ContextMenuActions(SelectionsController selections, ScoreObject scoreObject)
    {
        this.selections = selections;
        this.scoreObject = scoreObject;
    }


    /// <summary>
    /// Example for Transpose with measures selected, a non-rhythmic sheet and only rests selected:
    /// with useExpensiveValidation false the method returns true and Transpose itself rejects the
    /// rests later, while with the flag true it returns false. The flag affects only Transpose,
    /// because only that case reads it.
    /// </summary>
    public bool IsOptionCurrentlyValid(
        ContextMenuOptionType optionType,
        bool useExpensiveValidation = false
    ) {
        switch(optionType) {
            case ContextMenuOptionType.SelectAllNotes:
            case ContextMenuOptionType.AddMeasures:
                // These two need no selection. SelectAllNotes builds its own selection, and
                // AddMeasures falls back to the first or last measure of the sheet.
                return true;
            
            case ContextMenuOptionType.Copy:
            case ContextMenuOptionType.Cut:
            case ContextMenuOptionType.CutNotes:
            case ContextMenuOptionType.CutMeasures:
            case ContextMenuOptionType.Delete:
            case ContextMenuOptionType.DeleteNotes:
            case ContextMenuOptionType.DeleteMeasures:
            case ContextMenuOptionType.RepeatSection:
            case ContextMenuOptionType.AddRepeatSection:
            case ContextMenuOptionType.AddRepeatSectionEndings:
            case ContextMenuOptionType.DeleteRepeatSection:
            case ContextMenuOptionType.MeasureProperties:
            case ContextMenuOptionType.TimeSignature:
            case ContextMenuOptionType.Tempo:
            case ContextMenuOptionType.Tuplets:
            case ContextMenuOptionType.Duplet:
            case ContextMenuOptionType.Triplet:
            case ContextMenuOptionType.Quadruplet:
            case ContextMenuOptionType.Quintuplet:
            case ContextMenuOptionType.Sextuplet:
            case ContextMenuOptionType.Septuplet:
            case ContextMenuOptionType.Octuplet:
            case ContextMenuOptionType.Nonuplet:
            case ContextMenuOptionType.DeleteRepeatSectionEndings:
                // Each of these commands works on the selected measures, so a non-empty measure
                // selection is the only requirement.
                return selections.Selections.AreAnyMeasuresSelected();
            
            // Clef and key signature are also hidden on a rhythmic sheet.
            case ContextMenuOptionType.Clef:
            case ContextMenuOptionType.KeySignature:
                return (
                    selections.Selections.AreAnyMeasuresSelected() &&
                    !ScoreSettings.Active.UseRhythmicSheet
                );
            
            // Every paste variant needs both a target selection and something on the clipboard.
            case ContextMenuOptionType.Paste:
            case ContextMenuOptionType.PasteNotes:
            case ContextMenuOptionType.PasteMeasures:
            case ContextMenuOptionType.PasteMeasuresAfter:
                return (
                    selections.Selections.AreAnyMeasuresSelected() &&
                    ClipboardManager.HasContents()
                );
            
            // The rest check runs only on request, because AreAllSelectedNotesRests visits every
            // selected note of every staff.
            case ContextMenuOptionType.Transpose:
                return (
                    selections.Selections.AreAnyMeasuresSelected() &&
                    !ScoreSettings.Active.UseRhythmicSheet &&
                    !(
                        useExpensiveValidation &&
                        AreAllSelectedNotesRests()
                    )
                );
            
            default:
                // Any enum value that is not listed above throws here, so a new option type must
                // be added to one of the groups.
                throw new System.Exception($"Unknown {optionType.GetType()} {optionType}");
        }
    }


    /// <summary>
    /// Only fills the clipboard. It does not call ClearChanges, build an undo point or move the
    /// cursor.
    /// </summary>
    public void Copy()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // Copies the iterated indexes into a list before they are handed to the clipboard.
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        // By including the notes indexes instead of setting to null or empty we know exactly which notes were in each chord
        var hasSelectionsForAllStaves = selections.Selections.CalculateHasSelectionsForAllStaves();
        // One inner list per staff, holding that staff's selected note indexes, including each
        // note inside a chord.
        var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());

        // Now that we have clarified everything about which notes we are copying,
        // we can just copy the notes
        ClipboardManager.Copy(
            scoreObject.Score,
            selectedMeasureIndexes,
            hasSelectionsForAllStaves,
            selectedNoteIndexes
        );
    }


    public void PasteNotes()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        if(!ClipboardManager.HasContents()) {
            NotificationSystem.Notify(
                Language.Get("msg-nothing-to-paste"),
                NotificationType.Error);
            return;
        }

        // Get the position of the first selected note and look at it to get time
        // the notes will be pasted from
        var firstSelectedGlobalNoteIndex = new GlobalNoteIndex();
        // Everything that can throw NoteTooShortException sits inside this block, so the catch
        // below can roll the score back to the state it had before this call.
        try {
            scoreObject.Score.ClearChanges();
            // Measures that already carried an Add change are blocked from being tracked again by
            // this operation.
            scoreObject.Score.BlockMeasureChangesThatAlreadyHadChangeType(MeasureChangeType.Add);

            // Find a staff that has selected notes in it
            var firstStaffWithSelectedNotes = 0;
            // Walks the staves in order and stops at the first one whose selection contains
            // measures. If none matches, the loop leaves staff 0 and a default GlobalNoteIndex in
            // place.
            for(var i = 0; i < scoreObject.Score.AllStaves.Count; i++) {
                var staff = selections.Selections.AllStavesSelections[i];
                if(staff.AreAnyMeasuresSelected()) {
                    // The first selected note of that staff is where the paste starts.
                    var firstSelectedNoteIndexInStaff = staff.IterateSelectedNoteIndexes().Head();
                    firstStaffWithSelectedNotes = i;
                    firstSelectedGlobalNoteIndex = new GlobalNoteIndex(
                        firstStaffWithSelectedNotes,
                        firstSelectedNoteIndexInStaff
                    );
                    break;
                }
            }

            // Converts the starting note's position within its measure into a time, so the
            // clipboard notes are laid out from that time onward in the measure of the first
            // selected note.
            var timeToStartPastingFrom = scoreObject.Score.AllStaves[firstStaffWithSelectedNotes].Measures[firstSelectedGlobalNoteIndex.MeasureIndex].CalculateTimeOfNoteAt(firstSelectedGlobalNoteIndex.NoteIndexInMeasure);
            var hasSelectionsForAllStaves = selections.Selections.CalculateHasSelectionsForAllStaves();

            // CalculateNoteTimes gives the timing of each clipboard note, and the score uses it
            // together with the start time to place the notes.
            scoreObject.Score.PasteNotes(
                firstSelectedGlobalNoteIndex.MeasureIndex,
                timeToStartPastingFrom,
                hasSelectionsForAllStaves,
                ClipboardManager.AcquireStavesNotes(),
                ClipboardManager.CalculateNoteTimes()
            );
        }
        catch (NoteTooShortException ex) {
            // CalculateMeasureChanges is evaluated before DiscardChanges runs, so the changes
            // recorded since ClearChanges are the ones discarded. Note references are then rebuilt
            // from the restored score before the error is shown.
            UndoSystem.DiscardChanges(scoreObject.Score, scoreObject.Score.CalculateMeasureChanges());
            scoreObject.RestoreNoteReferences();

            NotificationSystem.Notify(ex.exceptionString, NotificationType.Error);
            return;
        }

        // Because ClearChanges ran before the paste, these per-staff indexes cover only the notes
        // this paste produced.
        var pastedNotesIndexes = scoreObject.Score.CalculateLegacyChangedNoteIndexes();
        // The cursor goes back to the note where pasting began, not to the end of the pasted run.
        var firstPastedNoteIndex = firstSelectedGlobalNoteIndex;

        // DeselectAll, then Reload, then Select with the pasted indexes, so the freshly pasted
        // notes end up selected.
        SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, pastedNotesIndexes,
            firstPastedNoteIndex);

        // Anchor and cursor are the same index, so the selection rectangle starts at a single
        // note.
        selections.ChangeCursorNoteIndex(firstPastedNoteIndex, firstPastedNoteIndex, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
    }


    public void PasteMeasures()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        if(!ClipboardManager.HasContents()) {
            NotificationSystem.Notify(
                Language.Get("msg-nothing-to-paste"),
                NotificationType.Error);
            return;
        }

        // ClearChanges comes first so that CalculateLegacyChangedMeasureIndexes below reports only
        // this paste. Measures that already had an Add change are then blocked from being tracked
        // again.
        scoreObject.Score.ClearChanges();
        scoreObject.Score.BlockMeasureChangesThatAlreadyHadChangeType(MeasureChangeType.Add);

        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());
        var hasSelectionsForAllStaves = selections.Selections.CalculateHasSelectionsForAllStaves();

        // Pastes the clipboard's per-staff measures onto the selected measure indexes.
        scoreObject.Score.PasteMeasures(
            selectedMeasureIndexes,
            hasSelectionsForAllStaves,
            ClipboardManager.AcquireStavesMeasures()
        );

        // One list per staff holding the measure indexes that changed during this paste.
        var pastedMeasuresIndexes = scoreObject.Score.CalculateLegacyChangedMeasureIndexes();

        // Picks the first staff with at least one changed measure.
        var firstStaffWithSelectedMeasures = F.Range(pastedMeasuresIndexes.Count)
            .Filter(s => pastedMeasuresIndexes[s].Count > 0)
            .Head();

        // When the chosen staff reports no changed measures, which the code treats as a paste of
        // only repeat signs, the cursor goes to the fixed index (0, 0, 0, -1). Otherwise it goes
        // to note 0 of the first changed measure in that staff.
        var firstPastedGlobalNoteSelection = pastedMeasuresIndexes[firstStaffWithSelectedMeasures].Count == 0
            ? new GlobalNoteIndex(0, 0, 0, -1) // Pasted only repeat signs
            : new GlobalNoteIndex(firstStaffWithSelectedMeasures, pastedMeasuresIndexes[firstStaffWithSelectedMeasures][0], 0);

        // Passes null for note indexes and the changed measure lists last, so Cleanup reselects
        // whole measures rather than individual notes.
        SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, null,
            firstPastedGlobalNoteSelection, pastedMeasuresIndexes);

        selections.ChangeCursorNoteIndex(firstPastedGlobalNoteSelection, firstPastedGlobalNoteSelection, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
    }


    public void PasteMeasuresAfter()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        if(!ClipboardManager.HasContents()) {
            NotificationSystem.Notify(
                Language.Get("msg-nothing-to-paste"),
                NotificationType.Error);
            return;
        }

        scoreObject.Score.ClearChanges();
        scoreObject.Score.BlockMeasureChangesThatAlreadyHadChangeType(MeasureChangeType.Add);

        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());
        var hasSelectionsForAllStaves = selections.Selections.CalculateHasSelectionsForAllStaves();

        // Same flow as PasteMeasures, except the clipboard measures are inserted after the
        // selection rather than pasted onto it.
        scoreObject.Score.PasteMeasuresAfter(
            selectedMeasureIndexes,
            hasSelectionsForAllStaves,
            ClipboardManager.AcquireStavesMeasures()
        );

        var insertedMeasuresIndexes = scoreObject.Score.CalculateLegacyChangedMeasureIndexes();

        var firstStaffWithSelectedMeasures = F.Range(insertedMeasuresIndexes.Count)
            .Filter(s => insertedMeasuresIndexes[s].Count > 0)
            .Head();

        // Takes note 0 of the first inserted measure in the first staff that has insertions.
        // Unlike PasteMeasures, this case has no fallback for a staff without changes.
        var firstGlobalNoteSelectionAfterInsertingMeasure = new GlobalNoteIndex(firstStaffWithSelectedMeasures, insertedMeasuresIndexes[firstStaffWithSelectedMeasures][0], 0);

        SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, null,
            firstGlobalNoteSelectionAfterInsertingMeasure, insertedMeasuresIndexes);

        selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterInsertingMeasure, firstGlobalNoteSelectionAfterInsertingMeasure, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
    }


    public void CutNotes()
    {
        // The selection check repeats here so the error appears once, before Copy and DeleteNotes
        // would each report it.
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // The copy and the deletion, with its undo point and new cursor, are the Copy and Delete
        // commands' own.
        Copy();
        DeleteNotes();
    }


    public void CutMeasures()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // By including the notes indexes instead of setting to null or empty we know exactly which notes were in each chord
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());
        // Built in the same shape as in Copy. It is also used afterwards to find the staff for the
        // cursor.
        var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());
        var hasSelectionsForAllStaves = selections.Selections.CalculateHasSelectionsForAllStaves();

        // Now that we have clarified everything about which notes we are copying,
        // we can just copy the notes
        ClipboardManager.Copy(
            scoreObject.Score,
            selectedMeasureIndexes,
            hasSelectionsForAllStaves,
            selectedNoteIndexes
        );

        // Cutting measures does not block measures with earlier Add changes, unlike the paste
        // paths.
        scoreObject.Score.ClearChanges();
        scoreObject.Score.DeleteMeasures(selectedMeasureIndexes);

        // Computed from the selection taken before deletion, so it names the first staff that had
        // selected notes.
        var firstStaffWithSelectedNotes = F.Range(selectedNoteIndexes.Count)
            .Filter(s => selectedNoteIndexes[s].Count > 0)
            .Head();

        // Fall back to the last measure when the deleted ones were at the end
        var firstGlobalNoteSelectionAfterDeleting = scoreObject.Score.AllStaves[firstStaffWithSelectedNotes].Measures.Count <= selectedMeasureIndexes[0]
            ? new GlobalNoteIndex(
                firstStaffWithSelectedNotes,
                scoreObject.Score.AllStaves[firstStaffWithSelectedNotes].Measures.Count - 1,
                0
            )
            : new GlobalNoteIndex(firstStaffWithSelectedNotes, selectedMeasureIndexes[0], 0);

        // No Select flag here: the deleted measures no longer exist, so nothing is reselected.
        SheetStaticMethods.Cleanup(
            scoreObject,
            selections,
            CleanupType.DeselectAll | CleanupType.Reload,
            null,
            firstGlobalNoteSelectionAfterDeleting
        );

        // SelectionRectOptions.None, unlike the ReportNotes used by most other commands here.
        selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, firstGlobalNoteSelectionAfterDeleting, null, BehaviourOptions.None, SelectionRectOptions.None);
    }


    public void DeleteNotes()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());

        try {
            scoreObject.Score.ClearChanges();

            // A false result ends the command before Cleanup and the cursor move, so the view and
            // the selection stay as they were.
            if(!scoreObject.Score.DeleteNotes(selectedNoteIndexes)) {
                return;
            }
        }
        catch (NoteTooShortException ex) {
            // Same rollback as in PasteNotes: discard the recorded changes, rebuild note
            // references, then show the exception text.
            UndoSystem.DiscardChanges(scoreObject.Score, scoreObject.Score.CalculateMeasureChanges());
            scoreObject.RestoreNoteReferences();
            NotificationSystem.Notify(ex.exceptionString, NotificationType.Error);
            return;
        }

        // Per-staff indexes of the notes changed by the deletion. They serve both as the new
        // selection and as the source of the cursor position.
        var deletedNotesIndexes = scoreObject.Score.CalculateLegacyChangedNoteIndexes();

        var firstStaffWithSelectedNotes = F.Range(deletedNotesIndexes.Count)
            .Filter(s => deletedNotesIndexes[s].Count > 0)
            .Head();

        // The cursor goes to the first changed note in the first staff that has changes.
        var firstGlobalNoteSelectionAfterDeleting = new GlobalNoteIndex(
            firstStaffWithSelectedNotes,
            deletedNotesIndexes[firstStaffWithSelectedNotes][0]
        );

        SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, deletedNotesIndexes, firstGlobalNoteSelectionAfterDeleting);

        selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, firstGlobalNoteSelectionAfterDeleting, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
    }


    public void DeleteMeasures()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        scoreObject.Score.ClearChanges();
        scoreObject.Score.DeleteMeasures(selectedMeasureIndexes);

        // Cleanup has not run yet, so the selection still describes the deleted measures and gives
        // the first staff that had any selected.
        var firstStaffWithSelectedMeasures = F.Range(selections.Selections.AllStavesSelections.Count)
            .Filter(s => selections.Selections.AllStavesSelections[s].AreAnyMeasuresSelected())
            .Head();

        // Fall back to the last measure when the deleted ones were at the end
        var firstGlobalNoteSelectionAfterDeleting = scoreObject.Score.AllStaves[firstStaffWithSelectedMeasures].Measures.Count <= selectedMeasureIndexes[0]
            ? new GlobalNoteIndex(
                firstStaffWithSelectedMeasures,
                scoreObject.Score.AllStaves[firstStaffWithSelectedMeasures].Measures.Count - 1,
                0
            )
            : new GlobalNoteIndex(firstStaffWithSelectedMeasures, selectedMeasureIndexes[0], 0);

        // Reload without Select, as in CutMeasures.
        SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload, null, firstGlobalNoteSelectionAfterDeleting);

        selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, firstGlobalNoteSelectionAfterDeleting, null, BehaviourOptions.None, SelectionRectOptions.None);
    }


    public void SelectAllNotes()
    {
        // The only command here without a selection check, since it creates the selection itself.
        selections.SelectAllNotes();

        // The cursor is placed on the very first note: staff 0, measure 0, note 0.
        selections.ChangeCursorNoteIndex(
            new GlobalNoteIndex(0, 0, 0),
            new GlobalNoteIndex(0, 0, 0),
            null,
            BehaviourOptions.None,
            SelectionRectOptions.ReportNotes
        );
    }


    public void AddRepeatSection()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // The note indexes are captured before editing, and they later restore the same selection
        // after the repeat marks are added.
        var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        scoreObject.Score.ClearChanges();
        // nSections counts the sections attempted and nFailedSections counts those that could not
        // be placed. The rest of the method branches on these two numbers.
        scoreObject.Score.AddRepeatSection(selectedMeasureIndexes, out var nSections, out var nFailedSections);

        // With no failures, the original note selection is reloaded and the cursor goes to its
        // first note.
        if(nFailedSections == 0) {
            // All selections came through
            var firstStaffWithSelectedNotes = F.Range(selectedNoteIndexes.Count)
                .Filter(s => selectedNoteIndexes[s].Count > 0)
                .Head();

            var firstGlobalNoteSelectionAfterAdding = new GlobalNoteIndex(
                firstStaffWithSelectedNotes,
                selectedNoteIndexes[firstStaffWithSelectedNotes][0]
            );

            SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, firstGlobalNoteSelectionAfterAdding);

            // Unlike the paste paths, the second argument is null here rather than the cursor
            // index.
            selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterAdding, null, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);

            return;
        }

        // Reached only when at least one section failed. With exactly one section attempted, the
        // user is asked to confirm instead of being shown an error.
        if(nSections == 1) {
            // Show confirmation dialog if the only thing wrong was that
            // The sections would overlap with current sections
            // Proceeding is safe since we would simply create
            // overlapping sections on purpose

            ConfirmationDialog.Create(Language.Get("question-repeat-section-overlap"), () => {
                // The callback uses the indexes captured before the dialog opened. It clears the
                // changes, removes the repeat sections on those measures, and then adds the
                // section again.
                scoreObject.Score.ClearChanges();
                scoreObject.Score.DeleteRepeatSections(selectedMeasureIndexes);
                scoreObject.Score.AddRepeatSection(selectedMeasureIndexes, out nSections, out nFailedSections);

                var firstStaffWithSelectedNotes = F.Range(selectedNoteIndexes.Count)
                    .Filter(s => selectedNoteIndexes[s].Count > 0)
                    .Head();

                var firstGlobalNoteSelectionAfterDeleting = new GlobalNoteIndex(
                    firstStaffWithSelectedNotes,
                    selectedNoteIndexes[firstStaffWithSelectedNotes][0]
                );

                SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, firstGlobalNoteSelectionAfterDeleting);

                selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, null, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
            }, null);

            // User can cancel the operation
            return;
        }

        // The localized format receives the failure count. Example: with 3 sections attempted and
        // 1 failed, the message shows 1.
        NotificationSystem.Notify(
            string.Format(Language.Get("msg-couldnt-place-repeat-sections"), nFailedSections),
            NotificationType.Error);

        // Partial success, such as 1 failure out of 3, still reloads and reselects. When every
        // section failed, such as 2 out of 2, only the error is shown.
        if(nFailedSections < nSections) {
            var firstStaffWithSelectedNotes = Functional.F.Range(selectedNoteIndexes.Count)
                .Filter(s => selectedNoteIndexes[s].Count > 0)
                .Head();

            var firstGlobalNoteSelectionAfterDeleting = new GlobalNoteIndex(
                firstStaffWithSelectedNotes,
                selectedNoteIndexes[firstStaffWithSelectedNotes][0]
            );

            SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, firstGlobalNoteSelectionAfterDeleting);

            selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, null, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
        }
    }


    public void DeleteRepeatSection()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        scoreObject.Score.ClearChanges();
        // Removes the repeat sections that cover the selected measures, then restores the same
        // note selection.
        scoreObject.Score.DeleteRepeatSections(selectedMeasureIndexes);

        var firstStaffWithSelectedNotes = F.Range(selectedNoteIndexes.Count)
            .Filter(s => selectedNoteIndexes[s].Count > 0)
            .Head();

        var firstGlobalNoteSelectionAfterDeleting = new GlobalNoteIndex(
            firstStaffWithSelectedNotes,
            selectedNoteIndexes[firstStaffWithSelectedNotes][0]
        );

        SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, firstGlobalNoteSelectionAfterDeleting);

        selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, null, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
    }


    public void AddRepeatSectionEnding()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        scoreObject.Score.ClearChanges();
        // Returns one AddRepeatEndingState per staff, in staff order.
        var resultPerStaff = scoreObject.Score.AddRepeatEnding(selectedMeasureIndexes);

        var changesSucceeded = false;
        for(var staff = 0; staff < resultPerStaff.Count; staff++) {
            // Each failing staff produces its own error, with a 1-based staff number: staff index
            // 0 is reported as 1.
            switch (resultPerStaff[staff]) {
                case AddRepeatEndingState.FirstMeasureIsSelected:
                    NotificationSystem.Notify(
                        string.Format(Language.Get("msg-couldnt-place-repeat-ending-first-measure-selected"), staff + 1),
                        NotificationType.Error);
                    break;

                case AddRepeatEndingState.NotInsideRepeatSection:
                    NotificationSystem.Notify(
                        string.Format(Language.Get("msg-couldnt-place-repeat-ending-not-in-repeat-section"), staff + 1),
                        NotificationType.Error);
                    break;

                case AddRepeatEndingState.SectionIsNotSelectedUntilTheEnd:
                    NotificationSystem.Notify(
                        string.Format(Language.Get("msg-couldnt-place-repeat-ending-last-measure-not-selected"), staff + 1),
                        NotificationType.Error);
                    break;

                case AddRepeatEndingState.SelectionHasTwoSections:
                    NotificationSystem.Notify(
                        string.Format(Language.Get("msg-couldnt-place-repeat-ending-overlaps"), staff + 1),
                        NotificationType.Error);
                    break;

                case AddRepeatEndingState.Successful:
                    // One successful staff is enough to trigger the reload below, even when other
                    // staves reported errors.
                    changesSucceeded = true;
                    break;

                default:
                    // Guards against a state value that has no case above.
                    throw new System.Exception("AddRepeatEnding did not return any of AddRepeatEndingStates states.");
            }
        }

        if(changesSucceeded) {
            var firstStaffWithSelectedNotes = Functional.F.Range(selectedNoteIndexes.Count)
                .Filter(s => selectedNoteIndexes[s].Count > 0)
                .Head();

            var firstGlobalNoteSelectionAfterDeleting = new GlobalNoteIndex(
                firstStaffWithSelectedNotes,
                selectedNoteIndexes[firstStaffWithSelectedNotes][0]
            );

            SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, firstGlobalNoteSelectionAfterDeleting);

            selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, null, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
        }
    }


    public void DeleteRepeatSectionEnding()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        scoreObject.Score.ClearChanges();
        // Removes the repeat ending on the selected measures, then restores the same note
        // selection.
        scoreObject.Score.DeleteRepeatEnding(selectedMeasureIndexes);

        var firstStaffWithSelectedNotes = F.Range(selectedNoteIndexes.Count)
            .Filter(s => selectedNoteIndexes[s].Count > 0)
            .Head();

        var firstGlobalNoteSelectionAfterDeleting = new GlobalNoteIndex(
            firstStaffWithSelectedNotes,
            selectedNoteIndexes[firstStaffWithSelectedNotes][0]
        );

        SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, firstGlobalNoteSelectionAfterDeleting);

        selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterDeleting, null, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
    }


    public void Transpose()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // This check always runs, whereas IsOptionCurrentlyValid makes it only when expensive
        // validation is requested.
        if(AreAllSelectedNotesRests()) {
            NotificationSystem.Notify(
                Language.Get("msg-cant-transpose-rests"),
                NotificationType.Error);
            return;
        }

        // The variable is declared before Create so that the callback lambda can read
        // NSemitonesToTranspose from the dialog it belongs to.
        TransposeDialog transposeDialog = null;
        transposeDialog = TransposeDialog.Create(
            scoreObject.Score.AllStaves[0].Measures[selections.Selections.IterateSelectedMeasureIndexes().Head()].KeySignature,
            () => {
                // The cursor and the selection are read when the user confirms, not when the
                // dialog opens.
                var cursorNoteIndex = selections.GetCursorNoteIndex();

                var selectedNoteIndexes = new List<List<NoteIndex>>(selections.Selections.IterateSelectedNoteIndexesIncludingNotesInChords().ToListOfLists());
                var nSemitonesToTranspose = transposeDialog.NSemitonesToTranspose;

                scoreObject.Score.ClearChanges();
                // Adds the notes tied to the selected ones, so that tied notes move by the same
                // number of semitones.
                selectedNoteIndexes = scoreObject.Score.CalculateNoteIndexesIncludingTiedNoteIndexes(selectedNoteIndexes);
                scoreObject.Score.Transpose(selectedNoteIndexes, nSemitonesToTranspose);

                // The extended index set becomes the new selection, and the cursor returns to
                // where it was.
                SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, selectedNoteIndexes, cursorNoteIndex);
                selections.ChangeCursorNoteIndex(cursorNoteIndex, null, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
            }
        );
    }


    public void Tuplet()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        TupletDialog tupletDialog = null;
        tupletDialog = TupletDialog.Create(
            () => {
                // The chosen tuplet type is read from the dialog when it is confirmed.
                ReplaceWithTuplet(tupletDialog.Tuplet);
            }
        );
    }


    public void ReplaceWithTuplet(TupletType tupletType)
    {
        // Checked again because ReplaceWithTuplet is also called directly by the per-tuplet menu
        // options, and the selection may have changed while the dialog was open.
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        SheetStaticMethods.ReplaceWithTuplet(tupletType, selections, scoreObject);
    }


    /// <summary>
    /// Has no selection check; the dialog callback handles an empty selection.
    /// </summary>
    public void AddMeasures()
    {
        AddMeasuresDialog addMeasuresDialog = null;
        addMeasuresDialog = AddMeasuresDialog.Create(() => {
            var nMeasuresToAdd = addMeasuresDialog.MeasuresCountToAdd;
            var addBefore = addMeasuresDialog.AddBefore;

            var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());
            // Example: with 12 measures in staff 0 and nothing selected, addBefore true inserts at
            // index 0 and addBefore false uses index 11.
            if(selectedMeasureIndexes.Count == 0) {
                // No selections happened (user may have simply chosen the "add measures" option instead)
                // Then use the start or the end of the sheet to add measures there

                selectedMeasureIndexes.Add(addBefore ? 0 : scoreObject.Score.AllStaves[0].Measures.Count - 1);
            }

            scoreObject.Score.ClearChanges();
            // As with the paste paths, measures that already had an Add change are not tracked
            // again by this insertion.
            scoreObject.Score.BlockMeasureChangesThatAlreadyHadChangeType(MeasureChangeType.Add);
            scoreObject.Score.AddMeasures(selectedMeasureIndexes, nMeasuresToAdd, addBefore);

            var insertedMeasureIndexes = scoreObject.Score.CalculateLegacyChangedMeasureIndexes();
            var firstStaffWithChanges = Functional.F.Range(insertedMeasureIndexes.Count)
                .Filter(s => insertedMeasureIndexes[s].Count > 0)
                .Head();
            // The cursor goes to note 0 of the first inserted measure in the first staff that has
            // insertions.
            var firstGlobalNoteSelectionAfterInsertingMeasure = new GlobalNoteIndex(firstStaffWithChanges, insertedMeasureIndexes[firstStaffWithChanges][0], 0);

            SheetStaticMethods.Cleanup(scoreObject, selections, CleanupType.DeselectAll | CleanupType.Reload | CleanupType.Select, null, firstGlobalNoteSelectionAfterInsertingMeasure, insertedMeasureIndexes);

            selections.ChangeCursorNoteIndex(firstGlobalNoteSelectionAfterInsertingMeasure, firstGlobalNoteSelectionAfterInsertingMeasure, null, BehaviourOptions.None, SelectionRectOptions.ReportNotes);
        });
    }


    public void ChangeTimeSignature()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // Captured when the dialog opens, so the callback applies the change to these measures
        // even if the selection changes in the meantime.
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        // Use the first measure's time signature as the default shown
        var firstMeasureTimeSignature = scoreObject.Score.AllStaves[0].Measures[selectedMeasureIndexes[0]].TimeSignature;

        TimeSignatureDialog timeSignatureDialog = null;
        timeSignatureDialog = TimeSignatureDialog.Create(
            () => {
                SheetStaticMethods.ChangeTimeSignature(selectedMeasureIndexes, timeSignatureDialog, selections, scoreObject);
            },
            firstMeasureTimeSignature.NBeats, firstMeasureTimeSignature.Beat);
    }


    public void ChangeBpm()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // Captured when the dialog opens, as in ChangeTimeSignature.
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        // Use the first measure's tempo as the default shown
        var firstMeasureBpm = scoreObject.Score.AllStaves[0].Measures[selectedMeasureIndexes[0]].Bpm;

        TempoDialog changeBPMDialog = null;
        changeBPMDialog = TempoDialog.Create(
            () => {
                SheetStaticMethods.ChangeBpm(selectedMeasureIndexes, changeBPMDialog, selections, scoreObject);
            }, firstMeasureBpm);
    }


    public void ChangeClef()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // Captured when the dialog opens. The whole first measure of staff 0 is handed to the
        // dialog to set its initial clef.
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        // Use the first measure's clef as the default shown
        var firstMeasure = scoreObject.Score.AllStaves[0].Measures[selectedMeasureIndexes[0]];

        ClefDialog clefDialog = null;
        clefDialog = ClefDialog.Create(
            () => {
                SheetStaticMethods.ChangeClef(selectedMeasureIndexes, clefDialog, selections, scoreObject);
            }, firstMeasure);
    }


    public void ChangeKeySignature()
    {
        if(!selections.Selections.AreAnyMeasuresSelected()) {
            NotificationSystem.Notify(
                Language.Get("nothing-selected"),
                NotificationType.Error);
            return;
        }

        // Captured when the dialog opens. The first measure of staff 0 sets the dialog's initial
        // key signature.
        var selectedMeasureIndexes = new List<int>(selections.Selections.IterateSelectedMeasureIndexes());

        // Use the first measure's KeySignature as the default shown
        var firstMeasure = scoreObject.Score.AllStaves[0].Measures[selectedMeasureIndexes[0]];

        KeySignatureDialog keySignatureDialog = null;
        keySignatureDialog = KeySignatureDialog.Create(
            () => {
                SheetStaticMethods.ChangeKeySignature(selectedMeasureIndexes, keySignatureDialog, selections, scoreObject);
            }, firstMeasure);
    }


    /// <summary>
    /// Returns false at the first selected note, chord members included, that is not a rest. It
    /// returns true when every selected note is a rest, and also when nothing is selected.
    /// </summary>
    private bool AreAllSelectedNotesRests()
    {
        for(var staff = 0; staff < scoreObject.Score.AllStaves.Count; staff++) {
            // Each note index is resolved against the same staff's measures, so the measure and
            // note positions are staff-relative.
            if(selections.Selections.AllStavesSelections[staff].IterateSelectedNoteIndexesIncludingNotesInChords().Any(noteIndex =>
                !scoreObject.Score.AllStaves[staff].Measures[noteIndex.MeasureIndex].Notes[noteIndex.NoteIndexInMeasure].IsRest)
            ) {
                return false;
            }
        }

        return true;
    }
}
