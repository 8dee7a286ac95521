/*
 * On pointer release over a note, opens a tuplet dialog. On confirm, the note's current tuplet
 * group is merged into one note spanning the group's total length, and
 * SheetStaticMethods.ReplaceWithTuplet then splits it into the chosen tuplet. If either step
 * fails, the recorded measure changes are discarded through UndoSystem and note references are
 * restored.
 */
using SheetActionsUtils;
using System.Collections.Generic;

public class TupletStates : PressStateController {
	public TupletStates(SheetActions sheetActions) : base(sheetActions) { }

	protected override void PointerUp(State thisState) {
		// Indexes are captured now, so the callback edits the note that was pressed even if the
		// pointer hit changes.
		GlobalNoteIndex noteIndex = sheetActions.originalPointerHit.NoteObj.NoteIndex;
		int staffIndexInScore = noteIndex.StaffIndexInScore;
		int measureIndex = noteIndex.MeasureIndex;
		int noteIndexInMeasure = noteIndex.NoteIndexInMeasure;
		// Declared first so the callback can read the dialog's chosen Tuplet.
		TupletDialog tupletDialog = null;
		tupletDialog = TupletDialog.Create(() => {
			TupletDialogCallback(staffIndexInScore, measureIndex, noteIndexInMeasure, tupletDialog);
		});
	}

	void TupletDialogCallback(int staffIndexInScore, int measureIndex, int noteIndexInMeasure, TupletDialog tupletDialog) {
		Note originalNote = sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Measures[measureIndex].Notes[noteIndexInMeasure];
		if(originalNote.Length.TimeModification.GetTupletType() == tupletDialog.Tuplet) { // user selected same tuplet as current state, don't do anything
			return;
		}

		// find tuplet group note at noteIndexInMeasure belongs to
		IndexRange tupletIndexRange = FindTupletContainingNoteIndex(sheetActions.scoreObject[staffIndexInScore, measureIndex].TupletGroups, noteIndexInMeasure);

		// find length of tuplet group
		Measure measure = sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Measures[measureIndex];
		float groupLength = 0f;
		// Example: three notes with Length.Value 1/12 each add up to 0.25, the length of the
		// merged note.
		for(int i = tupletIndexRange.First; i <= tupletIndexRange.Last; i++) {
			groupLength += measure.Notes[i].Length.Value;
		}

		// A copy of the pressed note, which keeps its other data, is given the group's total
		// length.
		Note newNote = new Note(originalNote);
		newNote.SetLength(groupLength);

		try {
			sheetActions.scoreObject.Score.ClearChanges();
			// The change is recorded before ReplaceAt, so a NoteTooShortException can be discarded
			// through UndoSystem.
			sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Changes.AddMeasureChange(measureIndex, MeasureChangeType.Change);
			sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Measures[measureIndex].ReplaceAt(noteIndexInMeasure, new List<Note> { newNote });
		} catch(NoteTooShortException e) {
			UndoSystem.DiscardChanges(sheetActions.scoreObject.Score, sheetActions.scoreObject.Score.CalculateMeasureChanges());
			sheetActions.scoreObject.RestoreNoteReferences();
			NotificationSystem.Notify(e.exceptionString, NotificationType.Error);
			return;
		}

		sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].FixTiesAndSlurs(); // update tie and slur note indexes

		sheetActions.selections.DeselectAllNotes();
		sheetActions.selections.DeselectAllDecorators();
		// One list per staff. Only the edited staff gets an entry: the merged note, with no chord
		// member.
		List<List<NoteIndex>> whatToReselect = new List<List<NoteIndex>>();
		for(int i = 0; i < sheetActions.scoreObject.Score.AllStaves.Count; i++) {
			if(staffIndexInScore == i) {
				whatToReselect.Add(new List<NoteIndex> { new NoteIndex(measureIndex, noteIndexInMeasure, -1) });
			} else {
				whatToReselect.Add(new List<NoteIndex>());
			}
		}

		if(!SheetStaticMethods.ReplaceWithTuplet(whatToReselect, tupletDialog.Tuplet, sheetActions.selections, sheetActions.scoreObject)) {
			sheetActions.scoreObject.Score.AllStaves[staffIndexInScore].Changes.AddMeasureChange(measureIndex, MeasureChangeType.Change); // this change should undo use of tuplet
			UndoSystem.DiscardChanges(sheetActions.scoreObject.Score, sheetActions.scoreObject.Score.CalculateMeasureChanges());
			sheetActions.scoreObject.RestoreNoteReferences();
		}
	}

	/// <summary>
	/// Returns the first range that holds the index, with both ends included, or null if none does.
	/// </summary>
	static IndexRange FindTupletContainingNoteIndex(List<IndexRange> tupletGroups, int noteIndexInMeasure) {
		foreach(IndexRange tupletGroup in tupletGroups) {
			if(noteIndexInMeasure >= tupletGroup.First && noteIndexInMeasure <= tupletGroup.Last) {
				return tupletGroup;
			}
		}
		return null;
	}
}
